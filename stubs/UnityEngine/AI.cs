// Stand-in for UnityEngine.AI: a bake makes the whole box it was given walkable, agents attach when enabled inside one.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshData : Object
    {
        public Vector3 position { get; set; }

        // The world box the last finished bake covers.
        internal bool m_Baked;
        internal Bounds m_Area;
    }

    public struct NavMeshDataInstance
    {
        internal int m_Id;
    }

    public struct NavMeshBuildSettings
    {
    }

    public struct NavMeshBuildSource
    {
    }

    public static class NavMesh
    {
        static readonly Dictionary<int, NavMeshData> s_Added = new Dictionary<int, NavMeshData>();
        static int s_NextId;

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            var inst = new NavMeshDataInstance { m_Id = ++s_NextId };
            s_Added[inst.m_Id] = navMeshData;
            return inst;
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
            Finish(data, localBounds);
            return true;
        }

        // Bakes over 45 frames; the previous bake stays in use meanwhile.
        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            return new AsyncOperation(45, () => Finish(data, localBounds));
        }

        // The bounds are local to the data, so its position moves them into the world.
        static void Finish(NavMeshData data, Bounds localBounds)
        {
            data.m_Area = new Bounds(localBounds.center + data.position, localBounds.size);
            data.m_Baked = true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public bool isOnNavMesh { get; private set; }

        // Placed on the mesh (or not) each time it becomes active and enabled.
        protected internal override void OnEngineEnable() { isOnNavMesh = NavMesh.Covers(transform.position); }
    }
}
