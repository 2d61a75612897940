/*
 * Drives the menu and game scenes through Play's typed commands and checks what a player would
 * see. The covered behaviour is first-launch defaults and reading saved settings, and settings
 * that apply and save at once. It also covers Escape closing panels from the top of the UI layer
 * stack, a Play click that loads the game only once, the exit flag, and the menu sliding away
 * behind Settings. Timed checks use ranges because they land partway through fades.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;

public class MenuTests
{
    [Fact]
    public void MenuOpensWithDefaultsThenSavedSettings()
    {
        // GetTempFileName creates the file, so deleting it leaves a path with no settings and the
        // first start behaves as a first launch.
        string prefs = Path.GetTempFileName();
        File.Delete(prefs);
        Start(Scenes.Menu, prefs);
        Assert.Equal(GameStates.Menu, Stats.instance.gameState);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Single(Object.FindObjectsOfType<SceneLoader>(true));
        // At 0.48 s into the opening fade, the volume is about half of its 0.5 target and the fade
        // alpha is about half.
        Do("wait 0.48");
        Assert.InRange(AudioListener.volume, 0.2f, 0.3f);
        Assert.InRange(One<SceneFader>().fade.color.a, 0.4f, 0.6f);
        Do("wait 0.6");
        Assert.False(One<SceneFader>().fade.gameObject.activeSelf);
        Assert.Equal(0.5f, AudioListener.volume);
        // The prefs file holds one setting per line as name, type and value separated by tabs, and
        // a first launch writes the 0.5 defaults.
        Assert.Contains("sens\tfloat\t0.5", File.ReadAllLines(prefs));
        Assert.Contains("volume\tfloat\t0.5", File.ReadAllLines(prefs));

        // Rewriting the file makes the second start read saved values rather than the defaults.
        File.WriteAllLines(prefs, new[] { "gameEnter\tint\t0", "sens\tfloat\t0.8", "volume\tfloat\t0.3" });
        Start(Scenes.Menu, prefs);
        Do("wait 1.1");
        Assert.Equal(0.8f, UISettingsController.instance.sensSl.value);
        Assert.Equal(0.3f, UISettingsController.instance.volumeSl.value);
        Assert.Equal(0.3f, AudioListener.volume);
        NoExceptions();
    }

    [Fact]
    public void SettingsSaveAtOnceAndReset()
    {
        Start(Scenes.Menu);
        Do("wait 1.1", "click Settings");
        var settings = UISettingsController.instance;
        Assert.True(settings.gameObject.activeSelf);
        // Slider moves apply and save at once, with no confirm step.
        Do("slide Volume 0.3", "slide Sensitivity 0.8");
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(0.8f, Data.globalSensetivity);
        Assert.Contains("volume\tfloat\t0.3", File.ReadAllLines(PlayerPrefs.path));
        Do("click Reset");
        Assert.Equal(0.5f, settings.volumeSl.value);
        Assert.Equal(0.5f, settings.sensSl.value);
        Assert.Equal(0.5f, AudioListener.volume);
        // A second Settings click toggles the panel shut.
        Do("click Settings");
        Assert.False(settings.gameObject.activeSelf);
        NoExceptions();
    }

    [Fact]
    public void EscapeClosesTheTopmostPanel()
    {
        Game();
        // Escape opens Pause. The 0.3 s wait outlasts the Escape cooldown before Settings opens on
        // top, which gives the two-layer stack checked next.
        Do("key Escape", "wait 0.3", "click Settings");
        // Layers are kept oldest first, and Escape closes the last one.
        Assert.Equal(new[] { "Pause", "Settings" }, UILayer.instance.layers.Select(l => l.name));
        Do("key Escape");
        Assert.False(UISettingsController.instance.gameObject.activeSelf);
        Assert.True(UIPauseController.instance.gameObject.activeSelf);
        // One press a time: the next press waits out the ten-step cooldown.
        Do("wait 0.1", "key Escape");
        Assert.True(UIPauseController.instance.gameObject.activeSelf);
        Do("wait 0.2", "key Escape");
        Assert.False(UIPauseController.instance.gameObject.activeSelf);
        Assert.Equal(GameStates.Playing, Stats.instance.gameState);
        NoExceptions();
    }

    [Fact]
    public void PlayFadesOutAndLoadsTheGameOnce()
    {
        Start(Scenes.Menu);
        // Play starts a fade-out, and half a second in, both the alpha and the volume are midway.
        Do("wait 1.1", "click Play", "wait 0.5");
        Assert.InRange(SceneLoader.instance.fade.color.a, 0.4f, 0.6f);
        Assert.InRange(AudioListener.volume, 0.2f, 0.3f);
        ((StatsMenu)Stats.instance).Play();
        Do("wait 1");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Do("wait 1.5");
        Assert.Single(Log, l => l.StartsWith("Loaded in"));
        Assert.Equal(GameStates.Playing, Stats.instance.gameState);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Single(Object.FindObjectsOfType<SceneLoader>());
        NoExceptions();
    }

    [Fact]
    public void ExitQuits()
    {
        Start(Scenes.Menu);
        Do("click Exit");
        // The quit shows up as a flag on Engine.
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void MenuSlidesAwayWhileSettingsAreOpen()
    {
        Start(Scenes.Menu);
        // The slide takes about 0.2 s: it is half done at 0.1 s, and then fully transparent and
        // 400 units to the left.
        var slide = One<UISlideFade>();
        Do("click Settings", "wait 0.1");
        Assert.InRange(slide.progress, 0.4f, 0.6f);
        Do("wait 0.2");
        Assert.Equal(0, slide.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(-400, slide.rect.anchoredPosition.x);
        // Clicking Settings again reverses the slide to full alpha at x 0.
        Do("click Settings", "wait 0.3");
        Assert.Equal(1, slide.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0, slide.rect.anchoredPosition.x);
    }
}
