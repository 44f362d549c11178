using Photon.Pun;
using System.Collections;
using UnityEngine;

/// <summary>
/// Рухомі об'єкти, що рухаються по траєкторіям
/// </summary>
public class MovingObjects : MonoBehaviour
{
    /// <summary>
    /// Типи рухомих об'єктів
    /// </summary>
    public enum movingObjectType
    {
        /// <summary>
        /// Коричнева платформа
        /// </summary>
        brownPlatform,

        /// <summary>
        /// Сіра платформа
        /// </summary>
        greyPlatform,

        /// <summary>
        /// Кам'яна голова
        /// </summary>
        rockHead,

        /// <summary>
        /// Пила
        /// </summary>
        saw,

        /// <summary>
        /// Голова з шипами
        /// </summary>
        spikedHead
    }

    public movingObjectType _movingObjectType;

    [HideInInspector] public PhotonView photonView;

    /// <summary>
    /// Траєкторія рухомого об'єкта
    /// </summary>
    [HideInInspector] public PathMovement pathMovement;
    
    /// <summary>
    /// Анімація рухомого об'єкта
    /// </summary>
    [HideInInspector] private Animator animator;

    private AudioSource audioSource;

    /// <summary>
    /// Спрайт для зображення траєкторії
    /// </summary>
    public GameObject pathSprite;
    /// <summary>
    /// Колайдер рухомого об'єкта
    /// </summary>
    [HideInInspector] public BoxCollider2D boxCollider2D;

    private void Start()
    {
        photonView = GetComponent<PhotonView>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        boxCollider2D = GetComponent<BoxCollider2D>();

        // Only the host or a solo game finds the path itself; other clients wait until OnSpawn
        // supplies it by view ID.
        if (NetworkManager.Instance && PhotonNetwork.IsMasterClient || !NetworkManager.Instance)
        {
            pathMovement = GetComponentInParent<PathMovement>();
            if (pathMovement && NetworkManager.Instance)
            {
                photonView.RPC("OnSpawn", RpcTarget.OthersBuffered, pathMovement.GetComponent<PhotonView>().ViewID);
            }

            // Якщо рухомий об'єкт - це голова з шипами - знаходження напрямку до точки
            // Встановлення розміру колайдера і його зсіву у потрібному напрямку
            // В залежності від напрямку встановлення розміру колайдера
            if (_movingObjectType == movingObjectType.spikedHead)
            {
                // The spiked head's trigger covers its first path segment, so a player anywhere
                // along it is seen; for example a 4-unit segment to the right gives size 4 by
                // 2.125 and offset 2 to the right.
                Vector2 direction = pathMovement.GetDirection(pathMovement.pathElements[0], pathMovement.pathElements[1]);
                float x = 0f, y = 0f;
                
                if (direction == Vector2Int.left || direction == Vector2Int.right)
                {
                    x = pathMovement.GetLenght(pathMovement.pathElements[0].position, pathMovement.pathElements[1].position);
                    y = 2.125f;
                    boxCollider2D.offset = new Vector2(x * direction.x / 2, 0f);

                } else if (direction == Vector2Int.up || direction == Vector2Int.down)
                {
                    x = 2.125f;
                    y = pathMovement.GetLenght(pathMovement.pathElements[0].position, pathMovement.pathElements[1].position);
                    boxCollider2D.offset = new Vector2(0f, y*direction.y / 2);
                }
                
                boxCollider2D.size = new Vector2(x, y);
            }
        }
        else
        {
            StartCoroutine(WaitObserve());
        }
    }

    /// <summary>
    /// Matches the path by PhotonView ID because object references cannot be sent over the network.
    /// </summary>
    [PunRPC]
    public void OnSpawn(int viewId)
    {
        PathMovement[] path = FindObjectsOfType<PathMovement>();

        foreach (PathMovement pathMov  in path)
        {
            if (pathMov.GetComponent<PhotonView>().ViewID == viewId)
            {
                pathMovement = pathMov;
                break;
            }
        }
    }

    /// <summary>
    /// Runs on clients that are not the host; it parents the object to the path and then builds the
    /// same spiked head trigger as the host.
    /// </summary>
    private IEnumerator WaitObserve()
    {
        while (!pathMovement)
        {
            yield return null;
        }
        
        transform.parent = pathMovement.transform;
        pathMovement._movingObject = gameObject;
        
        if (_movingObjectType == movingObjectType.spikedHead)
        {
            Vector2 direction = pathMovement.GetDirection(pathMovement.pathElements[0], pathMovement.pathElements[1]);
            float x = 0f, y = 0f;
                
            if (direction == Vector2Int.left || direction == Vector2Int.right)
            {
                x = pathMovement.GetLenght(pathMovement.pathElements[0].position, pathMovement.pathElements[1].position);
                y = 2.125f;
                boxCollider2D.offset = new Vector2(x * direction.x / 2, 0f);

            } else if (direction == Vector2Int.up || direction == Vector2Int.down)
            {
                x = 2.125f;
                y = pathMovement.GetLenght(pathMovement.pathElements[0].position, pathMovement.pathElements[1].position);
                boxCollider2D.offset = new Vector2(0f, y*direction.y / 2);
            }
                
            boxCollider2D.size = new Vector2(x, y);
        }
    }

