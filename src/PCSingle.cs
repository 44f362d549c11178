/*
 * Offline player controller that forwards each step straight to PlayerController with no ownership
 * checks. Checkpoints and map completion call RoomController directly instead of going through
 * RPCs.
 */
using UnityEngine;

public class PCSingle : PlayerController
{
    public override void Start()
    {
        base.Start();
        extraJumps = extraJumpsValue;
        audioListener = FindObjectOfType<AudioListener>();
        // Puts the scene's audio listener at the player's starting position.
        audioListener.transform.position = transform.position;
        SearchPlatform();
    }
    public override void Physics()
    {
        base.Physics();
    }
    public override void RaycastCheck()
    {
        base.RaycastCheck();
    }
    public override void Return()
    {
        base.Return();
    }
    public override void Animation()
    {
        base.Animation();
    }
    public override void Direction()
    {
        base.Direction();
        // SetDirection runs after the base Direction step.
        SetDirection();
    }
    public override void AirMove()
    {
        base.AirMove();
    }
    public override void Glide()
    {
        base.Glide();
    }
    public override void Move()
    {
        base.Move();
    }
    public override void IgnoreCollision()
    {
        // Only platform collisions are ignored here, and IgnoreCollisionWithPlayers is not called.
        IgnoreCollisionWithPlatforms();
    }
    public override void Hit(Transform position)
    {
        base.Hit(position);
    }
    public override void OnTriggerEnter2D(Collider2D collision)
    {
        switch (collision.gameObject.tag)
        {
            case "Checkpoint":
                // Passes the checkpoint GameObject itself, not just its position.
                RoomController.Instance.SetCheckpoint(collision.gameObject);
                break;
            case "Finish":
                // Disabling the finish collider stops the trigger from firing again. The player is
                // then stopped, made to jump, and the map is marked complete.
                collision.gameObject.GetComponent<Collider2D>().enabled = false;
                rigidbody2d.velocity = Vector2.zero;
                JumpAt();
                RoomController.Instance.MapCompleted();
                break;
        }
    }
    public override void OnCollisionEnter2D(Collision2D collision)
    {
        switch (collision.gameObject.tag)
        {
            case "rockHead":
            case "MovingPlatform":
                // Parenting the player to the platform makes it move with the platform until the
                // collision ends.
                transform.parent = collision.gameObject.transform;
                break;
        }
        // The base handling runs after any reparenting.
        base.OnCollisionEnter2D(collision);
    }
    public override void OnCollisionStay2D(Collision2D collision)
    {
        base.OnCollisionStay2D(collision);
    }
    public override void OnCollisionExit2D(Collision2D collision)
    {
        switch (collision.gameObject.tag)
        {
            case "rockHead":
            case "MovingPlatform":
                // Detaches the player when it leaves a rock head or moving platform.
                transform.parent = null;
                break;
        }
        base.OnCollisionExit2D(collision);
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
