// Stand-in for UnityEngine.AI: a bake makes the whole box it was given walkable, agents attach when enabled inside one.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshData : Object
    {
        public NavMeshData() { rotation = Quaternion.identity; }
        public NavMeshData(int agentTypeID) : this() { }

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public Bounds sourceBounds { get; internal set; }

        // The world box the last finished bake covers (rotation is not applied).
        internal bool m_Baked;
        internal Bounds m_Area;
    }

    public struct NavMeshDataInstance
    {
        internal int m_Id;

        public bool valid { get { return NavMesh.IsAdded(m_Id); } }
        public void Remove() { NavMesh.RemoveNavMeshData(this); }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
    }

    public enum NavMeshBuildSourceShape { Mesh = 0, Terrain = 1, Box = 2, Sphere = 3, Capsule = 4, ModifierBox = 5 }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
        public Component component { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        static readonly Dictionary<int, NavMeshData> s_Added = new Dictionary<int, NavMeshData>();
        static int s_NextId;

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            if (navMeshData == null) throw new ArgumentNullException("navMeshData");
            var inst = new NavMeshDataInstance { m_Id = ++s_NextId };
            s_Added[inst.m_Id] = navMeshData;
            return inst;
        }

        public static void RemoveNavMeshData(NavMeshDataInstance handle) { s_Added.Remove(handle.m_Id); }

        internal static bool IsAdded(int id)
        {
            NavMeshData d;
            return s_Added.TryGetValue(id, out d) && d != null;
        }

        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID)
        {
            return new NavMeshBuildSettings { agentTypeID = agentTypeID, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f };
        }

        // The closest point of any baked area, if it lies within maxDistance.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            float best = float.PositiveInfinity;
            Vector3 at = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            foreach (NavMeshData d in Baked())
            {
                Vector3 lo = d.m_Area.min, hi = d.m_Area.max;
                var p = new Vector3(Mathf.Clamp(sourcePosition.x, lo.x, hi.x), Mathf.Clamp(sourcePosition.y, lo.y, hi.y), Mathf.Clamp(sourcePosition.z, lo.z, hi.z));
                float dist = Vector3.Distance(p, sourcePosition);
                if (dist < best) { best = dist; at = p; }
            }
            bool ok = best <= maxDistance;
            hit = new NavMeshHit
            {
                hit = ok,
                position = ok ? at : new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity),
                normal = ok ? Vector3.up : Vector3.zero,
                distance = ok ? best : float.PositiveInfinity
            };
            return ok;
        }

        // Whether x and z lie inside a finished bake of added data.
        internal static bool Covers(Vector3 p)
        {
            foreach (NavMeshData d in Baked())
            {
                Vector3 lo = d.m_Area.min, hi = d.m_Area.max;
                if (p.x >= lo.x && p.x <= hi.x && p.z >= lo.z && p.z <= hi.z) return true;
            }
            return false;
        }

        static IEnumerable<NavMeshData> Baked()
        {
            foreach (NavMeshData d in s_Added.Values)
                if (d != null && d.m_Baked) yield return d;
        }
    }

    public static class NavMeshBuilder
    {
        // Bakes at once.
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            Check(data, sources);
            Finish(data, localBounds);
            return true;
        }

        // Bakes over 45 frames; the previous bake stays in use meanwhile.
        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            Check(data, sources);
            return new AsyncOperation(45, () => Finish(data, localBounds));
        }

        static void Check(NavMeshData data, List<NavMeshBuildSource> sources)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (sources == null) throw new ArgumentNullException("sources");
        }

        // The bounds are local to the data, so its position moves them into the world.
        static void Finish(NavMeshData data, Bounds localBounds)
        {
            if (data == null) return;
            data.sourceBounds = localBounds;
            data.m_Area = new Bounds(localBounds.center + data.position, localBounds.size);
            data.m_Baked = true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;

        public bool isOnNavMesh { get; private set; }
        public bool hasPath { get; private set; }
        public bool isStopped { get; set; }
        public float speed { get; set; } = 3.5f;

        public Vector3 destination
        {
            get { return m_Destination; }
            set { SetDestination(value); }
        }

        public Vector3 nextPosition
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        // Placed on the mesh (or not) each time it becomes active and enabled.
        protected internal override void OnEngineEnable() { isOnNavMesh = NavMesh.Covers(transform.position); }

        // Moves the agent and places it again where it lands.
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            if (!isActiveAndEnabled) return false;
            isOnNavMesh = NavMesh.Covers(newPosition);
            return isOnNavMesh;
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled || !isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            m_Destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath() { hasPath = false; }
    }
}
