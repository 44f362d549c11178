/*
 * Moves one spawned trap along a chain of points taken from this object's children, and can lay
 * sprite markers along that chain. Start builds the point array; on the master client or offline
 * it spawns the trap and snaps it to the first point, while other clients wait in WaitInstatiate
 * until MovingObjects hands over the instance. After that, only the master or offline game drives
 * the motion in FixedUpdate. It reads playerPresent, which MovingObjects sets from collisions and
 * RPCs, and calls back into MovingObjects for animation and hit effects. current is the index of
 * the last point reached, and current + direction is the index of the point being approached.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Скрипт для руху об'єктів по траєкторіям
/// </summary>
public class PathMovement : MonoBehaviour
{
    private PhotonView photonView;
    /// <summary>
    /// linear walks to the last point and back again; loop goes from the last point straight on to
    /// the first.
    /// </summary>
    private enum pathTypes
    {
        /// <summary>
        /// Лінійний тип
        /// </summary>
        linear,

        /// <summary>
        /// Циклічний тип
        /// </summary>
        loop
    }

    /// <summary>
    /// Brown platforms ignore this and follow their own forward-and-back rule.
    /// </summary>
    [SerializeField] private pathTypes pathType;

    [HideInInspector]
    public Transform[] pathElements;
    /// <summary>
    /// Показувати траєкторію
    /// </summary>
    [SerializeField] private bool displayPath;
    /// <summary>
    /// Рухомий об'єкт
    /// </summary>
    public GameObject movingObject;

    /// <summary>
    /// The live trap instance, set here on the master or offline and by MovingObjects on other
    /// clients; its assignment is what ends WaitInstatiate.
    /// </summary>
    [HideInInspector]
    public GameObject _movingObject;

    /// <summary>
    /// Прискорення платфоми
    /// </summary>
    [Range(0f, 25f)] [SerializeField] private float acceleration = 5f;
    /// <summary>
    /// Швидкість(м/c)
    /// </summary>
    [Range(1f, 10f)] [SerializeField] private float speed = 1f;
    
    /// <summary>
    /// Напрямок
    /// </summary>
    public int direction = 1;
    /// <summary>
    /// Поточна точка траєкторії
    /// </summary>
    public int current;

    /// <summary>
    /// Copy of the inspector speed, kept because speed itself is raised by acceleration and set to
    /// 10 for spiked heads at run time, and must be restored.
    /// </summary>
    private float _speed;

    /// <summary>
    /// Затримка
    /// </summary>
    [Range(1f, 3f)] [SerializeField] private float stagnationTime = 1f;
    /// <summary>
    /// Активація затримки
    /// </summary>
    [SerializeField] private bool stagnationEnable;

    /// <summary>
    /// Copy of the inspector delay, since stagnationTime counts down at each point and is refilled
    /// from this value.
    /// </summary>
    private float _stagnationTime;

    /// <summary>
    /// Список спрайтів шляху
    /// </summary>
    private List<Transform> points = new List<Transform>();

    /// <summary>
    /// Активація колайдера платформи
    /// </summary>
    public bool playerPresent;

    /// <summary>
    /// Напрямок вектора до точки
    /// </summary>
    [HideInInspector]
    public Vector2 toPointDirection;

    /// <summary>
    /// Limits HeadHit to one call per arrival: it is set when the hit plays and cleared only once
    /// the stay at the point ends.
    /// </summary>
    [HideInInspector]
    public bool hit;

    [HideInInspector]
    public bool inMotion;

    /// <summary>
    /// Also serves as the ready flag, because FixedUpdate does nothing until this is cached.
    /// </summary>
    private MovingObjects movingObjects;
    private AudioSource audioSource;

    private void Start()
    {
        photonView = GetComponent<PhotonView>();

        // Заповнення масиву траєкторії
        pathElements = new Transform[transform.childCount];
        // The array is filled before the trap is spawned as a child, so the trap is never one of
        // the points.
        for (int i = 0; i < pathElements.Length; i++)
        {
            pathElements[i] = transform.GetChild(i);
        }

            if (NetworkManager.Instance && PhotonNetwork.IsMasterClient || !NetworkManager.Instance)
            {// Створення рухомого об'єкта на траєкторії
                if (NetworkManager.Instance)
                {// перевірка чи в матчі, якщо так - створення об'єкта сцени через мережу
                    // Photon spawns the prefab by name from the Traps resource folder, so the
                    // prefab must sit there under the same name as movingObject.
                    _movingObject = PhotonNetwork.InstantiateSceneObject("Traps/" + movingObject.name, transform.position, Quaternion.identity);
                    _movingObject.transform.parent = transform;
                }
                else
                {
                    _movingObject = Instantiate(movingObject, transform);
                }

                // The sprite comes from the just-spawned trap's MovingObjects; one segment runs
                // from each point to the next, plus a closing segment for loops.
                if (displayPath)// Якщо увімкнено візуалізацію траєкторії, заповнюємо її
                {
                    for (int i = 0; i < pathElements.Length - 1; i++)
                    {// малюємо шлях від поточної точки до наступної
                        DrawPath(GetComponentInChildren<MovingObjects>().pathSprite, GetLenght(pathElements[i].position, pathElements[i + 1].position), pathElements[i], 
                                    GetDirection(pathElements[i], pathElements[i+1]));
                    }
                    // замикаємо шлях від останньої точки до першої
                    if (pathType == pathTypes.loop)
                    {
                        DrawPath(GetComponentInChildren<MovingObjects>().pathSprite, GetLenght(pathElements[pathElements.Length - 1].position, pathElements[0].position), 
                            pathElements[pathElements.Length - 1], GetDirection(pathElements[pathElements.Length - 1], pathElements[0]));
                    }
                }
                movingObjects = _movingObject.GetComponent<MovingObjects>();
                audioSource = _movingObject.GetComponent<AudioSource>();
                // Motion starts from point 0, which matches the starting value of current.
                _movingObject.transform.position = pathElements[0].position; // встановлення об'єкта в першу точку траєкторії
                _speed = speed; // збереження початкової швидкості
                _stagnationTime = stagnationTime;
            }
            else
            {
                StartCoroutine(WaitInstatiate());
            }
    }

    /// <summary>
    /// Polls once per frame with no time limit, then repeats the master's path drawing and caching,
    /// but does not move the trap.
    /// </summary>
    private IEnumerator WaitInstatiate()
     {
         // Очікуємо синхронізації та початку руху пастки
         while (!_movingObject)
         {
             yield return null;
         }
        
         if (displayPath) // Запуск малювання траєкторії руху пастки
         {
             for (int i = 0; i < pathElements.Length - 1; i++)
             {
                 DrawPath(GetComponentInChildren<MovingObjects>().pathSprite, GetLenght(pathElements[i].position, pathElements[i + 1].position), pathElements[i],
                     GetDirection(pathElements[i], pathElements[i+1]));
             }

             if (pathType == pathTypes.loop)
             {
                 DrawPath(GetComponentInChildren<MovingObjects>().pathSprite, GetLenght(pathElements[pathElements.Length - 1].position, pathElements[0].position), 
                     pathElements[pathElements.Length - 1], GetDirection(pathElements[pathElements.Length - 1], pathElements[0]));
             }
         }

         movingObjects = _movingObject.GetComponent<MovingObjects>();
         audioSource = _movingObject.GetComponent<AudioSource>();
         _speed = speed;
         _stagnationTime = stagnationTime;
     }

    private void FixedUpdate()
    {
        if (movingObjects)
        {
            // Clients skip motion entirely; positions are computed only on the master or offline.
            if (NetworkManager.Instance && PhotonNetwork.IsMasterClient ||
                !NetworkManager.Instance)
            {
                if (NetworkManager.Instance && NetworkManager.Instance.pause)
                    return;
                
                // Запуск руху по траєкторіям
                if (movingObjects._movingObjectType == MovingObjects.movingObjectType.brownPlatform) // Якщо пастка = коричнева платформа
                {
                    // Vector3 == in Unity is an approximate comparison, and MoveTowards lands
                    // exactly on its target, so arriving at a point is detected.
                    if (_movingObject.transform.position == pathElements[0].position | _movingObject.transform.position == pathElements[pathElements.Length - 1].position)
                        // Якщо платформа у першій або останній точці шляху
                    {
                        inMotion = false;
                    }
                    else
                    {
                        inMotion = true;
                    }
                    if (playerPresent) // Якщо гравець на платформі
                    {// Платформа рухається вперед по шляху до кінцевої точки
                        // current advances only up to index Length - 2, so with direction 1 the
                        // target stays within range. For example, with 3 points the platform
                        // reaches point 1, current becomes 1, then it heads for point 2 and stays
                        // there, since 1 is not below 1.
                        if (_movingObject.transform.position == pathElements[current + direction].position &
                            current < pathElements.Length -2)
                            current += direction;
                        // Each step is speed / 100 per physics step and is not scaled by time, so
                        // a speed of 1 moves 0.01 units per step.
                        _movingObject.transform.position = Vector2.MoveTowards(_movingObject.transform.position, pathElements[current + direction].position,
                            speed / 100);
                    }
                    else
                    {// Інакше платформа повертається назад до першої точки
                        // When the player leaves, the platform walks back one point at a time
                        // until current reaches 0, then rests on point 0.
                        if (_movingObject.transform.position == pathElements[current].position && current > 0)
                            current--;

                        _movingObject.transform.position = Vector2.MoveTowards(_movingObject.transform.position, pathElements[current].position,
                            speed / 100);
                    }

                    movingObjects.PlatformMoving(inMotion); // Запуск анімації платформи в рух по шляху
                    
                }
                else
                {
                    // В залежності від типу шляху вибір напрямку руху між точками
                    if (pathType == pathTypes.linear)
                    {
                        // Flips direction at either end so current + direction stays in range,
                        // which gives back-and-forth motion.
                        if (current == pathElements.Length - 1)
                        {
                            direction = -1;
                        }
                        else if (current == 0)
                        {
                            direction = 1;
                        }
                    }
                    else if (pathType == pathTypes.loop)
                    {
                        if (current == pathElements.Length - 1)
                        {
                            // With direction 1, setting current to -1 makes the next target index
                            // 0, so the trap travels from the last point back to the first and
                            // then counts up again.
                            current = -1;
                        }
                    }

                    // A spiked head stays idle until the trigger in MovingObjects sets
                    // playerPresent.
                    if (movingObjects._movingObjectType == MovingObjects.movingObjectType.spikedHead & playerPresent == false)
                    {
                        return;
                    }

                    if (_movingObject.transform.position == pathElements[current + direction].position)
                    {// Якщо об'єкт досяг наступної точки
                        if (inMotion)
                            inMotion = false;

                        // & binds tighter than |, so this reads: not yet hit, and either a rock
                        // head, or a spiked head whose reached point is not point 0.
                        // toPointDirection holds the last step's direction, and HeadHit only
                        // matches exact axis vectors, so only straight horizontal or vertical
                        // segments play a hit animation.
                        if (!hit & (
                            movingObjects._movingObjectType == MovingObjects.movingObjectType.rockHead |
                            movingObjects._movingObjectType == MovingObjects.movingObjectType.spikedHead &
                            current + direction != 0))
                        {
                            movingObjects.HeadHit(toPointDirection);
                            hit = true;
                        }

                        // While the delay runs, current is not advanced and the trap stays on the
                        // point.
                        if (stagnationEnable && stagnationTime > 0f)
                        {
                            stagnationTime -= Time.deltaTime; // Невелика затримка в точці
                        }
                        else
                        {
                            if (stagnationEnable)
                                stagnationTime = _stagnationTime;

                            if (hit)
                                hit = false;

                            if (movingObjects._movingObjectType == MovingObjects.movingObjectType.spikedHead)
                            {
                                // A spiked head that has struck at point 1 returns at a fixed
                                // speed of 10. Back on point 0 it gets its base speed again and
                                // clears playerPresent, so it waits for the next trigger.
                                if (_movingObject.transform.position == pathElements[1].position)
                                {
                                    speed = 10;
                                }
                                else if (_movingObject.transform.position == pathElements[0].position)
                                {
                                    speed = _speed;
                                    if (playerPresent)
                                        playerPresent = false;
                                }
                            }
                            else if (movingObjects._movingObjectType == MovingObjects.movingObjectType.rockHead)
                            {
                                speed = _speed;
                            }


                            // Only here does the target move on; for loops this is the step that
                            // turns -1 into 0.
                            current += direction;
                        }

                    }
                    else
                    {// Рух об'єкта до наступної точки
                        if (!inMotion)
                            inMotion = true;

                        // Normalized direction to the target, which HeadHit reads once the point
                        // is reached.
                        toPointDirection = GetDirection(_movingObject.transform, pathElements[current + direction]);
                        _movingObject.transform.position = Vector2.MoveTowards(_movingObject.transform.position, pathElements[current + direction].position, speed / 100);
                        // Розгін для голів
                        if (movingObjects._movingObjectType == MovingObjects.movingObjectType.rockHead |
                            movingObjects._movingObjectType == MovingObjects.movingObjectType.spikedHead & current + direction == 1)
                        {
                            // Adds acceleration on every physics step while moving: with speed 1
                            // and acceleration 5 the steps are 0.01, 0.06, 0.11 units and so on.
                            // Rock heads accelerate on every leg, spiked heads only on the way out
                            // to point 1.
                            speed += acceleration;
                        }
                    }

                    // Brown platforms update their animation in the branch above; grey platforms
                    // are updated here, and other types not at all.
                    if (movingObjects._movingObjectType == MovingObjects.movingObjectType.greyPlatform)
                    {
                        movingObjects.PlatformMoving(inMotion);
                    }


                }
            }
        }
    }

    // Функція для отримання довжини траєкторії у векторах
    /// <summary>
    /// Отримуємо відстань між двома точками
    /// </summary>
    /// <param name="current">поточна точка</param>
    /// <param name="target">кінцева точка</param>
    /// <returns></returns>
    public float GetLenght(Vector2 current, Vector2 target)
    {
        // Straight-line distance; for (0,0) and (3,4) it gives 5.
        return Mathf.Sqrt(Mathf.Pow(current.x - target.x, 2) + Mathf.Pow(current.y - target.y, 2));
    }

    /// <summary>
    /// Отримуємо нормалізований напрямок від поточної точки до цільової
    /// </summary>
    /// <param name="current"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public Vector2 GetDirection(Transform current, Transform target)
    {
        // The Vector3 difference is converted to Vector2, so z is dropped before normalizing.
        Vector2 toPoint = target.position - current.position;
        float mag = toPoint.magnitude;
        return toPoint / mag;
    }

    /// <summary>
    /// Побудова шляху зі спрайтів
    /// </summary>
    /// <param name="pathSprite"></param>
    /// <param name="lenght"></param>
    /// <param name="current"></param>
    /// <param name="direction"></param>
    public void DrawPath(GameObject pathSprite, float lenght, Transform current, Vector2 direction)
    {
        // Places one sprite every 0.5 units from the start point, with both ends included: a
        // length of 2 gives sprites at 0, 0.5, 1, 1.5 and 2. Each sprite is parented to the start
        // point and kept in points.
        for (float i = 0; i <= lenght; i+=0.5f)
        {
            points.Add(Instantiate(pathSprite, new Vector2(current.position.x + i * direction.x, current.position.y + i * direction.y), Quaternion.identity, current).transform);
        }
    }
}
