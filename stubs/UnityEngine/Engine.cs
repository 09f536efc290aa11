// Stand-in of the Unity engine (the player loop, messages, Destroy, Instantiate's copy and the
// host's controls), written for running the game's scripts here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

namespace UnityEngine
{
    public static class Host
    {
        public static TextWriter Log { get; set; }
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void Reset() => Engine.Reset();
        public static void Step() => Engine.Step();
        public static void Run(int frames) { for (int i = 0; i < frames; i++) Engine.Step(); }
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            // The limit counts frames of 0.02 s, so a paused game (timeScale 0) still stops.
            long frames = (long)Math.Ceiling(maxSeconds / Time.Frame - 1e-6);
            for (long i = 0; !condition(); i++)
            {
                if (i >= frames) return false;
                Engine.Step();
            }
            return true;
        }
        public static void MarkAsset(GameObject root)
        {
            bool wasLive = root.Live;
            root.isAsset = true;
            Engine.version++;
            if (wasLive) Engine.ActivationChanged(root, false);
        }
        public static void SetActiveScene(int buildIndex) => SceneManagement.SceneManager.activeIndex = buildIndex;
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, double due, float repeat)> invokes = new List<(MonoBehaviour, string, double, float)>();
        static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        static readonly List<(int frame, Action act)> deferred = new List<(int, Action)>();
        internal static int frame;
        internal static int version; // bumped on any change of the scene's structure
        static double fixedAccum;
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Reset()
        {
            foreach (var go in Objects.ToArray()) Kill(go, false);
            Objects.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); deferred.Clear();
            frame = 0; fixedAccum = 0;
            Time.Reset(); Input.Reset(); Random.InitState(0);
            NetworkServer.Reset(); Application.Reset(); Physics.Reset();
            SceneManagement.SceneManager.activeIndex = 0;
            Host.Exceptions.Clear();
        }

        // ---------------- messages ----------------
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var x = t; x != null && m == null; x = x.BaseType)
            {
                MethodInfo best = null;
                foreach (var mi in x.GetMethods(All))
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length <= 1)
                        if (best == null || mi.GetParameters().Length > best.GetParameters().Length) best = mi;
                m = best;
            }
            methods[(t, name)] = m;
            return m;
        }

        internal static bool Send(Component c, string name, object arg = null)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return false;
            // A message method that returns IEnumerator, such as an IEnumerator Start, is only
            // called here: the iterator it returns is dropped and none of its body runs, whereas
            // Unity starts such a Start as a coroutine.
            Call(() => m.Invoke(c, ps.Length == 1 ? new[] { arg } : null));
            return true;
        }

        internal static void Call(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) when (e.InnerException != null) { Report(e.InnerException); }
            catch (Exception e) { Report(e); }
        }
        static void Report(Exception e)
        {
            Host.Exceptions.Add(e);
            Host.Log?.WriteLine("Exception: " + e);
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (var go in Objects.ToArray())
            {
                if (!go.Live) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.isEnabledLive && !mb.destroyed && go.Live) yield return mb;
            }
        }

        // Start runs before a behaviour's first FixedUpdate, Update or LateUpdate.
        static void RunStarts()
        {
            foreach (var mb in LiveBehaviours())
                if (!mb.started && mb.isEnabledLive) { mb.started = true; Send(mb, "Start"); }
        }

        internal static void Broadcast(string name, bool startedOnly = true)
        {
            foreach (var mb in LiveBehaviours())
                if ((mb.started || !startedOnly) && FindMethod(mb.GetType(), name) != null && mb.isEnabledLive) Send(mb, name);
        }

        // ---------------- lifecycle ----------------
        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour) Send(b, "Awake");
            }
            if (b.enabledFlag && !b.isEnabledLive && !b.destroyed && b.go.Live)
            {
                b.isEnabledLive = true;
                b.EngineEnable();
                if (b is MonoBehaviour) Send(b, "OnEnable");
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.isEnabledLive) return;
            b.isEnabledLive = false;
            b.EngineDisable();
            if (b is MonoBehaviour) Send(b, "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool live)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (live) Awaken(c);
                else if (c is Behaviour b)
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                }
            }
            foreach (var ch in go.transform.children.ToArray())
                if (ch.go.activeSelfFlag && !ch.go.destroyed) ActivationChanged(ch.go, live);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || b.go == null || !b.go.Live) return;
            if (b.enabledFlag) Awaken(b); else Disable(b);
        }

        internal static void ScheduleDestroy(Object o, float t) => destroys.Add((o, Time.now + Math.Max(0f, t)));

        static void Kill(Object o, bool messages)
        {
            if (o.destroyed) return;
            version++;
            if (o is GameObject go)
            {
                foreach (var ch in go.transform.children.ToArray()) Kill(ch.go, messages);
                foreach (var c in go.components.ToArray()) KillComponent(c, messages);
                go.destroyed = true;
                go.transform.destroyed = true;
                go.transform.parentTr?.children.Remove(go.transform);
                Objects.Remove(go);
            }
            else if (o is Component c)
            {
                KillComponent(c, messages);
                c.go?.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void KillComponent(Component c, bool messages)
        {
            if (c.destroyed || c is Transform) return;
            if (c is Behaviour b)
            {
                if (messages) Disable(b); else b.isEnabledLive = false;
                if (messages && b.awoken && b is MonoBehaviour) Send(b, "OnDestroy");
            }
            c.destroyed = true;
            if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); invokes.RemoveAll(i => i.mb == mb); }
        }

        // ---------------- the frame ----------------
        internal static void Step()
        {
            Input.BeginFrame();

            fixedAccum += Time.Frame * Time.timeScale;
            while (fixedAccum >= Time.Frame - 1e-6)
            {
                fixedAccum -= Time.Frame;
                Time.inFixed = true;
                try { RunStarts(); Broadcast("FixedUpdate"); Physics.Step(Time.Frame); }
                finally { Time.inFixed = false; }
            }

            RunStarts();
            Broadcast("Update");
            NetworkBehaviour.CheckSyncVars();
            RunCoroutines();
            RunInvokes();
            RunStarts();
            Broadcast("LateUpdate");
            NetworkBehaviour.CheckSyncVars();
            RunDestroys();
            Time.now += Time.deltaTime;
            frame++;
            Input.EndFrame();
        }

        static void RunDestroys()
        {
            for (int guard = 0; guard < 8; guard++)
            {
                var due = destroys.Where(d => d.due <= Time.now + 1e-6).ToList();
                if (due.Count == 0) return;
                destroys.RemoveAll(d => d.due <= Time.now + 1e-6);
                foreach (var d in due) Kill(d.obj, true);
            }
        }

        internal static void Defer(Action a) => deferred.Add((frame, a));

        // ---------------- coroutines ----------------
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (mb.destroyed || !mb.go.Live)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{mb.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, routine = routine, method = method };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.waitFor = null; co.waitUntil = 0; co.resumeFrame = frame + 1;
            bool more = false;
            Call(() => more = co.routine.MoveNext());
            if (!more || co.done) { co.done = true; coroutines.Remove(co); return; }
            object y = co.routine.Current;
            // Any other yielded value, such as null, WaitForEndOfFrame, WaitForFixedUpdate or a
            // custom yield instruction, just lets the coroutine resume on the next frame after
            // Update, whereas Unity resumes after a WaitForEndOfFrame at the end of the same
            // frame, after a WaitForFixedUpdate once the fixed step has run, and after a custom
            // yield instruction only once its keepWaiting is false.
            switch (y)
            {
                case WaitForSeconds w: co.waitUntil = Time.now + w.seconds; break;
                case Coroutine c: co.waitFor = c; break;
                case IEnumerator e: co.waitFor = StartCoroutine(co.owner, e, null); break;
                case UnityWebRequestAsyncOperation op: co.waitFor = op; break;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (frame < co.resumeFrame || Time.now < co.waitUntil - 1e-6) return false;
            switch (co.waitFor)
            {
                case Coroutine c: return c.done;
                case UnityWebRequestAsyncOperation op: op.Wait(); return true;
            }
            return true;
        }

        static void RunCoroutines()
        {
            var acts = deferred.Where(d => d.frame < frame).ToList();
            deferred.RemoveAll(d => d.frame < frame);
            foreach (var d in acts) Call(d.act);
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.Live) { co.done = true; coroutines.Remove(co); continue; }
                if (Ready(co)) Advance(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> match)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == (object)mb && match(co)) { co.done = true; coroutines.Remove(co); }
        }

        // ---------------- Invoke ----------------
        internal static void AddInvoke(MonoBehaviour mb, string m, float t, float repeat) => invokes.Add((mb, m, Time.now + Math.Max(0f, t), repeat));
        internal static void CancelInvokes(MonoBehaviour mb, string m) => invokes.RemoveAll(i => i.mb == (object)mb && (m == null || i.method == m));
        internal static bool IsInvoking(MonoBehaviour mb, string m) => invokes.Any(i => i.mb == (object)mb && i.method == m);

        static void RunInvokes()
        {
            for (int guard = 0; guard < 4; guard++)
            {
                var due = invokes.Where(i => i.due <= Time.now + 1e-6).ToList();
                if (due.Count == 0) return;
                foreach (var inv in due)
                {
                    int idx = invokes.IndexOf(inv);
                    if (idx < 0) continue;
                    if (inv.repeat > 0) invokes[idx] = (inv.mb, inv.method, inv.due + inv.repeat, inv.repeat);
                    else invokes.RemoveAt(idx);
                    if (inv.mb.destroyed) continue;
                    var m = FindMethod(inv.mb.GetType(), inv.method);
                    if (m == null || m.GetParameters().Length != 0) { Debug.LogError("Trying to Invoke method: " + inv.method + " couldn't be called."); continue; }
                    Call(() => m.Invoke(inv.mb, null));
                }
            }
        }

        // ---------------- Instantiate ----------------
        internal static T Instantiate<T>(T original, Transform parent, Vector3? pos, Quaternion? rot) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(src, null, map);
            root.name = src.name + "(Clone)";
            root.isAsset = true; // silent while built
            foreach (var kv in map)
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
            if (parent != null) root.transform.SetParent(parent, false);
            else { root.transform.localPosition = src.transform.position; root.transform.localRotation = src.transform.rotation; }
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            root.isAsset = false;
            version++;
            if (root.Live) ActivationChanged(root, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map)
        {
            var c = new GameObject(s.name) { layer = s.layer, tag = s.tag };
            c.activeSelfFlag = s.activeSelfFlag;
            map[s] = c; map[s.transform] = c.transform;
            if (parent != null) { c.isAsset = true; c.transform.SetParent(parent, false); c.isAsset = false; }
            c.transform.localPos = s.transform.localPos; c.transform.localRot = s.transform.localRot; c.transform.localScl = s.transform.localScl;
            foreach (var comp in s.components)
            {
                if (comp is Transform || comp.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(comp.GetType(), true);
                nc.go = c;
                c.components.Add(nc);
                map[comp] = nc;
            }
            foreach (var ch in s.transform.children) if (!ch.go.destroyed) CloneTree(ch.go, c.transform, map);
            return c;
        }

        static readonly Assembly engineAsm = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CopyableFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    bool engine = t.Assembly == engineAsm;
                    if (!engine && !(f.IsPublic || f.IsDefined(typeof(SerializeField))) ) continue;
                    if (!engine && !Serializable(f.FieldType)) continue;
                    l.Add(f);
                }
            return fieldCache[type] = l.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Assembly == engineAsm) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
        static bool Element(Type e) => !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(e);

        static void CopyFields(Component s, Component d, Dictionary<Object, Object> map)
        {
            if (s is Behaviour sb) ((Behaviour)d).enabledFlag = sb.enabledFlag;
            foreach (var f in CopyableFields(s.GetType())) f.SetValue(d, Copy(f.GetValue(s), map, 0));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            // Past ten levels of nesting a value is passed on as is, so a reference-type object
            // there is shared between the clone and the original, whereas Unity copies plain
            // serializable classes by value and gives the clone its own objects.
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 10) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in list) nl.Add(Copy(x, map, depth + 1));
                return nl;
            }
            if (!Serializable(t)) return v;
            object n;
            if (t.IsValueType) n = v;
            else
            {
                try { n = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
            }
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                foreach (var f in x.GetFields(All))
                {
                    if (f.IsStatic || f.IsLiteral) continue;
                    bool ser = !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType);
                    if (ser) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
                }
            return n;
        }
    }
}
