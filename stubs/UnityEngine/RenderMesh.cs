// Stand-in for UnityEngine's Mesh, CombineInstance and MeshFilter: vertex data kept in managed arrays.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }

        // As in the engine, the array properties hand out and take copies.
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        // All submeshes one after another; setting makes a single submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            // No index is checked against the vertex count here, while Unity refuses triangles
            // that point past the last vertex and logs an error.
            set
            {
                m_SubMeshes = new List<int[]> { Copy(value) };
                RecalculateBounds();
            }
        }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            m_Bounds = b;
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Uv = new Vector2[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        // Replaces this mesh with all instances' vertices one after another (moved by their matrices)
        // and their chosen submesh's triangles, offset to the new vertex numbering.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            // The mergeSubMeshes and useMatrices arguments are ignored here: the result is always
            // one submesh, and every vertex always goes through its instance's matrix. Unity keeps
            // one submesh per instance when mergeSubMeshes is false and leaves vertices unmoved
            // when useMatrices is false.
            bool hasUv = false;
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                hasUv |= ci.mesh.m_Uv.Length > 0;
            }
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var merged = new List<int>();
            for (int k = 0; k < combine.Length; k++)
            {
                Mesh m = combine[k].mesh;
                if (m == null) { Debug.LogError("Combine mesh instance " + k + " is null."); continue; }
                Matrix4x4 t = combine[k].transform;
                int first = verts.Count, n = m.m_Vertices.Length;
                for (int i = 0; i < n; i++)
                {
                    verts.Add(t.MultiplyPoint3x4(m.m_Vertices[i]));
                    if (hasUv) uvs.Add(m.m_Uv.Length == n ? m.m_Uv[i] : new Vector2(0f, 0f));
                }
                int si = combine[k].subMeshIndex;
                if (si < 0 || si >= m.m_SubMeshes.Count) { Debug.LogError("Submesh index " + si + " is invalid for mesh " + m.name + "."); continue; }
                int[] src = m.m_SubMeshes[si];
                var tris = new int[src.Length];
                for (int i = 0; i < src.Length; i++) tris[i] = src[i] + first;
                merged.AddRange(tris);
            }
            m_Vertices = verts.ToArray();
            m_Uv = uvs.ToArray();
            m_SubMeshes = new List<int[]> { merged.ToArray() };
            RecalculateBounds();
        }

        protected internal override void OnEngineDestroy() { Clear(); }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }
}
