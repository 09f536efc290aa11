// Stand-in of the Unity engine (Input, KeyCode, Debug, Gizmos, attributes), written for running
// the game's scripts here. Input holds what the host sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only seven keys are defined here, with the same numbers as in Unity, whose KeyCode holds
    /// many more.
    /// </summary>
    public enum KeyCode { Alpha2 = 50, Alpha3 = 51, K = 107, L = 108, R = 114, Z = 122, F1 = 282 }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Vector3 mouse, accel;

        /// <summary>
        /// An axis that was never set gives 0 in this stub, unlike Unity, which throws for an axis
        /// name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static Vector3 mousePosition => mouse;
        public static Vector3 acceleration => accel;

        public static void SetAxis(string axisName, float value) => axes[axisName] = Mathf.Clamp(value, -1f, 1f);
        public static void SetMousePosition(Vector3 position) => mouse = position;
        public static void SetAcceleration(Vector3 value) => accel = value;
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) { pendingDown.Add(key); pendingUp.Remove(key); }
            else if (!pressed && held.Remove(key)) { pendingUp.Add(key); pendingDown.Remove(key); }
        }

        internal static void BeginFrame()
        {
            down.UnionWith(pendingDown); up.UnionWith(pendingUp);
            pendingDown.Clear(); pendingUp.Clear();
        }
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset()
        {
            axes.Clear(); held.Clear(); pendingDown.Clear(); pendingUp.Clear(); down.Clear(); up.Clear();
            mouse = Vector3.zero; accel = Vector3.zero;
        }
    }

    public static class Debug
    {
        static void Write(string kind, object message) => Host.Log?.WriteLine(kind + (message ?? "Null"));
        public static void Log(object message) => Write("", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        /// <summary>
        /// DrawRay and DrawLine draw nothing in this stub, unlike Unity, which shows the line in
        /// the Scene view; Gizmos below likewise draws nothing.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}
