// Stand-in of the Unity engine (MonoBehaviour, coroutines, Invoke, Time), written for running
// the game's scripts here.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType) || m.GetParameters().Length != 0)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }
        public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.method == methodName);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.routine == routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal bool done;
        internal int resumeFrame;
        internal double waitUntil;
        internal object waitFor;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        internal const float Frame = 0.02f;
        internal static double now;
        internal static bool inFixed;
        static float scale = 1f;
        /// <summary>
        /// Every frame lasts a fixed 0.02 seconds in this stub, scaled by timeScale outside fixed
        /// steps, unlike Unity, whose deltaTime is the measured frame time. fixedDeltaTime has no
        /// setter here, while Unity's can be set.
        /// </summary>
        public static float deltaTime => inFixed ? Frame : Frame * scale;
        public static float fixedDeltaTime => Frame;
        public static float time => (float)now;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        internal static void Reset() { now = 0; scale = 1f; inFixed = false; }
    }
}
