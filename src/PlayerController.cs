/*
 * Drives a 2D platformer character. Each frame, Update refreshes the overlap and raycast probes
 * and places the nickname label. Outside the scene named "Menu" it then handles falling out of the
 * level, and, unless the character has been hit, updates animator flags, facing and airborne
 * jumps, while FixedUpdate applies wall gliding and horizontal movement. The probes write shared
 * fields such as grounded, walled and the platform boxes, which the jump, glide, drop-through and
 * collision-ignoring logic read, and surface collisions switch slip, stuck and moveSpeed. Start
 * must run first, because it caches the components every other method dereferences.
 */
using Photon.Pun;
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// Abstract: a concrete subclass must implement IgnoreCollision, which Update calls every frame
/// outside the menu, and the trigger handler.
/// </summary>
public abstract class PlayerController : MonoBehaviour
{
    #region Player Base Parameters
    /// <summary>
    /// These are filled by Start from the same GameObject; audioListener is not, so Move and
    /// OnDestroy only touch it when something else has set it.
    /// </summary>
    [HideInInspector] public SpriteRenderer sprite;
    [HideInInspector] public Animator animator;
    [HideInInspector] public PhotonView photonView;
    [HideInInspector] public Rigidbody2D rigidbody2d;
    [HideInInspector] public BoxCollider2D collider2d;
    [HideInInspector] public AudioSource audioSource;
    [HideInInspector] public AudioListener audioListener;

    // Characteristics
    [HideInInspector] public float moveSpeed = 1f;
    /// <summary>
    /// Scaled by 10 when used: a hit pushes sideways with 0.8 * 10 = 8 impulse, a jump sets
    /// vertical speed to 2.3 * 10 = 23, and a hit bounce to 2.3 * 5 = 11.5.
    /// </summary>
    [HideInInspector] public float hitForce = 0.8f;
    [HideInInspector] public float jumpForce = 2.3f;
    /// <summary>
    /// While wall gliding, Glide replaces the whole velocity with (0, -1.5), cancelling any
    /// sideways speed.
    /// </summary>
    [HideInInspector] public float glideSpeed = 1.5f;
    /// <summary>
    /// Counter of mid-air jumps left; reset to extraJumpsValue whenever grounded or walled, so with
    /// the default of 1 one double jump is allowed per airborne stretch.
    /// </summary>
    [HideInInspector] public int extraJumps;
    [HideInInspector] public int extraJumpsValue = 1;
    #endregion

    #region Player Movement Parameters
    // Movement Speeds
    [HideInInspector] public float basicSpeed = 1f;
    /// <summary>
    /// OnCollisionEnter/Stay copy these into moveSpeed on Sand or Swamp tags; swampSpeed is 0
    /// unless assigned, which makes horizontal movement stop in a swamp.
    /// </summary>
    [HideInInspector] public float sandSpeed = 0.33f;
    [HideInInspector] public float swampSpeed;
    /// <summary>
    /// AirMove clamps vertical velocity to +25 (skipped during a trampoline jump) and -35; a normal
    /// jump of 23 stays under the upward cap.
    /// </summary>
    private float velocityLimiterUp = 25f;
    private float velocityLimiterDown = 35f;
    #endregion

    #region Player Physics Check Parameters
    [Header("Raycast Check")]
    public Transform raycastCheck;

    /// <summary>
    /// Each pair of probe points casts an unbounded ray outward on the Ground layer; RaycastCheck
    /// uses the distances to detect being squeezed by a moving object.
    /// </summary>
    [Header("Raycast Left Check")]
    public Transform leftTopTransform;
    public Transform leftDownTransform;
    private RaycastHit2D leftTopHit;
    private RaycastHit2D leftDownHit;

    [Header("Raycast Top Check")]
    public Transform topLeftTransform;
    public Transform topRightTransform;
    private RaycastHit2D topLeftHit;
    private RaycastHit2D topRightHit;

    [Header("Raycast Right Check")]
    public Transform rightTopTransform;
    public Transform rightDownTransform;
    private RaycastHit2D rightTopHit;
    private RaycastHit2D rightDownHit;

    [Header("Raycast Down Check")]
    public Transform downLeftTransform;
    public Transform downRightTransform;
    private RaycastHit2D downLeftHit;
    private RaycastHit2D downRightHit;

