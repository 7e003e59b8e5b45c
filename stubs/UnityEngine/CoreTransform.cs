// Stand-in for UnityEngine.Transform: local TRS, parenting, world/local conversions, rotation helpers.
using System;
using System.Collections;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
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
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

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

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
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
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }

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

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            var items = m_Children.Items;
            if (index < 0 || index >= items.Count) throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            return items[index];
        }

        // A name or a path of names separated by '/'.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_Children.Items) if (c.m_GameObject.name == part) { next = c; break; }
                if (ReferenceEquals(next, null)) return null;
                t = next;
            }
            return t;
        }

        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        // Over a copy, so children may be destroyed or moved while walking.
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
    }
}
