using Photon.Pun;
using UnityEngine;

/// <summary>
/// Шипастий шар на мотузці, що крутиться
/// </summary>
public class SpikedBall : MonoBehaviour
{
    /// <summary>
    /// Типи шипастого шару
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Повний (360) 
        /// </summary>
        full,

        /// <summary>
        /// Половина (180)
        /// </summary>
        half
    }

    public Type type;

    /// <summary>
    /// Шар
    /// </summary>
    public Transform ball;

    /// <summary>
    /// Ланцюг
    /// </summary>
    public GameObject chain;

    /// <summary>
    /// Швидкість крутіння
    /// </summary>
    public float speed = 3f;

    /// <summary>
    /// Made with new rather than taken from the scene, and used only for its distance, direction
    /// and drawing helpers.
    /// </summary>
    private PathMovement pathMovement = new PathMovement();

    private void Start()
    {
        pathMovement.DrawPath(chain, pathMovement.GetLenght(transform.position, ball.transform.position), transform, pathMovement.GetDirection(transform, ball));
    }

    private void FixedUpdate()
    {
        if (NetworkManager.Instance && PhotonNetwork.IsMasterClient || 
            !NetworkManager.Instance)
        {
            if (NetworkManager.Instance && NetworkManager.Instance.pause)
                return;
            
            if (type == Type.full)
                transform.Rotate(0f, 0f, speed);
            else if (type == Type.half)
            {
                // rotation.z is a quaternion component, so ±0.5 means about ±60 degrees; past that
                // the spin reverses, making the half ball swing back and forth.
                if (transform.rotation.z <= -0.5f | transform.rotation.z >= 0.5f)
                    speed = -speed;

                transform.Rotate(0f, 0f, speed);
            }
        }
    }
}
