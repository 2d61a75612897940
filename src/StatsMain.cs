/*
 * Gameplay controller built on Stats. Escape while playing fires de_Pause, and the pause layer's
 * Navigate or Resume fires de_Resume. PauseMain and ResumeMain, subscribed while enabled, switch
 * game state, cursor, overlay, blur and reverb together, and components such as PauseSound listen
 * to the same delegates. R triggers Player.de_Death. The remaining public methods handle
 * restarting and the exit confirmation panel, each playing the UI click first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StatsMain : Stats
{
    /// <summary>
    /// Hides Stats.instance; Awake sets both, the base one through AwakeReqiered.
    /// </summary>
    public static StatsMain instance;
    public static System.Action de_Pause;
    public static System.Action de_Resume;

    [Header("StatsMain")]
    [SerializeField]
    protected UIPauseController UIPauseController;
    [SerializeField]
    public GameObject end_P;
    [SerializeField]
    public Image i_darkOverlay;
    [SerializeField]
    public GameObject v_worldBlur;
    public bool isLockCursor;

    protected override void OnEnable()
    {
        base.OnEnable();
        de_Pause += PauseMain;
        de_Resume += ResumeMain;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        de_Pause -= PauseMain;
        de_Resume -= ResumeMain;
    }

    /// <summary>
    /// Replaces the base Awake so AwakeReqiered runs first and the pause-specific statics follow;
    /// the world blur starts hidden.
    /// </summary>
    protected override void Awake()
    {
        AwakeReqiered();
        instance = this;
        v_worldBlur.SetActive(false);
        UIPauseController.instance = this.UIPauseController;
    }

    protected override void Update()
    {
        if (gameState == GameStates.Playing)
        {
            // Setting ignorInput to 10 makes NavigateLayers skip its next ten fixed steps, so the
            // same Escape press does not immediately close the pause layer it just opened.
            if (Input.GetKeyDown(KeyCode.Escape) && UILayer.instance.ignorInput == 0)
            {
                de_Pause?.Invoke();
                UILayer.instance.ignorInput = 10;
            }
            if (Input.GetKeyDown(KeyCode.R))
            {
                Player.de_Death?.Invoke();
            }
        }
    }

    void PauseMain()
    {
        gameState = GameStates.Paused;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        i_darkOverlay.gameObject.SetActive(true);
        UIPauseController.gameObject.SetActive(true);
        exit_P.SetActive(false);
        v_worldBlur.SetActive(true);
        reverb.SetActive(false);
        // Called without a null check, so some Stats must be subscribed; base.OnEnable subscribed
        // this one.
        Stats.de_soundUI();
    }

    void ResumeMain()
    {
        gameState = GameStates.Playing;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        i_darkOverlay.gameObject.SetActive(false);
        UIPauseController.gameObject.SetActive(false);
        // The exit confirmation is closed on both pause and resume.
        exit_P.SetActive(false);
        v_worldBlur.SetActive(false);
        reverb.SetActive(true);
        Stats.de_soundUI();
    }

    public void Restart()
    {
        Stats.de_soundUI();
        // Reloads the current scene by build index through the same fade.
        SceneLoader.instance.Load(SceneManager.GetActiveScene().buildIndex);
    }

    public override void Exit()
    {
        Stats.de_soundUI();
        exit_P.SetActive(true);
    }

    public virtual void ExitDecline()
    {
        Stats.de_soundUI();
        exit_P.SetActive(false);
    }

    public virtual void ExitAccept()
    {
        Stats.de_soundUI();
        // Build index 0 is the scene SceneLoader treats as the menu.
        SceneLoader.instance.Load(0);
    }
}
