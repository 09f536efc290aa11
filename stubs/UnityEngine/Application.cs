// Stand-in of the Unity engine (Application, SystemInfo, Android bridge, JsonUtility, WWWForm),
// written for running the game's scripts here. SystemInfo reads this machine; Android objects
// answer as a device whose SMS billing is unpaid: a phone with no mobile service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Application, SystemInfo, Android bridge, WWWForm and JsonUtility on a Linux
    /// desktop. platform can be set and Reset restores it, so code can be run as if on a mobile
    /// platform.
    /// </summary>
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        const RuntimePlatform Machine = RuntimePlatform.LinuxPlayer;
        public static RuntimePlatform platform { get; set; } = Machine;
        /// <summary>
        /// This is a fixed "1.0" in this stub, whereas Unity returns the project's version setting;
        /// the save folder's name comes from it.
        /// </summary>
        public static string version => "1.0";
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool quitRequested { get; private set; }
        public static string lastOpenedURL { get; private set; }

        public static string persistentDataPath
        {
            get
            {
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // The company and product folder names are fixed here, whereas Unity takes them
                // from the project settings.
                string p = Path.Combine(home, ".config", "unity3d", "DefaultCompany", "KartRacing");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// Only the first call does anything: it sets the flag and broadcasts OnApplicationQuit.
        /// The process keeps running, unlike Unity's player, which exits.
        /// </summary>
        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            Engine.Broadcast("OnApplicationQuit", false);
        }
        /// <summary>
        /// This only records the URL, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => lastOpenedURL = url;

        internal static void Reset() { platform = Machine; quitRequested = false; lastOpenedURL = null; }
    }

    public enum DeviceType { Desktop = 3 }
    public enum GraphicsDeviceType { Null = 4 }
    public enum OperatingSystemFamily { Linux = 3 }
    public enum NPOTSupport { Full = 2 }

    public static class SystemInfo
    {
        static string Read(string path) { try { return File.ReadAllText(path).Trim(); } catch { return null; } }
        static string CpuInfo(string key)
        {
            var text = Read("/proc/cpuinfo");
            if (text == null) return null;
            foreach (var line in text.Split('\n'))
            {
                int i = line.IndexOf(':');
                if (i > 0 && line.Substring(0, i).Trim() == key) return line.Substring(i + 1).Trim();
            }
            return null;
        }

        public static float batteryLevel => -1f;
        public static string deviceModel
        {
            get
            {
                string p = Read("/sys/class/dmi/id/product_name"), v = Read("/sys/class/dmi/id/sys_vendor");
                return string.IsNullOrEmpty(p) ? "n/a" : string.IsNullOrEmpty(v) ? p : $"{p} ({v})";
            }
        }
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "Unity Technologies";
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static int graphicsMemorySize => 0;
        public static bool graphicsMultiThreaded => false;
        public static int graphicsShaderLevel => 50;
        public static int maxTextureSize => 8192;
        public static NPOTSupport npotSupport => NPOTSupport.Full;
        public static string operatingSystem
        {
            get
            {
                string pretty = null;
                var os = Read("/etc/os-release");
                if (os != null)
                    foreach (var l in os.Split('\n'))
                        if (l.StartsWith("PRETTY_NAME=")) pretty = l.Substring(12).Trim('"');
                string kernel = Read("/proc/sys/kernel/osrelease") ?? Environment.OSVersion.Version.ToString();
                return $"Linux {kernel} {pretty ?? "Linux"} {(Environment.Is64BitOperatingSystem ? "64bit" : "32bit")}".Replace("  ", " ");
            }
        }
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Linux;
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency =>
            float.TryParse(CpuInfo("cpu MHz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? (int)f
            : long.TryParse(Read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq"), out var khz) ? (int)(khz / 1000) : 0;
        public static string processorType => CpuInfo("model name") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize
        {
            get
            {
                var m = Read("/proc/meminfo");
                var line = m?.Split('\n').FirstOrDefault(l => l.StartsWith("MemTotal:"));
                if (line == null) return 0;
                var kb = line.Substring(9).Trim().Split(' ')[0];
                return long.TryParse(kb, out var k) ? (int)(k / 1024) : 0;
            }
        }
        public static bool supportsAudio => true;
        public static bool supportsComputeShaders => false;
        public static bool supportsImageEffects => false;
        public static bool supportsInstancing => false;
        public static bool supportsMotionVectors => false;
        public static bool supportsRawShadowDepthSampling => false;
        public static bool supportsShadows => false;
        public static bool SupportsTextureFormat(TextureFormat format) =>
            format == TextureFormat.Alpha8 || format == TextureFormat.RGB24 || format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.BGRA32;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) =>
            format == RenderTextureFormat.ARGB32 || format == RenderTextureFormat.Default || format == RenderTextureFormat.BGRA32;
    }

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        const string SmsController = "cu.uci.vertex.smscomponent.SmsController";
        const int ResultErrorNoService = 4;
        internal readonly string className;
        // SmsController's listeners: the registering call's name -> (object name, method name).
        readonly Dictionary<string, (string obj, string method)> listeners = new Dictionary<string, (string, string)>();
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        /// <summary>
        /// This only records the register* listeners of the SMS controller class; no Java code
        /// runs, unlike Unity, which invokes the Java method.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            if (className == SmsController && methodName.StartsWith("register"))
                listeners[methodName] = ((string)args[0], (string)args[1]);
        }

        // SmsController takes every send; on a later frame, with no service, the sent listener
        // hears RESULT_ERROR_NO_SERVICE, and a failed send gets no delivered report.
        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            if (className != SmsController || methodName != "sendSMS") return default;
            if (listeners.TryGetValue("registerSentNotificationListener", out var sent))
                Engine.Defer(() => UnitySendMessage(sent.obj, sent.method, ResultErrorNoService.ToString()));
            return (ReturnType)(object)true;
        }

        // As the Unity player's UnitySendMessage: the live object of that name, each of its scripts.
        static void UnitySendMessage(string objectName, string methodName, string message)
        {
            var go = Engine.Objects.FirstOrDefault(o => o.Live && o.name == objectName);
            if (go != null)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour) Engine.Send(c, methodName, message);
        }
        /// <summary>
        /// A field of an AndroidJavaObject type gives a plain new java.lang.Object, and anything
        /// else gives default, whereas Unity reads the Java static field.
        /// </summary>
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(FieldType)))
                return (FieldType)(object)new AndroidJavaObject("java.lang.Object");
            return default;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions plain = Options(false), pretty = Options(true);

        static JsonSerializerOptions Options(bool indent) => new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = indent,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } }
        };

        static void UnityFields(JsonTypeInfo ti)
        {
            if (ti.Kind != JsonTypeInfoKind.Object || ti.Type.Assembly == typeof(object).Assembly) return;
            ti.Properties.Clear();
            var chain = new List<Type>();
            for (var t = ti.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = o => f.GetValue(o);
                    p.Set = (o, v) => f.SetValue(o, v);
                    ti.Properties.Add(p);
                }
            if (ti.CreateObject == null && !ti.Type.IsAbstract && !ti.Type.IsInterface)
                ti.CreateObject = () => Activator.CreateInstance(ti.Type, true);
        }

        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : plain);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, plain);
    }
}
