// The engine editor's part: placeholder art and sound under the Resources paths the scripts
// load, and the prefabs kept across scenes. Every asset is a blank placeholder.
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Assets
{
    /// <summary>
    /// The scene-loader prefab built in Register. It stays null until Register has run, and
    /// Scenes.Common hands it to every scene's stats object.
    /// </summary>
    public static GameObject sceneLoader;
    /// <summary>
    /// Set on the first call to Register, so every later call returns at once and no asset is built
    /// or registered twice.
    /// </summary>
    static bool registered;

    /// <summary>
    /// Layer indices that the masks below are built from by shifting, e.g. PlayerLayer 3 gives the
    /// mask bit 1 &lt;&lt; 3 = 8.
    /// </summary>
    public const int Default = 0, IgnoreRaycast = 2, PlayerLayer = 3, EmmiterLayer = 6, Particles = 7, UILayerIndex = 5, Entity = 10;

    /// <summary>Registers every asset once, before any script runs.</summary>
    public static void Register()
    {
        if (registered) return;
        registered = true;
        // Each asset is registered under the same string it is named by, which is the path the
        // scripts load it from. "error" ends up registered as a material, a sprite, a clip and a
        // prefab.
        foreach (var name in new[] { "error", "particle0", "particle1", "particle2", "Blueprint", "blueprint", "BlueprintRed" })
            Resources.Register(name, new Material(name));
        Resources.Register("error", new Sprite("error"));
        foreach (var (path, length) in new[] { ("error", 1f), ("UI/Sounds/ButtonUI", 0.2f), ("Entity/Sounds/Walk", 0.5f), ("Entity/Sounds/Run", 0.4f),
            ("Entity/Sounds/EmmiterPickUp", 1f), ("Entity/Sounds/TallStun", 2f), ("Entity/Sounds/Death", 2f), ("Finish", 3f), ("random", 5f) })
            Resources.Register(path, new AudioClip(path, length));
        // Inside Build, no script wakes while its fields are still being filled in. All three
        // objects are made prefabs, so none of them wakes afterwards either, and only their
        // Instantiate copies run.
        Engine.Build(() =>
        {
            var error = GameObject.CreatePrimitive(PrimitiveType.Cube);
            error.name = "error";
            Resources.Register("error", Engine.MakePrefab(error));
            Resources.Register("Entity/Tall", Engine.MakePrefab(Tall()));
            sceneLoader = Engine.MakePrefab(SceneLoaderPrefab());
        });
    }

    /// <summary>
    /// Looks for the field on the object's type and then on each base type in turn, because
    /// GetField with NonPublic does not return a base class's private fields. Scene code uses it
    /// for fields it cannot assign directly; a misspelt name throws ArgumentException.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (f == null) continue;
            f.SetValue(target, value);
            return;
        }
        throw new ArgumentException($"{target.GetType().Name} has no field {field}");
    }

    /// <summary>
    /// The parent's layer is copied, and SetParent with false keeps local values, so position is
    /// local to the parent. With no parent, position is a world position and the layer stays
    /// Default.
    /// </summary>
    public static GameObject Make(string name, Transform parent, Vector3 position, params Type[] types)
    {
        var go = new GameObject(name, types);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
            go.layer = parent.gameObject.layer;
        }
        go.transform.localPosition = position;
        return go;
    }

    static GameObject SceneLoaderPrefab()
    {
        var go = new GameObject("SceneLoader", typeof(RectTransform));
        var loader = go.AddComponent<SceneLoader>();
        // Both parts are children of the prefab, so Instantiate remaps these references to the
        // copy's own children.
        loader.fade = Make("Fade", go.transform, Vector3.zero, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        loader.eventSystem = Make("EventSystem", go.transform, Vector3.zero, typeof(EventSystem)).GetComponent<EventSystem>();
        return go;
    }

    /// <summary>The creature: a kinematic body on the navmesh, a few bones, sounds, an emitter and the danger trigger.</summary>
    static GameObject Tall()
    {
        var go = new GameObject("Tall", typeof(Rigidbody), typeof(NavMeshAgent), typeof(AudioSource)) { layer = Entity };
        var bot = go.AddComponent<Bot>();
        bot.rb = go.GetComponent<Rigidbody>();
        // Kinematic with gravity off, so the physics step neither pushes nor drops the body.
        bot.rb.isKinematic = true;
        bot.rb.useGravity = false;
        bot.nav = go.GetComponent<NavMeshAgent>();
        bot.as_idle = go.GetComponent<AudioSource>();
        bot.as_idle.loop = true;
        var model = Make("model", go.transform, Vector3.zero, typeof(Animator));
        bot.animator = model.GetComponent<Animator>();
        var bone = model.transform;
        // Each bone is parented to the one before it, so the heights add up. In model space, hips
        // sit at 0.9, spine at 1.4, neck at 1.9 and headTop at 2.2.
        foreach (var (name, y) in new[] { ("hips", 0.9f), ("spine", 0.5f), ("neck", 0.5f), ("headTop", 0.3f) })
            bone = Make(name, bone, new Vector3(0, y, 0)).transform;
        bot.head = Make("head", go.transform, new Vector3(0, 2.4f, 0)).transform;
        bot.emmiter = Make("emitter", go.transform, new Vector3(0, 2.2f, 0.2f), typeof(AudioSource)).transform;
        bot.as_danger = Make("danger", go.transform, Vector3.zero, typeof(AudioSource)).GetComponent<AudioSource>();
        var trigger = Make("trigger", go.transform, Vector3.zero, typeof(SphereCollider), typeof(BotTrigger)).GetComponent<SphereCollider>();
        trigger.isTrigger = true;
        // The radius is read once, here, from the new Bot's field value.
        trigger.radius = bot._dangerRadius;
        var mesh = Make("mesh", go.transform, new Vector3(0, 1.1f, 0), typeof(MeshRenderer));
        mesh.transform.localScale = new Vector3(0.6f, 2.2f, 0.6f);
        // Player layer 3 plus emitter layer 6 gives 8 | 64 = 72. lm_all is -1, so every bit is set
        // and every layer is hit. lm_emmiterHit clears only layers 2, 7 and 5.
        bot.maskPlayer = (1 << PlayerLayer) | (1 << EmmiterLayer);
        bot.maskGround = 1 << Default;
        bot.lm_all = -1;
        bot.lm_emmiterHit = ~((1 << IgnoreRaycast) | (1 << Particles) | (1 << UILayerIndex));
        return go;
    }
}
