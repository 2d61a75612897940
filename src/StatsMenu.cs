using UnityEngine;

/// <summary>
/// Menu controller that builds an 11 by 11 maze and starts the game scene.
/// </summary>
public class StatsMenu : Stats
{
    [Header("StatsMenu")]
    public GameObject UI;
    public bool[,] maze = new bool[0,0];

    protected override void Awake()
    {
        maze = new MazeGenerator().GenerateMaze(11, 11);
    }

    /// <summary>
    /// AwakeReqiered is deferred to Start here, after the maze is generated in Awake; the saved
    /// settings and the scene loader follow it.
    /// </summary>
    protected override void Start() {
        AwakeReqiered();
        StartRequired();
        Stats.instance = this;
        gameState = GameStates.Menu;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    protected override void Update()
    {
        base.Update();
    }

    public void Play()
    {
        // Ignores repeated Play presses once the transition has begun.
        if (gameState == GameStates.Cutscene)
        {
            return;
        }
        gameState = GameStates.Cutscene;
        UI.SetActive(false);
        Stats.de_soundUI();
        SceneLoader.instance.Load(1);
    }

    public void Exit()
    {
        Stats.de_soundUI();
        Application.Quit();
    }
}