    [Header("Ground Check")]
    public Transform groundCheck;
    public LayerMask whatIsGround;
    /// <summary>
    /// slip comes from Ice and switches Move to momentum mode; stuck comes from Swamp and disables
    /// wall gliding; run is recomputed in every Move call.
    /// </summary>
    private bool run;
    private bool slip;
    private bool stuck;
    [HideInInspector] public bool grounded;
    /// <summary>
    /// A 0.7 by 0.1 box at groundCheck sets grounded.
    /// </summary>
    private Vector2 groundCheckSize = new Vector2(0.7f, 0.1f);

    [Header("Wall Check")]
    public Transform wallCheck;
    public LayerMask whatIsWall;
    [HideInInspector] public bool walled;
    [HideInInspector] public bool walledForJump;
    /// <summary>
    /// The small 0.05 circle decides walled (gliding, resetting jumps); the wider 0.3 circle only
    /// decides whether a wall jump may start.
    /// </summary>
    private float wallCheckRadius = 0.05f;
    private float wallCheckRadiusForJump = 0.3f;

    [Header("Platform Check")]
    public Transform platformCheck;
    public LayerMask whatIsPlatform;
    [HideInInspector] public bool checkPlatformForJump;
    [HideInInspector] public bool checkPlatformForDown;
    /// <summary>
    /// Two boxes share platformCheck's centre: the 2 by 1 box keeps platform collision off while a
    /// falling player is still inside a platform, and the taller 2 by 1.6 box paces the
    /// drop-through in GoDown.
    /// </summary>
    private Vector2 platformCheckSizeForJump = new Vector2(2f, 1f);
    private Vector2 platformCheckSizeForDown = new Vector2(2f, 1.6f);

    [Header("Player Check")]
    public Transform playerCheck;
    public LayerMask whatIsPlayer;
    /// <summary>
    /// Spawn sets spawned and undying; the Undying coroutine clears undying after two seconds.
    /// </summary>
    [HideInInspector] public bool spawned;
    [HideInInspector] public bool undying;
    [HideInInspector] public bool playerAboveMe;
    /// <summary>
    /// playerAboveMe is true when any collider on whatIsPlayer overlaps this 0.2 circle.
    /// </summary>
    private float playerCheckRadius = 0.2f;

    [Header("Physics Check")]
    [HideInInspector] public bool hit;
    [HideInInspector] public bool fall;
    [HideInInspector] public bool move;
    private float speed;
    /// <summary>
    /// jump and doubleJump are cleared by Animation once the player is falling or gliding, which is
    /// what lets the next ground or mid-air jump trigger.
    /// </summary>
    [HideInInspector] public bool jump;
    [HideInInspector] public bool goDown;
    [HideInInspector] public bool wallJump;
    [HideInInspector] public bool wallGlide;
    [HideInInspector] public bool doubleJump;
    [HideInInspector] public bool trampolineJump;
    [HideInInspector] public bool isDirectionLeft;
    [HideInInspector] public bool hittedDirectionLeft;

    [Header("Fan Check")]
    [HideInInspector] public bool inFanV;
    [HideInInspector] public bool inFanH;
    #endregion

    #region Player Collision Check Parameters
    [Header("Collision Check")]
    public GameObject checkObjects;
    public TextMeshPro nicknameText;
    /// <summary>
    /// Filled by SearchPlatform from objects tagged "MovingPlatform" when the array is empty.
    /// </summary>
    public BoxCollider2D[] movingPlatformColliders;
    [HideInInspector] public bool ignorePlayerCollision;
    [HideInInspector] public bool ignorePlatformCollision;
    /// <summary>
    /// The single composite collider of the object tagged "Platform", found lazily by
    /// SearchPlatform.
    /// </summary>
    private CompositeCollider2D platformColliders;
    #endregion

    #region Main Player Functions
    public abstract void IgnoreCollision();
    public abstract void OnTriggerEnter2D(Collider2D collision);

    public virtual void Start()
    {
        // Components are looked up once; nothing here re-fetches them if they are added later.
        photonView = GetComponent<PhotonView>();
        sprite = GetComponent<SpriteRenderer>();
        rigidbody2d = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        collider2d = GetComponent<BoxCollider2D>();
        audioSource = GetComponent<AudioSource>();
    }
    #endregion

