// Stand-in of the Unity engine (rendering, audio and animation state: Renderer, Material,
// textures, Sprite, Camera, AudioSource, Animator, ParticleSystem), written for running the
// game's scripts here. Nothing is drawn or heard; the state is kept for the host to read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, RGB9e5Float = 22, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34,
        EAC_R = 41, EAC_R_SIGNED = 42, EAC_RG = 43, EAC_RG_SIGNED = 44, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47,
        ASTC_RGB_4x4 = 48, ASTC_RGB_5x5 = 49, ASTC_RGB_6x6 = 50, ASTC_RGB_8x8 = 51, ASTC_RGB_10x10 = 52, ASTC_RGB_12x12 = 53,
        ASTC_RGBA_4x4 = 54, ASTC_RGBA_5x5 = 55, ASTC_RGBA_6x6 = 56, ASTC_RGBA_8x8 = 57, ASTC_RGBA_10x10 = 58, ASTC_RGBA_12x12 = 59,
        RG16 = 62, R8 = 63
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
        R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24,
        RG16 = 25, BGRA10101010_XR = 26, BGR101010_XR = 27
    }

    public class Material : Object
    {
        [NonSerialized] readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        public Material(string name = "Material") { this.name = name; }
        public Texture mainTexture { get; set; }
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        Material[] mats = new Material[0];
        [NonSerialized] bool instanced;
        // As in Unity, reading material(s) gives this renderer its own copies of the shared ones.
        Material[] Own()
        {
            if (!instanced)
            {
                instanced = true;
                // Only the name and mainTexture carry over to the copies, and texture offsets set
                // on the shared material are not copied; Unity's instances copy every property of
                // the material.
                mats = Array.ConvertAll(mats, m => m == null ? null : new Material(m.name + " (Instance)") { mainTexture = m.mainTexture });
            }
            return mats;
        }
        public Material material
        {
            get => Own().Length > 0 ? mats[0] : null;
            set { if (mats.Length > 0) mats[0] = value; else mats = new[] { value }; instanced = true; }
        }
        public Material[] materials { get => Own(); set { mats = value ?? new Material[0]; instanced = true; } }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; pixels = new Color32[width * height];
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Array size must match the texture's width * height.");
            Array.Copy(colors, pixels, pixels.Length);
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Sprite(string name = "Sprite") { this.name = name; }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.Objects)
                    if (go.Live && go.tag == "MainCamera")
                    {
                        var c = go.GetComponent<Camera>();
                        if (c != null && c.enabled) return c;
                    }
                return null;
            }
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name = "AudioClip") { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public bool loop { get; set; }
        [NonSerialized] bool playing;
        /// <summary>
        /// isPlaying stays true until Stop or disabling, because no clip plays here; in Unity it
        /// turns false once a non-looping clip ends.
        /// </summary>
        public bool isPlaying => playing;
        public void Play() { playing = true; time = 0f; }
        public void Stop() { playing = false; }
        internal override void EngineDisable() { playing = false; }
    }

    public class AudioListener : Behaviour { }

    public class ParticleSystem : Component
    {
        public int PlayCount { get; private set; }
        /// <summary>
        /// Play only counts calls and emits nothing; PlayCount is not part of Unity's
        /// ParticleSystem.
        /// </summary>
        public void Play() => PlayCount++;
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        [NonSerialized] readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<string, List<Action>> triggerCallbacks = new Dictionary<string, List<Action>>();
        [NonSerialized] readonly List<Action> defaultCallbacks = new List<Action>();
        public readonly List<string> Triggers = new List<string>();

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            int h = (int)~crc;
            lock (names) names[h] = name;
            return h;
        }

        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetTrigger(int id)
        {
            string n;
            lock (names) if (!names.TryGetValue(id, out n)) n = id.ToString();
            SetTrigger(n);
        }
        public void SetTrigger(string name)
        {
            // The trigger is only recorded; no states or transitions run here, unlike Unity's
            // Animator.
            Triggers.Add(name);
            if (triggerCallbacks.TryGetValue(name, out var l))
                foreach (var a in l.ToArray()) Later(a);
        }

        // Host callbacks. A trigger's callbacks run in the next frame (after Update, with the
        // coroutines), as a clip's animation event would. Default-state callbacks run in the frame
        // after the Animator's object is enabled (and, if it is enabled already when one is
        // attached, in the next frame).
        public void OnTrigger(string triggerName, Action callback)
        {
            if (!triggerCallbacks.TryGetValue(triggerName, out var l)) triggerCallbacks[triggerName] = l = new List<Action>();
            l.Add(callback);
        }
        public void OnDefaultState(Action callback)
        {
            defaultCallbacks.Add(callback);
            if (isEnabledLive) Later(callback);
        }
        internal override void EngineEnable() { foreach (var a in defaultCallbacks.ToArray()) Later(a); }
        void Later(Action a) => Engine.Defer(() => { if (!destroyed) a(); });
    }
}
