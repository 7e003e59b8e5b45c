// Stand-in for UnityEngine.Transform: local TRS, parenting, world/local conversions, rotation helpers.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly Slots<Transform> m_Children = new Slots<Transform>(t => t.m_Slot, (t, i) => t.m_Slot = i);
        // Slot in the parent's children or in the scene's roots, whichever holds this transform.
        internal int m_Slot = -1;

        internal Transform() { }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        public Vector3 position
        {
            get { return ReferenceEquals(m_Parent, null) ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = ReferenceEquals(m_Parent, null) ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // The parent's lossy scale is multiplied axis by axis, ignoring rotation. Unity
            // derives it from the full world matrix instead, so a rotated parent with non-uniform
            // scale gives a different result here. For example, a parent scaled (2,1,1) and turned
            // 90° about y gives this child a lossy x of 2 here, while Unity gives about 1.
            get { return ReferenceEquals(m_Parent, null) ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return ReferenceEquals(m_Parent, null) ? m : m_Parent.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            for (Transform t = p; !ReferenceEquals(t, null); t = t.m_Parent)
                if (ReferenceEquals(t, this)) { Debug.LogError("Cannot parent a transform under its own child."); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SceneData home = root.m_GameObject.m_Scene;
            Detach();
            if (ReferenceEquals(p, null))
            {
                m_GameObject.m_IsPrefabRoot = false;
                SceneManager.AddRoot(m_GameObject, home ?? SceneManager.ActiveData);
            }
            else Attach(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = ReferenceEquals(m_Parent, null) ? Vector3.one : m_Parent.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            // The new place may wake the scripts up or put them to sleep.
            GameObject.RefreshTree(m_GameObject);
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        // Takes this transform out of its parent's children or its scene's roots.
        internal void Detach()
        {
            if (!ReferenceEquals(m_Parent, null)) { m_Parent.m_Children.Remove(this); m_Parent = null; }
            else SceneManager.RemoveRoot(m_GameObject);
        }

        internal void Attach(Transform p)
        {
            m_Parent = p;
            p.m_Children.Add(this);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.m_Parent, null)) t = t.m_Parent;
                return t;
            }
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            m_LocalRotation = m_LocalRotation * q;
        }
    }
}
