/*
 * Moves the player's rigidbody. While the game is Playing, Update refreshes the grounded, coyote,
 * head-room, sprint and jump state, scales the body for crouching and jumps on Space. FixedUpdate
 * turns WASD input into a target horizontal velocity and pushes toward it with a force whose
 * strength depends on ground contact. Grounding comes from a short sphere cast at the feet and
 * head room from an upward capsule cast, both against groundMask. Pause and Resume freeze the body
 * and restore its saved motion.
 */
using UnityEngine;

[SelectionBase]
public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public Rigidbody rb;
    public GameObject body;
    public GameObject body1;
    [SerializeField] private CapsuleCollider bodyCollider;

    [Header("States")]
    public LayerMask groundMask = 0;
    [SerializeField] private float isGroundedMargin = 0.02f;
    [SerializeField] private float canStandBodySkin = 0.02f;
    /// <summary>
    /// Seconds after leaving the ground during which the player still counts as grounded for
    /// movement.
    /// </summary>
    public float _coyoteGroundT = 0.15f;
    public float _coyoteSideT = 0.1f;
    [Header("Debug")]
    public bool isGrounded;
    public bool isGroundedReal;
    public bool isGroundedCoyote;
    public float isGroundedT;
    public float coyoteGroundT;
    public float coyoteSideT;
    public bool isSprinting;
    public bool isCrouching;
    public bool canStand;
    public bool canSprint;
    public float acceleration;

    [Header("Move")]
    public float _speedF = 3.5f;
    public float _speedSide = 3f;
    public float _sprintF_x = 1.5f;
    public float _runSDelay = 0.1f;
    public float _speedAirAffect_x = 0.1f;
    public float _accelerationGround = 10f;
    public float _accelerationAir = 0.01f;
    public float _crouchingSpeed_Mult = 0.4f;
    public float _standingSizeY = 1f;
    public float _crouchingSizeY = 0.4f;
    [Header("Debug")]
    public Vector3 speedTarget;
    public float sprintFront_Mult = 1f;
    /// <summary>
    /// These values are copied from bodyCollider inside IsGrounded, so they stay 0 until the first
    /// Playing frame. The gizmos draw from these cached values.
    /// </summary>
    [SerializeField] private float bodyRadius = 0;
    [SerializeField] private float bodyHeight = 0;
    [SerializeField] private float canStandCenter1 = 0;
    [SerializeField] private float canStandCenter2 = 0;
    /// <summary>
    /// The buffers are preallocated for the NonAlloc casts. Only whether the hit count is zero is
    /// used, so hits beyond 100 do not matter.
    /// </summary>
    private RaycastHit[] isGroundedHits = new RaycastHit[100];
    private int isGroundedHitsCount;
    private RaycastHit[] canStandHits = new RaycastHit[100];
    private int canStandHitsCount;

    [Header("Jump")]
    public float _velocityY = 4f;
    public float _velocityExtraXmulti = 0.1f;
    public float _jumpCdT = 0.1f;
    [Header("Debug")]
    public bool canJump = false;
    public float jumpedT;

    public bool doDebug = true;

    [Header("Pause")]
    Vector3 pausedPos;
    Vector3 pausedVel;
    Vector3 pausedAngVel;

    private void OnEnable()
    {
        StatsMain.de_Pause += Pause;
        StatsMain.de_Resume += Resume;
    }
    private void OnDisable()
    {
        StatsMain.de_Pause -= Pause;
        StatsMain.de_Resume -= Resume;
    }

    void Awake()
    {
        instance = this;

        rb = GetComponent<Rigidbody>();
        // If the child named body is missing, Find returns null and this line throws.
        body = transform.Find("body").gameObject;
    }

    void Start()
    {
    }

    void Update()
    {
        if (StatsMain.instance.gameState != GameStates.Playing) return;

        // State runs first so that isGrounded, canStand and canJump are current before the crouch
        // and jump code reads them.
        State();

        isGroundedHitsCount = Physics.SphereCastNonAlloc(
            transform.position + (bodyRadius - isGroundedMargin) * transform.up,
            bodyRadius,
            -transform.up,
            isGroundedHits,
            0.01f,
            groundMask);

        if (0 < isGroundedHitsCount)
        {
            isGroundedReal = true;
        }
        else
        {
            isGroundedReal = false;
        }

        // Crouching flattens only the body child's Y scale. After the key is released, the player
        // stays crouched until canStand reports a clear space above.
        if (Input.GetKey(KeyCode.C) || Input.GetKey(KeyCode.LeftControl))
        {
            isCrouching = true;
            body.transform.localScale = new Vector3(1, _crouchingSizeY, 1);
        }
        else if (isCrouching && canStand)
        {
            isCrouching = false;
            body.transform.localScale = new Vector3(1, _standingSizeY, 1);
        }

        // The key-down is read here because it lasts a single rendered frame, which a physics step
        // could miss.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Jump();
        }
    }

    void FixedUpdate()
    {
        if (StatsMain.instance.gameState != GameStates.Playing) return;

        Move();
    }

    public void State()
    {
        IsGrounded();

        Vector3 vel = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);
        // Sprinting is re-evaluated only while grounded, holding a direction and moving faster
        // than 0.5 * _runSDelay, which is 0.05 m/s by default. Otherwise isSprinting keeps its
        // last value.
        if (isGroundedReal &&
            vel.magnitude > 0.5f * _runSDelay &&
            0f < Inputs.WASD.magnitude)
        {
            if (canSprint)
            {
                isSprinting = true;
            }
            else
            {
                isSprinting = false;
            }
        }

        if (isGroundedReal)
        {
            // Advanced by the frame's time, so the windows last as long at any frame rate.
            isGroundedT += Time.deltaTime;
        }
        else
        {
            isGroundedT = 0;
        }

        // IsGrounded refills the timer while on the ground, so off the ground it lasts about
        // _coyoteGroundT. That is roughly nine frames at 60 fps with 0.15.
        coyoteGroundT = Mathf.Clamp(coyoteGroundT - Time.deltaTime, 0, _coyoteGroundT);

        jumpedT += Time.deltaTime;
        // Jump resets jumpedT, so a new jump needs _jumpCdT seconds and real ground contact.
        // Coyote time does not allow jumping.
        canJump = isGroundedReal && _jumpCdT <= jumpedT;
    }

    public bool IsGrounded()
    {
        // The sphere's bottom starts isGroundedMargin below the pivot and moves 0.01 further,
        // reaching 0.03 below it by default. It uses the radius cached on the previous call.
        isGroundedHitsCount = Physics.SphereCastNonAlloc(
            transform.position + (bodyRadius - isGroundedMargin) * transform.up,
            bodyRadius,
            -transform.up,
            isGroundedHits,
            0.01f,
            groundMask);

        if (0 < isGroundedHitsCount)
        {
            isGroundedReal = true;
        }
        else
        {
            isGroundedReal = false;
        }

        bodyRadius = bodyCollider.radius;
        bodyHeight = bodyCollider.height;
        canStandCenter1 = bodyRadius;
        canStandCenter2 = bodyHeight - bodyRadius;
        // A radius of 0.5 and height of 2 give end spheres 0.5 and 1.5 above the pivot with radius
        // 0.48. Any groundMask collider within that space, or 0.01 above it, blocks standing.
        canStandHitsCount = Physics.CapsuleCastNonAlloc(
            transform.position + canStandCenter1 * transform.up,
            transform.position + canStandCenter2 * transform.up,
            bodyRadius - canStandBodySkin,
            transform.up,
            canStandHits,
            0.01f,
            groundMask);
        if (canStandHitsCount == 0)
        {
            canStand = true;
        }
        else
        {
            canStand = false;
        }

        if (isGroundedReal)
        {
            isGroundedCoyote = false;
            coyoteGroundT = _coyoteGroundT;
        }
        else
        {
            isGroundedCoyote = (0 < coyoteGroundT);
        }
        // Movement reads isGrounded, which includes coyote time, while canJump reads only real
        // contact.
        isGrounded = isGroundedReal || isGroundedCoyote;

        // Sprinting needs the Shift action and forward input, so moving backward or only sideways
        // never sprints.
        canSprint =
            Inputs.Actions[InputsEnum.Shift.ToString()].pressed &&
            0f < Inputs.WASD.y;

        return isGrounded;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(
            transform.position + (bodyRadius - isGroundedMargin) * transform.up,
            bodyRadius);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(
            transform.position + canStandCenter1 * transform.up,
            bodyRadius - canStandBodySkin);
        Gizmos.DrawWireSphere(
            transform.position + canStandCenter2 * transform.up,
            bodyRadius - canStandBodySkin);
    }

    void Move()
    {
        // The body turns to the camera's yaw, keeps its pitch and has its roll zeroed.
        transform.rotation = Quaternion.Euler(
            transform.eulerAngles.x,
            PlayerCamera.instance.transform.eulerAngles.y,
            0);

        // sprintFront_Mult still holds the previous step's value here, since TryAcceleration sets
        // it after this line.
        speedTarget = transform.forward * Inputs.WASD.y * _speedF * sprintFront_Mult +
            transform.right * Inputs.WASD.x * _speedSide;
        if (Inputs.WASD.x != 0 && Inputs.WASD.y != 0)
        {
            // Full diagonal input without sprint gives 3.5 forward and 3 sideways, about 4.61 m/s,
            // which this reduces to about 3.07.
            speedTarget /= 1.5f;
        }
        if (isCrouching)
        {
            speedTarget *= _crouchingSpeed_Mult;
        }
        // Only the horizontal gap is corrected, leaving Y to gravity and jumps.
        Vector3 speedDif = new Vector3(
            speedTarget.x - rb.linearVelocity.x,
            0,
            speedTarget.z - rb.linearVelocity.z);

        TryAcceleration();
        // The force is proportional to the gap, so it shrinks as the velocity nears the target. A
        // 2 m/s gap at ground acceleration 10 pushes with 20.
        rb.AddForce(speedDif * acceleration);

        if (doDebug)
        {
            Debug.DrawRay(transform.position, 0.1f * speedDif * acceleration, Color.cyan);
        }
    }
    public void TryAcceleration()
    {
        if (isGrounded)
            TryAccelerationGround();
        else
            TryAccelerationAir();
    }
    public void TryAccelerationGround()
    {
        if (canSprint)
            sprintFront_Mult = _sprintF_x;
        else
            sprintFront_Mult = 1f;

        // isGroundedT stays 0 during coyote time and grows only with real contact. Landing
        // therefore keeps air acceleration for the first 5 fixed steps, or 0.1 s at a 0.02 s step.
        if (5f * Time.fixedDeltaTime < isGroundedT)
            AccelerationGround();
        else
            AccelerationAir();
    }
    public void TryAccelerationAir()
    {
        sprintFront_Mult = 1f;

        // Ground acceleration holds for the first 5 fixed steps after a jump. Any other time in
        // the air uses the air rules.
        if (5f * Time.fixedDeltaTime < jumpedT)
            AccelerationAir();
        else
            AccelerationGround();
    }
    public void AccelerationGround()
    {
        acceleration = _accelerationGround;
    }
    public void AccelerationAir()
    {
        // Without a held axis the air push is _accelerationAir, 0.01 by default. With input it is
        // _speedAirAffect_x times _accelerationGround, which is 1 by default.
        if (Input.GetAxisRaw("Horizontal") == 0 && Input.GetAxisRaw("Vertical") == 0)
            acceleration = _accelerationAir;
        else
            acceleration = _speedAirAffect_x * _accelerationGround;
    }

    public void Jump()
    {
        if (canJump)
        {
            jumpedT = 0f;
            // Because jumpedT was just zeroed, this selects ground acceleration.
            TryAccelerationAir();

            Vector3 velocity = rb.linearVelocity;
            // Cutting vertical velocity to a tenth keeps an earlier fall or rise from adding much
            // to the jump.
            velocity.y *= 0.1f;
            rb.linearVelocity = velocity;

            // With the defaults the jump adds 4 m/s when canSprint and 3 m/s otherwise.
            rb.linearVelocity += new Vector3(0, _velocityY * (canSprint ? 1f : 0.75f), 0);
        }
    }

    public void Pause()
    {
        // The values saved here are put back by Resume, and making the body kinematic stops
        // physics from moving it while paused.
        pausedPos = rb.transform.position;
        pausedVel = rb.linearVelocity;
        pausedAngVel = rb.angularVelocity;
        rb.isKinematic = true;
    }
    public void Resume()
    {
        rb.isKinematic = false;

        rb.transform.position = pausedPos;
        rb.linearVelocity = pausedVel;
        rb.angularVelocity = pausedAngVel;
    }
}
