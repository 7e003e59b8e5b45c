// Stand-in for UnityEngine's Mesh, CombineInstance and MeshFilter: vertex data kept in managed arrays.
using System;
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
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }

        // As in the engine, the array properties hand out and take copies.
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Channel(value, "normals", m_Normals); } }
        public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Channel(value, "uv", m_Uv); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Channel(value, "colors", m_Colors); } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (value >= 0 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        // All submeshes one after another; setting makes a single submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                if (!Indices(value)) return;
                m_SubMeshes = new List<int[]> { Copy(value) };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return Copy(m_SubMeshes[submesh]);
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            if (!Indices(triangles)) return;
            m_SubMeshes[submesh] = Copy(triangles);
            RecalculateBounds();
        }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        // A per-vertex channel must match the vertex count (or be empty); otherwise the engine refuses it.
        T[] Channel<T>(T[] value, string what, T[] keep)
        {
            if (value != null && value.Length != 0 && value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return keep;
            }
            return Copy(value);
        }

        bool Indices(int[] tris)
        {
            if (tris == null) return true;
            foreach (int i in tris)
            {
                if (i >= 0 && i < m_Vertices.Length) continue;
                Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                return false;
            }
            return true;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            m_Bounds = b;
        }

        // Each vertex gets the sum of its faces' area-weighted normals, normalised.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (int[] s in m_SubMeshes)
                for (int t = 0; t + 2 < s.Length; t += 3)
                {
                    Vector3 a = m_Vertices[s[t]], b = m_Vertices[s[t + 1]], c = m_Vertices[s[t + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[s[t]] += f; n[s[t + 1]] += f; n[s[t + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Uv = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        // Replaces this mesh with all instances' vertices one after another (moved by their matrices)
        // and their chosen submesh's triangles, offset to the new vertex numbering.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            bool hasN = false, hasUv = false, hasCol = false;
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                hasN |= ci.mesh.m_Normals.Length > 0;
                hasUv |= ci.mesh.m_Uv.Length > 0;
                hasCol |= ci.mesh.m_Colors.Length > 0;
            }
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var cols = new List<Color>();
            var merged = new List<int>();
            var subs = new List<int[]>();
            for (int k = 0; k < combine.Length; k++)
            {
                Mesh m = combine[k].mesh;
                if (m == null) { Debug.LogError("Combine mesh instance " + k + " is null."); continue; }
                Matrix4x4 t = useMatrices ? combine[k].transform : Matrix4x4.identity;
                // Normals go through the inverse transpose so non-uniform scale keeps them perpendicular.
                Matrix4x4 inv = t.inverse;
                int first = verts.Count, n = m.m_Vertices.Length;
                for (int i = 0; i < n; i++)
                {
                    verts.Add(t.MultiplyPoint3x4(m.m_Vertices[i]));
                    if (hasN)
                    {
                        Vector3 v = m.m_Normals.Length == n ? m.m_Normals[i] : Vector3.zero;
                        norms.Add(new Vector3(inv.m00 * v.x + inv.m10 * v.y + inv.m20 * v.z,
                                              inv.m01 * v.x + inv.m11 * v.y + inv.m21 * v.z,
                                              inv.m02 * v.x + inv.m12 * v.y + inv.m22 * v.z).normalized);
                    }
                    if (hasUv) uvs.Add(m.m_Uv.Length == n ? m.m_Uv[i] : new Vector2(0f, 0f));
                    if (hasCol) cols.Add(m.m_Colors.Length == n ? m.m_Colors[i] : Color.white);
                }
                int si = combine[k].subMeshIndex;
                if (si < 0 || si >= m.m_SubMeshes.Count) { Debug.LogError("Submesh index " + si + " is invalid for mesh " + m.name + "."); continue; }
                int[] src = m.m_SubMeshes[si];
                var tris = new int[src.Length];
                for (int i = 0; i < src.Length; i++) tris[i] = src[i] + first;
                if (mergeSubMeshes) merged.AddRange(tris);
                else subs.Add(tris);
            }
            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            m_Uv = uvs.ToArray();
            m_Colors = cols.ToArray();
            if (mergeSubMeshes || subs.Count == 0) subs = new List<int[]> { merged.ToArray() };
            m_SubMeshes = subs;
            RecalculateBounds();
        }

        protected internal override void OnEngineClone(Object source)
        {
            m_Vertices = Copy(m_Vertices);
            m_Normals = Copy(m_Normals);
            m_Uv = Copy(m_Uv);
            m_Colors = Copy(m_Colors);
            m_SubMeshes = m_SubMeshes.ConvertAll(s => (int[])s.Clone());
        }

        protected internal override void OnEngineDestroy() { Clear(); }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Own;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; m_Own = false; }
        }

        // As in the engine, the first get swaps in a private copy so edits reach no other user of the mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Own && m_Mesh != null) return m_Mesh;
                if (m_Mesh == null) m_Mesh = new Mesh();
                else
                {
                    Mesh copy = Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                }
                m_Own = true;
                return m_Mesh;
            }
            set { m_Mesh = value; m_Own = true; }
        }

        // A clone shares the mesh but owns it only once it asks.
        protected internal override void OnEngineClone(Object source) { m_Own = false; }
    }
}
