// A plain stand-in for the Unity engine, written for this project: axis-aligned box colliders, a
// character controller, rigidbodies with gravity and rest, triggers, and the queries the game
// makes (Raycast, SphereCast, OverlapSphere, CheckSphere).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>A collider's world-space box, by its corners.</summary>
    public struct Bounds
    {
        public Vector3 min, max;
    }

    internal struct Box
    {
        public Vector3 min, max;
        public Box(Vector3 center, Vector3 half) { min = center - half; max = center + half; }
        public bool Overlaps(Box o, float eps = 1e-4f) =>
            min.x < o.max.x - eps && max.x > o.min.x + eps && min.y < o.max.y - eps &&
            max.y > o.min.y + eps && min.z < o.max.z - eps && max.z > o.min.z + eps;
        public bool Contains(Vector3 p, float eps = 1e-4f) =>
            p.x > min.x + eps && p.x < max.x - eps && p.y > min.y + eps && p.y < max.y - eps && p.z > min.z + eps && p.z < max.z - eps;
        public float SqrDistance(Vector3 p)
        {
            float d = 0;
            for (int i = 0; i < 3; i++)
            {
                float v = p[i] < min[i] ? min[i] - p[i] : p[i] > max[i] ? p[i] - max[i] : 0;
                d += v * v;
            }
            return d;
        }
        public Box Grow(float r) => new Box { min = min - Vector3.one * r, max = max + Vector3.one * r };
        public Box Union(Box o) => new Box { min = Vector3.Min(min, o.min), max = Vector3.Max(max, o.max) };
        public Box Moved(Vector3 d) => new Box { min = min + d, max = max + d };

        // Slab test: distance along a unit direction to the box, and the face's normal.
        public bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            dist = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float sign = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1; }
                if (t1 > tmin)
                {
                    tmin = t1;
                    normal = Vector3.zero;
                    normal[i] = sign;
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmin < -1e-4f) return false;
            dist = Math.Max(0, tmin);
            return true;
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        bool colliderEnabled = true;
        public bool enabled { get => colliderEnabled; set => colliderEnabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal abstract Box WorldBox { get; }
        public Bounds bounds => new Bounds { min = WorldBox.min, max = WorldBox.max };
        internal bool InWorld => IsAlive && colliderEnabled && !gameObject.asset && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        // Axis-aligned in world space: the object's rotation is not applied to the box.
        internal override Box WorldBox
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Box(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f);
            }
        }
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center = Vector3.zero;
        /// <summary>
        /// A box stands in for Unity's capsule: radius is its half-width on x and z, and center is
        /// added to the position without the object's rotation or scale.
        /// </summary>
        internal override Box WorldBox => new Box(transform.position + center, new Vector3(radius, height / 2, radius));

        /// <summary>Moves by motion, axis by axis, stopped at the surface of solid colliders other than its own.</summary>
        public void Move(Vector3 motion)
        {
            // Unity's Move also climbs steps and slopes and returns CollisionFlags; here nothing
            // is returned and any box in the way stops that axis short.
            if (enabled) transform.position += Physics.Sweep(this, WorldBox, motion);
        }
    }

    public class Rigidbody : Component
    {
        [NonSerialized] public Vector3 linearVelocity;
        public bool useGravity = true;
        public float linearDamping;
        public float mass = 1f;
        [NonSerialized] Vector3 force;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse) linearVelocity += f / mass;
            else force += f;
        }

        /// <summary>
        /// Only the position changes here: unlike a Unity rigidbody, the body never rotates, and
        /// what it runs into is never pushed.
        /// </summary>
        internal void Step(float dt)
        {
            if (gameObject.asset || !gameObject.activeInHierarchy) return;
            linearVelocity += force / mass * dt;
            force = Vector3.zero;
            if (useGravity) linearVelocity += Physics.gravity * dt;
            linearVelocity *= Mathf.Clamp01(1f - linearDamping * dt);
            // The body's solid colliders, on its object and children, stop it; with none it passes through.
            Collider[] solid = Engine.Subtree(gameObject, false).SelectMany(g => g.GetComponents<Collider>())
                .Where(c => !c.isTrigger && c.InWorld).ToArray();
            Vector3 motion = linearVelocity * dt;
            if (solid.Length == 0) { transform.position += motion; return; }
            Box box = solid[0].WorldBox;
            foreach (Collider c in solid.Skip(1)) box = box.Union(c.WorldBox);
            Vector3 done = Physics.Sweep(this, box, motion);
            for (int i = 0; i < 3; i++)
                if (Math.Abs(done[i] - motion[i]) > 1e-6f) linearVelocity[i] = 0;
            transform.position += done;
            // On the ground, friction (Unity's default, 0.6) slows what slides along it.
            if (motion.y < 0 && done.y > motion.y)
            {
                var slide = new Vector3(linearVelocity.x, 0, linearVelocity.z);
                float slow = 0.6f * -Physics.gravity.y * dt;
                slide = slide.magnitude > slow ? slide - slide.normalized * slow : Vector3.zero;
                linearVelocity = new Vector3(slide.x, linearVelocity.y, slide.z);
            }
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = -5;
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        static IEnumerable<Collider> World(int mask) =>
            Engine.colliders.Where(c => c.InWorld && (mask & (1 << c.gameObject.layer)) != 0);

        static bool Own(Component mover, Collider c) => c.transform.IsChildOf(mover.transform);

        // Moves a box axis by axis; each axis stops at the first solid box in its way.
        internal static Vector3 Sweep(Component mover, Box box, Vector3 motion)
        {
            Box all = box.Union(box.Moved(motion)).Grow(0.01f);
            List<Box> others = World(-1)
                .Where(c => !c.isTrigger && !Own(mover, c))
                .Select(c => c.WorldBox).Where(b => b.Overlaps(all, 0) && !b.Overlaps(box)).ToList();
            Vector3 done = Vector3.zero;
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float d = motion[axis];
                if (d == 0) continue;
                foreach (Box o in others)
                {
                    Box cur = box.Moved(done);
                    Vector3 probe = Vector3.zero;
                    probe[axis] = d;
                    if (!cur.Union(cur.Moved(probe)).Overlaps(o)) continue;
                    float gap = d > 0 ? o.min[axis] - cur.max[axis] : o.max[axis] - cur.min[axis];
                    if (d > 0 && gap >= -1e-4f && gap < d) d = Math.Max(0, gap);
                    else if (d < 0 && gap <= 1e-4f && gap > d) d = Math.Min(0, gap);
                }
                done[axis] = d;
            }
            return done;
        }

        /// <summary>
        /// Unlike Unity, no OnTriggerStay, OnTriggerExit or OnCollision messages are sent, and only
        /// the trigger's object gets OnTriggerEnter, where Unity also sends it to the other
        /// collider's object.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in Engine.bodies.ToArray())
                if (rb.IsAlive) rb.Step(dt);
            // OnTriggerEnter goes to a trigger's object when another collider starts to overlap it,
            // one of the two having a Rigidbody.
            var now = new HashSet<(Collider, Collider)>();
            List<Collider> live = World(-1).ToList();
            foreach (Collider trigger in live.Where(c => c.isTrigger))
            {
                Box tb = trigger.WorldBox;
                Rigidbody tr = trigger.attachedRigidbody;
                foreach (Collider other in live)
                {
                    if (other == trigger || !tb.Overlaps(other.WorldBox, 0)) continue;
                    Rigidbody or = other.attachedRigidbody;
                    if ((tr == null && or == null) || (tr != null && tr == or)) continue;
                    now.Add((trigger, other));
                    if (!touching.Contains((trigger, other))) Engine.SendToObject(trigger.gameObject, "OnTriggerEnter", other);
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction.normalized, 0, out hitInfo, maxDistance, layerMask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction.normalized, radius, out hitInfo, maxDistance, layerMask);

        // The nearest hit; a collider that holds the origin is not hit. A sphere is cast as a
        // ray against boxes grown by its radius.
        static bool Cast(Vector3 origin, Vector3 dir, float radius, out RaycastHit hit, float maxDistance, int mask)
        {
            hit = default;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in World(mask))
            {
                Box b = c.WorldBox.Grow(radius);
                if (b.Contains(origin) || !b.Ray(origin, dir, out float dist, out Vector3 normal) || dist > best) continue;
                best = dist;
                found = true;
                hit = new RaycastHit { collider = c, distance = dist, normal = normal, point = origin + dir * dist - normal * radius };
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) =>
            World(layerMask).Where(c => c.WorldBox.SqrDistance(position) <= radius * radius).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            World(layerMask).Any(c => c.WorldBox.SqrDistance(position) <= radius * radius);
    }
}
