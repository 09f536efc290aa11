// Stand-in of the Unity engine (object model: Object, GameObject, Component, Behaviour,
// Transform), written for running the game's scripts here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string objName;

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : (o == null && destroyed);
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            // Here the call just returns; Unity also logs an error telling the caller to destroy
            // the GameObject instead.
            if (obj is Transform) return; // Unity refuses to destroy a Transform.
            Engine.ScheduleDestroy(obj, t);
        }
        /// <summary>
        /// The body is empty, so the target is not marked in any way; Unity instead keeps the
        /// target's root object alive when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Engine.Objects.ToArray())
            {
                if (go.destroyed || go.isAsset || !go.activeInHierarchy) continue;
                if (go is T t) return t;
                foreach (var c in go.components)
                    if (c is T tc && !c.destroyed) return tc;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Instantiate(original, null, position, rotation);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true, isAsset;
        readonly Transform tr;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here; Unity throws when the tag being set is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = new Transform();
            tr.go = this;
            this.components.Add(tr);
            Engine.Objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = tr; t != null; t = t.parentTr)
                    if (!t.go.activeSelfFlag) return false;
                return true;
            }
        }

        internal bool IsAssetTree
        {
            get
            {
                for (var t = tr; t != null; t = t.parentTr) if (t.go.isAsset) return true;
                return false;
            }
        }
        internal bool Live => !destroyed && !IsAssetTree && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfFlag == value) return;
            bool before = Live;
            activeSelfFlag = value;
            Engine.version++;
            bool after = Live;
            if (before != after) Engine.ActivationChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return tr;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !components.Exists(x => r.m_Type0.IsInstanceOfType(x) && !x.destroyed)) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.version++;
            if (Live) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in components) if (c is T t && !c.destroyed) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>()
        {
            var a = GetComponentsInChildren<T>();
            return a.Length > 0 ? a[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(tr, l, includeInactive);
            return l.ToArray();
        }
        static void Collect<T>(Transform t, List<T> l, bool all)
        {
            if ((!all && !t.go.activeSelfFlag) || t.go.destroyed) return;
            foreach (var c in t.go.components) if (c is T x && !c.destroyed) l.Add(x);
            foreach (var ch in t.children) Collect(ch, l, all);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public Transform transform => go?.transform;
        public GameObject gameObject => go;
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public bool CompareTag(string tag) => go.tag == tag;
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }
        internal bool awoken, isEnabledLive;
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
    }

    public class Transform : Component
    {
        Vector3 lp = Vector3.zero, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        // World values, cached until this transform or a parent changes.
        bool valid;
        Vector3 wp, wsc;
        Quaternion wr;

        internal Vector3 localPos { get => lp; set { lp = value; Invalidate(); } }
        internal Quaternion localRot { get => lr; set { lr = value; Invalidate(); } }
        internal Vector3 localScl { get => ls; set { ls = value; Invalidate(); } }
        void Invalidate()
        {
            if (!valid) return;
            valid = false;
            foreach (var c in children) c.Invalidate();
        }
        void Ensure()
        {
            if (valid) return;
            if (parentTr == null) { wp = lp; wr = lr; wsc = ls; }
            else
            {
                parentTr.Ensure();
                wp = parentTr.TransformPoint(lp);
                wr = (parentTr.wr * lr).Normalized();
                wsc = Vector3.Scale(parentTr.wsc, ls);
            }
            valid = true;
        }

        public Vector3 localPosition { get => lp; set => localPos = value; }
        public Quaternion localRotation { get => lr; set => localRot = value.Normalized(); }
        public Vector3 localScale { get => ls; set => localScl = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get { Ensure(); return wp; }
            set => localPos = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get { Ensure(); return wr; }
            set => localRot = (parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value).Normalized();
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        internal Vector3 lossyScale { get { Ensure(); return wsc; } }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Transform parent { get => parentTr; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);
        internal void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTr) return;
            for (var t = p; t != null; t = t.parentTr) if (t == this) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool wasLive = go.Live;
            parentTr?.children.Remove(this);
            parentTr = p;
            Invalidate(); valid = false;
            p?.children.Add(this);
            Engine.version++;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            bool live = go.Live;
            if (wasLive != live) Engine.ActivationChanged(go, live);
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;

        public Vector3 TransformPoint(Vector3 p)
        {
            if (p.x == 0f && p.y == 0f && p.z == 0f) return position;
            Vector3 l = lp + lr * Vector3.Scale(ls, p);
            return parentTr == null ? l : parentTr.TransformPoint(l);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = parentTr == null ? p : parentTr.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (l - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        internal Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void LookAt(Transform target) { if (target != null) LookAt(target.position); }
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }
        public void Rotate(Vector3 eulers) => localRotation = localRot * Quaternion.Euler(eulers);
        public void Rotate(Vector3 axis, float angle) => localRotation = localRot * Quaternion.AngleAxis(angle, axis);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
    }
}
