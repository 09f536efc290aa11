// Stand-in of the Unity engine (plain physics: Rigidbody, colliders, WheelCollider, raycasts,
// overlap queries, trigger and collision messages, layers), written for running the game's
// scripts here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's four force modes exist here; Acceleration and VelocityChange are
    /// missing.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1 }
    public enum RigidbodyInterpolation { }
    public enum CollisionDetectionMode { }
    [Flags] public enum RigidbodyConstraints { FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotation = 112 }

    public class Rigidbody : Component
    {
        [NonSerialized] internal Vector3 force, impulse;
        [NonSerialized] Vector3 vel, angVel;
        public Vector3 velocity { get => vel; set => vel = value; }
        public Vector3 angularVelocity { get => angVel; set => angVel = value; }
        public float mass = 1f;
        public bool useGravity = true, isKinematic, freezeRotation;
        /// <summary>
        /// The step never reads this here, unlike Unity, where it sets the point that forces and
        /// rotation act about.
        /// </summary>
        public Vector3 centerOfMass;
        /// <summary>
        /// Interpolation and collision detection mode are stored but have no effect in this stub.
        /// </summary>
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Impulse: impulse += f; break;
            }
        }
        public void AddRelativeForce(Vector3 f) => AddForce(transform.TransformDirection(f));
        /// <summary>
        /// The position is ignored, so only a straight force is added; Unity also adds torque when
        /// the point lies away from the centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(f, mode);
    }

    public class Collider : Component
    {
        public bool enabled { get => enabledFlag; set { if (enabledFlag != value) { enabledFlag = value; Engine.version++; } } }
        public bool isTrigger { get => trigger; set => trigger = value; }
        internal bool enabledFlag = true, trigger;
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parentTr)
                {
                    var rb = t.go.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        /// <summary>
        /// Every collider is centred on its transform here; Unity's box, sphere, capsule and wheel
        /// colliders have a center offset that this stub lacks.
        /// </summary>
        internal Vector3 WorldCenter => transform.position;
        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
        // Every shape is a box or a capsule (a sphere is a capsule with no length).
        internal virtual bool IsBox => false;
        internal virtual void Capsule(out Vector3 a, out Vector3 b, out float r) { a = b = WorldCenter; r = 0f; }
        internal virtual Vector3 HalfExtents => Vector3.zero;
        internal virtual float DownExtent
        {
            get
            {
                if (IsBox) { var h = HalfExtents; var q = transform.rotation; return Math.Abs((q * new Vector3(h.x, 0, 0)).y) + Math.Abs((q * new Vector3(0, h.y, 0)).y) + Math.Abs((q * new Vector3(0, 0, h.z)).y); }
                Capsule(out var a, out var b, out float r); return Math.Abs(a.y - b.y) / 2f + r;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override bool IsBox => true;
        internal override Vector3 HalfExtents => Vector3.Scale(size, transform.lossyScale) * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override void Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            a = b = WorldCenter; r = radius * Math.Max(MaxAbs(s.x, s.y), Math.Abs(s.z));
        }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override void Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = direction == 0 ? Math.Abs(s.x) : direction == 2 ? Math.Abs(s.z) : Math.Abs(s.y);
            r = radius * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z));
            float half = Math.Max(0f, height * along / 2f - r);
            Vector3 c = WorldCenter, d = transform.rotation * axis * half;
            a = c - d; b = c + d;
        }
    }

    public class Collider2D : Component { }

    public struct WheelFrictionCurve
    {
        public float stiffness { get; set; }
    }

    public struct WheelHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float forwardSlip, sidewaysSlip;
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// The travel is fixed here; Unity's WheelCollider lets it be set through
        /// suspensionDistance.
        /// </summary>
        internal const float Suspension = 0.3f; // the suspension's travel
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { stiffness = 1f };
        [NonSerialized] internal WheelHit hit;
        [NonSerialized] internal bool grounded;
        [NonSerialized] float spin;

        internal override void Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            a = b = WorldCenter; r = radius * Math.Abs(s.y);
        }
        internal Quaternion SteeredRotation => transform.rotation * Quaternion.AngleAxis(steerAngle, Vector3.up);

        public bool GetGroundHit(out WheelHit wheelHit)
        {
            wheelHit = grounded && hit.collider ? hit : default;
            return grounded && hit.collider;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = WorldCenter;
            quat = SteeredRotation * Quaternion.AngleAxis(spin, Vector3.right);
        }

        internal void Roll(float forwardSpeed, float dt) => spin = (spin + forwardSpeed * dt / Math.Max(0.01f, radius) * Mathf.Rad2Deg) % 360f;
    }

    public class ContactPoint
    {
        internal ContactPoint() { }
        internal Vector3 p, n;
        public Vector3 normal => n;
        internal Vector3 point => p;
    }

    public class Collision
    {
        internal Collider other;
        internal ContactPoint[] cps;
        public Collider collider => other;
        public Transform transform => other.attachedRigidbody != null ? other.attachedRigidbody.transform : other.transform;
        public GameObject gameObject => transform.gameObject;
        public ContactPoint[] contacts => cps;
    }

    public struct RaycastHit
    {
        internal Collider col;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => col == null ? null : (col.attachedRigidbody != null ? col.attachedRigidbody.transform : col.transform);
        internal Collider collider => col;
    }

    public struct LayerMask
    {
        int mask;
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Road", "outSideRoad", "BoxItem" };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static class Physics
    {
        const float Gravity = 9.81f;
        const int DefaultRaycastLayers = ~(1 << 2);
        static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

        internal static void Reset() => contacts.Clear();

        // The live colliders and their rigidbodies, rebuilt when the scene's structure changes.
        static int cachedVersion = -1;
        static List<Collider> live = new List<Collider>();
        static Dictionary<Collider, Rigidbody> bodyOf = new Dictionary<Collider, Rigidbody>();
        static List<Collider> LiveColliders()
        {
            if (cachedVersion == Engine.version) return live;
            var l = new List<Collider>();
            var map = new Dictionary<Collider, Rigidbody>();
            foreach (var go in Engine.Objects)
                if (go.Live)
                    foreach (var c in go.components)
                        if (c is Collider col && col.enabledFlag && !col.destroyed) { l.Add(col); map[col] = col.attachedRigidbody; }
            live = l; bodyOf = map; cachedVersion = Engine.version;
            return l;
        }
        static Rigidbody BodyOf(Collider c) { LiveColliders(); return bodyOf.TryGetValue(c, out var rb) ? rb : c.attachedRigidbody; }

        // ---------------- queries ----------------
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool any = false;
            foreach (var h in Cast(origin, direction, maxDistance, layerMask, true, null))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance)
        {
            int n = 0;
            // Hits are sorted nearest first here; Unity gives them in no guaranteed order.
            foreach (var h in Cast(origin, direction, maxDistance, DefaultRaycastLayers, true, null).OrderBy(h => h.distance))
            {
                if (n >= results.Length) break;
                results[n++] = h;
            }
            return n;
        }

        /// <summary>
        /// Colliders on the Ignore Raycast layer are left out here; Unity's OverlapSphere called
        /// without a mask checks all layers.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var l = new List<Collider>();
            foreach (var c in LiveColliders())
                if (((1 << c.gameObject.layer) & DefaultRaycastLayers) != 0 && Distance(c, position, position) <= radius) l.Add(c);
            return l.ToArray();
        }

        static List<RaycastHit> Cast(Vector3 o, Vector3 dir, float max, int mask, bool triggers, Rigidbody skip)
        {
            var l = new List<RaycastHit>();
            if (dir.sqrMagnitude < 1e-12f) return l;
            Vector3 d = dir.normalized;
            foreach (var c in LiveColliders())
            {
                if (((1 << c.gameObject.layer) & mask) == 0 || (!triggers && c.trigger)) continue;
                if (skip != null && BodyOf(c) == skip) continue;
                if (!NearRay(c, o, d, max)) continue;
                if (RayShape(c, o, d, out float t, out Vector3 n) && t <= max)
                    l.Add(new RaycastHit { col = c, distance = t, point = o + d * t, normal = n });
            }
            return l;
        }

        // Quick test against the shape's bounding sphere.
        static void Bounds(Collider c, out Vector3 center, out float radius)
        {
            if (c.IsBox) { center = c.WorldCenter; radius = c.HalfExtents.magnitude; }
            else { c.Capsule(out var a, out var b, out float r); center = (a + b) * 0.5f; radius = (b - a).magnitude * 0.5f + r; }
        }

        static bool NearRay(Collider c, Vector3 o, Vector3 d, float max)
        {
            Bounds(c, out var center, out float radius);
            Vector3 oc = center - o;
            float t = Vector3.Dot(oc, d);
            if (t + radius < 0f || t - radius > max) return false;
            return oc.sqrMagnitude - t * t <= radius * radius + 1e-4f;
        }

        static bool RayShape(Collider c, Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0; n = Vector3.up;
            if (c.IsBox)
            {
                Quaternion q = c.transform.rotation, qi = Quaternion.Inverse(q);
                Vector3 h = c.HalfExtents, lo = qi * (o - c.WorldCenter), ld = qi * d;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sgn = 1;
                for (int i = 0; i < 3; i++)
                {
                    float oi = Get(lo, i), di = Get(ld, i), hi = Math.Abs(Get(h, i));
                    if (Math.Abs(di) < 1e-9f) { if (oi < -hi || oi > hi) return false; continue; }
                    float t1 = (-hi - oi) / di, t2 = (hi - oi) / di, s = -1;
                    if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                    if (t1 > tmin) { tmin = t1; axis = i; sgn = s; }
                    tmax = Math.Min(tmax, t2);
                }
                if (tmin > tmax || tmin < 0 || axis < 0) return false;
                t = tmin;
                var ln = Vector3.zero; Set(ref ln, axis, sgn);
                n = q * ln;
                return true;
            }
            c.Capsule(out var a, out var b, out float r);
            // March the ray against the capsule's distance field (sphere tracing).
            float travelled = 0f;
            if (SegDist(o, a, b) <= r) return false;
            for (int i = 0; i < 64; i++)
            {
                Vector3 p = o + d * travelled;
                float dist = SegDist(p, a, b) - r;
                if (dist < 1e-4f)
                {
                    t = travelled;
                    n = (p - ClosestOnSeg(p, a, b)).normalized;
                    return true;
                }
                travelled += dist;
                if (travelled > 1e5f) break;
            }
            return false;
        }

        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static void Set(ref Vector3 v, int i, float f) { if (i == 0) v.x = f; else if (i == 1) v.y = f; else v.z = f; }

        static Vector3 ClosestOnSeg(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        static float SegDist(Vector3 p, Vector3 a, Vector3 b) => (p - ClosestOnSeg(p, a, b)).magnitude;

        static Vector3 ClosestOnBox(Collider c, Vector3 p)
        {
            Quaternion q = c.transform.rotation;
            Vector3 h = c.HalfExtents, l = Quaternion.Inverse(q) * (p - c.WorldCenter);
            l = new Vector3(Mathf.Clamp(l.x, -Math.Abs(h.x), Math.Abs(h.x)), Mathf.Clamp(l.y, -Math.Abs(h.y), Math.Abs(h.y)), Mathf.Clamp(l.z, -Math.Abs(h.z), Math.Abs(h.z)));
            return c.WorldCenter + q * l;
        }

        // Distance from a segment to a collider's surface (negative inside is reported as 0).
        static float Distance(Collider c, Vector3 a, Vector3 b) => Distance(c, a, b, out _, out _);
        static float Distance(Collider c, Vector3 a, Vector3 b, out Vector3 onShape, out Vector3 onSeg)
        {
            if (c.IsBox)
            {
                Vector3 p = (a + b) * 0.5f;
                for (int i = 0; i < 8; i++) { onShape = ClosestOnBox(c, p); p = ClosestOnSeg(onShape, a, b); }
                onShape = ClosestOnBox(c, p); onSeg = p;
                return (p - onShape).magnitude;
            }
            c.Capsule(out var ca, out var cb, out float r);
            SegSeg(a, b, ca, cb, out onSeg, out var q);
            float dist = (onSeg - q).magnitude;
            onShape = dist > 1e-6f ? q + (onSeg - q) / dist * Math.Min(r, dist) : q;
            return Math.Max(0f, dist - r);
        }

        static void SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            c1 = p1; c2 = ClosestOnSeg(p1, p2, q2);
            for (int i = 0; i < 8; i++) { c1 = ClosestOnSeg(c2, p1, q1); c2 = ClosestOnSeg(c1, p2, q2); }
        }

        // Separating axes; on overlap gives the axis of least penetration (pointing from b to a).
        static bool BoxBox(Collider a, Collider b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up; depth = float.MaxValue;
            Quaternion qa = a.transform.rotation, qb = b.transform.rotation;
            Vector3[] ax = { qa * Vector3.right, qa * Vector3.up, qa * Vector3.forward };
            Vector3[] bx = { qb * Vector3.right, qb * Vector3.up, qb * Vector3.forward };
            Vector3 ha = a.HalfExtents, hb = b.HalfExtents, d = a.WorldCenter - b.WorldCenter;
            var axes = new List<Vector3>(ax.Concat(bx));
            foreach (var u in ax) foreach (var v in bx) { var c = Vector3.Cross(u, v); if (c.sqrMagnitude > 1e-6f) axes.Add(c.normalized); }
            foreach (var L in axes)
            {
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++) { ra += Math.Abs(Get(ha, i)) * Math.Abs(Vector3.Dot(ax[i], L)); rb += Math.Abs(Get(hb, i)) * Math.Abs(Vector3.Dot(bx[i], L)); }
                float dist = Vector3.Dot(d, L), over = ra + rb - Math.Abs(dist);
                if (over < 0) return false;
                if (over < depth - 1e-5f) { depth = over; normal = dist < 0 ? -L : L; }
            }
            return true;
        }

        static bool Overlap(Collider a, Collider b, out Vector3 normalForA, out Vector3 point, out float depth)
        {
            normalForA = Vector3.up; point = a.WorldCenter;
            if (a.IsBox && b.IsBox)
            {
                if (!BoxBox(a, b, out normalForA, out depth)) return false;
                point = ClosestOnBox(b, a.WorldCenter);
                return true;
            }
            bool swap = a.IsBox;
            Collider cap = swap ? b : a, other = swap ? a : b;
            cap.Capsule(out var p, out var q, out float r);
            float dist = Distance(other, p, q, out var onOther, out var onSeg);
            depth = r - dist;
            if (dist > r) return false;
            point = onOther;
            Vector3 n = onSeg - onOther;
            if (n.sqrMagnitude < 1e-10f) n = cap.WorldCenter - other.WorldCenter;
            n = n.sqrMagnitude < 1e-10f ? Vector3.up : n.normalized;
            normalForA = swap ? -n : n;
            return true;
        }

        // Pushes dynamic bodies apart along the contact normal and removes their approaching speed.
        static void Resolve(Rigidbody ra, Rigidbody rb, Vector3 n, float depth)
        {
            // No bounce, friction or spin comes from a contact here; Unity's solver also applies
            // friction and bounciness from the colliders' physic materials.
            bool da = ra != null && !ra.isKinematic, db = rb != null && !rb.isKinematic;
            if (!da && !db) return;
            float share = da && db ? 0.5f : 1f;
            depth = Math.Min(depth, 0.5f);
            if (da) { ra.transform.position += n * depth * share; float vn = Vector3.Dot(ra.velocity, n); if (vn < 0) ra.velocity -= n * vn; }
            if (db) { rb.transform.position -= n * depth * share; float vn = Vector3.Dot(rb.velocity, -n); if (vn < 0) rb.velocity += n * vn; }
        }

        // ---------------- the step ----------------
        internal static void Step(float dt)
        {
            var cols = LiveColliders();
            var bodies = new List<Rigidbody>();
            foreach (var go in Engine.Objects)
                if (go.Live) foreach (var c in go.components) if (c is Rigidbody rb && !rb.destroyed) bodies.Add(rb);
            foreach (var rb in bodies) Integrate(rb, cols, dt);
            Contacts(LiveColliders());
        }

        static void Integrate(Rigidbody rb, List<Collider> cols, float dt)
        {
            if (rb.isKinematic) { rb.force = rb.impulse = Vector3.zero; return; }
            float m = Math.Max(1e-4f, rb.mass);
            Vector3 v = rb.velocity + rb.force / m * dt + rb.impulse / m;
            rb.force = rb.impulse = Vector3.zero;
            if (rb.useGravity) v.y -= Gravity * dt;
            var own = cols.Where(c => BodyOf(c) == rb).ToList();
            var wheels = own.OfType<WheelCollider>().ToList();
            Transform tr = rb.transform;
            float yawRate = 0f; int groundedWheels = 0;

            // Wheels follow a simple model here: summed motor force along each steered forward,
            // brake and rolling drag on forward speed, exponential damping of sideways speed and a
            // bicycle-model yaw rate. Unity's WheelCollider instead uses a suspension spring and
            // forward and sideways friction curves, and this stub reads only the sideways curve's
            // stiffness.
            if (wheels.Count > 0)
            {
                foreach (var w in wheels) GroundWheel(w, rb);
                var ground = wheels.Where(w => w.grounded).ToList();
                groundedWheels = ground.Count;
                Vector3 fwd = Vector3.ProjectOnPlane(tr.forward, Vector3.up).normalized, right = Vector3.Cross(Vector3.up, fwd);
                if (ground.Count > 0 && fwd.sqrMagnitude > 0.5f)
                {
                    Vector3 drive = Vector3.zero; float brake = 0f;
                    foreach (var w in ground)
                    {
                        Vector3 wf = Vector3.ProjectOnPlane(w.SteeredRotation * Vector3.forward, Vector3.up).normalized;
                        drive += wf * (w.motorTorque / Math.Max(0.05f, w.radius));
                        brake += Math.Max(0f, w.brakeTorque) / Math.Max(0.05f, w.radius);
                    }
                    v += drive / m * dt;
                    float vf = Vector3.Dot(v, fwd), vs = Vector3.Dot(v, right);
                    float roll = 0.02f * Gravity * dt * Math.Sign(vf);
                    float dec = Math.Min(Math.Abs(vf), brake / m * dt + Math.Abs(roll));
                    vf -= Math.Sign(vf) * dec;
                    float stiff = ground.Average(w => w.sidewaysFriction.stiffness);
                    vs *= (float)Math.Exp(-8f * Math.Max(0.05f, stiff) * dt);
                    v = fwd * vf + right * vs + Vector3.up * v.y;

                    // Bicycle model: wheelbase from the wheels' positions along the body.
                    var steered = wheels.Where(w => Math.Abs(w.steerAngle) > 1e-3f).ToList();
                    if (steered.Count > 0)
                    {
                        float zf = steered.Average(w => tr.InverseTransformPoint(w.WorldCenter).z * tr.lossyScale.z);
                        var rear = wheels.Except(steered).ToList();
                        float zr = rear.Count > 0 ? rear.Average(w => tr.InverseTransformPoint(w.WorldCenter).z * tr.lossyScale.z) : zf - 1.5f;
                        float wb = Math.Max(0.3f, Math.Abs(zf - zr));
                        float delta = steered.Average(w => w.steerAngle) * Mathf.Deg2Rad;
                        yawRate = vf * (float)Math.Tan(Mathf.Clamp(delta, -1.4f, 1.4f)) / wb;
                        float cap = Math.Max(0.05f, steered.Average(w => w.sidewaysFriction.stiffness)) * 20f / Math.Max(Math.Abs(vf), 8f);
                        yawRate = Mathf.Clamp(yawRate, -cap, cap);
                    }
                    foreach (var w in wheels)
                    {
                        w.Roll(vf, dt);
                        if (!w.grounded) continue;
                        float lat = Vector3.Dot(v + Vector3.Cross(Vector3.up * yawRate, w.WorldCenter - tr.position), w.SteeredRotation * Vector3.right);
                        w.hit.sidewaysSlip = lat / Math.Max(2f, v.magnitude);
                        float push = (w.motorTorque - Math.Sign(vf) * w.brakeTorque) / Math.Max(0.05f, w.radius);
                        w.hit.forwardSlip = Mathf.Clamp(push / (m * Gravity / wheels.Count) / Math.Max(1f, Math.Abs(vf) * 0.2f), -1f, 1f);
                    }
                }
            }

            if (rb.constraints.HasFlag(RigidbodyConstraints.FreezePositionX)) v.x = 0;
            if (rb.constraints.HasFlag(RigidbodyConstraints.FreezePositionY)) v.y = 0;
            if (rb.constraints.HasFlag(RigidbodyConstraints.FreezePositionZ)) v.z = 0;
            tr.position += v * dt;

            Vector3 w3 = rb.angularVelocity + Vector3.up * yawRate;
            if (rb.freezeRotation || rb.constraints.HasFlag(RigidbodyConstraints.FreezeRotation)) w3 = Vector3.zero;
            if (w3.sqrMagnitude > 1e-12f) tr.rotation = Quaternion.AngleAxis(w3.magnitude * dt * Mathf.Rad2Deg, w3) * tr.rotation;
            // Levelling the body is a rule of this stub; Unity does not force pitch and roll to
            // zero when wheels are on the ground.
            if (groundedWheels >= 3 && !rb.freezeRotation)
            {
                // Wheels on the ground hold the body level.
                tr.rotation = Quaternion.Euler(0f, tr.eulerAngles.y, 0f);
                rb.angularVelocity = new Vector3(0f, rb.angularVelocity.y, 0f);
            }

            // Rest on what is beneath: push the body up out of the ground and cancel its fall.
            float lift = 0f; bool touched = false;
            foreach (var c in own)
            {
                if (c.trigger) continue;
                float h = c is WheelCollider wc ? wc.radius * Math.Abs(wc.transform.lossyScale.y) + WheelCollider.Suspension * 0.5f : c.DownExtent;
                Vector3 top = c.WorldCenter + Vector3.up * h;
                float reach = 2f * h + 0.02f + Math.Max(0f, -v.y * dt);
                if (!Support(top, reach, rb, out var hit)) continue;
                float bottom = c.WorldCenter.y - h;
                if (hit.point.y >= bottom - 0.02f) touched = true;
                lift = Math.Max(lift, hit.point.y - bottom);
            }
            if (lift > 0f) tr.position += Vector3.up * lift;
            if (touched && v.y < 0f) v.y = 0f;
            rb.velocity = v;
        }

        static bool Support(Vector3 from, float reach, Rigidbody self, out RaycastHit best)
        {
            best = default; bool any = false;
            foreach (var h in Cast(from, Vector3.down, reach, ~0, false, self))
                if (!any || h.distance < best.distance) { best = h; any = true; }
            return any;
        }

        static void GroundWheel(WheelCollider w, Rigidbody rb)
        {
            float r = w.radius * Math.Abs(w.transform.lossyScale.y);
            Vector3 down = -(rb.transform.up);
            w.grounded = false; w.hit = default;
            foreach (var h in Cast(w.WorldCenter, down, r + WheelCollider.Suspension * 0.5f + 0.1f, ~0, false, rb).OrderBy(h => h.distance))
            {
                w.grounded = true;
                w.hit = new WheelHit { collider = h.collider, point = h.point, normal = h.normal };
                break;
            }
        }

        static void Contacts(List<Collider> cols)
        {
            var now = new Dictionary<(Collider, Collider), bool>();
            var rbOf = cols.ToDictionary(c => c, c => BodyOf(c));
            var bounds = new Dictionary<Collider, (Vector3 c, float r)>();
            foreach (var c in cols) { Bounds(c, out var bc, out float br); bounds[c] = (bc, br); }
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    Rigidbody ra = rbOf[a], rb = rbOf[b];
                    if (ra == null && rb == null) continue;
                    if (ra != null && ra == rb) continue;
                    if (a is WheelCollider || b is WheelCollider) continue;
                    bool trig = a.trigger || b.trigger;
                    if (!trig && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
                    var (ca, rA) = bounds[a]; var (cb, rB) = bounds[b];
                    if ((ca - cb).sqrMagnitude > (rA + rB + 0.01f) * (rA + rB + 0.01f)) continue;
                    if (!Overlap(a, b, out var n, out var p, out float depth)) continue;
                    if (!trig && depth > 0.01f) Resolve(ra, rb, n, depth - 0.01f);
                    var key = (a, b);
                    now[key] = trig;
                    bool was = contacts.ContainsKey(key);
                    // Only enter and exit are sent for triggers; Unity also sends OnTriggerStay on
                    // each physics step while the two overlap.
                    if (trig) { if (!was) { Notify(a, "OnTriggerEnter", b); Notify(b, "OnTriggerEnter", a); } }
                    else
                    {
                        string msg = was ? "OnCollisionStay" : "OnCollisionEnter";
                        Notify(a, msg, MakeCollision(b, n, p));
                        Notify(b, msg, MakeCollision(a, -n, p));
                    }
                }
            foreach (var kv in contacts)
            {
                if (now.ContainsKey(kv.Key)) continue;
                var (a, b) = kv.Key;
                if (!Alive(a) || !Alive(b)) continue;
                if (kv.Value) { Notify(a, "OnTriggerExit", b); Notify(b, "OnTriggerExit", a); }
                else { Notify(a, "OnCollisionExit", MakeCollision(b, Vector3.up, a.WorldCenter)); Notify(b, "OnCollisionExit", MakeCollision(a, Vector3.up, b.WorldCenter)); }
            }
            contacts = now;
        }

        static bool Alive(Collider c) => !c.destroyed && c.gameObject.Live && c.enabledFlag;

        static Collision MakeCollision(Collider other, Vector3 normal, Vector3 point) =>
            new Collision { other = other, cps = new[] { new ContactPoint { n = normal, p = point } } };

        static void Notify(Collider c, string msg, object arg)
        {
            SendTo(c.gameObject, msg, arg);
            var rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) SendTo(rb.gameObject, msg, arg);
        }

        static void SendTo(GameObject go, string msg, object arg)
        {
            if (!go.Live) return;
            foreach (var comp in go.components.ToArray())
                if (comp is MonoBehaviour mb && !mb.destroyed && mb.awoken) Engine.Send(mb, msg, arg);
        }
    }
}
