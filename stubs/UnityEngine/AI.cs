// Stand-in for UnityEngine.AI: the boxes the game's builders have baked are walkable, agents attach when enabled inside one.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public static class NavMesh
    {
        // The world box each builder's last finished bake covers.
        static readonly Dictionary<Object, Bounds> s_Baked = new Dictionary<Object, Bounds>();

        internal static void Baked(Object builder, Bounds area) { s_Baked[builder] = area; }

        // Whether x and z lie inside a finished bake of a live builder.
        internal static bool Covers(Vector3 p)
        {
            foreach (KeyValuePair<Object, Bounds> kv in s_Baked)
            {
                Vector3 lo = kv.Value.min, hi = kv.Value.max;
                if (kv.Key != null && p.x >= lo.x && p.x <= hi.x && p.z >= lo.z && p.z <= hi.z) return true;
            }
            return false;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public bool isOnNavMesh { get; private set; }

        // Placed on the mesh (or not) each time it becomes active and enabled.
        protected internal override void OnEngineEnable() { isOnNavMesh = NavMesh.Covers(transform.position); }
    }
}
