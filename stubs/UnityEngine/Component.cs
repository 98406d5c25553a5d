// Stand-in for Unity's Component, Behaviour and MonoBehaviour (plain stand-in: no engine, nothing is drawn).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        // Bookkeeping, never copied by Instantiate.
        internal GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_onEnabled;

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject?.transform;

        /// <summary>Enabled for its calls: a Behaviour's own switch; other components always are.</summary>
        internal virtual bool IsEnabled => true;

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (value == m_enabled) return;
                m_enabled = value;
                if (m_gameObject != null && m_awoken && !m_destroyed && m_gameObject.IsLive)
                {
                    if (value && !m_onEnabled)
                    {
                        m_onEnabled = true;
                        Magic.Call(this, Magic.OnEnable);
                    }
                    else if (!value && m_onEnabled)
                    {
                        m_onEnabled = false;
                        Magic.Call(this, Magic.OnDisable);
                    }
                }
            }
        }

        internal override bool IsEnabled => m_enabled;
    }

    /// <summary>
    /// MonoBehaviour adds nothing to Behaviour in this stub, unlike Unity's, which adds coroutines,
    /// Invoke and the like.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
    }
}
