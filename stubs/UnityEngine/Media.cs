// Stand-in for the game engine (not the engine itself): placeholder assets, cameras, renderers,
// instanced drawing counted per material, animators and audio state. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Material(string name) { this.name = name; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;
    }

    public class AudioClip : Object
    {
        public float length;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class MaterialPropertyBlock { }

    public static class Graphics
    {
        static Dictionary<string, int> drawing = new Dictionary<string, int>();
        /// <summary>Instances drawn per material name in the last whole frame.</summary>
        public static IReadOnlyDictionary<string, int> lastFrame { get; private set; } = new Dictionary<string, int>();

        /// <summary>
        /// This stub only adds count to a per-material tally and ignores the mesh, the matrices and
        /// the other arguments, whereas Unity draws count instances. A null material is tallied
        /// under "none" here.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count,
            MaterialPropertyBlock properties, Rendering.ShadowCastingMode castShadows, bool receiveShadows, int layer)
        {
            string key = material ? material.name : "none";
            drawing[key] = drawing.GetValueOrDefault(key) + count;
        }

        internal static void EndFrame()
        {
            lastFrame = drawing;
            drawing = new Dictionary<string, int>();
        }
    }

    public class Renderer : Component
    {
        public Material material;
        public bool enabled = true;
        /// <summary>A unit box around the object's origin, scaled and turned with it.</summary>
        public Bounds bounds
        {
            get
            {
                var (min, max) = Collider.WorldBox(transform, Vector3.zero, Vector3.one);
                return new Bounds((min + max) / 2, max - min);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        static readonly List<Camera> all = new List<Camera>();
        internal override void OnAdded() => all.Add(this);
        internal override void OnRemoved() => all.Remove(this);

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => all.FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"));

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var local = new Vector3((pos.x / Screen.width * 2 - 1) * tan * Screen.width / Screen.height, (pos.y / Screen.height * 2 - 1) * tan, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>The state last cross-faded to.</summary>
        public string state { get; private set; }

        /// <summary>
        /// Any name is stored, even one the controller has never declared; Unity only warns that
        /// the parameter does not exist and keeps no value.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
        /// <summary>
        /// This stub only records the state name and ignores the transition duration, whereas Unity
        /// blends into the state over that normalized time.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => state = stateName;
        /// <summary>Nothing plays here to stop.</summary>
        public void StopPlayback() { }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public static class AudioListener
    {
        static float level = 1;
        public static float volume { get => level; set => level = Mathf.Clamp01(value); }
        public static bool pause;
    }

    /// <summary>Plays by keeping its play position; the clip's length ends a non-looping play.</summary>
    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> all = new List<AudioSource>();
        public AudioClip clip;
        public float volume = 1, spatialBlend, minDistance = 1, maxDistance = 500, time;
        public bool loop;
        public AudioRolloffMode rolloffMode;
        bool playing, paused;

        internal override void OnAdded() => all.Add(this);
        internal override void OnRemoved() => all.Remove(this);

        public bool isPlaying => playing && !paused && clip;
        public void Play() { playing = true; paused = false; time = 0; }
        public void Stop() { playing = false; paused = false; time = 0; }
        public void Pause() => paused = true;
        public void UnPause() => paused = false;
        /// <summary>A one-shot leaves no state to keep.</summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
        {
            if (!clip) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }

        internal static void AdvanceAll(float dt)
        {
            if (AudioListener.pause) return;
            foreach (var s in all.ToList())
            {
                if (!s.isPlaying || !s.isActiveAndEnabled) continue;
                s.time += dt;
                if (s.time < s.clip.length) continue;
                if (s.loop) s.time %= Math.Max(s.clip.length, 1e-3f);
                else s.Stop();
            }
        }
    }
}
