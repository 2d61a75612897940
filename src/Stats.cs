/*
 * Base scene controller. Its Awake publishes itself and its UI controllers as static instances and
 * initializes Data, and its Start makes sure a SceneLoader exists and loads or seeds the saved
 * sensitivity and volume. FixedUpdate drives Escape-key layer navigation and switches reverb by
 * game state. The de_soundUI delegate, subscribed while enabled, plays the button click for any
 * caller. Subclasses override the Unity callbacks but call AwakeReqiered and StartRequired to keep
 * this setup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Stats : MonoBehaviour
{
    /// <summary>
    /// ReleaseSwitcher reads this in its Awake to decide which objects stay active.
    /// </summary>
    public static bool release = true;
    public static Stats instance;
    public static System.Action de_soundUI;

    [Header("Stats")]
    [SerializeField]
    protected UILayer UILayer;
    [SerializeField]
    protected UISettingsController settingsController;
    [SerializeField]
    protected GameObject sceneLoader_prf;
    [SerializeField]
    protected AudioSource soundsUI;
    [SerializeField]
    protected GameObject exit_P;
    [SerializeField]
    public GameObject reverb;
    [SerializeField]
    public GameObject error_prf;
    [Header("Debug")]
    public GameStates gameState = GameStates.Playing;
    [SerializeField]
    public Material m_main;

    protected virtual void OnEnable()
    {
        de_soundUI += UIsound;
    }

    protected virtual void OnDisable()
    {
        de_soundUI -= UIsound;
    }

    protected virtual void Awake()
    {
       AwakeReqiered();
    }

    /// <summary>
    /// UILayer.OnEnable reads UILayer.instance, so that assignment has to happen before any layer
    /// is enabled.
    /// </summary>
    protected virtual void AwakeReqiered()
    {
        instance = this;
        UILayer.instance = UILayer;
        UISettingsController.instance = settingsController;
        Data.Initialize();
        m_main.color = new Color(0, 0, 0, 0);
    }

    protected virtual void Start()
    {
        StartRequired();
    }

    protected void StartRequired()
    {
        // Creates the persistent loader the first time any controller starts; later scenes reuse
        // the one kept by DontDestroyOnLoad.
        if (SceneLoader.instance == null)
        {
            SceneLoader.instance = GameObject.Instantiate(sceneLoader_prf).GetComponent<SceneLoader>();
        }
        // A missing "gameEnter" key means first launch, so defaults of 0.5 are written before
        // being read back below.
        if (PlayerPrefs.HasKey("gameEnter"))
        {
            PlayerPrefs.SetInt("gameEnter", 1);
            PlayerPrefs.Save();
        }
        else
        {
            UISettingsController.instance.ResetSettings();
            Data.globalSensetivity = 0.5f;
            Data.globalVolume = 0.5f;
            PlayerPrefs.SetInt("gameEnter", 0);
            PlayerPrefs.SetFloat("sens", Data.globalSensetivity);
            PlayerPrefs.SetFloat("volume", Data.globalVolume);
            PlayerPrefs.SetString("save", "");
            PlayerPrefs.Save();
            AudioListener.volume = Data.globalVolume;
        }
        // Both branches end here, so the values always come from PlayerPrefs; right after first
        // launch both read back as 0.5.
        Data.globalSensetivity = PlayerPrefs.GetFloat("sens");
        Data.globalVolume = PlayerPrefs.GetFloat("volume");
        AudioListener.volume = Data.globalVolume;
        UISettingsController.instance.sensSl.value = Data.globalSensetivity;
        UISettingsController.instance.volumeSl.value = Data.globalVolume;
    }

    protected virtual void Update()
    {
    }

    protected virtual void FixedUpdate()
    {
        // NavigateLayers also counts down ignorInput, so the input cooldown is measured in fixed
        // steps.
        UILayer.NavigateLayers();
        // During cutscenes reverb keeps whatever state it already had.
        if (gameState != GameStates.Cutscene)
        {
            // Reverb is on except while paused.
            reverb.SetActive(gameState != GameStates.Paused);
        }
    }

    /// <summary>
    /// PlayOneShot lets rapid clicks overlap instead of restarting a single clip.
    /// </summary>
    private void UIsound() {
        soundsUI.PlayOneShot(global.GetSound("UI/Sounds/ButtonUI"), 0.8f);
    }

    public virtual void Exit() {}
}
