// Stand-in for UnityEngine.Object and its lifetime (registry, Destroy, Instantiate, Find), Resources, HideFlags and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Only these two of Unity's flags are declared, with Unity's values.
        /// </summary>
        DontUnloadUnusedAsset = 32,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int s_NextId;
        static readonly Slots<Object> s_Live = new Slots<Object>(o => o.m_LiveSlot, (o, i) => o.m_LiveSlot = i);

        int m_InstanceID;
        int m_LiveSlot = -1;
        string m_Name = "";
        internal bool m_Destroyed;
        // Set while a Destroy is running its OnDisable/OnDestroy messages.
        internal bool m_Destroying;

        public Object() { Register(this); }

        static void Register(Object o)
        {
            o.m_InstanceID = ++s_NextId;
            o.m_Destroyed = false;
            o.m_Destroying = false;
            s_Live.Add(o);
        }

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_InstanceID; }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }

        // A destroyed object equals null, as in the engine.
        static bool Compare(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
            if (an && bn) return true;
            if (bn) return a.m_Destroyed;
            if (an) return b.m_Destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Compare(a, b); }
        public static bool operator !=(Object a, Object b) { return !Compare(a, b); }
        public static implicit operator bool(Object o) { return Alive(o); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return Compare(this, (Object)other);
        }
        public override int GetHashCode() { return m_InstanceID; }

        protected internal virtual void OnEngineDestroy() { }
        protected internal virtual void OnEngineClone(Object source) { }

        // ---------------- Find ----------------

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in s_Live.Items)
            {
                var t = o as T;
                if (!ReferenceEquals(t, null) && Findable(o)) found.Add(t);
            }
            return found.ToArray();
        }

        // Components count only on active scene objects (and enabled, for Behaviours).
        static bool Findable(Object o)
        {
            // Every match is treated as a component here, so FindObjectsOfType<GameObject> fails.
            // Unity returns the active GameObjects for that call.
            var c = o as Component;
            if (ReferenceEquals(c.m_GameObject, null) || !c.m_GameObject.IsLive) return false;
            var b = c as Behaviour;
            return ReferenceEquals(b, null) || b.enabled;
        }

        internal static T[] FindAll<T>(Type type) where T : Object
        {
            var found = new List<T>();
            foreach (Object o in s_Live.Items)
                if (o != null && type.IsInstanceOfType(o)) found.Add((T)o);
            return found.ToArray();
        }

        // ---------------- Destroy ----------------

        public static void Destroy(Object obj) { DestroyNow(obj); }

        /// <summary>
        /// Destroy acts at once here. Unity only destroys the object after the current Update loop.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed || obj.m_Destroying) return;
            var go = obj as GameObject;
            if (!ReferenceEquals(go, null)) { DestroyGameObject(go); return; }
            obj.m_Destroying = true;
            // A lone component is only marked destroyed here. A MonoBehaviour gets no OnDisable or
            // OnDestroy and stays in its GameObject's component list. Unity sends both messages,
            // removes the component, and refuses to destroy a Transform.
            if (obj is ScriptableObject)
            {
                Messages.Send(obj, Msg.OnDisable);
                Messages.Send(obj, Msg.OnDestroy);
            }
            Finish(obj);
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) g.m_Destroying = true;
            // Everything running stops first (OnDisable), then OnDestroy on whatever had woken.
            GameObject.RefreshTree(go);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null) && mb.m_Awoken && !mb.m_Destroyed) Messages.Send(mb, Msg.OnDestroy);
                }
            go.transform.Detach();
            Kill(go);
        }

        // Children made during the messages above are taken along without messages.
        static void Kill(GameObject go)
        {
            foreach (var child in go.transform.m_Children.ToArray()) Kill(child.m_GameObject);
            var comps = go.m_Components.ToArray();
            go.m_Components.Clear();
            foreach (var c in comps) Finish(c);
            Finish(go);
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.m_Children.ToArray()) Collect(child.m_GameObject, into);
        }

        static void Finish(Object o)
        {
            if (o.m_Destroyed) return;
            o.m_Destroyed = true;
            o.m_Destroying = false;
            s_Live.Remove(o);
            o.OnEngineDestroy();
        }

        // ---------------- Instantiate ----------------

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, position, rotation); }
        /// <summary>
        /// Only the overloads taking a position and rotation exist here. Unity also has
        /// Instantiate(original) and overloads that take only a parent.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, position, rotation); }

        static Object Clone(Object original, Transform parent, Vector3 pos, Quaternion rot)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject;
            var srcComp = original as Component;
            // An original that is neither a GameObject nor a Component fails here. Unity's
            // Instantiate also clones ScriptableObjects and other assets.
            if (ReferenceEquals(srcGo, null)) srcGo = srcComp.m_GameObject;

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var comps = new List<Component>();
            GameObject root = CloneTree(srcGo, null, map, comps);
            foreach (var c in comps) Remap(c, map);
            foreach (var kv in map) kv.Value.OnEngineClone(kv.Key);
            root.name = srcGo.name + "(Clone)";

            Transform t = root.transform;
            if (ReferenceEquals(parent, null))
            {
                t.m_LocalPosition = pos;
                t.m_LocalRotation = rot;
                SceneManagement.SceneManager.AddRoot(root, SceneManagement.SceneManager.ActiveData);
            }
            else
            {
                t.Attach(parent);
                t.position = pos;
                t.rotation = rot;
            }
            GameObject.RefreshTree(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> comps)
        {
            var go = new GameObject(src.name, false);
            map[src] = go;
            go.m_ActiveSelf = src.m_ActiveSelf;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            if (!ReferenceEquals(parent, null)) t.Attach(parent);
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                // The copy carries every field, private unserialized ones included. It shares with
                // the source every collection or object that is not an engine Object, apart from
                // the lists and arrays of Objects that Remap copies. Unity copies only serialized
                // fields, giving the clone its own lists, and leaves other fields at their initial
                // values.
                var copy = (Component)c.MemberwiseClone();
                Register(copy);
                copy.m_GameObject = go;
                var b = copy as Behaviour;
                if (!ReferenceEquals(b, null)) b.m_Running = false;
                var mb = copy as MonoBehaviour;
                if (!ReferenceEquals(mb, null)) { mb.m_Awoken = false; mb.m_Started = false; }
                go.m_Components.Add(copy);
                map[c] = copy;
                comps.Add(copy);
            }
            foreach (var child in st.m_Children.ToArray()) CloneTree(child.m_GameObject, t, map, comps);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        // Instance fields declared below the engine's own base classes.
        static FieldInfo[] FieldsOf(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        // Points references into the source hierarchy at their clones; lists and arrays of objects are copied.
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            foreach (var f in FieldsOf(c.GetType()))
            {
                object v = f.GetValue(c);
                if (v == null) continue;
                var o = v as Object;
                if (!ReferenceEquals(o, null))
                {
                    Object to;
                    if (map.TryGetValue(o, out to)) f.SetValue(c, to);
                    continue;
                }
                var arr = v as Array;
                if (arr != null)
                {
                    if (arr.Rank != 1 || !typeof(Object).IsAssignableFrom(arr.GetType().GetElementType())) continue;
                    var copy = (Array)arr.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        Object to;
                        var e = copy.GetValue(i) as Object;
                        if (!ReferenceEquals(e, null) && map.TryGetValue(e, out to)) copy.SetValue(to, i);
                    }
                    f.SetValue(c, copy);
                    continue;
                }
                Type vt = v.GetType();
                if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(vt.GetGenericArguments()[0]))
                {
                    var src = (IList)v;
                    var copy = (IList)Activator.CreateInstance(vt, src.Count);
                    foreach (object item in src)
                    {
                        Object to;
                        var e = item as Object;
                        copy.Add(!ReferenceEquals(e, null) && map.TryGetValue(e, out to) ? to : item);
                    }
                    f.SetValue(c, copy);
                }
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A component passed here does nothing, whereas Unity keeps that component's
            // GameObject. A child object moves its whole root here, while Unity warns and acts
            // only on root GameObjects.
            var go = target as GameObject;
            if (!Alive(go)) return;
            GameObject root = go.transform.root.m_GameObject;
            if (ReferenceEquals(root.m_Scene, null)) return;
            var ddol = SceneManagement.SceneManager.DontDestroyData;
            SceneManagement.SceneManager.RemoveRoot(root);
            SceneManagement.SceneManager.AddRoot(root, ddol);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindAll<T>(typeof(T)); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(Text(message)); }
        public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }
        /// <summary>
        /// Only the exception's type name and message are written, without the stack trace Unity
        /// logs.
        /// </summary>
        public static void LogException(Exception exception) { Console.WriteLine("Error: " + exception.GetType().Name + ": " + exception.Message); }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }

    internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy }

    // Script messages found by reflection on the concrete type, cached per type.
    internal static class Messages
    {
        static readonly string[] s_Names = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> s_Cache = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo[] For(Type type)
        {
            MethodInfo[] ms;
            if (s_Cache.TryGetValue(type, out ms)) return ms;
            ms = new MethodInfo[s_Names.Length];
            for (int i = 0; i < ms.Length; i++)
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && ms[i] == null; t = t.BaseType)
                    ms[i] = t.GetMethod(s_Names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_Cache[type] = ms;
            return ms;
        }

        // An exception is logged and the caller goes on, as the engine does.
        public static void Send(Object target, Msg msg)
        {
            MethodInfo m = For(target.GetType())[(int)msg];
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    // An ordered list with O(1) removal: each item knows its slot; holes are squeezed out on the next read.
    internal sealed class Slots<T> where T : class
    {
        readonly List<T> m_Items = new List<T>();
        readonly Func<T, int> m_Get;
        readonly Action<T, int> m_Set;
        int m_Holes, m_FirstHole = int.MaxValue;

        public Slots(Func<T, int> get, Action<T, int> set) { m_Get = get; m_Set = set; }

        public void Add(T item) { m_Set(item, m_Items.Count); m_Items.Add(item); }

        public void Remove(T item)
        {
            int i = m_Get(item);
            if (i < 0 || i >= m_Items.Count || !ReferenceEquals(m_Items[i], item)) return;
            m_Items[i] = null;
            m_Set(item, -1);
            m_Holes++;
            if (i < m_FirstHole) m_FirstHole = i;
        }

        // The live list itself: callers that may change it while reading take ToArray instead.
        public List<T> Items { get { Squeeze(); return m_Items; } }

        public T[] ToArray() { Squeeze(); return m_Items.ToArray(); }

        void Squeeze()
        {
            if (m_Holes == 0) return;
            int n = m_FirstHole;
            for (int i = m_FirstHole; i < m_Items.Count; i++)
            {
                T it = m_Items[i];
                if (it == null) continue;
                m_Items[n] = it;
                m_Set(it, n);
                n++;
            }
            m_Items.RemoveRange(n, m_Items.Count - n);
            m_Holes = 0;
            m_FirstHole = int.MaxValue;
        }
    }
}
