// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour and ScriptableObject, with the script messages.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return ReferenceEquals(m_GameObject, null) ? null : m_GameObject.transform; } }

        /// <summary>
        /// Only the getter follows the GameObject here, so setting a component's name goes to the
        /// base setter and leaves its GameObject's name unchanged, unlike Unity, where a component
        /// shares its GameObject's name and setting either one renames the GameObject.
        /// </summary>
        public override string name
        {
            get { return ReferenceEquals(m_GameObject, null) ? base.name : m_GameObject.name; }
        }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        // Brings the component's running state in line with its GameObject: Awake once it is
        // first live, then OnEnable/OnDisable (and the Behaviour hooks) on every change.
        internal void Refresh()
        {
            if (m_Destroyed) return;
            bool live = !m_Destroying && !ReferenceEquals(m_GameObject, null) && m_GameObject.IsLive;
            var mb = this as MonoBehaviour;
            if (live && !ReferenceEquals(mb, null) && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Send(mb, Msg.Awake);
                if (m_Destroyed || m_Destroying) return;
                live = m_GameObject.IsLive;
            }
            var b = this as Behaviour;
            if (ReferenceEquals(b, null)) return;
            bool run = live && b.m_Enabled;
            if (run == b.m_Running) return;
            b.m_Running = run;
            if (!ReferenceEquals(mb, null))
            {
                if (run) MonoBehaviour.s_Running.Add(mb); else MonoBehaviour.s_Running.Remove(mb);
            }
            if (run)
            {
                b.OnEngineEnable();
                if (!ReferenceEquals(mb, null)) Messages.Send(mb, Msg.OnEnable);
            }
            else
            {
                if (!ReferenceEquals(mb, null)) Messages.Send(mb, Msg.OnDisable);
            }
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        // Active and enabled as the engine last saw it; the hooks fire when this flips.
        internal bool m_Running;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Refresh();
            }
        }

        public bool isActiveAndEnabled { get { return m_Running; } }

        protected internal virtual void OnEngineEnable() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly Slots<MonoBehaviour> s_Running = new Slots<MonoBehaviour>(m => m.m_RunSlot, (m, i) => m.m_RunSlot = i);

        int m_RunSlot = -1;
        internal bool m_Awoken, m_Started;

        // The scripts running now, in the order they started running.
        internal static MonoBehaviour[] RunningNow() { return s_Running.ToArray(); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, Msg.Awake);
            Messages.Send(so, Msg.OnEnable);
            return so;
        }
    }
}