    #region Search Platforms
    /// <summary>
    /// Does nothing in the "Menu" scene. When no moving platforms are tagged, the array stays
    /// empty, so every later IgnoreCollisionWithPlatforms call repeats the tag search.
    /// </summary>
    public void SearchPlatform()
    {
        if (SceneManager.GetActiveScene().name == "Menu") { return; }
        if (platformColliders == null) { platformColliders = GameObject.FindGameObjectWithTag("Platform").GetComponent<CompositeCollider2D>(); }
        if (movingPlatformColliders.Length == 0)
        {
            GameObject[] movingPlatforms = GameObject.FindGameObjectsWithTag("MovingPlatform");
            int movingPlatformsCount = movingPlatforms.Length;
            movingPlatformColliders = new BoxCollider2D[movingPlatformsCount];
            for (int i = 0; i < movingPlatformsCount; i++)
            {
                movingPlatformColliders[i] = movingPlatforms[i].GetComponent<BoxCollider2D>();
            }
        }
    }
    #endregion

    #region Functions
    /// <summary>
    /// Probes run first so everything after them in the frame reads fresh grounded, walled and ray
    /// results; a hit character still gets probes and falling-out checks but no animation or input.
    /// </summary>
    void Update()
    {
        Physics();
        RaycastCheck();
        Nickname();
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            Animation();
            return;
        }
        Return();
        IgnoreCollision();
        if (!hit)
        {
            Animation();
            // While paused, animation still updates but facing and jump input are ignored.
            if (NetworkManager.Instance && NetworkManager.Instance.pause) { return; }
            Direction();
            AirMove();
        }
    }

    /// <summary>
    /// Each result is a plain overlap test against its layer mask, recomputed every frame.
    /// </summary>
    public virtual void Physics()
    {
        grounded = Physics2D.OverlapBox(groundCheck.position, groundCheckSize, 0f, whatIsGround);
        walled = Physics2D.OverlapCircle(wallCheck.position, wallCheckRadius, whatIsWall);
        walledForJump = Physics2D.OverlapCircle(wallCheck.position, wallCheckRadiusForJump, whatIsWall);
        checkPlatformForJump = Physics2D.OverlapBox(platformCheck.position, platformCheckSizeForJump, 0f, whatIsPlatform);
        checkPlatformForDown = Physics2D.OverlapBox(platformCheck.position, platformCheckSizeForDown, 0f, whatIsPlatform);
        playerAboveMe = Physics2D.OverlapCircle(playerCheck.position, playerCheckRadius, whatIsPlayer);
    }

    /// <summary>
    /// Runs only when all eight rays hit something. Among the hits whose object has MovingObjects
    /// and lie within 0.1, the last in check order wins (downLeft overrides the others). If that
    /// object moves horizontally and the player touches both its left and right sides, or moves
    /// vertically and both top and bottom are touched, the player counts as crushed and Hit is
    /// called. Example: a left-moving platform with leftDown at 0.05 and rightTop at 0.08 triggers
    /// a hit.
    /// </summary>
    public virtual void RaycastCheck()
    {
        if (hit) { return; }

        // GetMask is evaluated for every ray, and each ray has unlimited length, so a hit is
        // reported however far away the ground is.
        leftTopHit = Physics2D.Raycast(leftTopTransform.position, Vector2.left, Mathf.Infinity, LayerMask.GetMask("Ground"));
        leftDownHit = Physics2D.Raycast(leftDownTransform.position, Vector2.left, Mathf.Infinity, LayerMask.GetMask("Ground"));
        topLeftHit = Physics2D.Raycast(topLeftTransform.position, Vector2.up, Mathf.Infinity, LayerMask.GetMask("Ground"));
        topRightHit = Physics2D.Raycast(topRightTransform.position, Vector2.up, Mathf.Infinity, LayerMask.GetMask("Ground"));
        rightTopHit = Physics2D.Raycast(rightTopTransform.position, Vector2.right, Mathf.Infinity, LayerMask.GetMask("Ground"));
        rightDownHit = Physics2D.Raycast(rightDownTransform.position, Vector2.right, Mathf.Infinity, LayerMask.GetMask("Ground"));
        downLeftHit = Physics2D.Raycast(downLeftTransform.position, Vector2.down, Mathf.Infinity, LayerMask.GetMask("Ground"));
        downRightHit = Physics2D.Raycast(downRightTransform.position, Vector2.down, Mathf.Infinity, LayerMask.GetMask("Ground"));

        if (leftDownHit && leftTopHit && topLeftHit && topRightHit && rightTopHit && rightDownHit && downRightHit && downLeftHit)
        {
            MovingObjects h = null;
            if (leftDownHit.transform.gameObject.GetComponent<MovingObjects>() && leftDownHit.distance <= 0.1f) { h = leftDownHit.transform.gameObject.GetComponent<MovingObjects>(); }
            if (leftTopHit.transform.gameObject.GetComponent<MovingObjects>() && leftTopHit.distance <= 0.1f) { h = leftTopHit.transform.gameObject.GetComponent<MovingObjects>(); }
            if (topLeftHit.transform.gameObject.GetComponent<MovingObjects>() && topLeftHit.distance <= 0.1f) { h = topLeftHit.transform.gameObject.GetComponent<MovingObjects>(); }
            if (topRightHit.transform.gameObject.GetComponent<MovingObjects>() && topRightHit.distance <= 0.1f) { h = topRightHit.transform.gameObject.GetComponent<MovingObjects>(); }
            if (rightTopHit.transform.gameObject.GetComponent<MovingObjects>() && rightTopHit.distance <= 0.1f) { h = rightTopHit.transform.gameObject.GetComponent<MovingObjects>(); }
            if (rightDownHit.transform.gameObject.GetComponent<MovingObjects>() && rightDownHit.distance <= 0.1f) { h = rightDownHit.transform.gameObject.GetComponent<MovingObjects>(); }
            if (downRightHit.transform.gameObject.GetComponent<MovingObjects>() && downRightHit.distance <= 0.1f) { h = downRightHit.transform.gameObject.GetComponent<MovingObjects>(); }
            if (downLeftHit.transform.gameObject.GetComponent<MovingObjects>() && downLeftHit.distance <= 0.1f) { h = downLeftHit.transform.gameObject.GetComponent<MovingObjects>(); }
            // Only objects with a pathMovement are considered; any other direction value produces
            // no hit.
            if (h && h.pathMovement)
            {
                if (h.pathMovement.toPointDirection == Vector2Int.left || h.pathMovement.toPointDirection == Vector2Int.right)
                {
                    if ((leftDownHit.distance <= 0.1f && rightDownHit.distance <= 0.1f) || (leftTopHit.distance <= 0.1f && rightTopHit.distance <= 0.1f) || (leftDownHit.distance <= 0.1f && rightTopHit.distance <= 0.1f) || (leftTopHit.distance <= 0.1f && rightDownHit.distance <= 0.1f))
                    {
                        Hit(groundCheck);
                    }
                }
                else if (h.pathMovement.toPointDirection == Vector2Int.up || h.pathMovement.toPointDirection == Vector2Int.down)
                {
                    if ((topLeftHit.distance <= 0.1f && downLeftHit.distance <= 0.1f) || (topRightHit.distance <= 0.1f && downRightHit.distance <= 0.1f) || (topLeftHit.distance <= 0.1f && downRightHit.distance <= 0.1f) || (topRightHit.distance <= 0.1f && downLeftHit.distance <= 0.1f))
                    {
                        Hit(groundCheck);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Triggers once the body reaches y = -35. With a NetworkManager, the manager is told first,
    /// then every client destroys this object through OnReturned. Offline, velocity is zeroed and
    /// the body is made static while it is placed on the current checkpoint, then dynamic again,
    /// with rotation and the hit state reset.
    /// </summary>
    public virtual void Return()
    {
        if (rigidbody2d.position.y <= -35f)
        {
            if (NetworkManager.Instance)
            {
                NetworkManager.Instance.OnDestroyedPlayer(this);
                photonView.RPC("OnReturned", RpcTarget.All);
            }
            else
            {
                rigidbody2d.velocity = Vector2.zero;
                rigidbody2d.bodyType = RigidbodyType2D.Static;
                transform.localRotation = Quaternion.identity;
                rigidbody2d.position = RoomController.Instance.currentCheckpoint.transform.position;
                rigidbody2d.bodyType = RigidbodyType2D.Dynamic;
                hit = false;
                animator.SetBool("Hitted", false);
            }
        }
    }

    /// <summary>
    /// Invoked on every client by Return; destroying the GameObject also runs OnDestroy.
    /// </summary>
    [PunRPC]
    public void OnReturned() { Destroy(gameObject); }

    /// <summary>
    /// The two-second invulnerability window starts here and is ended by the Undying coroutine.
    /// </summary>
    public void Spawn()
    {
        undying = true;
        spawned = true;
        StartCoroutine(Undying());
    }

    /// <summary>
    /// The animator receives the flags from the previous evaluation before they are recomputed
    /// below, so animation trails the physics state by one frame. Example: velocity.y = -2,
    /// airborne and touching a wall gives wallGlide = true and fall = false, which clears jump and
    /// doubleJump.
    /// </summary>
    public virtual void Animation()
    {
        animator.SetBool("Jump", jump);
        animator.SetBool("Move", move);
        animator.SetBool("Fall", fall);
        animator.SetBool("WallGlide", wallGlide);
        animator.SetBool("DoubleJump", doubleJump);

        // When the body moves sideways during a wall jump, neither branch runs and move keeps its
        // previous value.
        if (Mathf.Abs(rigidbody2d.velocity.x) == 0f || inFanV) { move = false; }
        else if (Mathf.Abs(rigidbody2d.velocity.x) > 0f && !inFanV && !wallJump) { move = true; }

        if (rigidbody2d.velocity.y < 0f && !grounded && walled)
        {
            wallGlide = true;
            fall = false;
            jump = false;
            doubleJump = false;
        }
        else
        {
            wallGlide = false;
        }
        // Falling (or riding a vertical fan) without gliding counts as a fall; clearing jump here
        // is what re-arms the ground jump in AirMove.
        if ((rigidbody2d.velocity.y < 0f || inFanV) && !wallGlide)
        {
            fall = true;
            jump = false;
            doubleJump = false;
        }
        else
        {
            fall = false;
        }
    }

    /// <summary>
    /// Only flips the stored facing on a non-zero horizontal axis; zero input keeps the last
    /// direction. SetDirection applies it to the sprite.
    /// </summary>
    public virtual void Direction()
    {
        if (Input.GetAxis("Horizontal") > 0f && isDirectionLeft) { isDirectionLeft = false; }
        else if (Input.GetAxis("Horizontal") < 0f && !isDirectionLeft) { isDirectionLeft = true; }
    }

    public void SetDirection()
    {
        // Work is done only on a change of facing, so probes are mirrored once per turn rather
        // than every frame.
        if (sprite.flipX != isDirectionLeft)
        {
            sprite.flipX = isDirectionLeft;
            if (isDirectionLeft) { checkObjects.transform.localScale = new Vector2(-1, 1); }
            else { checkObjects.transform.localScale = new Vector2(1, 1); }
        }
    }

    /// <summary>
    /// The label is shown only when the settings toggle exists and is on, and is then pinned 1.294
    /// above the player each frame.
    /// </summary>
    public void Nickname()
    {
        if (nicknameText)
        {
            if (SettingsManager.Instance && SettingsManager.Instance.tNicknames && SettingsManager.Instance.tNicknames.isOn)
            {
                if (!nicknameText.gameObject.activeSelf) { nicknameText.gameObject.SetActive(true); }
                if (nicknameText.gameObject.activeSelf) { nicknameText.transform.position = new Vector2(transform.position.x - 0.013f, transform.position.y + 1.294f); }
            }
            else
            {
                if (nicknameText.gameObject.activeSelf) { nicknameText.gameObject.SetActive(false); }
            }
        }
    }

    /// <summary>
    /// Only the owning client applies the jump; it refills extra jumps and sets vertical speed to
    /// jumpForce * 10 regardless of ground contact.
    /// </summary>
    [PunRPC]
    public void JumpAt()
    {
        if (photonView && photonView.IsMine)
        {
            extraJumps = extraJumpsValue;
            jump = true;
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, 0);
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, jumpForce * 10f);
        }
    }

    /// <summary>
    /// Three jump types are tried in priority order. A double jump needs air, a remaining extra
    /// jump, no glide, no earlier double jump and no vertical fan. A ground jump needs ground
    /// contact and the jump flag cleared. A wall jump needs the wider wall circle, an active glide
    /// and no wall jump already running.
    /// </summary>
    public virtual void AirMove()
    {
        if (grounded || walled)
        {
            extraJumps = extraJumpsValue;
            if (trampolineJump) { trampolineJump = false; }
        }

        if ((Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow)) && extraJumps > 0 && !grounded && !wallGlide && !doubleJump && !inFanV)
        {
            doubleJump = true;
            extraJumps--;
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, 0);
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, jumpForce * 10f);
        }
        else if ((Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow)) && grounded && !jump && !wallGlide)
        {
            jump = true;
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, 0);
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, jumpForce * 10f);
        }
        else if ((Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow)) && walledForJump && !wallJump && wallGlide)
        {
            jump = true;
            wallJump = true;
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, 0);
            // Impulse points away from the facing direction: facing right (scale x = 1) with
            // moveSpeed 1 gives -10 on x, pushing the player left off the wall.
            rigidbody2d.AddForceAtPosition(Vector2.right * -checkObjects.transform.localScale.x * moveSpeed * 10f, new Vector2(wallCheck.forward.x + 10f * checkObjects.transform.localScale.x, wallCheck.forward.y), ForceMode2D.Impulse);
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, jumpForce * 10f);
            StartCoroutine(WallJump());
        }

        // Rising through the air turns platform collision off so the player passes up through
        // platforms. It is turned back on only when falling with no platform in the jump box.
        // While a drop-through is running, GoDown owns the flag and neither branch touches it.
        if (rigidbody2d.velocity.y > 0 && !goDown && !grounded)
        {
            ignorePlatformCollision = true;
        }
        else if (rigidbody2d.velocity.y < 0 && !goDown && !checkPlatformForJump)
        {
            ignorePlatformCollision = false;
        }

        if (rigidbody2d.velocity.y > velocityLimiterUp && !trampolineJump) { rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, velocityLimiterUp); }
        if (rigidbody2d.velocity.y < -velocityLimiterDown) { rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, -velocityLimiterDown); }
        // A new drop-through can start only after the previous GoDown finished.
        if ((Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow)) && !goDown) { StartCoroutine(GoDown()); }
    }
    #endregion

    #region Ignore Collision Player Functions
    /// <summary>
    /// Needs more than one registered player. Collision with another player is enabled only when
    /// this player is grounded, the other is falling faster than 1 unit per second, and the other's
    /// ground check is at most 1.4 above this one's. Example: mine at y 0 and theirs at y 1 stays
    /// solid, while theirs at y 2 is ignored; every other pair is ignored.
    /// </summary>
    public void IgnoreCollisionWithPlayers()
    {
        if (NetworkManager.Instance && NetworkManager.Instance.players.Length > 1)
        {
            foreach (PlayerController p in NetworkManager.Instance.players)
            {
                if (p && p != this && p.collider2d)
                {
                    if (grounded && !p.grounded && p.rigidbody2d.velocity.y < -1f && groundCheck.transform.position.y >= p.groundCheck.transform.position.y - 1.4f)
                    {
                        Physics2D.IgnoreCollision(collider2d, p.collider2d, false);
                    }
                    else { Physics2D.IgnoreCollision(collider2d, p.collider2d, true); }
                }
            }
        }
    }
    /// <summary>
    /// The static composite simply follows ignorePlatformCollision. A moving platform follows it
    /// only when its pivot is at most 0.15 above groundCheck; any higher one is always ignored, so
    /// it never blocks from below. When no moving colliders are known, or this collider is missing
    /// or disabled, control falls through to SearchPlatform.
    /// </summary>
    public void IgnoreCollisionWithPlatforms()
    {
        if (platformColliders != null && collider2d && collider2d.enabled) { Physics2D.IgnoreCollision(collider2d, platformColliders, ignorePlatformCollision); }
        if (movingPlatformColliders.Length > 0 && collider2d && collider2d.enabled)
        {
            foreach (BoxCollider2D movingPlatformCollider in movingPlatformColliders)
            {
                if (movingPlatformCollider.transform.position.y <= groundCheck.transform.position.y + 0.15f)
                {
                    Physics2D.IgnoreCollision(collider2d, movingPlatformCollider, ignorePlatformCollision);
                }
                else { Physics2D.IgnoreCollision(collider2d, movingPlatformCollider, true); }
            }
            return;
        }
        SearchPlatform();
    }
    #endregion

    /// <summary>
    /// While paused, horizontal speed is zeroed but gravity keeps acting; physics-driven movement
    /// stops entirely once hit.
    /// </summary>
    private void FixedUpdate()
    {
        if (SceneManager.GetActiveScene().name == "Menu" || (NetworkManager.Instance && NetworkManager.Instance.pause))
        {
            if (NetworkManager.Instance && NetworkManager.Instance.pause) { rigidbody2d.velocity = new Vector2(0, rigidbody2d.velocity.y); }
            return;
        }
        if (!hit)
        {
            Glide();
            Move();
        }
    }

    public virtual void Glide()
    {
        // Being stuck in a swamp prevents gliding even against a wall.
        if (rigidbody2d.velocity.y < 0f && !grounded && walled && wallGlide && !stuck) { rigidbody2d.velocity = Vector2.down * glideSpeed; }
    }

    /// <summary>
    /// Horizontal velocity is speed * moveSpeed * 10, so a full axis of 1 on sand gives 3.3. On ice
    /// with no horizontal key held, the stored speed is kept and shrinks by 0.03 per physics step
    /// only while the smoothed axis is still non-zero (0.5 becomes 0.47, then 0.44). During a wall
    /// jump the horizontal velocity is left alone, so input can't cancel the push off the wall.
    /// </summary>
    public virtual void Move()
    {
        if (!wallJump)
        {
            if (!Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.D) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)) { run = false; }
            else { run = true; }
            if (!run && slip)
            {
                if (speed == 0f) { run = true; }
                if (Input.GetAxis("Horizontal") != 0f)
                {
                    if (speed > 0f)
                    {
                        speed = Mathf.Clamp(speed - 0.03f, 0f, 1f);
                    }
                    else if (speed < 0f)
                    {
                        speed = Mathf.Clamp(speed + 0.03f, -1f, 0f);
                    }
                }
                rigidbody2d.velocity = new Vector2(speed * moveSpeed * 10f, rigidbody2d.velocity.y);
            }
            else
            {
                speed = Input.GetAxis("Horizontal");
                rigidbody2d.velocity = new Vector2(speed * moveSpeed * 10f, rigidbody2d.velocity.y);
            }
        }
        // Keeps the listener on the player; OnDestroy later parks it on the checkpoint.
        if (audioListener) { audioListener.transform.position = transform.position; }
    }
    #region Character Hitted
    /// <summary>
    /// Setting hit stops probing rays, input, animation updates, gliding and movement until
    /// Return's offline branch clears it. The character is detached from any parent transform,
    /// given a sideways impulse of hitForce * 10 away from its facing and a vertical speed of
    /// jumpForce * 5. The random value only chooses which hittedDirectionLeft value HittedRotation
    /// sees.
    /// </summary>
    public virtual void Hit(Transform position)
    {
        hit = true;
        if (audioSource) { audioSource.Play(); }
        CameraShake.Shake(0.5f, 0.1f);
        transform.parent = null;
        animator.SetBool("Jump", false);
        animator.SetBool("Move", false);
        animator.SetBool("Fall", false);
        animator.SetBool("WallGlide", false);
        animator.SetBool("DoubleJump", false);
        animator.SetBool("Hitted", true);
        animator.SetTrigger("Hit");
        int random = Random.Range(0, 2);
        rigidbody2d.velocity = Vector2.zero;
        if (random == 1)
        {
            hittedDirectionLeft = true;
            rigidbody2d.AddForceAtPosition(Vector2.right * -checkObjects.transform.localScale.x * hitForce * 10, new Vector2(position.forward.x + 10f * checkObjects.transform.localScale.x, position.forward.y), ForceMode2D.Impulse);
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, jumpForce * 5f);
        }
        else
        {
            hittedDirectionLeft = false;
            rigidbody2d.AddForceAtPosition(Vector2.right * -checkObjects.transform.localScale.x * hitForce * 10, new Vector2(position.forward.x + 10f * checkObjects.transform.localScale.x, position.forward.y), ForceMode2D.Impulse);
            rigidbody2d.velocity = new Vector2(rigidbody2d.velocity.x, jumpForce * 5f);
        }
        StartCoroutine(HittedRotation());
    }
    #endregion

    #region OnCollission Functions
    /// <summary>
    /// Enter and Stay apply the same surface effects, so they are reasserted on every contact frame
    /// even if something else changed moveSpeed meanwhile.
    /// </summary>
    public virtual void OnCollisionEnter2D(Collision2D collision)
    {
        switch (collision.gameObject.tag)
        {
            case "Ice":
                slip = true;
                break;
            case "Sand":
                moveSpeed = sandSpeed;
                break;
            case "Swamp":
                stuck = true;
                // Moving to the "Default" sorting layer changes draw order while in a swamp; exit
                // restores "Player".
                sprite.sortingLayerName = "Default";
                moveSpeed = swampSpeed;
                break;
        }
    }

    public virtual void OnCollisionStay2D(Collision2D collision)
    {
        switch (collision.gameObject.tag)
        {
            case "Ice":
                slip = true;
                break;
            case "Sand":
                moveSpeed = sandSpeed;
                break;
            case "Swamp":
                stuck = true;
                sprite.sortingLayerName = "Default";
                moveSpeed = swampSpeed;
                break;
        }
    }

    /// <summary>
    /// Leaving Sand or Swamp always resets moveSpeed to basicSpeed, even if the player is still
    /// touching another slowing surface.
    /// </summary>
    public virtual void OnCollisionExit2D(Collision2D collision)
    {
        switch (collision.gameObject.tag)
        {
            case "Ice":
                slip = false;
                break;
            case "Sand":
                moveSpeed = basicSpeed;
                break;
            case "Swamp":
                stuck = false;
                sprite.sortingLayerName = "Player";
                moveSpeed = basicSpeed;
                break;
        }
    }
    #endregion

    #region IEnumerators
    /// <summary>
    /// For five physics steps Move skips horizontal control and no new wall jump can start, letting
    /// the wall-jump impulse carry the player away.
    /// </summary>
    private IEnumerator WallJump()
    {
        for (int i = 0; i < 5; i++)
        {
            yield return new WaitForFixedUpdate();
        }
        wallJump = false;
    }

    /// <summary>
    /// While goDown is set, AirMove neither changes the platform flag nor starts another drop.
    /// </summary>
    private IEnumerator GoDown()
    {
        goDown = true;
        ignorePlatformCollision = true;
        // Collision is restored after the down box has overlapped a platform while airborne and
        // then cleared it, or at once when the player stands on ground with no platform in the box.
        // Until then goDown stays set and another drop can't start.
        while ((grounded && checkPlatformForDown) || (!grounded && !checkPlatformForDown))
        {
            yield return new WaitForFixedUpdate();
        }
        while (checkPlatformForDown)
        {
            yield return new WaitForFixedUpdate();
        }
        ignorePlatformCollision = false;
        goDown = false;
    }

    /// <summary>
    /// Turns at most 3 degrees per physics step toward a 180-degree rotation about z, so a full
    /// flip takes about 60 steps. The loop ends as soon as hit is cleared.
    /// </summary>
    private IEnumerator HittedRotation()
    {
        while (hit)
        {
            if (hittedDirectionLeft)
            {
                transform.localRotation = Quaternion.RotateTowards(transform.rotation, new Quaternion(0, 0, -1, 0), 3f);
            }
            else { transform.localRotation = Quaternion.RotateTowards(transform.rotation, new Quaternion(0, 0, 1, 0), 3f); }
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Scaled game time is used, so a zero time scale also holds the invulnerability.
    /// </summary>
    private IEnumerator Undying()
    {
        yield return new WaitForSeconds(2f);
        undying = false;
    }
    #endregion

    #region OnDrawGizmos Function
    /// <summary>
    /// Draws every probe shape, then the last stored ray hits in red (left), blue (top), green
    /// (right) and yellow (down); rays are stored only while the character is not hit.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(groundCheck.position, groundCheckSize);
        Gizmos.DrawWireSphere(wallCheck.position, wallCheckRadius);
        Gizmos.DrawWireSphere(wallCheck.position, wallCheckRadiusForJump);
        Gizmos.DrawWireCube(platformCheck.position, platformCheckSizeForJump);
        Gizmos.DrawWireCube(platformCheck.position, platformCheckSizeForDown);
        Gizmos.DrawWireSphere(playerCheck.position, playerCheckRadius);

        if (leftTopHit) { Gizmos.color = Color.red; Gizmos.DrawLine(leftTopTransform.position, leftTopHit.point); }
        if (leftDownHit) { Gizmos.color = Color.red; Gizmos.DrawLine(leftDownTransform.position, leftDownHit.point); }
        if (topLeftHit) { Gizmos.color = Color.blue; Gizmos.DrawLine(topLeftTransform.position, topLeftHit.point); }
        if (topRightHit) { Gizmos.color = Color.blue; Gizmos.DrawLine(topRightTransform.position, topRightHit.point); }
        if (rightTopHit) { Gizmos.color = Color.green; Gizmos.DrawLine(rightTopTransform.position, rightTopHit.point); }
        if (rightDownHit) { Gizmos.color = Color.green; Gizmos.DrawLine(rightDownTransform.position, rightDownHit.point); }
        if (downLeftHit) { Gizmos.color = Color.yellow; Gizmos.DrawLine(downLeftTransform.position, downLeftHit.point); }
        if (downRightHit) { Gizmos.color = Color.yellow; Gizmos.DrawLine(downRightTransform.position, downRightHit.point); }
    }
    #endregion

    #region OnDestroy Function
    public virtual void OnDestroy()
    {
        // Needs both a listener and a RoomController; the listener is left at the current
        // checkpoint once the player is gone.
        if (audioListener && RoomController.Instance) { audioListener.transform.position = RoomController.Instance.currentCheckpoint.transform.position; }
    }
    #endregion
}
