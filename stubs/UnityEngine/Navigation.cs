// Stand-in for the game engine (not the engine itself): a navmesh of sample points on the
// walkable tops of solid colliders, and agents that walk a straight line to their destination.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>Spacing of the sample points.</summary>
        internal const float step = 0.5f;
        internal static readonly Dictionary<(int, int), List<Vector3>> points = new Dictionary<(int, int), List<Vector3>>();

        internal static (int, int) Key(float x, float z) => ((int)MathF.Floor(x / step), (int)MathF.Floor(z / step));

        /// <summary>The nearest walkable point within maxDistance; false before a build or away from the floor.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            var (kx, kz) = Key(sourcePosition.x, sourcePosition.z);
            int reach = (int)MathF.Ceiling(maxDistance / step);
            float best = maxDistance;
            for (int x = kx - reach; x <= kx + reach; x++)
                for (int z = kz - reach; z <= kz + reach; z++)
                {
                    if (!points.TryGetValue((x, z), out var list)) continue;
                    foreach (var p in list)
                    {
                        float d = Vector3.Distance(p, sourcePosition);
                        if (d > best) continue;
                        best = d;
                        hit = new NavMeshHit { position = p, distance = d, hit = true };
                    }
                }
            return hit.hit;
        }
    }

    /// <summary>Moves toward its destination at its speed each frame, facing the way it goes.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        Vector3 target;
        bool has;
        public Vector3 velocity { get; set; }

        internal override void OnAdded() => NavMeshAgentMotion.agents.Add(this);
        internal override void OnRemoved() => NavMeshAgentMotion.agents.Remove(this);

        public Vector3 destination { get => has ? target : transform.position; set => SetDestination(value); }
        public bool hasPath => has;
        public NavMeshPath path => new NavMeshPath { corners = has ? new[] { transform.position, target } : new Vector3[0] };

        /// <summary>
        /// This stub always returns true and plans no route around obstacles, whereas Unity returns
        /// false when the point cannot be placed on the navmesh.
        /// </summary>
        public bool SetDestination(Vector3 point)
        {
            target = point;
            has = true;
            return true;
        }
        public void ResetPath() => has = false;
        public bool SetPath(NavMeshPath p)
        {
            has = p != null && p.corners.Length > 0;
            if (has) target = p.corners[^1];
            return has;
        }

        /// <summary>
        /// This stub moves at full speed along a straight line from the first frame and snaps to
        /// face the way it moves, whereas Unity steers along the planned path with acceleration and
        /// angularSpeed.
        /// </summary>
        internal void Move(float dt)
        {
            if (!has || !isActiveAndEnabled || speed <= 0)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 from = transform.position, to = Vector3.MoveTowards(from, target, speed * dt);
            velocity = (to - from) / dt;
            transform.position = to;
            Vector3 flat = new Vector3(to.x - from.x, 0, to.z - from.z);
            if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}

namespace UnityEngine
{
    internal static class NavMeshAgentMotion
    {
        internal static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();
        internal static void MoveAll(float dt)
        {
            foreach (var a in agents.ToList()) a.Move(dt);
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : Behaviour
    {
        /// <summary>Height that must be free above a walkable point.</summary>
        public float agentHeight = 1;

        /// <summary>
        /// Records the walkable points: on the top of every solid collider that belongs to no body,
        /// where no other such collider stands within agentHeight above.
        /// </summary>
        public void BuildNavMesh()
        {
            NavMesh.points.Clear();
            var solid = Physics.colliders.Where(c => c.Live && !c.isTrigger && c.attachedRigidbody == null).Select(c => c.shape).ToList();
            var cells = new Dictionary<(int, int), List<Shape>>();
            const float cell = 4;
            foreach (var s in solid)
                for (int x = (int)MathF.Floor(s.Min.x / cell); x <= (int)MathF.Floor(s.Max.x / cell); x++)
                    for (int z = (int)MathF.Floor(s.Min.z / cell); z <= (int)MathF.Floor(s.Max.z / cell); z++)
                    {
                        if (!cells.TryGetValue((x, z), out var list)) cells[(x, z)] = list = new List<Shape>();
                        list.Add(s);
                    }
            foreach (var s in solid)
            {
                Vector3 min = s.Min, max = s.Max;
                float top = max.y;
                for (float x = (MathF.Floor(min.x / NavMesh.step) + 0.5f) * NavMesh.step; x < max.x; x += NavMesh.step)
                    for (float z = (MathF.Floor(min.z / NavMesh.step) + 0.5f) * NavMesh.step; z < max.z; z += NavMesh.step)
                    {
                        if (x < min.x || z < min.z) continue;
                        var room = new Shape { box = true, min = new Vector3(x - 0.1f, top + 0.05f, z - 0.1f), max = new Vector3(x + 0.1f, top + agentHeight, z + 0.1f) };
                        if (cells[((int)MathF.Floor(x / cell), (int)MathF.Floor(z / cell))].Any(o => o.Overlaps(room))) continue;
                        var key = NavMesh.Key(x, z);
                        if (!NavMesh.points.TryGetValue(key, out var list)) NavMesh.points[key] = list = new List<Vector3>();
                        list.Add(new Vector3(x, top, z));
                    }
            }
        }
    }
}
