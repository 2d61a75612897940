/*
 * First-person camera. While playing, it turns from mouse input scaled by global and local
 * sensitivity, eases its position toward the player's head, and drives the hands animator from
 * movement. Pause, Resume, death and finish only change the hands animator speed, through static
 * events from StatsMain and Player.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
    public static PlayerCamera instance;

    private Inputs Inputs;
    public float _sens = 2f;
    [SerializeField] private float _camSpeed = 50;
    [SerializeField] private Vector3 _offset = new Vector3(0, 0, 0);
    public float underWaterHeight = -2;

    [Header("Debug")]
    public Vector2 rot = Vector2.zero;

    private Player player;

    public Camera cam;
    public Camera camUI;
    public Camera camHands;
    public Animator animatorInHandContainer, animatorHand;

    Transform head;

    void OnEnable()
    {
        instance = this;
        Player.de_Death += DeathAction;
        Player.de_Finish += FinishAction;
    }
    void OnDisable()
    {
        instance = null;
        Player.de_Death -= DeathAction;
        Player.de_Finish -= FinishAction;
    }
    private void Awake()
    {
        instance = this;
        StatsMain.de_Pause += Pause;
        StatsMain.de_Resume += Resume;
    }
    private void OnDestroy()
    {
        StatsMain.de_Pause -= Pause;
        StatsMain.de_Resume -= Resume;
    }

    void Start()
    {
        // Pitch comes from the camera's current angle and yaw from the player's facing.
        rot = new Vector2(transform.eulerAngles.x, Player.instance.transform.eulerAngles.y);

        player = Player.instance;
        // Requires a body/head child under the player.
        head = Player.instance.transform.Find("body").Find("head");
    }
    void Update()
    {
        // Any state other than Playing skips both look and follow.
        switch (StatsMain.instance.gameState)
        {
            case GameStates.Playing:
                break;

            default:
                return;
        }

        HandleAnimations();

        if (!StatsMain.instance.isLockCursor)
        {
            // Mouse Y is negated into pitch and mouse X goes to yaw.
            rot += Data.globalSensetivity * _sens * new Vector2(-Inputs.Mouse.y, Inputs.Mouse.x);

            // Pitch stays between -80 (up) and 85 (down).
            rot = new Vector2(Mathf.Clamp(rot.x, -80, 85), rot.y);

            // Yaw wraps once it passes ±360, for example 365 becomes 5.
            if (360f < rot.y)
            {
                rot.y -= 360f;
            }
            if (rot.y < -360f)
            {
                rot.y += 360f;
            }

            transform.localRotation = Quaternion.Euler(rot.x, rot.y, 0);
        }

        if (head)
        {
            // The step fraction is _camSpeed × sqrt(distance) × deltaTime, so larger gaps close
            // faster. At distance 1 and 0.016 s this is 0.8, and Lerp caps the fraction at 1.
            transform.position = Vector3.Lerp(transform.position, head.position + _offset,
                _camSpeed * Mathf.Pow(Vector3.Distance(transform.position, head.position + _offset), 0.5f) * Time.deltaTime);
        }
    }



    /// <summary>
    /// player.anim guards the Walk bool so it is set only on change. Sprinting plays the hands at
    /// 1.5× speed.
    /// </summary>
    public void HandleAnimations()
    {
        if (0 < Inputs.WASD.magnitude && player.Controller.isGrounded)
        {
            if (player.anim != EntityAnim.Walk)
            {
                player.anim = EntityAnim.Walk;
                animatorInHandContainer.SetBool("Walk", true);
            }

            if (PlayerController.instance.canSprint)
            {
                animatorInHandContainer.speed = 1.5f;
            }
            else
            {
                animatorInHandContainer.speed = 1f;
            }
        }
        else
        {
            if (player.anim != EntityAnim.Idle)
            {
                player.anim = EntityAnim.Idle;
                animatorInHandContainer.SetBool("Walk", false);
            }

            animatorInHandContainer.speed = 1f;
        }
    }

    private float animSpeedPause = 1;
    /// <summary>
    /// The speed is saved so Resume can restore it.
    /// </summary>
    private void Pause()
    {
        if (animatorInHandContainer != null)
        {
            animSpeedPause = animatorInHandContainer.speed;
            animatorInHandContainer.speed = 0;
        }
    }
    private void Resume()
    {
        if (animatorInHandContainer != null)
        {
            animatorInHandContainer.speed = animSpeedPause;
        }
    }
    public void DeathAction()
    {
        if (animatorInHandContainer != null)
        {
            animatorInHandContainer.speed = 0;
        }
    }

    public void FinishAction()
    {
        if (animatorInHandContainer != null)
        {
            animatorInHandContainer.speed = 0;
        }
    }
}
