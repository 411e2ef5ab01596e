// Stand-in for the Unity engine (UnityEngine): colliders, Rigidbody and queries. No solver: a Rigidbody moves by its
// velocity each FixedUpdate; Raycast/SphereCast/OverlapSphere test enabled colliders' world bounds; triggers fire on overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>As in Unity: the transform of the rigidbody that the collider belongs to, else the collider's.</summary>
        public Transform transform => rigidbody != null ? rigidbody.transform : collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public Vector3 relativeVelocity { get; internal set; }
    }

    public class PhysicsMaterial : Object { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var size = Vector3.Scale(LocalSize, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
                var r = transform.rotation;
                var ext = size * 0.5f;
                var world = new Vector3(
                    Math.Abs((r * Vector3.right).x) * ext.x + Math.Abs((r * Vector3.up).x) * ext.y + Math.Abs((r * Vector3.forward).x) * ext.z,
                    Math.Abs((r * Vector3.right).y) * ext.x + Math.Abs((r * Vector3.up).y) * ext.y + Math.Abs((r * Vector3.forward).y) * ext.z,
                    Math.Abs((r * Vector3.right).z) * ext.x + Math.Abs((r * Vector3.up).z) * ext.y + Math.Abs((r * Vector3.forward).z) * ext.z);
                return new Bounds(transform.TransformPoint(LocalCenter), world * 2f);
            }
        }
        /// <summary>
        /// Gives the nearest point on the world bounds box, so for a sphere or capsule it can lie
        /// off the shape, whereas Unity returns a point on the collider itself.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Physics.Intersect(this, ray, maxDistance, out hitInfo);
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => Vector3.one * radius * 2f;
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => direction == 0 ? new Vector3(height, radius * 2, radius * 2) : direction == 2 ? new Vector3(radius * 2, radius * 2, height) : new Vector3(radius * 2, height, radius * 2);
    }
    /// <summary>
    /// A mesh collider's bounds come from a unit box around the object whatever sharedMesh holds,
    /// whereas Unity sizes them from the mesh.
    /// </summary>
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } public bool convex { get; set; } }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float drag { get => linearDamping; set => linearDamping = value; }
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        Vector3 force;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: force += f / mass; break;
                case ForceMode.Acceleration: force += f; break;
                case ForceMode.Impulse: linearVelocity += f / mass; break;
                case ForceMode.VelocityChange: linearVelocity += f; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var d = position - explosionPosition;
            if (d.magnitude > explosionRadius) return;
            // The upwards modifier is added as a plain upward force here, whereas in Unity it
            // lowers the apparent explosion centre and so tilts the push upward.
            AddForce(d.normalized * explosionForce * (1f - d.magnitude / explosionRadius) + Vector3.up * upwardsModifier, mode);
        }
        /// <summary>
        /// Torque is dropped and nothing here turns the body, whereas Unity applies it.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
        /// <summary>
        /// Moves the transform at once, whereas Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        public void Sleep() { }
        public void WakeUp() { }

        internal override void EngineFixedUpdate(float dt)
        {
            if (isKinematic) { force = Vector3.zero; return; }
            var v = linearVelocity + (force + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            force = Vector3.zero;
            v *= 1f / (1f + dt * linearDamping);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            linearVelocity = v;
            transform.position += v * dt;
            // Only landing on top is resolved: the body passes through colliders sideways or from
            // below, and no collision message is sent from here.
            if (v.y < 0 && Physics.SupportFromBelow(this, -v.y * dt)) linearVelocity = new Vector3(v.x, 0, v.z);
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public const int IgnoreRaycastLayer = 4;
        public static bool queriesHitTriggers { get; set; } = true;

        static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) =>
            Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy && ((1 << g.layer) & mask) != 0)
                .SelectMany(g => g.components.OfType<Collider>())
                .Where(c => !c.destroyed && c.enabled && (!c.isTrigger || q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers));

        internal static bool Intersect(Collider c, Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            var b = c.bounds;
            if (b.Contains(ray.origin)) return false;
            float tmin = 0, tmax = max;
            var n = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
                if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) return false; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                var axis = Vector3.zero; axis[i] = d > 0 ? -1 : 1;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; n = axis; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            hit = new RaycastHit { point = ray.GetPoint(tmin), normal = n == Vector3.zero ? -ray.direction : n, distance = tmin, collider = c };
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, q).ToArray()) if (Intersect(c, ray, maxDistance, out var h)) hits.Add(h);
            // Results are sorted nearest first here, whereas Unity's RaycastAll gives them in no
            // set order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = all.FirstOrDefault();
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(ray, out _, maxDistance, layerMask, q);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var ray = new Ray(origin, direction);
            hitInfo = default;
            bool found = false;
            foreach (var c in Colliders(layerMask, q).ToArray())
            {
                var b = c.bounds; b.Expand(radius * 2f);
                var tmp = new BoxProbe(b);
                if (tmp.Hit(ray, maxDistance, out var d) && (!found || d < hitInfo.distance))
                {
                    found = true;
                    // The normal is always the reversed cast direction here, whereas Unity gives
                    // the surface normal at the hit point.
                    hitInfo = new RaycastHit { point = c.bounds.ClosestPoint(ray.GetPoint(d)), normal = -ray.direction, distance = d, collider = c };
                }
            }
            return found;
        }
        readonly struct BoxProbe
        {
            readonly Bounds b;
            public BoxProbe(Bounds b) { this.b = b; }
            public bool Hit(Ray ray, float max, out float distance) { var ok = b.IntersectRay(ray, out distance); return ok && distance <= max; }
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, q).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = OverlapSphere(position, radius, layerMask, q);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            // The orientation is ignored and the box stays axis-aligned, whereas Unity rotates it.
            var box = new Bounds(center, halfExtents * 2f);
            return Colliders(layerMask, q).Where(c => c.bounds.Intersects(box)).ToArray();
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => OverlapSphere(position, radius, layerMask, q).Length > 0;
        /// <summary>
        /// Both calls are ignored here, so these colliders and layers still meet in
        /// SupportFromBelow and in trigger checks, while Unity stops their contacts.
        /// </summary>
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { }

        /// <summary>The one collision response: a falling body that has just passed the top of a static collider rests on it.</summary>
        internal static bool SupportFromBelow(Rigidbody rb, float fall)
        {
            var own = rb.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).ToArray();
            float push = 0;
            foreach (var c in own)
            {
                var b = c.bounds;
                foreach (var o in Colliders(AllLayers, QueryTriggerInteraction.Ignore))
                {
                    if (own.Contains(o) || o.attachedRigidbody != null && !o.attachedRigidbody.isKinematic) continue;
                    var ob = o.bounds;
                    if (b.min.x < ob.max.x && b.max.x > ob.min.x && b.min.z < ob.max.z && b.max.z > ob.min.z
                        && b.min.y < ob.max.y && b.min.y + fall >= ob.max.y - 0.01f)
                        push = Math.Max(push, ob.max.y - b.min.y);
                }
            }
            if (push <= 0) return false;
            rb.transform.position += new Vector3(0, push, 0);
            return true;
        }

        static readonly HashSet<(Collider, Collider)> touching = new();
        /// <summary>Fires OnTriggerEnter/Stay/Exit where a trigger's bounds meet another collider's.</summary>
        internal static void Step()
        {
            var all = Colliders(AllLayers, QueryTriggerInteraction.Collide).ToArray();
            // Each collider's bounds and body once a step: each trigger meets every collider, and a bounds walks the hierarchy.
            var bounds = all.Select(c => c.bounds).ToArray();
            var bodies = all.Select(c => c.attachedRigidbody != null).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = 0; j < all.Length; j++)
                {
                    Collider t = all[i], o = all[j];
                    if (t.isTrigger && o != t && o.gameObject != t.gameObject && !(o.isTrigger && o.GetInstanceID() < t.GetInstanceID()) && bounds[i].Intersects(bounds[j]) && (bodies[i] || bodies[j]))
                        now.Add((t, o));
                }
            foreach (var (t, o) in now)
            {
                var msg = touching.Contains((t, o)) ? "OnTriggerStay" : "OnTriggerEnter";
                Notify(t, o, msg); Notify(o, t, msg);
            }
            foreach (var (t, o) in touching.ToArray())
                if (!now.Contains((t, o)))
                {
                    if (t) Notify(t, o, "OnTriggerExit");
                    if (o) Notify(o, t, "OnTriggerExit");
                }
            touching.Clear();
            touching.UnionWith(now);
        }
        static void Notify(Collider self, Collider other, string message)
        {
            if (!self || !other || !self.gameObject.activeInHierarchy) return;
            var targets = self.gameObject.components.OfType<MonoBehaviour>().ToList();
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.AddRange(rb.gameObject.components.OfType<MonoBehaviour>());
            // Only enabled, awoken scripts get the message here, whereas Unity also sends trigger
            // messages to disabled scripts.
            foreach (var b in targets) if (!b.destroyed && b.enabled && b.awoken) Engine.Call(b, message, other);
        }
    }

    public struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int v) => new LayerMask { mask = v };
        static readonly List<string> names = new() { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>Layer names the project's code asks for get the next free index, as if set in the tag manager.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            while (names.Count < 6) names.Add("");
            names.Add(layerName);
            return names.Count - 1;
        }
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Count ? names[layer] : "";
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }
}
