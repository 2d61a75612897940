// Stand-in for the game engine (not the engine itself): scenes by build index, each built by a
// builder the host registers; a load removes every root object not kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static int active = -1;
        static (int index, AsyncOperation op)? pending;

        public static void Register(int buildIndex, Action build) => builders[buildIndex] = build;

        public static Scene GetActiveScene() => new Scene { buildIndex = active };

        /// <summary>Loads at the end of the frame; the operation is done from then on.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            pending = (sceneBuildIndex, op);
            return op;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (!builders.TryGetValue(sceneBuildIndex, out var build))
                throw new ArgumentException($"Scene with build index {sceneBuildIndex} is not registered");
            pending = null;
            foreach (var go in Engine.objects.Where(g => g.transform.parentT == null && !g.isPrefab && !g.dontDestroy).ToList())
                Engine.DestroyNow(go);
            AI.NavMesh.points.Clear();
            Physics.Clear();
            active = sceneBuildIndex;
            Engine.Build(build);
        }

        internal static void LoadPending()
        {
            if (pending is not (int index, AsyncOperation op)) return;
            pending = null;
            LoadScene(index);
            op.isDone = true;
        }
    }
}
