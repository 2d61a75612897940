// The engine editor's part: the scenes built in code as the scripts expect them (objects,
// fields, tags, layers, prefabs and the methods each button and slider calls).
using System;
using System.Collections.Generic;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Assets;

public static class Scenes
{
    /// <summary>
    /// Build indices used by SceneManager.Register below and by Program. Game and Test share one
    /// builder.
    /// </summary>
    public const int Menu = 0, Game = 1, Test = 2;

    public static void Register()
    {
        SceneManager.Register(Menu, BuildMenu);
        SceneManager.Register(Game, () => BuildLevel(false));
        // The test level is the same level without the pause, settings, confirm and end UI that
        // Common and the else branch add.
        SceneManager.Register(Test, () => BuildLevel(true));
    }

    static GameObject Panel(string name, Transform parent, bool active = true)
    {
        var go = Make(name, parent, Vector3.zero, typeof(RectTransform));
        // Every panel gets the same 400 by 600 size. Inactive panels stay hidden until a script
        // shows them.
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 600);
        go.SetActive(active);
        return go;
    }

    static void Button(string name, Transform parent, Action click) =>
        Make(name, parent, Vector3.zero, typeof(RectTransform), typeof(Button)).GetComponent<Button>().onClick.AddListener(click);

    static Slider Slider(string name, Transform parent, Action change)
    {
        var slider = Make(name, parent, Vector3.zero, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
        // The new value is dropped, since the callbacks take no argument.
        slider.onValueChanged.AddListener(_ => change());
        return slider;
    }

    static T Layer<T>(GameObject go) where T : UILayer
    {
        var layer = go.AddComponent<T>();
        // Each layer gets an empty list of its own.
        layer.layers = new List<UILayer>();
        return layer;
    }

    static UISettingsController Settings(Transform parent)
    {
        // The settings panel starts hidden. Its sliders and reset button call the controller's own
        // methods.
        var settings = Layer<UISettingsController>(Panel("Settings", parent, false));
        settings.sensSl = Slider("Sensitivity", settings.transform, settings.ChangeSens);
        settings.volumeSl = Slider("Volume", settings.transform, settings.ChangeVolume);
        Button("Reset", settings.transform, settings.ResetSettings);
        return settings;
    }

    /// <summary>Controller, UI layer manager, settings panel, reverb and fader that every scene with UI has.</summary>
    static (GameObject canvas, UISettingsController settings) Common(Stats stats, Func<Transform, UISettingsController> settingsIn)
    {
        var canvas = Make("Canvas", null, Vector3.zero, typeof(RectTransform));
        // The manager is disabled so that it never joins its own list of open layers.
        var manager = Layer<UILayer>(Make("UILayers", canvas.transform, Vector3.zero, typeof(RectTransform)));
        manager.enabled = false;
        // settingsIn runs before the fields are set, so the panel it returns already exists when
        // it is stored. In a level, this call builds the whole pause panel and returns the
        // settings nested inside it.
        var settings = settingsIn(canvas.transform);
        // The field names must match the stats class exactly, or Set throws while the scene is
        // built.
        Set(stats, "UILayer", manager);
        Set(stats, "settingsController", settings);
        Set(stats, "sceneLoader_prf", sceneLoader);
        Set(stats, "soundsUI", stats.gameObject.AddComponent<AudioSource>());
        // BuildLevel later finds this panel by the name "Confirm" to add its accept and decline
        // buttons.
        Set(stats, "exit_P", Panel("Confirm", canvas.transform, false));
        stats.reverb = new GameObject("Reverb");
        // Needs Assets.Register to have run, which Host.Start does before any scene loads.
        stats.error_prf = Resources.Load<GameObject>("error");
        stats.m_main = new Material("main");
        var fader = Make("Fader", canvas.transform, Vector3.zero, typeof(RectTransform), typeof(SceneFader)).GetComponent<SceneFader>();
        fader.fade = Make("Fade", fader.transform, Vector3.zero, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        return (canvas, settings);
    }

    /// <summary>
    /// Only the camera given "MainCamera" carries that tag; the others stay "Untagged".
    /// </summary>
    static void Camera(string name, Transform parent, string tag = "Untagged") =>
        Make(name, parent, Vector3.zero, typeof(Camera)).tag = tag;

    static void BuildMenu()
    {
        Camera("Main Camera", null, "MainCamera");
        var stats = new GameObject("Stats").AddComponent<StatsMenu>();
        var (canvas, settings) = Common(stats, Settings);
        var menu = Panel("Menu", canvas.transform);
        menu.AddComponent<CanvasGroup>();
        menu.AddComponent<UISlideFade>().counter = settings.gameObject;
        Button("Play", menu.transform, stats.Play);
        Button("Settings", menu.transform, settings.Settings);
        Button("Exit", menu.transform, stats.Exit);
        stats.UI = menu;
    }

    static void BuildLevel(bool test)
    {
        var statsGo = new GameObject("Stats");
        // The test scene gets the StatsMainTest subclass, held through its StatsMain base.
        StatsMain stats = test ? statsGo.AddComponent<StatsMainTest>() : statsGo.AddComponent<StatsMain>();
        Transform canvas;
        // In the test scene the canvas has no UILayers, Settings, Fader or Confirm children, so
        // those parts of the status report stay empty.
        if (test) canvas = Make("Canvas", null, Vector3.zero, typeof(RectTransform)).transform;
        else
        {
            UIPauseController pause = null;
            canvas = Common(stats, parent =>
            {
                pause = Layer<UIPauseController>(Panel("Pause", parent, false));
                var inner = Settings(pause.transform);
                Set(pause, "settings_P", inner);
                Button("Resume", pause.transform, pause.Resume);
                Button("Settings", pause.transform, inner.Settings);
                Button("Restart", pause.transform, stats.Restart);
                Button("Exit", pause.transform, stats.Exit);
                return inner;
            }).canvas.transform;
            Set(stats, "UIPauseController", pause);
            // Transform.Find also finds inactive children, so the hidden Confirm panel is found.
            var confirm = canvas.Find("Confirm");
            Button("ExitAccept", confirm, stats.ExitAccept);
            Button("ExitDecline", confirm, stats.ExitDecline);
            stats.end_P = Panel("End", canvas, false);
            stats.end_P.AddComponent<Image>();
            Button("Restart", stats.end_P.transform, stats.Restart);
            stats.i_darkOverlay = Panel("DarkOverlay", canvas, false).AddComponent<Image>();
            stats.v_worldBlur = new GameObject("WorldBlur");
        }
        // The device counter sits on the canvas in both modes; Status leaves "Devices" out of its
        // panel list.
        var counter = Make("Devices", canvas, Vector3.zero, typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>();

        var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        floor.name = "Floor";
        // A cube 1 m high centred half a metre down, so its top face is at y = 0, where the
        // player's feet start.
        floor.transform.position = new Vector3(0, -0.5f, 0);
        // The maze's 51 cells of 2 m.
        floor.transform.localScale = new Vector3(102, 1, 102);

        Make("ReleaseOnly", null, Vector3.zero, typeof(ReleaseSwitcher));
        // The two switchers differ only in releaseObject, which is false on DebugOnly.
        Make("DebugOnly", null, Vector3.zero, typeof(ReleaseSwitcher)).GetComponent<ReleaseSwitcher>().releaseObject = false;

        // The pickup prefab is built first because both the player and the maze copy it. The
        // player comes before the camera rig, which is placed from the player's position and fills
        // in player.emmiter.
        var pickup = Pickup();
        var player = Player(pickup, counter);
        CameraRig(player);
        Maze(pickup);
    }

    static GameObject Block(string name, Vector3 center, Vector3 size, bool trigger = false)
    {
        // The collider centre is an offset from the pivot: a wall with centre (0, 1, 0) and size
        // (1, 2, 1) spans y = 0 to 2 above it. The material is named after the block.
        var go = new GameObject(name, typeof(BoxCollider), typeof(MeshRenderer));
        var box = go.GetComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        go.GetComponent<MeshRenderer>().material = new Material(name);
        return go;
    }

    /// <summary>The pickup, also the device the player throws: a body with a solid sphere and a larger trigger.</summary>
    static GameObject Pickup()
    {
        var go = new GameObject("device", typeof(Rigidbody), typeof(SphereCollider), typeof(SphereCollider), typeof(MeshRenderer)) { layer = EmmiterLayer };
        // The two spheres come back in the order they were added: the first becomes the solid 0.15
        // m ball and the second the 0.6 m trigger.
        var spheres = go.GetComponentsInChildren<SphereCollider>(true);
        spheres[0].radius = 0.15f;
        spheres[1].radius = 0.6f;
        spheres[1].isTrigger = true;
        var emmiter = go.AddComponent<Emmiter>();
        emmiter.emmiter = Make("emitter", go.transform, new Vector3(0, 0.2f, 0), typeof(AudioSource)).transform;
        // Default layer 0 plus Entity layer 10 gives 1 | 1024 = 1025.
        emmiter.lm_emmiterHit = (1 << Default) | (1 << Entity);
        return Engine.MakePrefab(go);
    }

    static Player Player(GameObject pickup, TMP_Text counter)
    {
        var go = new GameObject("Player", typeof(Rigidbody), typeof(Animator), typeof(AudioSource)) { layer = PlayerLayer, tag = "Player" };
        // The player starts 2 m behind the origin, standing on the floor's top face.
        go.transform.position = new Vector3(0, 0, -2);
        go.GetComponent<AudioSource>().loop = true;
        var controller = go.AddComponent<PlayerController>();
        var player = go.AddComponent<Player>();
        go.AddComponent<PlayerAnimator>();
        var body = Make("body", go.transform, Vector3.zero);
        Make("head", body.transform, new Vector3(0, 1.6f, 0));
        var col = Make("collider", body.transform, Vector3.zero, typeof(CapsuleCollider));
        // The collider's own object is tagged too, so a tag check on whatever a collider hit
        // reports finds "Player".
        col.tag = "Player";
        var capsule = col.GetComponent<CapsuleCollider>();
        capsule.center = new Vector3(0, 0.9f, 0);
        capsule.radius = 0.3f;
        capsule.height = 1.8f;
        player.col = col;
        player.mesh = Make("mesh", body.transform, new Vector3(0, 0.9f, 0), typeof(MeshRenderer));
        player.emmiter_prf = pickup;
        player.t_emmiter = counter;
        player.playerMask = 1 << PlayerLayer;
        // Unlike the creature's mask, this one also leaves out the player's own layer, so the
        // player's rays pass through its body.
        player.lm_emmiterHit = ~((1 << IgnoreRaycast) | (1 << PlayerLayer) | (1 << Particles) | (1 << UILayerIndex));
        Set(controller, "bodyCollider", capsule);
        controller.groundMask = 1 << Default;
        // The capsule spans 0 to 1.8 m. The ground probe at 0.05 m with a 0.2 m radius reaches
        // just below the feet. The stand probe at 1.95 m with a 0.25 m radius covers 1.7 to 2.2 m,
        // above the head.
        foreach (var (name, type, y, r) in new[] { ("CheckGround", typeof(CheckGround), 0.05f, 0.2f), ("CheckStand", typeof(CheckStand), 1.95f, 0.25f) })
        {
            var probe = Make(name, go.transform, new Vector3(0, y, 0), typeof(SphereCollider), type);
            // On IgnoreRaycast layer 2, which the emitter masks leave out, so rays pass through
            // the probes.
            probe.layer = IgnoreRaycast;
            probe.GetComponent<SphereCollider>().isTrigger = true;
            probe.GetComponent<SphereCollider>().radius = r;
        }
        return player;
    }

    /// <summary>The view: cameras, the hands and the player's emitter, following the player's head.</summary>
    static void CameraRig(Player player)
    {
        // Placed 1.6 m above the player, the height of the head object made in Player, which for
        // the start position gives (0, 1.6, -2).
        var rig = Make("CameraRig", null, player.transform.position + new Vector3(0, 1.6f, 0), typeof(PlayerCamera));
        var view = rig.GetComponent<PlayerCamera>();
        Camera("Main Camera", rig.transform, "MainCamera");
        Camera("UI Camera", rig.transform);
        Camera("Hands Camera", rig.transform);
        // The cameras are looked up by the names just given, so renaming one in Camera calls
        // breaks these lookups.
        view.cam = rig.transform.Find("Main Camera").GetComponent<Camera>();
        view.camUI = rig.transform.Find("UI Camera").GetComponent<Camera>();
        view.camHands = rig.transform.Find("Hands Camera").GetComponent<Camera>();
        var container = Make("HandContainer", view.camHands.transform, Vector3.zero, typeof(Animator));
        view.animatorInHandContainer = container.GetComponent<Animator>();
        view.animatorHand = Make("Hand", container.transform, Vector3.zero, typeof(Animator)).GetComponent<Animator>();
        // The player's emitter hangs on the rig, 0.1 m below and 0.2 m ahead of the view, not on
        // the player's body.
        var emitter = Make("emmiter", rig.transform, new Vector3(0, -0.1f, 0.2f), typeof(AudioSource));
        emitter.GetComponent<AudioSource>().loop = true;
        player.emmiter = emitter.transform;
    }

    static void Maze(GameObject pickup)
    {
        var go = new GameObject("Maze", typeof(NavMeshSurface));
        var maze = go.AddComponent<Maze>();
        maze.navMeshSurface = go.GetComponent<NavMeshSurface>();
        // wall and wall1 are the same 1 by 2 by 1 block under different names and materials;
        // Status counts both as walls.
        Set(maze, "wall_prf", Engine.MakePrefab(Block("wall", new Vector3(0, 1, 0), new Vector3(1, 2, 1))));
        Set(maze, "wall1_prf", Engine.MakePrefab(Block("wall1", new Vector3(0, 1, 0), new Vector3(1, 2, 1))));
        // The ceiling piece is a unit cube centred on its pivot, unlike the walls, which stand on
        // theirs.
        Set(maze, "seal_prf", Engine.MakePrefab(Block("seal", Vector3.zero, Vector3.one)));
        var finish = Block("finish", new Vector3(0, 0.5f, 0), Vector3.one, true);
        finish.AddComponent<Finish>();
        Set(maze, "finish_prf", Engine.MakePrefab(finish));
        Set(maze, "emmiter_prf", pickup);
    }
}
