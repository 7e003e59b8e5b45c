// Stand-in for UnityEngine.GameObject: components, activation, children lookups, scene membership, prefab assets.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        // Set on a root that is a prefab asset (stand-in): it and its children get no messages.
        internal bool m_IsPrefabRoot;
        // The scene this object is a root of, or null.
        internal SceneData m_Scene;
        readonly Transform m_Transform;

        public GameObject(string name) : this(name, false)
        {
            SceneManager.AddRoot(this, SceneManager.ActiveData);
        }

        // Not yet in any scene; used for prefabs and clones.
        internal GameObject(string name, bool unused)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        // Stand-in only: a prefab asset, outside every scene.
        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name, false) { m_IsPrefabRoot = true };
        }

        public Transform transform { get { return m_Transform; } }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        // Active, in a scene (not a prefab asset) and not being destroyed: its scripts run.
        internal bool IsLive
        {
            get
            {
                if (m_Destroyed) return false;
                GameObject last = this;
                for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
                {
                    last = t.m_GameObject;
                    if (!last.m_ActiveSelf || last.m_Destroying) return false;
                }
                return !last.m_IsPrefabRoot;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshTree(this);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) c.Refresh();
            foreach (var child in go.m_Transform.m_Children.ToArray()) RefreshTree(child.m_GameObject);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: " + type + " is not a component type.");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                Debug.LogError("A GameObject already has a Transform.");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            c.Refresh();
            return c;
        }

        public T GetComponent<T>()
        {
            // Any T is accepted, and a type that no component can be gives default(T); Unity
            // instead throws an ArgumentException unless T derives from Component or is an
            // interface.
            foreach (var c in m_Components) if (c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = GetComponentInChildren(typeof(T), includeInactive);
            return ReferenceEquals(c, null) ? default(T) : (T)(object)c;
        }

        // Depth first, this object first; inactive objects only when asked for.
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (!ReferenceEquals(c, null)) return c;
            foreach (var child in m_Transform.m_Children.Items)
            {
                c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (!ReferenceEquals(c, null)) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Gather(this, includeInactive, list);
            return list.ToArray();
        }

        static void Gather<T>(GameObject go, bool includeInactive, List<T> into)
        {
            foreach (var c in go.m_Components) if (c is T) into.Add((T)(object)c);
            foreach (var child in go.m_Transform.m_Children.Items)
                if (includeInactive || child.m_GameObject.m_ActiveSelf) Gather(child.m_GameObject, includeInactive, into);
        }
    }
}
