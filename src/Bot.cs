/*
 * Moves a NavMesh enemy through Idle, Walk, Warn and Danger during play. Each frame, States picks
 * the next state from three inputs: emitters found by an overlap sphere, a raycast toward the
 * player camera, and the dangerLock flag that BotTrigger sets. Destinations then keeps the agent's
 * goal on the current target. ChangeState applies a state by setting agent speed, destination,
 * lock time, animation and danger audio. stateLockT and stunLockT count down in Update and decide
 * when a state may be left. Pause and Resume snapshot and restore the rigidbody, animator, agent
 * and danger audio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[SelectionBase]
public class Bot : EmmiterBase
{
    [Header("Bot")]
    public Rigidbody rb;
    public Animator animator;
    public NavMeshAgent nav;
    public Transform head;
    public AudioSource as_idle, as_danger;
    public LayerMask lm_all, //работать со всеми от луча
        maskGround,
        maskPlayer;

    [Header("Debug")]
    public BotState state = BotState.Idle;

    /// <summary>
    /// Radius of the overlap sphere that finds candidate emitters, and the distance limit checkWarn
    /// applies.
    /// </summary>
    public float _warnRadius = 20;
    public float _stateLockTWarn = 2;
    public float _dangerRadius = 5;
    public float _stateLockTDanger = 2;
    /// <summary>
    /// An emitter whose centre comes this close is killed in States.
    /// </summary>
    public float _killRadius = 1.5f;
    public float _stunLockT = 3;

    /// <summary>
    /// Warn and Danger re-path only when the target has moved more than this from nav.destination.
    /// With 0.5, a player drifting 0.3 keeps the old path.
    /// </summary>
    public float _navDistanceTreshold = 0.5f;

    public float _navCD = 0;

    public BotState stateTarget;
    public Coroutine workUpdate;
    /// <summary>
    /// Seconds before the current state may be re-chosen or re-targeted. Idle sets 1, Walk sets 8 /
    /// 0.5 = 16, and Warn and Danger use their _stateLockT fields.
    /// </summary>
    public float stateLockT;
    public Vector3 walkTarget;
    /// <summary>
    /// OverlapSphereNonAlloc fills at most this buffer's length (10), so any further colliders in
    /// range are ignored that frame.
    /// </summary>
    public Collider[] cols = new Collider[10];
    public EmmiterBase warnTarget;
    /// <summary>
    /// dangerLock is written by BotTrigger while a player is inside its trigger; onView is
    /// recomputed by the raycast in States.
    /// </summary>
    public bool dangerLock, onView;
    /// <summary>
    /// While positive, States returns early after clearing targets, so the bot does nothing but
    /// count down.
    /// </summary>
    public float stunLockT;
    public float navCD;

    /// <summary>
    /// Snapshot taken by Pause and consumed by Resume.
    /// </summary>
    protected bool pausedKinematic;
    protected Vector3 pausedPos;
    protected Vector3 pausedVel;
    protected Vector3 pausedAngVel;

    RaycastHit hit;
    public int collidersCount;
    Vector3 pausedNavVel;
    NavMeshPath pausedNavPath;
    bool pausedDangerPlaying;

    protected override void Awake()
    {
        base.Awake();

        pointsCount = 5;
        pointSize = 0.025f;

        lifetime = 2f;
        range = 1;
        radius = 1;
        depthError = 0.1f;
        precisionError = 0.1f;

        isPlayer = false;

        colors[0] = 2;

        // AddSkeleton below reads animator.transform, so the animator must be assigned or found
        // here before it runs.
        if (rb == null)
        {
            TryGetComponent(out rb);
        }
        if (animator == null)
        {
            TryGetComponent(out animator);
        }
        AddSkeleton();

        Enable();
    }

    /// <summary>
    /// Gives every descendant bone of the animator a capsule collider spanning from the bone to its
    /// first child.
    /// </summary>
    private void AddSkeleton()
    {
        void AddColliderToBone(Transform bone)
        {
            // Leaf bones have no child to measure a direction from, and bones that already carry a
            // collider are left alone, so repeat calls add no duplicates.
            if (bone.childCount == 0 || bone.GetComponent<Collider>() != null)
            {
                return;
            }

            // Предполагаем, что дочерний трансформ указывает дальнейшее направление кости
            Transform child = bone.GetChild(0);
            // Measured in the bone's local space, so the capsule follows the bone's axes and
            // scale. A child at local (0, 0.4, 0) gives centre (0, 0.2, 0), height 0.48, radius
            // 0.1 and direction 1 (Y).
            Vector3 localDir = bone.InverseTransformPoint(child.position);
            Vector3 direction = localDir.normalized;
            float length = localDir.magnitude;

            CapsuleCollider capsule = bone.gameObject.AddComponent<CapsuleCollider>();
            capsule.center = localDir * 0.5f;
            capsule.height = length * 1.2f;
            capsule.radius = length * 0.25f;
            capsule.direction = GetPrimaryDirectionIndex(direction);
        }

        // Returns the axis of the largest absolute component as CapsuleCollider.direction expects
        // (0 = X, 1 = Y, 2 = Z). X wins only when strictly largest, and a Y/Z tie falls to Z.
        int GetPrimaryDirectionIndex(Vector3 dir)
        {
            dir = dir.normalized;
            float x = Mathf.Abs(dir.x);
            float y = Mathf.Abs(dir.y);
            float z = Mathf.Abs(dir.z);

            if (x > y && x > z) return 0;
            if (y > z) return 1;
            return 2;
        }

        Transform animatorTransform = animator.transform;
        List<Transform> list = new List<Transform>();
        // Collects all descendants but not the animator's own transform, so the root gets no
        // capsule.
        GetAllChildrenRecursive(animatorTransform, list);

        foreach (var bone in list)
        {
            AddColliderToBone(bone);
        }
    }
    /// <summary>
    /// Depth-first: each child is added before its own children.
    /// </summary>
    void GetAllChildrenRecursive(Transform parent, List<Transform> list)
    {
        foreach (Transform child in parent)
        {
            list.Add(child);
            GetAllChildrenRecursive(child, list);
        }
    }

    /// <summary>
    /// True when some NavMesh point lies within radius of the position.
    /// </summary>
    private bool IsNavMeshAvailable(Vector3 position, float radius)
    {
        return NavMesh.SamplePosition(position, out _, radius, NavMesh.AllAreas);
    }
    protected override void Start()
    {
        base.Start();

        // Starting in Walk picks the first random destination at once.
        ChangeState(BotState.Walk);
    }

    protected override void Update()
    {
        base.Update();

        if (Stats.instance.gameState == GameStates.Playing)
        {
            // Off the mesh the bot returns before the timers tick, so both locks stay frozen until
            // it is back within 1 unit of the NavMesh.
            if (IsNavMeshAvailable(transform.position, 1) == false)
            {
                return;
            }

            States();
            Destinations();

            // Using the current value as the upper bound makes the clamp only count down and stop
            // at zero. For example, 0.3 minus a 0.5 frame gives -0.2, which is clamped to 0.
            stateLockT = Mathf.Clamp(stateLockT - Time.deltaTime, 0, stateLockT);
            stunLockT = Mathf.Clamp(stunLockT - Time.deltaTime, 0, stunLockT);
        }
    }
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        switch (Stats.instance.gameState)
        {
            case GameStates.Playing:
                break;
        }
    }

    /// <summary>
    /// Rebuilds stateTarget from na each call. The order is stun, warn-target expiry, kills, Danger
    /// hold, sight check, Danger, warn scan, then the final state change.
    /// </summary>
    private void States()
    {
        // Starts the stun timer, plays the stun sound at the head, and leaves the danger clip
        // rewound and paused with looping off. It then drops to Idle.
        void StunLock()
        {
            stunLockT = _stunLockT;
            SoundManager.PlaySound(global.GetSound("Entity/Sounds/TallStun"), head.position, 1f, 0.8f, head);
            as_danger.Stop(); as_danger.Play(); as_danger.Pause();
            as_danger.loop = false;
            ChangeState(BotState.Idle);
        }

        // Targets and dangerLock are cleared on every stunned frame; BotTrigger sets dangerLock
        // again while the player stays inside.
        if (0 < stunLockT)
        {
            warnTarget = null;
            dangerLock = false;
            return;
        }

        // A kept warn target is re-checked only once the lock has run out. It is dropped if it
        // left _warnRadius, its shareDelay reached zero, or dangerLock is set.
        if (stateLockT == 0)
        {
            if (warnTarget != null)
            {
                if (checkWarn(warnTarget) == false)
                {
                    warnTarget = null;
                }
            }
        }

        stateTarget = BotState.na;
        // Only colliders on maskPlayer layers count, and collidersCount is also what later decides
        // whether warn targets expire.
        collidersCount = Physics.OverlapSphereNonAlloc(transform.position, _warnRadius, cols, maskPlayer);
        // Kill pass. Finish is skipped. A player dies only while this bot is in Danger. Any
        // non-player emitter in range dies and stuns this bot.
        for (int i = 0; i < collidersCount; i++)
        {
            EmmiterBase emm = EmmiterBase.getEmmiter(cols[i]);
            if (emm == null) { continue; }

            // проверка на смерть
            if (Vector3.Distance(emm.transform.position, transform.position) <= _killRadius)
            {
                if (emm is Finish) { } // финиш
                else
                {
                    if (state == BotState.Danger && emm.isPlayer) // игрок
                    {
                        Debug.Log("kill");
                        // Assigned directly rather than through ChangeState, so agent speed and
                        // animation keep their Danger values until a later ChangeState.
                        state = BotState.Walk;
                        emm.Death();
                        return;
                    }
                    else if (emm.isPlayer == false) // бот
                    {
                        Debug.Log("kill");
                        emm.Death();

                        if (emm.isPlayer == false)
                        {
                            StunLock();
                            return;
                        }
                    }
                }
            }
        }

        // Once in Danger the bot keeps chasing until the lock runs out, even after losing sight or
        // trigger contact.
        if (state == BotState.Danger) // не отменять если боевой режим
        {
            if (0 < stateLockT)
            {
                return;
            }
        }

        // проверка на вижн
        if (PlayerCamera.instance != null)
        {
            onView = false;
            // Casts on all layers, ignoring triggers, up to 100 units. Only a first hit on the
            // Player layer counts as seen, so any collider in between, or a distance over 100,
            // blocks sight.
            if (Physics.Raycast(head.position, PlayerCamera.instance.transform.position - head.position,
                out hit, 100, -1, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Player"))
                {
                    onView = true;
                    Debug.DrawLine(head.position, PlayerCamera.instance.transform.position, new Color(1, 0.5f, 0.5f, 0.5f));
                }
            }
        }

        // боевой
        if (dangerLock && onView)
        {
            // With nothing in the sphere and no lock left, the old warn target is forgotten.
            if (collidersCount == 0 && stateLockT == 0)
            {
                warnTarget = null;
            }

            // Danger needs both trigger contact and sight. ChangeState runs only on entry, so the
            // path and looping sound are not restarted each frame, while the lock is refreshed
            // every frame of contact.
            stateTarget = BotState.Danger;
            if (state != stateTarget)
            {
                ChangeState(BotState.Danger);
            }
            state = stateTarget;

            stateLockT = _stateLockTDanger;

            return;
        }

        // проверка на близкие эмиттеры
        for (int i = 0; i < collidersCount; i++)
        {
            EmmiterBase emm = EmmiterBase.getEmmiter(cols[i]);
            if (emm == null) { continue; }

            // Keeps the emitter with the highest triggerPower, and a tie goes to the later
            // collider. While dangerLock is set but the player is unseen, checkWarn rejects all
            // emitters.
            if (checkWarn(emm)) // берет самый сильный звук
            {
                if (warnTarget != null)
                {
                    if (warnTarget.triggerPower <= emm.triggerPower)
                    {
                        warnTarget = emm;
                    }
                }
                else
                {
                    warnTarget = emm;
                }
            }
            // This sits inside the loop, so Warn is chosen only when something is in the sphere. A
            // kept warn target with collidersCount 0 leaves stateTarget at na, which then becomes
            // Walk.
            if (warnTarget != null)
            {
                stateTarget = BotState.Warn;
                if (state != stateTarget)
                {
                    // The lock is reset only when entering Warn from another state.
                    stateLockT = _stateLockTWarn;
                }
            }
        }

        // смена состояний

        if (collidersCount == 0 && stateLockT == 0)
        {
            // Same expiry rule as above, applied after the warn scan.
            warnTarget = null;
        }
        // na means nothing demanded attention, so the default is Walk.
        if (stateTarget == BotState.na)
        {
            stateTarget = BotState.Walk;
        }

        // режим
        if (stateTarget is BotState.Warn || stateTarget is BotState.Danger)
        {
            // Warn and Danger apply at once, ignoring the lock.
            if (state != stateTarget)
            {
                ChangeState(stateTarget);
            }
            state = stateTarget;
        }
        else
        {
            // Only Walk reaches here, and it waits for the lock. Idle lasts its 1 second lock and
            // then switches to Walk. Reaching zero while already walking also picks a fresh random
            // point.
            if (stateLockT == 0)
            {
                ChangeState(stateTarget);
            }
        }
    }
    /// <summary>
    /// Runs after States each frame. Idle and Walk pick a new goal when their lock expires. Warn
    /// and Danger re-path when the target drifts past the threshold.
    /// </summary>
    private void Destinations()
    {
        switch (state)
        {
            case BotState.Idle:
            case BotState.Walk:
                if (stateLockT == 0)
                {
                    UpdateDestination();
                }
                break;

            case BotState.Warn:
                // Warn follows warnTarget, so it relies on States keeping a target while in this
                // state.
                if (_navDistanceTreshold < Vector3.Distance(nav.destination, warnTarget.transform.position))
                {
                    nav.ResetPath();
                    nav.SetDestination(warnTarget.transform.position);
                }
                break;

            case BotState.Danger:
                if (_navDistanceTreshold < Vector3.Distance(nav.destination, Player.instance.transform.position))
                {
                    nav.ResetPath();
                    nav.SetDestination(Player.instance.transform.position);
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// A target is worth investigating only inside _warnRadius, while its shareDelay is positive,
    /// and never while dangerLock is set. Player refreshes its shareDelay while the left mouse
    /// button is held.
    /// </summary>
    private bool checkWarn(EmmiterBase target)
    {
        return Vector3.Distance(target.transform.position, transform.position) <= _warnRadius && 0 < target.shareDelay && dangerLock == false;
    }

    /// <summary>
    /// state is set first because UpdateDestination and UpdateAnim branch on it.
    /// </summary>
    public void ChangeState(BotState newState)
    {
        state = newState;
        // Also sets nav.speed, which UpdateAnim reads next, so this call must stay first. If Walk
        // finds no point, it re-enters ChangeState(Idle), and the lines below then see Idle.
        UpdateDestination();

        // Leaving Danger turns looping off, so the current danger clip plays out once instead of
        // repeating.
        UpdateAnim();

        if (state != BotState.Danger)
        {
            as_danger.loop = false;
        }
    }
    /// <summary>
    /// Animator speed is scaled from the agent speed just set: Danger 4 × 2 = 8, Walk 2.5 × 0.5 =
    /// 1.25, Warn 2 × 1 = 2 with Walk off, and Idle 2 × 0 = 0.
    /// </summary>
    void UpdateAnim()
    {
        if (state == BotState.Danger)
        {
            animator.SetBool("Walk", true);
            animator.speed = 4 * nav.speed;
        }
        else
        if (state == BotState.Walk)
        {
            animator.SetBool("Walk", true);
            animator.speed = 2.5f * nav.speed;
        }
        else
        {
            animator.SetBool("Walk", false);
            animator.speed = 2f * nav.speed;
        }
    }

    private void UpdateDestination()
    {
        switch (state)
        {
            case BotState.Idle:
                ChangeDestinationIdle();
                break;
            case BotState.Walk:
                ChangeDestinationWalk();
                break;
            case BotState.Warn:
                ChangeDestinationWarn();
                break;
            case BotState.Danger:
                ChangeDestinationDanger();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Restarts the danger clip from the beginning as a loop on each entry to Danger.
    /// </summary>
    AudioSource DangerSoundTemp()
    {
        as_danger.loop = true;
        as_danger.Play();
        return as_danger;
    }

    /// <summary>
    /// Stops in place; the 1 second lock is how long Idle lasts before Walk is chosen.
    /// </summary>
    private void ChangeDestinationIdle()
    {
        nav.speed = 0f;
        nav.SetDestination(transform.position);
        stateLockT = 1;
    }
    /// <summary>
    /// Wanders to a random reachable point within 10 units. Failing that, it idles.
    /// </summary>
    private void ChangeDestinationWalk()
    {
        nav.speed = 0.5f;

        Vector3? newPos = GetRandomNavMeshPosition(this.transform.position, 10);
        if (newPos != null)
        {
            nav.SetDestination((Vector3)newPos);
            // At speed 0.5 this gives 16 seconds before the next wander target.
            stateLockT = 8 / nav.speed;
        }
        else
        {
            Debug.Log("change Idle");
            ChangeState(BotState.Idle);
        }
    }
    private void ChangeDestinationWarn()
    {
        nav.speed = 1f;

        if (_navDistanceTreshold < Vector3.Distance(nav.destination, warnTarget.transform.position))
        {
            nav.ResetPath();
            nav.SetDestination(warnTarget.transform.position);
        }

        stateLockT = _stateLockTWarn;
    }
    private void ChangeDestinationDanger()
    {
        nav.speed = 2f;
        if (_navDistanceTreshold < Vector3.Distance(nav.destination, Player.instance.transform.position))
        {
            nav.ResetPath();
            nav.SetDestination(Player.instance.transform.position);
        }
        stateLockT = _stateLockTDanger;

        DangerSoundTemp();
    }

    /// <summary>
    /// Tries up to maxTries random points in a horizontal disc at the centre's height and snaps
    /// each to a NavMesh point within 1 unit. It returns null if every try misses, so floors far
    /// above or below the centre are never found.
    /// </summary>
    public static Vector3? GetRandomNavMeshPosition(Vector3 center, float radius, int maxTries = 10)
    {
        for (int i = 0; i < maxTries; i++)
        {
            // Генерация случайной точки в круге XZ
            Vector2 circle = UnityEngine.Random.insideUnitCircle * radius;
            Vector3 randomPoint = new Vector3(center.x + circle.x, center.y, center.z + circle.y);

            // Пытаемся проекцировать точку на ближайшую NavMesh-область
            if (NavMesh.SamplePosition(randomPoint, out NavMeshHit hit, 1f, NavMesh.AllAreas))
            {
                return hit.position; // Валидная позиция найдена
            }

            // Иначе пробуем снова
        }

        return null; // Не удалось найти подходящую точку
    }

    /// <summary>
    /// The emitter's audio source follows the enabled state.
    /// </summary>
    public override void Enable()
    {
        base.Enable();
        as_emmiter.enabled = true;
    }
    public override void Disable()
    {
        base.Disable();
        as_emmiter.enabled = false;
    }

    private float animSpeedPause = 1;
    /// <summary>
    /// The rigidbody is made kinematic so physics cannot move the bot while paused. The agent's
    /// path and velocity are saved before it is disabled.
    /// </summary>
    protected override void Pause()
    {
        base.Pause();

        if (rb != null)
        {
            pausedVel = rb.linearVelocity;
            pausedAngVel = rb.angularVelocity;
            pausedKinematic = rb.isKinematic;
            rb.isKinematic = true;
        }
        pausedPos = transform.position;

        if (animator != null)
        {
            animSpeedPause = animator.speed;
            animator.speed = 0f;
        }

        if (nav != null)
        {
            pausedNavPath = nav.path;
            pausedNavVel = nav.velocity;
            nav.enabled = false;
        }

        if (as_danger != null)
        {
            pausedDangerPlaying = as_danger.isPlaying;
            as_danger.Pause();
        }

        Disable();
    }
    protected override void Resume()
    {
        base.Resume();

        if (rb != null)
        {
            // Kinematic state is restored first because velocities are written only to a dynamic
            // body.
            rb.isKinematic = pausedKinematic;

            if (!rb.isKinematic)
            {
                rb.linearVelocity = pausedVel;
                rb.angularVelocity = pausedAngVel;
            }
        }
        // Snaps back to the saved position in case anything moved the transform while paused.
        transform.position = pausedPos;

        if (animator != null)
        {
            animator.speed = animSpeedPause;
        }

        if (nav != null)
        {
            // The agent is re-enabled only when its object is active, and then gets its saved path
            // and velocity back.
            if (nav.gameObject.activeInHierarchy)
            {
                nav.enabled = true;
                nav.SetPath(pausedNavPath);
                nav.velocity = pausedNavVel;
            }
        }

        // Only a danger sound that was heard goes on; one cued by a stun stays paused.
        if (as_danger != null && pausedDangerPlaying)
        {
            as_danger.UnPause();
        }

        Enable();
    }

    /// <summary>
    /// The warn sphere is yellow in Warn and grey otherwise. In Danger the kill sphere is black and
    /// the danger sphere red; otherwise the danger sphere is black.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (state == BotState.Warn)
        {
            Gizmos.color = Color.yellow;
        }
        else
        {
            Gizmos.color = Color.grey;
        }
        Gizmos.DrawWireSphere(transform.position, _warnRadius);

        if (state == BotState.Danger)
        {
            Gizmos.color = Color.black;
            Gizmos.DrawWireSphere(transform.position, _killRadius);
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.black;
        }
        Gizmos.DrawWireSphere(transform.position, _dangerRadius);
    }
}
