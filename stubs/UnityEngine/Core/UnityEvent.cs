// Stand-in for Unity's UnityEvent / UnityEvent<T> and UnityAction (UnityEngine.Events): listeners added from code, called by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public partial class UnityEvent
    {
        private readonly List<UnityAction> m_Calls = new();
        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction call) => m_Calls.Remove(call);
        public void Invoke() { foreach (var call in m_Calls.ToArray()) call(); }
        public override string ToString() => $"UnityEvent listeners={m_Calls.Count}";
    }

    [Serializable]
    public partial class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> m_Calls = new();
        /// <summary>
        /// Unlike Unity's UnityEvent&lt;T0&gt;, this one has no RemoveListener, so a listener added
        /// here can't be taken off again.
        /// </summary>
        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in m_Calls.ToArray()) call(arg0); }
        public override string ToString() => $"UnityEvent<{typeof(T0).Name}> listeners={m_Calls.Count}";
    }
}
