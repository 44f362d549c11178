/*
 * Player controller for networked play over Photon PUN. Most overridden steps run the base logic
 * only on the copy owned by this client (photonView.IsMine). Remote copies instead receive the
 * grounded, facing and platform-ignore flags through OnPhotonSerializeView. SetDirection,
 * IgnoreCollisionWithPlatforms and reparenting onto moving platforms run on every copy, so remote
 * players act on those synced values. Checkpoints and map completion go through RoomController
 * RPCs to all clients rather than being handled locally.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PCMultiplayer : PlayerController, IPunObservable
{
    #region Networking
    /// <summary>
    /// The write and read branches must keep the same order and count (grounded, isDirectionLeft,
    /// ignorePlatformCollision), so a new synced field has to be added to both.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(grounded);
            stream.SendNext(isDirectionLeft);
            stream.SendNext(ignorePlatformCollision);
        }
        else
        {
            grounded = (bool)stream.ReceiveNext();
            isDirectionLeft = (bool)stream.ReceiveNext();
            ignorePlatformCollision = (bool)stream.ReceiveNext();
        }
    }
    #endregion
    public override void Start()
    {
        base.Start();
        extraJumps = extraJumpsValue;
        // Runs on every copy, so each client labels remote players with their owner's nickname.
        nicknameText.SetText(this.photonView.Owner.NickName);
        if (photonView.IsMine)
        {
            // In the "Menu" scene the owned player skips the player search and the audio listener
            // move.
            if (SceneManager.GetActiveScene().name != "Menu")
            {
                NetworkManager.Instance.SearchPlayers();
                audioListener = FindObjectOfType<AudioListener>();
                audioListener.transform.position = transform.position;
            }
        }
        SearchPlatform();
    }
    public override void Physics()
    {
        if (photonView.IsMine)
        {
            base.Physics();
        }
    }
    public override void RaycastCheck()
    {
        if (photonView.IsMine)
        {
            base.RaycastCheck();
        }
    }
    public override void Return()
    {
        if (photonView.IsMine)
        {
            base.Return();
        }
    }
    public override void Animation()
    {
        if (photonView.IsMine)
        {
            base.Animation();
        }
    }
    public override void Direction()
    {
        if (photonView.IsMine)
        {
            base.Direction();
        }
        // Runs outside the ownership check, so remote copies use the isDirectionLeft value
        // received from the stream.
        SetDirection();
    }
    public override void AirMove()
    {
        if (photonView.IsMine)
        {
            base.AirMove();
        }
    }
    public override void Glide()
    {
        if (photonView.IsMine)
        {
            base.Glide();
        }
    }
    public override void Move()
    {
        if (photonView.IsMine)
        {
            base.Move();
        }
    }
    public override void IgnoreCollision()
    {
        if (photonView.IsMine)
        {
            // Only the owner ignores collisions with other players, while platform ignoring runs
            // on every copy using the synced ignorePlatformCollision.
            IgnoreCollisionWithPlayers();
        }
        IgnoreCollisionWithPlatforms();
    }
    public override void Hit(Transform position)
    {
        if (photonView.IsMine)
        {
            base.Hit(position);
        }
    }
    public override void OnTriggerEnter2D(Collider2D collision)
    {
        if (photonView.IsMine)
        {
            switch (collision.gameObject.tag)
            {
                case "Checkpoint":
                    // RpcTarget.All includes the sender, so this client sets the checkpoint
                    // through the same RPC path as everyone else, passing the trigger's position.
                    RoomController.Instance.photonView.RPC("SetCheckpoint", RpcTarget.All, collision.transform.position);
                    break;
                case "Finish":
                    // Disabling the finish collider stops this trigger from firing again on this
                    // client. Velocity is zeroed before JumpAt, and then MapCompleted is sent to
                    // every client.
                    collision.gameObject.GetComponent<Collider2D>().enabled = false;
                    rigidbody2d.velocity = Vector2.zero;
                    JumpAt();
                    RoomController.Instance.photonView.RPC("MapCompleted", RpcTarget.All);
                    break;
            }
        }
    }
    public override void OnCollisionEnter2D(Collision2D collision)
    {
        switch (collision.gameObject.tag)
        {
            case "rockHead":
            case "MovingPlatform":
                // Reparenting runs on every copy, so remote players also ride rock heads and
                // moving platforms.
                transform.parent = collision.gameObject.transform;
                break;
        }
        if (photonView.IsMine)
        {
            switch (collision.gameObject.tag)
            {
                case "Player":
                    PlayerController otherPlayer = collision.gameObject.GetComponent<PlayerController>();
                    // If this grounded, non-undying player has another player above it, JumpAt
                    // runs on that player's copies on other clients and this player takes a hit at
                    // groundCheck.
                    if (grounded && !undying && playerAboveMe)
                    {
                        otherPlayer.photonView.RPC("JumpAt", RpcTarget.Others);
                        Hit(groundCheck);
                    }
                    break;
            }
            base.OnCollisionEnter2D(collision);
        }
    }
    public override void OnCollisionStay2D(Collision2D collision)
    {
        if (photonView.IsMine)
        {
            base.OnCollisionStay2D(collision);
        }
    }
    public override void OnCollisionExit2D(Collision2D collision)
    {
        switch (collision.gameObject.tag)
        {
            case "rockHead":
            case "MovingPlatform":
                // Mirrors the reparenting on enter and also runs on every copy.
                transform.parent = null;
                break;
        }
        if (photonView.IsMine)
        {
            base.OnCollisionExit2D(collision);
        }
    }
    public override void OnDestroy()
    {
        if (photonView.IsMine)
        {
            base.OnDestroy();
        }
    }
}
