/*
 * Hits any player that enters the trap's trigger, passing the trap's transform, unless a network
 * manager reports the game as paused.
 */
using UnityEngine;

public class Trap : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (NetworkManager.Instance && NetworkManager.Instance.pause) return;
        if (collision.gameObject.tag == "Player")
        {
            Hit(collision.GetComponent<PlayerController>());
        }
    }

    public void Hit(PlayerController player)
    {
        player.Hit(transform);
    }
}
