/*
 * Launches players upward from a one-way 2D platform and mirrors its animation on other networked
 * clients. Update enables collision with a player only while the platform is at or below that
 * player's ground check plus 0.4, so players pass through it from below. A landing then runs Jump,
 * which acts only for a locally owned or unnetworked player, tells other clients through the
 * OnJumped RPC, and sets the player's jump state and upward speed.
 */
using UnityEngine;
using Photon.Pun;

public class Trampoline : MonoBehaviour
{
    public float jumpForce = 4;
    public bool activated;

    private PhotonView photonView;
    private Animator animator;
    private AudioSource audioSource;
    private BoxCollider2D collider2d;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        collider2d = GetComponent<BoxCollider2D>();
    }

    void Update()
    {
        if (NetworkManager.Instance && NetworkManager.Instance.players.Length > 0)
        {
            foreach (PlayerController player in NetworkManager.Instance.players)
            {
                if (player && player.collider2d && collider2d)
                {
                    // Example: a platform at y 1.0 and a ground check at 0.7 give 1.0 <= 1.1, so
                    // collision is turned on.
                    if (transform.position.y <= player.groundCheck.transform.position.y + 0.4f)
                    {
                        Physics2D.IgnoreCollision(collider2d, player.collider2d, false);
                    }
                    else Physics2D.IgnoreCollision(collider2d, player.collider2d, true);
                }
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (NetworkManager.Instance && NetworkManager.Instance.pause) return;
        if (collision.gameObject.tag == "Player")
        {
            Jump(collision.gameObject.GetComponent<PlayerController>());
        }
    }

    private void Jump(PlayerController player)
    {
        if (player.photonView && player.photonView.IsMine || !player.photonView)
        {
            if (NetworkManager.Instance)
            {
                photonView.RPC("OnJumped", RpcTarget.Others);
                animator.SetTrigger("Activated");
            }
            else
            {
                animator.SetTrigger("Activated");
            }

            player.extraJumps = player.extraJumpsValue;
            player.jump = true;
            player.trampolineJump = true;
            // Horizontal speed is kept, and the default jumpForce of 4 gives an upward speed of
            // 40.
            player.rigidbody2d.velocity = new Vector2(player.rigidbody2d.velocity.x, jumpForce * 10);
        }
    }

    [PunRPC]
    public void OnJumped()
    {
        animator.SetTrigger("Activated");
    }

    public void JumpSound()
    {
        audioSource.Play();
    }
}
