// Stand-in of the Unity engine (UnityEngine.Events: UnityEvent<T0>, UnityAction<T0>), written for
// running the game's scripts here. Listeners the host adds stand for the ones wired in the
// Inspector, so they count as persistent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public int GetPersistentEventCount() => listeners.Count;
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}