    private void Update()
    {
        if (NetworkManager.Instance && NetworkManager.Instance.pause)
        {
            if (animator.enabled)
                animator.enabled = false;
            
            return;
        }

        // Only in a match is the animator turned back on; in solo play the pause check never runs.
        if (NetworkManager.Instance && !NetworkManager.Instance.pause)
        {
            if (!animator.enabled)
                animator.enabled = true;
        }
    }

    /// <summary>
    /// Коли рухомий об'єкт взаємодіє з колайдером (enter)
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Якщо колайдер = гравець - і об'єкт = рухома платформа
        if (collision.gameObject.CompareTag("Player") && _movingObjectType == movingObjectType.brownPlatform)
        {
            PlayerController player = collision.gameObject.GetComponent<PlayerController>();
            // Only the owner's own player reports presence, so each touch is counted once across
            // the match.
            if (!player.photonView || (player.photonView && player.photonView.IsMine))
            {
                // Встановлюємо в траєкторії активне значення playerPresent - гравець знаходиться на платформі 
                pathMovement.playerPresent = true;
                if (NetworkManager.Instance)
                {
                    if (!PhotonNetwork.IsMasterClient)
                    {
                        photonView.RPC("OnPlayerPresent", RpcTarget.MasterClient, true);
                    }
                }
            }
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        // Якщо колайдер = гравець - і об'єкт = рухома платформа
        if (collision.gameObject.tag == "Player" && _movingObjectType == movingObjectType.brownPlatform)
        {
            PlayerController player = collision.gameObject.GetComponent<PlayerController>();
            if (!player.photonView || (player.photonView && player.photonView.IsMine))
            {
                // Встановлюємо в траєкторії неактивне значення playerPresent - гравець не знаходиться на платформі 
                pathMovement.playerPresent = false;
                if (NetworkManager.Instance)
                {
                    if (!PhotonNetwork.IsMasterClient)
                    {
                        photonView.RPC("OnPlayerPresent", RpcTarget.MasterClient, false);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Коли рухомий об'єкт взаємодіє з колайдером (enter)
    /// </summary>
    /// <param name="collider"></param>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Якщо наявнясть траєкторії, об'єкт = голова з шипами і колайдер = player
        // Встановлюємо в траєкторії активне значення playerPresent - гравець у зоні дії голови 
        if (pathMovement && _movingObjectType == movingObjectType.spikedHead && collider.CompareTag("Player"))
        {
            
            PlayerController player = collider.GetComponent<PlayerController>();
            // Only entering the zone sets presence; it is cleared by the path when the head
            // returns to its first point.
            if (!player.photonView || (player.photonView && player.photonView.IsMine))
            {
                pathMovement.playerPresent = true;
                if (NetworkManager.Instance)
                {
                    if (!PhotonNetwork.IsMasterClient)
                    {
                        photonView.RPC("OnPlayerPresent", RpcTarget.MasterClient, true);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Runs on the host so the path state it drives matches what clients report.
    /// </summary>
    [PunRPC]
    public void OnPlayerPresent(bool action)
    {
        pathMovement.playerPresent = action;
    }
    // Функція для спрацювання анімацій під час руху рухомої платформи
    /// <summary>
    /// Запуск анімації для сірої платфомри в моменти руху і зупинки
    /// </summary>
    /// <param name="moving"></param>
    public void PlatformMoving(bool moving)
    {
        if (animator)
        {
            animator.SetBool("moving", moving);
        }
    }
    /// <summary>
    /// Відтворення звуку платформи
    /// </summary>
    public void PlatformAction()
    {
        if (audioSource)
        {
            audioSource.PlayOneShot(audioSource.clip);
        }
    }

    /// <summary>
    /// Запуск анімації для голови з шипами під час удару об стіну
    /// </summary>
    /// <param name="direction"></param>
    public void HeadHit(Vector2 direction)
    {
        if (animator)
        {
            if (direction == Vector2Int.left)
            {
                animator.SetTrigger("leftHit");
            }
            else if (direction == Vector2Int.up)
            {
                animator.SetTrigger("topHit");
            }
            else if (direction == Vector2Int.right)
            {
                animator.SetTrigger("rightHit");
            }
            else if (direction == Vector2Int.down)
            {
                animator.SetTrigger("bottomHit");
            }
        }
    }

    /// <summary>
    /// Анімація тряски камери під час удару головою об стіну
    /// </summary>
    public void HeadAction()
    {
        CameraShake.Shake(0.5f, 0.1f);
        if (audioSource)
        {
            audioSource.PlayOneShot(audioSource.clip);
        }
    }
}
