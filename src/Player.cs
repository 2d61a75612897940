/*
 * Runs the first-person player as an emitter. While playing, holding the left mouse button keeps
 * it enabled with shareDelay refreshed, the right button throws one emitter prefab from a limited
 * stock, and R raises the death event. Footstep audio follows movement. The static de_Death and
 * de_Finish actions are subscribed in OnEnable and drive the death and finish coroutines here and
 * the hand-animator stops in PlayerCamera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

public class Player : EmmiterBase
{
    /// <summary>
    /// Set in both Awake and OnEnable and cleared in OnDisable, so it points at the enabled player.
    /// </summary>
    public static Player instance;

    /// <summary>
    /// Raised by Death and the R key; Bot kills reach it through Death. de_Finish is raised by
    /// Finish.
    /// </summary>
    public static Action de_Death;
    public static Action de_Finish;

    [Header("Player")]
    public GameObject col;
    public GameObject mesh;
    public GameObject emmiter_prf;

    public EntityAnim anim = EntityAnim.Idle;
    [HideInInspector] public PlayerController Controller;
    [HideInInspector] public Camera Cam, CamUI, CamHand;
    [HideInInspector] public GameObject playerUI;
    [HideInInspector] public Animator animator;
    [HideInInspector] public AudioSource as_footsteps;
    public TMP_Text t_emmiter;
    public LayerMask playerMask;

    [Header("Debug")]
    public bool godMod;

    public Transform sharedPlayer;

    public WalkSound walkSound;
    /// <summary>
    /// Built in Start and indexed by HandleSounds, so both categories must be present.
    /// </summary>
    public Dictionary<WalkSound, SoundInfo> footStepsSounds;

    /// <summary>
    /// Remaining throwable emitters; the label is blank at 0.
    /// </summary>
    public int emmiters;

    protected override void OnEnable()
    {
        base.OnEnable();
        instance = this;
        de_Death += DeathAction;
        de_Finish += Finish;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        instance = null;
        de_Death -= DeathAction;
        de_Finish -= Finish;
    }
    protected override void Awake()
    {
        base.Awake();
        instance = this;

        pointsCount = 5;
        pointSize = 0.015f;

        lifetime = 10f;
        range = 3;
        radius = 1;
        depthError = 0.05f;
        precisionError = 0.05f;

        isPlayer = true;

        colors[0] = 0;

        // The emitter starts off, and Update enables it only while the left button is held.
        Disable();

        Controller = GetComponent<PlayerController>();
        animator = GetComponent<Animator>();
        as_footsteps = GetComponent<AudioSource>();

        if (as_footsteps.isPlaying) { as_footsteps.Pause(); }
    }

    protected override void Start()
    {
        base.Start();

        // Reads PlayerCamera.instance, which that component sets in its Awake.
        Cam = PlayerCamera.instance.cam;
        CamUI = PlayerCamera.instance.camUI;
        CamHand = PlayerCamera.instance.camHands;

        footStepsSounds = new Dictionary<WalkSound, SoundInfo>
        {
            [WalkSound.Walk] = new SoundInfo(global.GetSound("Entity/Sounds/Walk"), 0.7f),
            [WalkSound.Run] = new SoundInfo(global.GetSound("Entity/Sounds/Run"), 1f)
        };
    }

    protected override void Update()
    {
        base.Update();

        if (StatsMain.instance.gameState == GameStates.Playing)
        {
            HandleSounds();

            if (Input.GetMouseButton(0))
            {
                if (!isActive)
                {
                    Enable();
                }
                // Refreshed every held frame, so Bot.checkWarn keeps seeing a positive value while
                // the player emits.
                shareDelay = _shareDelay;
            }
            else
            {
                if (isActive)
                {
                    Disable();
                }
            }

            // A false isLockCursor means normal play: the cursor is hidden and locked. A true
            // value frees it.
            if (!StatsMain.instance.isLockCursor)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            else
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }

            if (Input.GetMouseButtonDown(1))
            {
                if (0 < emmiters)
                {
                    emmiters--;

                    GameObject emm = Instantiate(emmiter_prf);
                    // Spawns 0.5 below the camera and launches at 5 units/s along its forward plus
                    // 1 unit/s along its up.
                    emm.transform.position = PlayerCamera.instance.transform.position - 0.5f * Vector3.up;
                    emm.GetComponent<Rigidbody>().linearVelocity = 5 * PlayerCamera.instance.transform.forward + PlayerCamera.instance.transform.up;
                }
            }
            t_emmiter.text = emmiters == 0 ? "" : emmiters.ToString();

            if (Input.GetKeyDown(KeyCode.R))
            {
                de_Death?.Invoke();
                return;
            }
        }
    }
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        switch (StatsMain.instance.gameState)
        {
            case GameStates.Playing:
                break;
        }
    }

    /// <summary>
    /// Changes the footstep clip only when the category changes, so the source is not restarted
    /// every frame.
    /// </summary>
    public virtual void HandleSounds()
    {
        bool TryChangeSound(WalkSound target)
        {
            if (walkSound != target)
            {
                walkSound = target;
                SoundManager.ChangeSound(as_footsteps, footStepsSounds[target]);
                return true;
            }
            return false;
        }

        // Airborne counts as stopped even with keys held.
        if (0 < Inputs.WASD.magnitude && Controller.isGrounded)
        {
            if (PlayerController.instance.canSprint)
            {
                TryChangeSound(WalkSound.Run);
            }
            else
            {
                TryChangeSound(WalkSound.Walk);
            }
        }
        else
        {
            // Marking na makes the next step count as a change and reapply a clip.
            if (walkSound != WalkSound.na)
            {
                walkSound = WalkSound.na;
                as_footsteps.Pause();
            }
        }
    }

    private float animSpeedPause = 1;
    protected override void Pause()
    {
        base.Pause();

        if (animator != null)
        {
            animSpeedPause = animator.speed;
            animator.speed = 0;
        }
    }
    protected override void Resume()
    {
        base.Resume();

        if (animator != null)
        {
            animator.speed = animSpeedPause;
        }
    }

    private void Finish()
    {
        StartCoroutine(IFinish());
    }
    /// <summary>
    /// Fades over 3.5 seconds. Image alpha climbs from 0 to 1 and listener volume falls linearly,
    /// so at 1.75 s both are at half. The animator slows the same way, and footsteps fade out
    /// within the first second.
    /// </summary>
    private IEnumerator IFinish()
    {
        SoundManager.PlaySound(global.GetSound("Finish"), transform.position);

        var image = StatsMain.instance.end_P.GetComponent<UnityEngine.UI.Image>();
        image.gameObject.SetActive(true);
        // Bots run their logic only while Stats.instance.gameState is Playing, so they freeze from
        // here.
        Stats.instance.gameState = GameStates.Cutscene;

        Stats.instance.reverb.SetActive(false);

        float footstepsVolume = as_footsteps.volume;

        float speed = 1f;
        if (animator) { speed = animator.speed; }

        float start = 0f;
        float end = 3.5f;
        Color color = 0.9f * new Color(1, 1, 1, 0);
        image.color = color;
        while (start < end)
        {
            start += Time.deltaTime;

            as_footsteps.volume = Mathf.Clamp01(1 - start) * footstepsVolume;
            color.a = start / end;
            image.color = color;
            AudioListener.volume = Data.globalVolume * (1 - start / end);

            if (animator)
            {
                animator.speed = speed * (1 - start / end);
            }

            yield return null;
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Volume is put back but the listener is paused, leaving the game silent.
        AudioListener.volume = Data.globalVolume;
        AudioListener.pause = true;
    }

    /// <summary>
    /// Disables the emitter and then raises de_Death, which starts the death coroutine and stops
    /// the camera's hand animator.
    /// </summary>
    public override void Death()
    {
        Disable();
        de_Death?.Invoke();
    }
    void DeathAction()
    {
        StartCoroutine(IDeathAction());
    }
    /// <summary>
    /// Slows the animator to a stop over 0.25 seconds and then hands the view to a tumbling physics
    /// camera. It waits 0.5 seconds and then fades the listener out over 1 second behind the dark
    /// overlay.
    /// </summary>
    private IEnumerator IDeathAction()
    {
        Debug.Log("Death");

        SoundManager.PlaySound(global.GetSound("Entity/Sounds/Death"), PlayerCamera.instance.transform.position, 1f, 0.8f, PlayerCamera.instance.transform);

        float speed = 1f;
        if (animator) { speed = animator.speed; }

        float start = 0f;
        float end = 0.25f;
        while (start < end)
        {
            start += Time.deltaTime;

            if (animator)
            {
                animator.speed = speed * (1 - start / end);
            }

            yield return null;
        }

        // PlayerCamera.Update returns in any state but Playing, so the camera stops tracking the
        // head and only its rigidbody moves it.
        Stats.instance.gameState = GameStates.Cutscene;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        StatsMain.instance.end_P.SetActive(true);

        if (!PlayerCamera.instance.GetComponent<BoxCollider>())
        {
            PlayerCamera.instance.gameObject.AddComponent<BoxCollider>();
        }

        Rigidbody rb;
        if (PlayerCamera.instance.TryGetComponent<Rigidbody>(out rb) == false)
        {
            rb = PlayerCamera.instance.gameObject.AddComponent<Rigidbody>();
        }

        rb.angularDamping = 1f;

        // Multiplying by the camera's rotation turns the local spin into world axes; the spin is
        // mostly about the camera's own right axis.
        rb.angularVelocity = PlayerCamera.instance.transform.rotation * new Vector3(-3f, 0.5f, 0.5f);

        // Removes the player's rigidbody and the collider at body/collider, which must exist.
        Destroy(GetComponent<Rigidbody>());
        Destroy(transform.Find("body").Find("collider").GetComponent<Collider>());

        if (animator != null)
        {
            animator.speed = 0;
            animator.StopPlayback();
        }
        if (as_footsteps != null)
        {
            as_footsteps.Stop();
        }

        start = 0f;
        end = 0.5f;
        while (start < end)
        {
            start += Time.deltaTime;
            yield return null;
        }

        start = 0f;
        end = 1f;
        while (start < end)
        {
            start += Time.deltaTime;

            StatsMain.instance.i_darkOverlay.color = Color.black;
            StatsMain.instance.i_darkOverlay.gameObject.SetActive(true);

            AudioListener.volume = Data.globalVolume * (1 - start / end);

            yield return null;
        }
    }
}
