using Photon.Pun;
using UnityEngine;

/// <summary>
/// Платформа, що падає
/// </summary>
public class FallingPlatform : MonoBehaviour
{
    /// <summary>
    /// Set in Start; an RPC on it needs a PhotonView on the same object.
    /// </summary>
    private PhotonView photonView;

    /// <summary>
    /// Апарат станів платформи
    /// </summary>
    private enum state
    {
        /// <summary>
        /// Парення
        /// </summary>
        levitation,

        /// <summary>
        /// Падіння
        /// </summary>
        fall,

        /// <summary>
        /// Повернення
        /// </summary>
        climb
    }

    /// <summary>
    /// Змінна поточного стану
    /// </summary>
    [SerializeField]
    private state currentState;
    
    /// <summary>
    /// Таймер для падіння
    /// </summary>
    private float timeToFall = 1.5f;
    
    /// <summary>
    /// Таймер для сходження
    /// </summary>
    private float timeToClimb = 3.0f;

    /// <summary>
    /// Змінна напрямку
    /// </summary>
    private int direction;
    
    /// <summary>
    /// Змінна прискорення
    /// </summary>
    private float acceleration = 0.1f;
    
    /// <summary>
    /// Змінна для позиції верху платфоми
    /// </summary>
    private Vector2 upPosition;
    
    /// <summary>
    /// Змінна для позиції низу платфоми
    /// </summary>
    private Vector2 downPosition;
    
    /// <summary>
    /// Анімація платформи
    /// </summary>
    private Animator animator;

    /// <summary>
    /// Звук платформи
    /// </summary>
    private AudioSource audioSource;

    /// <summary>
    /// Колайдер платформи
    /// </summary>
    private BoxCollider2D boxCollider2D;
    
    /// <summary>
    /// Система частинок платформи
    /// </summary>
    private ParticleSystem particleSystem;

    /// <summary>
    /// Components are looked up in Start, which Unity runs after Awake, so nothing in Awake may use
    /// them.
    /// </summary>
    private void Start()
    {
        photonView = GetComponent<PhotonView>();

        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        boxCollider2D = GetComponent<BoxCollider2D>();
        particleSystem = GetComponentInChildren<ParticleSystem>();
    }

    /// <summary>
    /// Positions are fixed from where the platform stands when it wakes, so it hovers 0.33 units
    /// above and below its placed height; moving the object later does not move the band.
    /// </summary>
    private void Awake()
    {
        upPosition = new Vector2(transform.position.x, transform.position.y + 0.33f);
        downPosition = new Vector2(transform.position.x, transform.position.y - 0.33f);

        currentState = state.levitation;
        direction = -1;
    }
    
