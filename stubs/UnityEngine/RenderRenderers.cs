// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer and StaticBatchingUtility: materials and world bounds, no drawing.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        // The copies this renderer made for itself (Unity's material instances), slot by slot.
        Material[] m_Instances = new Material[0];

        public bool enabled { get; set; } = true;
        public bool isPartOfStaticBatch { get; internal set; }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { Slot0(value, false); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_Instances = new Material[m_Materials.Length];
            }
        }

        // As in the engine, the first get replaces the shared material with this renderer's own copy.
        public Material material
        {
            get { return m_Materials.Length > 0 ? Instance(0) : null; }
            set { Slot0(value, true); }
        }

        void Slot0(Material m, bool own)
        {
            if (m_Materials.Length == 0) sharedMaterials = new Material[1];
            m_Materials[0] = m;
            m_Instances[0] = own ? m : null;
        }

        Material Instance(int i)
        {
            Material m = m_Materials[i];
            if (m == null || ReferenceEquals(m, m_Instances[i])) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            m_Materials[i] = m_Instances[i] = copy;
            return copy;
        }

        // World box of the mesh's bounds through the transform, or an empty box where the renderer stands.
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh();
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                return RenderBounds.ToWorld(m.bounds, transform.localToWorldMatrix);
            }
        }

        // A clone shares the materials but owns none of them until it asks.
        protected internal override void OnEngineClone(Object source) { m_Instances = new Material[m_Materials.Length]; }

        internal Mesh BoundsMesh()
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            return mf != null ? mf.sharedMesh : null;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public static class StaticBatchingUtility
    {
        // Marks the renderers that would be merged; they then no longer follow their transforms in the engine.
        public static void Combine(GameObject staticBatchRoot)
        {
            foreach (MeshRenderer r in staticBatchRoot.GetComponentsInChildren<MeshRenderer>())
            {
                MeshFilter mf = r.GetComponent<MeshFilter>();
                if (r.enabled && mf != null && mf.sharedMesh != null) r.isPartOfStaticBatch = true;
            }
        }
    }

    internal static class RenderBounds
    {
        // The exact axis-aligned box around a transformed box.
        public static Bounds ToWorld(Bounds b, Matrix4x4 m)
        {
            Vector3 e = b.extents;
            var ex = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(b.center), ex * 2f);
        }
    }
}
