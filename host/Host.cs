// The engine player's part: starts a scene, runs simulated frames and turns typed commands into
// input, clicks and slides; `status` prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Every message from commands and status goes to this writer, so it can be swapped for another
    /// TextWriter.
    /// </summary>
    public static TextWriter output = Console.Out;

    /// <summary>Registers the assets and scenes, loads the scene and runs its first frame.</summary>
    public static void Start(int scene)
    {
        // Assets come first because the scene builders use Assets.sceneLoader and the "error"
        // resources. One frame then runs before the first command is read.
        Assets.Register();
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Frames(1);
    }

    public static void Run(TextReader input)
    {
        string line;
        while (!Engine.quitRequested && (line = input.ReadLine()) != null) Execute(line);
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses with a dot on any machine. Text that is not a number
    /// throws FormatException, which Execute reports.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    public static void Frames(int count)
    {
        // Stops early once quit is requested, even in the middle of a long wait.
        for (int i = 0; i < count && !Engine.quitRequested; i++) Engine.Frame();
    }

    /// <summary>
    /// The optional duration in seconds at words[index] is turned into frames, and the result is
    /// never below one. If a frame lasts 0.02 s, "0.1" gives 5 frames; "0.001" rounds to 0 and
    /// becomes 1; a missing word gives 1.
    /// </summary>
    static int FramesFor(string[] words, int index) =>
        words.Length > index ? Math.Max(1, (int)Math.Round(F(words[index]) / Time.frameDeltaTime)) : 1;

    /// <summary>Runs one typed command; one it cannot read is told and skipped.</summary>
    public static void Execute(string line)
    {
        // Empty entries are dropped, so repeated spaces between words do no harm.
        try { Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            output.WriteLine($"cannot read \"{line}\": {e.Message}");
        }
    }

    static void Command(string[] w)
    {
        if (w.Length == 0) return;
        switch (w[0])
        {
            case "wait":
                // Unlike FramesFor, this has no minimum: "wait 0" runs no frame, and a negative
                // time runs none either.
                Frames((int)Math.Round(F(w[1]) / Time.frameDeltaTime));
                break;
            case "key":
                // Keys are joined with '+', and their names are matched without regard to case,
                // e.g. "key w+leftshift 1". All names are parsed before any key goes down, so one
                // bad name presses nothing.
                var keys = w[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToList();
                keys.ForEach(k => Input.SetKey(k, true));
                Frames(FramesFor(w, 2));
                keys.ForEach(k => Input.SetKey(k, false));
                break;
            case "mouse":
                Input.SetMouseButton(int.Parse(w[1]), true);
                Frames(FramesFor(w, 2));
                Input.SetMouseButton(int.Parse(w[1]), false);
                break;
            case "look":
                // The delta stays set for every frame of the duration and is then set back to
                // zero.
                Input.SetMouseDelta(F(w[1]), F(w[2]));
                Frames(FramesFor(w, 3));
                Input.SetMouseDelta(0, 0);
                break;
            case "click":
                var button = Find<Button>(w[1]);
                // Find has already reported a missing button. The click goes through Handle, so an
                // exception from a listener is logged and does not reach Execute.
                if (button) Handle(() => button.onClick.Invoke());
                break;
            case "slide":
                var slider = Find<Slider>(w[1]);
                // Assigning value is what reaches the listeners that Scenes attached to the
                // slider.
                if (slider) Handle(() => slider.value = F(w[2]));
                break;
            case "put":
                // The exact name is tried first, then the name Instantiate gives a copy
                // (Engine.Clone appends "(Clone)"). All three coordinates are required.
                var go = GameObject.Find(w[1]) ?? GameObject.Find(w[1] + "(Clone)");
                if (go) go.transform.position = new Vector3(F(w[2]), F(w[3]), F(w[4]));
                else output.WriteLine($"no object {w[1]}");
                break;
            case "status":
                output.WriteLine(Status());
                break;
            default:
                output.WriteLine($"unknown command {w[0]}");
                break;
        }
    }

    /// <summary>As the engine's event system does, a handler's exception is logged and play goes on.</summary>
    static void Handle(Action handler)
    {
        try { handler(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    static T Find<T>(string name) where T : Component
    {
        // FindObjectsOfType returns only active objects, so a button on a hidden panel counts as
        // not found. When several share the name, the first one is used.
        var found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
        if (!found) output.WriteLine($"no active {typeof(T).Name.ToLower()} {name}");
        return found;
    }

    static string YesNo(bool b) => b ? "yes" : "no";

    /// <summary>What the screen shows, a few lines.</summary>
    public static string Status()
    {
        var lines = new List<string>();
        var stats = Stats.instance;
        lines.Add($"scene {SceneManager.GetActiveScene().buildIndex}, state {(stats ? stats.gameState.ToString() : "-")}, cursor {(Cursor.visible ? "visible" : "hidden")} {Cursor.lockState}, " +
            $"listener volume {AudioListener.volume:F2} paused {YesNo(AudioListener.pause)}, reverb {(stats && stats.reverb ? (stats.reverb.activeSelf ? "on" : "off") : "-")}");
        var canvas = GameObject.Find("Canvas");
        // A panel is listed when it is a direct child of the canvas other than the three fixed
        // helpers, or when it is a UILayer nested deeper, such as the settings inside Pause.
        // GetComponentsInChildren skips inactive objects, so only open panels appear.
        var panels = canvas ? canvas.GetComponentsInChildren<RectTransform>()
            .Where(r => (r.parent == canvas.transform && !new[] { "UILayers", "Fader", "Devices" }.Contains(r.name)) || (r.GetComponent<UILayer>() && r.parent != canvas.transform))
            .Select(r => r.name).ToList() : new List<string>();
        var fader = UnityEngine.Object.FindObjectOfType<SceneFader>();
        // The fade-in comes from the scene's SceneFader and the fade-out from the kept
        // SceneLoader. Each is listed only while its image object is active.
        if (fader && fader.fade.gameObject.activeSelf) panels.Add($"fade in {fader.fade.color.a:F2}");
        if (SceneLoader.instance && SceneLoader.instance.fade.gameObject.activeSelf) panels.Add($"fade out {SceneLoader.instance.fade.color.a:F2}");
        lines.Add("panels: " + string.Join(", ", panels));
        foreach (var slide in UnityEngine.Object.FindObjectsOfType<UISlideFade>())
            lines.Add($"{slide.name} slid {1 - slide.progress:F2}, alpha {slide.GetComponent<CanvasGroup>().alpha:F2}, at {slide.rect.anchoredPosition}");
        var settings = UISettingsController.instance;
        lines.Add($"settings: sensitivity {Data.globalSensetivity:F2}, volume {Data.globalVolume:F2}" +
            (settings && settings.sensSl ? $", sliders {settings.sensSl.value:F2} {settings.volumeSl.value:F2}" : ""));
        lines.Add("points drawn: " + (Graphics.lastFrame.Count == 0 ? "none" : string.Join(", ", Graphics.lastFrame.Select(p => $"{p.Key} {p.Value}"))));
        var player = Player.instance;
        if (player && player.Controller)
        {
            var c = player.Controller;
            var steps = player.as_footsteps;
            lines.Add($"player at {player.transform.position}, devices \"{player.t_emmiter?.text}\" ({player.emmiters}), emitting {YesNo(player.isActive)}, " +
                $"grounded {YesNo(c.isGrounded)}, crouching {YesNo(c.isCrouching)}, sprinting {YesNo(c.isSprinting)}, " +
                $"footsteps {(steps.clip ? steps.clip.name : "-")} {(steps.isPlaying ? "playing" : "silent")}, body {player.animator.state ?? "-"}, " +
                $"view {PlayerCamera.instance?.transform.eulerAngles}");
        }
        // Without a maze, as in the menu, the report ends after the player line.
        if (!Maze.instance) return string.Join(Environment.NewLine, lines);
        foreach (var bot in UnityEngine.Object.FindObjectsOfType<Bot>())
            lines.Add($"creature {bot.state} at {bot.transform.position}");
        var pickups = UnityEngine.Object.FindObjectsOfType<Emmiter>();
        lines.Add($"pickups {pickups.Length}: " + string.Join(" ", pickups.Select(p => p.transform.position)));
        var finishes = UnityEngine.Object.FindObjectsOfType<Finish>();
        lines.Add($"finishes {finishes.Length}: " + string.Join(" ", finishes.Select(p => p.transform.position)));
        // Only copies are counted, by their "(Clone)" name, so the prefab templates themselves are
        // left out.
        int Count(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name + "(Clone)");
        lines.Add($"walls {Count("wall") + Count("wall1")} (second kind {Count("wall1")}), ceiling pieces {Count("seal")}");
        return string.Join(Environment.NewLine, lines);
    }
}
