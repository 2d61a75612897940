/*
 * Plays the game through the Play helpers: each test starts a scene with Game or Start, feeds text
 * commands to Do, and then checks singletons, objects found in the scene, the message Log and the
 * draw counts in Graphics.lastFrame. Tests share static state such as the Stats.release flag and
 * Time.frameDeltaTime, so a test that changes either sets it back before it ends. Alone sets up a
 * quiet maze by removing devices and parking every creature far away. Most tests end with
 * NoExceptions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;

public class GameTests
{
    static Player P => Player.instance;
    static PlayerController Controller => PlayerController.instance;
    /// <summary>
    /// Matches only instantiated copies, whose names end in "(Clone)". For example, Count("wall")
    /// counts objects named "wall(Clone)" and ignores any object named plain "wall".
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name + "(Clone)");

    /// <summary>The creatures out of the way and the centre pickup gone, for a test of its own.</summary>
    static Bot Alone()
    {
        // Removes every Emmiter in the scene, including the one lying in the centre of the maze,
        // so that device counts start from zero.
        foreach (var e in Object.FindObjectsOfType<Emmiter>()) Object.DestroyImmediate(e.gameObject);
        var bots = Object.FindObjectsOfType<Bot>();
        // Lines the creatures up along z = -48 at x = -44, -40, -36 and so on, 4 apart, which
        // keeps them well away from the start at the origin. bots[0] needs at least one creature
        // to exist, and MazeIsBuiltAsDesigned checks that there is one.
        for (int i = 0; i < bots.Length; i++) bots[i].transform.position = new Vector3(-44 + 4 * i, 0, -48);
        return bots[0];
    }

    [Fact]
    public void MazeIsBuiltAsDesigned()
    {
        Game();
        bool[,] maze = Maze.instance.maze;
        Assert.Equal(51, maze.GetLength(0));
        // Adds up the open cells along the four edge rows and columns. A corner cell would be
        // counted twice. Exactly 4 open edge cells matches the 4 Finish objects checked next.
        int border = Enumerable.Range(0, 51).Sum(i => (maze[0, i] ? 1 : 0) + (maze[50, i] ? 1 : 0) + (maze[i, 0] ? 1 : 0) + (maze[i, 50] ? 1 : 0));
        Assert.Equal(4, border);
        Assert.Equal(4, Object.FindObjectsOfType<Finish>().Length);
        // The 5×5 block at indices 23..27 is centred on cell 25 of the 51-cell grid and must be
        // fully open.
        for (int x = 23; x <= 27; x++)
            for (int y = 23; y <= 27; y++) Assert.True(maze[x, y]);
        Assert.InRange(Object.FindObjectsOfType<Emmiter>().Length, 3, 5);
        int closed = maze.Cast<bool>().Count(open => !open);
        // Every closed cell gets exactly one wall, of either variant.
        Assert.Equal(closed, Count("wall") + Count("wall1"));
        // The share of the second wall variant must lie between 1/25 and 1/5 of the closed cells.
        // With 1000 closed cells, that is 40 to 200.
        Assert.InRange(Count("wall1"), closed / 25, closed / 5);
        Assert.InRange(Count("seal"), 1, maze.Length - closed);
        var bots = Object.FindObjectsOfType<Bot>();
        Assert.InRange(bots.Length, 1, 5);
        // No creature may start within the square |x| ≤ 6 and |z| ≤ 6 around the player's start.
        Assert.All(bots, b => Assert.True(Mathf.Max(Mathf.Abs(b.transform.position.x), Mathf.Abs(b.transform.position.z)) > 6));
        Assert.True(NavMesh.SamplePosition(P.transform.position, out _, 1, NavMesh.AllAreas));
        NoExceptions();
    }

    [Fact]
    public void AmbientSoundsComeEvery20To39Seconds()
    {
        Start(Scenes.Menu);
        Do("click Play");
        // Waits at most 200 frames of 0.02 s, or 4 s, for the active scene to leave build index 0,
        // the menu.
        for (int i = 0; i < 200 && SceneManager.GetActiveScene().buildIndex == 0; i++) Do("wait 0.02");
        float Next()
        {
            int before = Log.Count(l => l == "PlayRandomSound");
            float start = Time.time;
            while (Log.Count(l => l == "PlayRandomSound") == before && Time.time - start < 41) Do("wait 0.02");
            return Time.time - start;
        }
        // The first sound is timed from the scene load, so it may come at any point up to 20 s.
        // The gap to the second must lie between 20 and 39 s, with a frame or so of slack on each
        // side.
        Assert.InRange(Next(), 0, 20.05f);
        Assert.InRange(Next(), 19.9f, 40.1f);
    }

    [Fact]
    public void PlayerMovesStopsAtWallsSprintsCrouchesAndJumps()
    {
        Game();
        Alone();
        float Walk(string keys)
        {
            // Each call resets the player to (0, 0, -2), so the returned distance covers only the
            // keys held this time.
            Do("wait 0.5", "put Player 0 0 -2", $"key {keys} 0.5");
            return (P.transform.position - new Vector3(0, 0, -2)).magnitude;
        }
        float walked = Walk("W");
        // Covering 0.8 to 1.75 units in 0.5 s means a walking speed of roughly 1.6 to 3.5 units
        // per second.
        Assert.InRange(walked, 0.8f, 1.75f);
        Assert.True(PlayerCamera.instance.animatorInHandContainer.GetBool("Walk"));
        Assert.Equal("Entity/Sounds/Walk", P.as_footsteps.clip.name);
        Assert.True(Walk("W+D") < walked - 0.1f);
        Assert.True(Walk("W+LeftShift") > walked + 0.1f);
        Assert.True(Controller.isSprinting);
        Assert.Equal("Entity/Sounds/Run", P.as_footsteps.clip.name);
        // Straight on along x = 0 up to the first closed cell; the body is 0.3 thick.
        int row = 28;
        while (Maze.instance.maze[25, row]) row++;
        Do("wait 0.5", "put Player 0 0 -2", "key W 16");
        // Cell 25 lies at world 0, and each cell is 2 units wide. If row is 30, the closed cell is
        // centred at z = 10 and its face is at z = 9, so the player must stop between 8.5 and
        // 8.71.
        Assert.InRange(P.transform.position.z, 2 * (row - 25) - 1.5f, 2 * (row - 25) - 1.29f);
        Do("key C 0.2");
        Assert.True(Controller.isCrouching);
        Assert.Equal(0.4f, Controller.body.transform.localScale.y);
        Do("wait 0.1");
        // Crouching lasts only while C is held. After the key is released, the player stands again
        // within 0.1 s.
        Assert.False(Controller.isCrouching);
        Do("key Space", "wait 0.2");
        // 0.2 s after the jump, the player is 0.2 to 0.6 units up. Within a further second they
        // are back on the floor.
        Assert.InRange(P.transform.position.y, 0.2f, 0.6f);
        Do("wait 1");
        Assert.InRange(P.transform.position.y, -0.01f, 0.01f);
        Assert.True(Controller.isGrounded);
        NoExceptions();
    }

    [Fact]
    public void MouseTurnsTheViewWithinPitchLimits()
    {
        Game();
        Do("look 3 0 0.2");
        Assert.Equal(30, PlayerCamera.instance.transform.eulerAngles.y, 1);
        Do("wait 0.1");
        Assert.Equal(30, P.transform.eulerAngles.y, 1);
        Do("look 0 10 1");
        // The pitch clamps at -80 when looking up and at 85 when looking down, however far the
        // mouse moves.
        Assert.Equal(-80, PlayerCamera.instance.rot.x);
        Do("look 0 -10 1");
        Assert.Equal(85, PlayerCamera.instance.rot.x);
        var camera = PlayerCamera.instance;
        camera.enabled = false;
        camera.enabled = true;
        Do("key W 0.1");
        // Turning the camera off and on again keeps the same singleton instance.
        Assert.Same(camera, PlayerCamera.instance);
        NoExceptions();
    }

    [Fact]
    public void EmittingLeavesPointsThatFade()
    {
        Game();
        var bot = Alone();
        bot.transform.position = new Vector3(0, 0, 3);
        Do("mouse 0 0.5");
        Assert.True(P.isActive);
        // With the creature 3 units ahead, emitting draws particles and leaves at least one point
        // with colour id 2.
        Assert.True(Graphics.lastFrame["particle0"] > 0);
        Assert.Contains(P.particles, p => p.colorId == 2);
        bot.gameObject.SetActive(false);
        Do("wait 0.1");
        Assert.False(P.isActive);
        int points = P.particles.Count;
        Do("wait 1");
        // The points neither grow nor fade during the first second after emitting stops. About ten
        // seconds later all of them are gone and none are drawn.
        Assert.Equal(points, P.particles.Count);
        Do("wait 9");
        Assert.Empty(P.particles);
        Assert.False(Graphics.lastFrame.ContainsKey("particle0"));
    }

    [Fact]
    public void ThrowingSpendsTheStock()
    {
        Game();
        Alone();
        P.emmiters = 2;
        Do("mouse 1");
        // Each right click spends one device from the stock. With the stock at zero, the counter
        // text is empty and a further click adds no device, so only two exist.
        Assert.Equal(1, P.emmiters);
        var device = One<Emmiter>();
        Do("wait 0.3");
        Assert.True(device.transform.position.z > P.transform.position.z + 1);
        Do("mouse 1", "wait 0.1");
        Assert.Equal(0, P.emmiters);
        Assert.Equal("", P.t_emmiter.text);
        Do("mouse 1", "wait 0.1");
        Assert.Equal(2, Object.FindObjectsOfType<Emmiter>().Length);
        Do("wait 2");
        // After 2 s both devices rest at a height of 0.1 to 0.2.
        Assert.All(Object.FindObjectsOfType<Emmiter>(), e => Assert.InRange(e.transform.position.y, 0.1f, 0.2f));
        NoExceptions();
    }

    [Fact]
    public void PickingUpAfterTheCooldownAddsOne()
    {
        Game();
        Alone();
        P.emmiters = 1;
        Do("mouse 1", "wait 0.1");
        // It leaves the hand touching the player, and the cooldown keeps it.
        var device = One<Emmiter>();
        Assert.True(device);
        // After the pickup cooldown, walking forward for 2 s reaches the device. It is removed,
        // the stock rises back to 1, the pickup sound plays, and a plain EmmiterBase holding
        // points stays behind.
        Do("wait 1.5", "key W 2");
        Assert.False(device);
        Assert.Equal(1, P.emmiters);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip && s.clip.name == "Entity/Sounds/EmmiterPickUp");
        Assert.Contains(Object.FindObjectsOfType<EmmiterBase>(), e => e.GetType() == typeof(EmmiterBase) && e.particles.Count > 0);
        NoExceptions();
    }

    [Fact]
    public void CreaturesRoamWarnChaseKillAndFallForDevices()
    {
        Game();
        var bot = Alone();
        Assert.All(Object.FindObjectsOfType<Bot>(), b => Assert.Equal(BotState.Walk, b.state));
        bot.transform.position = new Vector3(0, 0, 4);
        Do("mouse 0 0.2");
        // A creature 4 units away, while the player emits, switches to Warn. It then heads for the
        // player at speed 1, and at 2.5 units it switches to Danger at speed 2.
        Assert.Equal(BotState.Warn, bot.state);
        Assert.Equal(1, bot.nav.speed);
        Assert.Equal(P.transform.position, bot.nav.destination);
        bot.transform.position = new Vector3(0, 0, 2.5f);
        Do("wait 0.1");
        Assert.Equal(BotState.Danger, bot.state);
        Assert.Equal(2, bot.nav.speed);
        Do("wait 2");
        Assert.Contains("kill", Log);
        Assert.Contains("Death", Log);

        Game();
        bot = Alone();
        P.emmiters = 1;
        bot.transform.position = new Vector3(0, 0, 1);
        // Speed 0 holds the creature at 1 unit away, so the thrown device reaches it. The device
        // is used up, and the creature goes Idle with 2.3 to 3 s of stun left.
        bot.nav.speed = 0;
        Do("mouse 1", "wait 0.5");
        Assert.Empty(Object.FindObjectsOfType<Emmiter>());
        Assert.Equal(BotState.Idle, bot.state);
        Assert.InRange(bot.stunLockT, 2.3f, 3);

        bot.transform.position = new Vector3(0, 0, 300);
        float lockT = bot.stunLockT;
        Do("wait 0.5");
        // At 300 units from the player, the stun timer does not change over half a second.
        Assert.Equal(lockT, bot.stunLockT);
        NoExceptions();
    }

    [Fact]
    public void DeathShowsTheEndAndRestartPlaysAgain()
    {
        Game();
        Do("key R", "wait 2");
        Assert.Contains("Death", Log);
        var stats = StatsMain.instance;
        Assert.Equal(GameStates.Cutscene, stats.gameState);
        Assert.True(stats.end_P.activeSelf);
        Assert.True(stats.i_darkOverlay.gameObject.activeSelf);
        Assert.True(Cursor.visible);
        Assert.True(PlayerCamera.instance.GetComponent<Rigidbody>());
        // After death the camera has a Rigidbody and a nonzero pitch, and the audio volume is 0.
        Assert.NotEqual(0, PlayerCamera.instance.transform.eulerAngles.x);
        Assert.Equal(0, AudioListener.volume);
        Do("click Restart", "wait 2.2");
        // Restarting reloads scene 1 with a new StatsMain, and play resumes.
        Assert.NotSame(stats, StatsMain.instance);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(GameStates.Playing, Stats.instance.gameState);
        NoExceptions();
    }

    [Fact]
    public void FinishFadesToTheEnd()
    {
        Game();
        Alone();
        var finish = One<Finish>().transform.position;
        // Standing on a finish cell starts the cutscene within 0.1 s. The end panel is half faded
        // about 1.8 s in, and audio pauses by 3.6 s.
        Do($"put Player {finish.x} 0 {finish.z}", "wait 0.1");
        Assert.Equal(GameStates.Cutscene, Stats.instance.gameState);
        Do("wait 1.7");
        Assert.InRange(StatsMain.instance.end_P.GetComponent<UnityEngine.UI.Image>().color.a, 0.4f, 0.6f);
        Assert.False(AudioListener.pause);
        Do("wait 1.8");
        Assert.True(AudioListener.pause);
        NoExceptions();
    }

    [Fact]
    public void PauseFreezesTheWorldAndKeepsPointsDrawn()
    {
        Game();
        Do("mouse 0 0.3", "key Escape");
        var stats = StatsMain.instance;
        Assert.Equal(GameStates.Paused, stats.gameState);
        Assert.True(stats.i_darkOverlay.gameObject.activeSelf);
        Assert.True(UIPauseController.instance.gameObject.activeSelf);
        Assert.True(Cursor.visible);
        var bots = Object.FindObjectsOfType<Bot>().Select(b => b.transform.position).ToList();
        // The sum of all draw counts from the last frame must stay the same while paused, so the
        // points go on being drawn unchanged.
        int drawn = Graphics.lastFrame.Values.Sum();
        Do("wait 0.02");
        Assert.False(stats.reverb.activeSelf);
        Do("wait 1");
        Assert.False(stats.reverb.activeSelf);
        Assert.Equal(bots, Object.FindObjectsOfType<Bot>().Select(b => b.transform.position));
        // While paused, the reverb stays off and the creatures stay where they were. After Resume,
        // reverb returns within about half a second and the creatures move again.
        Assert.Equal(drawn, Graphics.lastFrame.Values.Sum());
        Do("click Resume", "wait 0.1");
        Assert.Equal(GameStates.Playing, stats.gameState);
        Do("wait 0.5");
        Assert.True(stats.reverb.activeSelf);
        Do("wait 0.02");
        Assert.True(stats.reverb.activeSelf);
        Assert.NotEqual(bots, Object.FindObjectsOfType<Bot>().Select(b => b.transform.position));
        NoExceptions();
    }

    [Fact]
    public void ExitAsksThenLoadsTheMenu()
    {
        Game();
        Do("key Escape", "click Exit");
        var confirm = GameObject.Find("Confirm");
        // Exit opens the Confirm panel. Declining hides it, and accepting loads the menu (build
        // index 0) with the cursor shown.
        Assert.True(confirm);
        Do("click ExitDecline");
        Assert.False(confirm.activeSelf);
        Do("click Exit", "click ExitAccept", "wait 2.2");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.True(Cursor.visible);
        NoExceptions();
    }

    [Fact]
    public void SettingsWorkFromThePausePanel()
    {
        Game();
        Do("key Escape", "click Settings", "slide Volume 0.2");
        Assert.Equal(0.2f, AudioListener.volume);
        // The slider sets both the live volume and the saved "volume" setting. GetFloat would
        // return 0 if the key were missing. Reset sets the volume back to 0.5.
        Assert.Equal(0.2f, PlayerPrefs.GetFloat("volume"));
        Do("click Reset");
        Assert.Equal(0.5f, AudioListener.volume);
    }

    [Fact]
    public void ReleaseSwitchesObjectsCeilingsAndTheRebuildKey()
    {
        Game();
        Assert.True(GameObject.Find("ReleaseOnly"));
        Assert.Null(GameObject.Find("DebugOnly"));
        // The finally block sets the static flag back, so tests run later still see the release
        // build.
        Stats.release = false;
        try
        {
            Game();
            Assert.Null(GameObject.Find("ReleaseOnly"));
            Assert.True(GameObject.Find("DebugOnly"));
            Assert.Equal(0, Count("seal"));
            var wall = Object.FindObjectsOfType<Transform>().First(t => t.name == "wall(Clone)");
            Vector3 cell = wall.position;
            Object.DestroyImmediate(wall.gameObject);
            // Destroying a wall leaves no walkable point within 0.5 of its cell. Pressing H, which
            // is available only outside release, rebuilds the nav mesh to cover it.
            Assert.False(NavMesh.SamplePosition(cell, out _, 0.5f, NavMesh.AllAreas));
            Do("key H");
            Assert.True(NavMesh.SamplePosition(cell, out _, 0.5f, NavMesh.AllAreas));
        }
        finally { Stats.release = true; }
    }

    [Fact]
    public void TestSceneRunsWithoutUI()
    {
        Start(Scenes.Test);
        // The Test scene uses StatsMainTest. Emitting and creature movement work there without the
        // UI.
        Assert.IsType<StatsMainTest>(Stats.instance);
        var bots = Object.FindObjectsOfType<Bot>().Select(b => b.transform.position).ToList();
        Do("mouse 0 0.5");
        Assert.True(Graphics.lastFrame["particle0"] > 0);
        Do("wait 1");
        Assert.NotEqual(bots, Object.FindObjectsOfType<Bot>().Select(b => b.transform.position));
        NoExceptions();
    }

    [Fact]
    public void BodyCrossFadesWithMovementAndShift()
    {
        Game();
        Do("key W 0.3");
        Assert.Equal("Walk", P.animator.state);
        Do("key LeftShift 0.1");
        // Holding shift alone sets the animator speed to 1.5. After 0.1 s without keys, the body
        // is back to Idle at speed 1.
        Assert.Equal(1.5f, P.animator.speed);
        Do("wait 0.1");
        Assert.Equal("Idle", P.animator.state);
        Assert.Equal(1, P.animator.speed);
    }

    [Fact]
    public void ProbesSetGroundedAndStanding()
    {
        Game();
        Alone();
        // The jump cooldown counts seconds at any frame rate: 0.1 s of 0.005 s frames.
        Time.frameDeltaTime = 0.005f;
        Do("key Space", "wait 0.1");
        // The frame length is set back before the assertion, so a failing check cannot leave 0.005
        // s frames in place for later tests.
        Time.frameDeltaTime = 0.02f;
        Assert.InRange(Controller.jumpedT, 0.09f, 0.11f);
        // While paused only the trigger probes touch these flags.
        Do("key Escape", "put Player 0 3 -2", "wait 0.1");
        Assert.False(Controller.isGroundedReal);
        Do("put Player 0 0 -2", "wait 0.1");
        Assert.True(Controller.isGroundedReal);
        var beam = GameObject.CreatePrimitive(PrimitiveType.Cube);
        beam.transform.position = new Vector3(0, 2.2f, -2);
        Do("wait 0.1");
        // A cube 2.2 units above the player's position blocks standing. Moving it up to 20 frees
        // the space again.
        Assert.False(Controller.canStand);
        beam.transform.position = new Vector3(0, 20, -2);
        Do("wait 0.1");
        Assert.True(Controller.canStand);
    }
}