    private void FixedUpdate()
    {
        // Якщо код виконується на майстер-клієнті, або в одиночній грі
        if (!NetworkManager.Instance || NetworkManager.Instance && PhotonNetwork.IsMasterClient)
        {
            // Якщо виникає пауза
            if (NetworkManager.Instance && NetworkManager.Instance.pause)
                return;
            
            // Перевірка на поточний стан платфоми
            switch (currentState)
            {
                case state.levitation:
                {
                    // Рух від верхньої до нижньої позиції
                    topDownMovement(0.33f);
                }break;
      
                // Fall runs in two phases: while timeToFall is not negative the platform shakes in
                // the hover band at 1.33 instead of 0.33, then it drops with speed growing by 10%
                // per step (0.1, 0.11, 0.121...).
                case state.fall:
                {
                    // Якщо таймер запущено
                    if (timeToFall >= 0f)
                    {
                        // Рух від верхньої до нижньої позиції зі швидкістю 1.33 ( тобто * 4, це для того щоб плавно почати падіння)
                        topDownMovement(1.33f);
                        // Відлік таймера
                        timeToFall -= Time.deltaTime;
                    }
                    // Якщо таймер не запущено
                    else
                    {
                        // Запуск анімації уламків
                        animator.SetTrigger("Contact");
                        // Зупинка системи частинок
                        particleSystem.Stop();
                        // Напрямок = вниз
                        direction = -1;
                        // Рух від верхньої до нижньої позиції з розгоном
                        topDownMovement(acceleration);
                        // Розгін
                        acceleration += acceleration / 10f;
                    }
                }break;

                // After timeToClimb runs out the platform rises from below the screen with speed
                // growing 2% per step, a slower ramp than the fall, until it reaches downPosition.
                case state.climb:
                {
                    // Якщо таймер запущено
                    if (timeToClimb >= 0f)
                    {
                        // Відлік таймера
                        timeToClimb -= Time.deltaTime;
                    }
                    // Якщо таймер не запущено
                    else
                    {
                        // Запуск системи частинок
                        particleSystem.Play();
                        // Напрямок = вгору
                        direction = 1;
                        // Рух від нижньої до верхньої позиції з розгоном
                        topDownMovement(acceleration);
                        // Розгін
                        acceleration += acceleration / 50f;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Функція руху від верхньої до нижньої позиції
    /// </summary>
    /// <param name="speed">Швидкість руху</param>
    private void topDownMovement(float speed)
    {
        // Рух
        transform.position = new Vector2(transform.position.x, transform.position.y + speed * direction * Time.deltaTime);
        
        // Якщо поточний стан = левітація або падіння із запущеним таймером - і платформа досягає верхньої або нижньої позиції
        if ((currentState == state.levitation || currentState == state.fall && timeToFall >= 0f) && 
            (transform.position.y >= upPosition.y || transform.position.y <= downPosition.y))
        {
            // Зміна напрямку на протилежний
            direction = -direction;
        }

        // Якщо поточний стан == падіння і платформа досягає точки в кінці екрана
        if (currentState == state.fall && transform.position.y <= -30.0f)
        {
            // Нове значення поточного стану = сходження
            currentState = state.climb;
            // Вимкнення колайдера
            boxCollider2D.enabled = false;
            // Скидання прискорення
            acceleration = 0.1f;
        }
        
        // Якщо поточний стан == сходження і платформа досягає нижньої позиції
        if (currentState == state.climb && transform.position.y >= downPosition.y)
        {
            // Нове значення поточного стану = парення
            currentState = state.levitation;
            // Увімкнення колайдера
            boxCollider2D.enabled = true;
            // Скидання прискорення
            acceleration = 0.1f;
            // Скидання таймера
            timeToFall = 1.0f;
            // Both timers reset to 1.0, not to their starting 1.5 and 3.0, so only the first cycle
            // uses the longer delays.
            timeToClimb = 1.0f;
        }
    }

    /// <summary>
    /// Коли платформа взаємодіє з колайдером
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Якщо колайдер з платформи торкнувся гравця і стан платформи = левітація
        if (collision.gameObject.CompareTag("Player") && currentState == state.levitation)
        {
            // Отримуємо компонент PlayerController
            PlayerController player = collision.gameObject.GetComponent<PlayerController>();

            // Якщо компонент PlayerController присутній
            if (player)
            {
                // Only the local player's own collision starts the fall; in a match a client that
                // is not the host asks the host by RPC, since only the host runs FixedUpdate for
                // this platform.
                if (!player.photonView || (player.photonView && player.photonView.IsMine))
                {
                    // Зміна стану = падіння
                    currentState = state.fall;
                    if (NetworkManager.Instance)
                    {
                        if (!PhotonNetwork.IsMasterClient)
                        {
                            photonView.RPC("OnPlayerState", RpcTarget.MasterClient);
                        }
                    }

                }
            }

        }
    }

    /// <summary>
    /// Runs on the host when a client reports a touch; it does not check the current state, so a
    /// late call can put a climbing platform straight back into fall.
    /// </summary>
    [PunRPC]
    public void OnPlayerState()
    {
        currentState = state.fall;
    }

    private void audioSourcePlay()
    {
        audioSource.PlayOneShot(audioSource.clip);
    }
}
