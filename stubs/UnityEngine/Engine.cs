// Stand-in for the game engine (not the engine itself): the frame loop that the host drives,
// message calls by name, prefab cloning and object removal.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What the engine's player does between the scripts: the host calls Frame once a simulated
    /// frame, builds scenes and prefabs inside Build, and reads Quit.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        internal static int building;
        static int frameCount;
        public static bool quitRequested { get; internal set; }
        static float fixedAccumulator;

        /// <summary>Runs build with messages held back; the objects it makes wake afterwards, unless made prefabs.</summary>
        public static void Build(Action build)
        {
            int before = objects.Count;
            building++;
            try { build(); }
            finally { building--; }
            if (building > 0) return;
            foreach (var go in objects.Skip(before).Where(g => g.transform.parentT == null).ToList())
                if (go.activeInHierarchy) Activate(go);
        }

        /// <summary>Makes go a template: in no scene, it gets no messages and Instantiate copies it.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.isPrefab = true;
            return go;
        }

        /// <summary>Removes every object, kept ones included, and starts from an empty world.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(g => g.transform.parentT == null && !g.isPrefab).ToList()) DestroyNow(go);
            coroutines.Clear();
            pendingDestroy.Clear();
            Physics.Clear();
            quitRequested = false;
        }

        public static void Frame()
        {
            frameCount++;
            Time.deltaTime = Time.frameDeltaTime;
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.deltaTime = Time.frameDeltaTime;
                RunStarts();
            }
            Send("Update");
            NavMeshAgentMotion.MoveAll(Time.deltaTime);
            AudioSource.AdvanceAll(Time.deltaTime);
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.resumeFrame > frameCount || co.resumeTime > Time.time) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var item in pendingDestroy.Where(p => p.time <= Time.time).ToList())
            {
                pendingDestroy.Remove(item);
                if (item.obj) DestroyNow(item.obj);
            }
            SceneManagement.SceneManager.LoadPending();
            Graphics.EndFrame();
        }

        internal static void Step(Coroutine co)
        {
            if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogException(e);
                return;
            }
            co.resumeFrame = frameCount + 1;
            // Only WaitForSeconds delays the resume. Any other yielded value, a nested coroutine
            // included, resumes on the next frame here, unlike Unity, where yielding a started
            // coroutine waits until that coroutine finishes.
            co.resumeTime = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        static List<MonoBehaviour> Scripts() => scripts.ToList();

        static void RunStarts()
        {
            foreach (var s in Scripts())
            {
                if (s.started || !s.awoken || !s || !s.isActiveAndEnabled) continue;
                s.started = true;
                Call(s, "Start");
            }
        }

        static void Send(string message)
        {
            foreach (var s in Scripts())
                if (s.started && s && s.isActiveAndEnabled) Call(s, message);
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Find(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
                if (found != null) break;
            }
            return methods[(type, name, args)] = found;
        }

        /// <summary>Calls the named message if the script has it; an exception is logged and play goes on.</summary>
        internal static void Call(MonoBehaviour target, string message, params object[] args)
        {
            var m = Find(target.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        /// <summary>Sends a trigger message to the enabled scripts on go.</summary>
        internal static void SendTo(GameObject go, string message, Collider other)
        {
            foreach (var s in go.components.OfType<MonoBehaviour>().ToList())
                if (s && s.isActiveAndEnabled) Call(s, message, other);
        }

        internal static void Awaken(Component c)
        {
            if (c is not Behaviour b || b.awoken) return;
            b.awoken = true;
            if (b is MonoBehaviour s) Call(s, "Awake");
            if (b && b.isActiveAndEnabled && !b.enabledCalled) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            b.enabledCalled = true;
            if (b is MonoBehaviour s) Call(s, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            if (b is MonoBehaviour s) Call(s, "OnDisable");
        }

        /// <summary>Wakes the components of go and its active children that are not awake yet.</summary>
        internal static void Activate(GameObject go)
        {
            if (building > 0) return;
            foreach (var c in go.components.ToList())
            {
                if (!go.activeInHierarchy) return;
                if (c is Behaviour b && c)
                {
                    if (!b.awoken) Awaken(b);
                    else if (b.enabled && !b.enabledCalled) Enable(b);
                }
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToList())
                if (c is Behaviour b) Disable(b);
            foreach (var child in go.transform.children.ToList()) Deactivate(child.gameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                void Mark(GameObject g)
                {
                    g.destroyed = true;
                    objects.Remove(g);
                    foreach (var c in g.components) { if (c is MonoBehaviour s && s.awoken) Call(s, "OnDestroy"); c.destroyed = true; c.OnRemoved(); }
                    foreach (var child in g.transform.children) Mark(child.gameObject);
                }
                Mark(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b) Disable(b);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                c.OnRemoved();
            }
            else obj.destroyed = true;
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original is not GameObject && original is not Component)
                throw new ArgumentException("Instantiate takes a GameObject or a Component");
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            building++;
            try
            {
                copy = CloneTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var (from, to) in map.Where(p => p.Key is Component).ToList())
                    CopyFields((Component)from, (Component)to, map);
                if (parent != null) copy.transform.SetParent(parent, false);
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            }
            finally { building--; }
            if (copy.activeInHierarchy) Activate(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.layer = source.layer;
            go.tag = source.tag;
            go.self = source.self;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => c is not Transform))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(clone);
                map[c] = clone;
                if (c is Behaviour b) ((Behaviour)clone).enabled = b.enabled;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> copied = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Fields the engine would save with the object: the built-in parts' own data, and the
        /// scripts' public or [SerializeField] fields of a value, asset, object or list type.
        /// </summary>
        static FieldInfo[] CopiedFields(Type type)
        {
            if (copied.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (t.Assembly == typeof(Engine).Assembly) { list.Add(f); continue; }
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (Serialized(f.FieldType)) list.Add(f);
                }
            }
            return copied[type] = list.ToArray();
        }

        static bool Serialized(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            // A list of lists or an array of lists passes this check, while Unity does not
            // serialize such nested collections.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            // Any non-generic struct passes here whether it is marked [Serializable] or not, and
            // no plain class passes. Unity, by contrast, saves the fields of custom structs and
            // classes only when their type is marked [Serializable].
            return t.IsValueType && !t.IsGenericType;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            object Map(object v)
            {
                if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
                if (v is Array a)
                {
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Map(a.GetValue(i)), i);
                    return arr;
                }
                if (v is IList l && v.GetType().IsGenericType)
                {
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) list.Add(Map(item));
                    return list;
                }
                return v;
            }
            foreach (var f in CopiedFields(from.GetType())) f.SetValue(to, Map(f.GetValue(from)));
        }
    }
}
