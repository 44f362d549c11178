using System.Collections;
using UnityEngine;

/// <summary>
/// Успішка, що чередуватися між ввімкненням і вимкненням
/// </summary>
public class Fan : MonoBehaviour
{
    /// <summary>
    /// Режим успішки
    /// </summary>
    public enum FanMode
    {
        /// <summary>
        /// Стояча
        /// </summary>
        vertical,

        /// <summary>
        /// Лежача
        /// </summary>
        horizontal
    }

    private FanMode mode;
    
    /// <summary>
    /// Запуск з початком у ввімкненому стані
    /// </summary>
    public bool activeWithStart;
    
    /// <summary>
    /// Змінна активного стану
    /// </summary>
    private bool active;

    /// <summary>
    /// Анімація успішки
    /// </summary>
    private Animator animator;

    /// <summary>
    /// Система частинок успішки
    /// </summary>
    private ParticleSystem ps;

    /// <summary>
    /// Колайдер успішки
    /// </summary>
    private BoxCollider2D collider2d;
    
    /// <summary>
    /// Час під'єднання анімації
    /// </summary>
    public float timeActive = 4.0f;
    
    /// <summary>
    /// Час відключення анімації
    /// </summary>
    public float timeCooldown = 4.0f;

    /// <summary>
    /// Швидкість вітру, що вилітає з успішки
    /// </summary>
    public float fanSpeed = 1.8f;

    /// <summary>
    /// Created with new rather than taken from the scene, and used here only for its distance
    /// helper.
    /// </summary>
    private PathMovement pathMovement = new PathMovement();
    private Ray2D ray2D;
    private Vector2Int direction;
    private BoxCollider2D boxCollider2D;
    private AudioSource audioSource;
    
    
    private void Start()
    {
        animator = GetComponent<Animator>();
        collider2d = GetComponent<BoxCollider2D>();
        ps = GetComponentInChildren<ParticleSystem>();
        audioSource = GetComponent<AudioSource>();
        boxCollider2D = GetComponent<BoxCollider2D>();

        // The two coroutines call each other, so the fan keeps alternating for as long as the
        // object lives.
        active = activeWithStart;
        if (activeWithStart)
            StartCoroutine(Active());
        else
            StartCoroutine(Cooldown());

        // Direction is set only for a rotation of exactly 0, 90, 180 or 270 degrees; any other
        // angle leaves it zero and the mode vertical.
        if (transform.eulerAngles.z == 0f)
        {
            direction = Vector2Int.up;
            mode = FanMode.vertical;
        }
            
        else if (transform.eulerAngles.z == 90.0f)
        {
            direction = Vector2Int.left;
            mode = FanMode.horizontal;
        }
        else if (transform.eulerAngles.z == 270.0f)
        {
            direction = Vector2Int.right;
            mode = FanMode.horizontal;
        }
        else if (transform.eulerAngles.z == 180f)
        {
            direction = Vector2Int.down;
            mode = FanMode.vertical;
        }
            
        ray2D = new Ray2D(transform.position, direction);
    }

    private void Update()
    {
        // The ray only sees the Ground layer; if it hits nothing, point is the zero vector and the
        // trigger length is the distance to the world origin.
        RaycastHit2D distance = Physics2D.Raycast(transform.position, ray2D.direction, Mathf.Infinity, LayerMask.GetMask("Ground"));
        // Keeps the trigger reaching from the fan to the first ground in front of it, for example
        // a wall 3 units away gives a height of 3 and an offset of 1.5, centring the box over the
        // gap.
        boxCollider2D.size = new Vector2(1.44f, pathMovement.GetLenght(transform.position, distance.point));
        boxCollider2D.offset = new Vector2(0.03f, pathMovement.GetLenght(transform.position, distance.point) / 2);
    }

    /// <summary>
    /// Коли успішка взаємодіє з колайдером
    /// </summary>
    /// <param name="collision"></param>
    private void OnTriggerStay2D(Collider2D collision)
    {
        // Якщо виникає пауза
        if (NetworkManager.Instance && NetworkManager.Instance.pause)
            return;
        
        // Якщо колайдер = гравець
        if (collision.gameObject.tag == "Player")
        {
            // Якщо режим успішки активний - застосувати силу для колайдера вгору 
            if (active)
                ApplyForce(collision.GetComponent<PlayerController>());
                
            // Якщо режим успішки неактивний - зробити так щоб сила для колайдера не застосовувалася
            else
                CancelForce(collision.GetComponent<PlayerController>());
        }
    }
    
    /// <summary>
    /// Clears the player's fan flag when they leave, or it would stay set from the last active
    /// frame.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collision)
    {
        // Якщо колайдер = гравець - зробити так щоб сила для колайдера не застосовувалася
        if (collision.gameObject.tag == "Player")
            CancelForce(collision.GetComponent<PlayerController>());
    }

    /// <summary>
    /// Застосування сили для колайдера
    /// </summary>
    /// <param name="player">Компонент PlayerController</param>
    private void ApplyForce(PlayerController player)
    {
        switch (mode)
        {
            case FanMode.vertical:
            {
                player.inFanV = true;

                // The push follows the direction found from the fan's angle in Start.
                if (direction == Vector2Int.down)
                    player.rigidbody2d.AddForceAtPosition(Vector2.down * fanSpeed * 10.0f, transform.forward, ForceMode2D.Impulse);
                else
                    player.rigidbody2d.AddForceAtPosition(Vector2.up * fanSpeed * 10.0f, transform.forward, ForceMode2D.Impulse);
            } break;
            
            case FanMode.horizontal:
            {
                player.inFanH = true;

                // The horizontal push is a continuous force ten times larger than the vertical
                // impulse factor, applied every physics step the player stays inside.
                if (direction == Vector2Int.right)
                    player.rigidbody2d.AddForceAtPosition(Vector2.right * fanSpeed * 100f, transform.forward);
                else
                    player.rigidbody2d.AddForceAtPosition(Vector2.left * fanSpeed * 100f, transform.forward);
            }break;
        }
    }

    /// <summary>
    /// Якщо режим успішки вимкнений застосувати силу для колайдера на 0
    /// </summary>
    /// <param name="player"></param>
    private void CancelForce(PlayerController player)
    {
        switch (mode)
        {
            case FanMode.vertical:
            {
                player.inFanV = false;
            } break;
            
            case FanMode.horizontal:
            {
                player.inFanH = false;
            }break;
        }

    }

    /// <summary>
    /// Під'єднання успішки
    /// </summary>
    /// <returns></returns>
    private IEnumerator Active()
    {
        // Запуск анімації "Вкл."
        animator.Play("On");
        
        // Запуск системи частинок
        ps.Play();

        // Очікування часу під'єднання
        yield return new WaitForSeconds(timeActive);

        // Активний режим - виключено
        active = false;

        // Запуск відключення успішки
        StartCoroutine(Cooldown());
    }
    
    /// <summary>
    /// Відключення успішки
    /// </summary>
    /// <returns></returns>
    private IEnumerator Cooldown()
    {
        // Запуск анімації "Викл."
        animator.Play("Off");

        // Зупинка системи частинок
        ps.Stop();

        // Очікування часу відключення
        yield return new WaitForSeconds(timeCooldown);

        // Активний режим - включено
        active = true;

        // Запуск під'єднання успішки
        StartCoroutine(Active());
    }

    private void audioSourcePlay()
    {
        audioSource.PlayOneShot(audioSource.clip);
    }
}
