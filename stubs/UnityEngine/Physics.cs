// Stand-in for the Unity engine: plain physics. Spheres and axis-aligned boxes, trigger and collision
// messages when colliders begin to overlap, Rigidbody motion with gravity, CharacterController
// standing on boxes, and Raycast. Moving bodies pass through each other; the one response is that a
// non-kinematic body stops on a static (no Rigidbody) non-trigger collider, with friction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField]
        bool m_Enabled = true;
        public bool isTrigger;
        public Vector3 center;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal virtual Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal Vector3 AbsScale
        {
            get
            {
                var s = transform.lossyScale;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        // Half extents of the box this collider counts as; a sphere answers with its radius instead.
        internal virtual Vector3 HalfExtents { get { return Vector3.zero; } }

        internal virtual float Radius { get { return -1f; } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override float Radius
        {
            get
            {
                var s = AbsScale;
                return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Vector3 HalfExtents { get { return Vector3.Scale(size, AbsScale) * 0.5f; } }
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        public bool isGrounded { get; private set; }

        // Unity's capsule stays upright whatever the body's rotation.
        internal override Vector3 WorldCenter { get { return transform.position + Vector3.Scale(center, transform.lossyScale); } }

        internal override Vector3 HalfExtents
        {
            get
            {
                var s = AbsScale;
                return new Vector3(radius * s.x, Mathf.Max(height * 0.5f, radius) * s.y, radius * s.z);
            }
        }

        // Moves by motion; a downward move stops on the top of a non-trigger box beneath, or lifts
        // feet that are inside one (within the controller's height) onto its top.
        public void Move(Vector3 motion)
        {
            var half = HalfExtents;
            float bottomBefore = WorldCenter.y - half.y;
            var target = transform.position + motion;
            isGrounded = false;
            if (motion.y < 0)
            {
                float bottomAfter = bottomBefore + motion.y;
                var c = WorldCenter + motion;
                float? top = null;
                foreach (var box in gameObject.world.Colliders().OfType<BoxCollider>())
                {
                    if (!box.enabled || box.isTrigger || box.gameObject == gameObject) continue;
                    var bc = box.WorldCenter;
                    var bh = box.HalfExtents;
                    float boxTop = bc.y + bh.y;
                    if (Mathf.Abs(c.x - bc.x) < bh.x + half.x && Mathf.Abs(c.z - bc.z) < bh.z + half.z
                        && bottomBefore >= boxTop - 2 * half.y && bottomAfter < boxTop && (top == null || boxTop > top))
                        top = boxTop;
                }
                if (top != null)
                {
                    target.y += top.Value - bottomAfter;
                    isGrounded = true;
                }
            }
            transform.position = target;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;

        // A force over one fixed step (Unity's default force mode).
        public void AddForce(Vector3 force)
        {
            // Velocity changes at once here. Unity queues the force and applies it during the next
            // physics step, so velocity read right after this call is still unchanged there.
            velocity += force / mass * Time.fixedDeltaTime;
        }

        // A push away from the explosion, falling off linearly to nothing at its radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            var away = transform.position - explosionPosition;
            float distance = away.magnitude;
            if (explosionRadius > 0 && distance > explosionRadius) return;
            float falloff = explosionRadius > 0 ? 1f - distance / explosionRadius : 1f;
            AddForce((distance > 1e-5f ? away / distance : Vector3.up) * explosionForce * falloff);
        }
    }

    public class Collision
    {
        public Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        // One fixed step: bodies move, then the pairs that begin to overlap get their messages.
        internal static void Step(World world)
        {
            float dt = Time.fixedDeltaTime;
            var from = new Dictionary<Rigidbody, Vector3>();
            foreach (var go in world.Active().ToArray())
                foreach (var body in go.GetComponents<Rigidbody>())
                    if (!body.isKinematic && !body.destroyed)
                    {
                        from[body] = body.transform.position;
                        if (body.useGravity) body.velocity += gravity * dt;
                        body.transform.position += body.velocity * dt;
                        // Spin here never decays and is never capped. Unity's default angular drag
                        // of 0.05 and its default maximum angular velocity of 7 slow a body down
                        // and limit it.
                        float spin = body.angularVelocity.magnitude;
                        if (spin > 1e-6f)
                            body.transform.rotation = Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, body.angularVelocity) * body.transform.rotation;
                    }
            var shapes = world.Colliders().Where(c => c.enabled).Select(c => new Shape(c)).ToArray();
            var now = new HashSet<(int, int)>();
            var begun = new List<(Collider, Collider)>();
            var touching = new List<(Shape, Shape)>();
            for (int i = 0; i < shapes.Length; i++)
                for (int j = i + 1; j < shapes.Length; j++)
                {
                    Shape a = shapes[i], b = shapes[j];
                    if (a.collider.gameObject == b.collider.gameObject || !a.Overlaps(b)) continue;
                    if (a.body != null && a.body == b.body) continue;
                    var key = (Math.Min(a.id, b.id), Math.Max(a.id, b.id));
                    now.Add(key);
                    touching.Add((a, b));
                    if (!world.overlaps.Contains(key)) begun.Add((a.collider, b.collider));
                }
            world.overlaps.Clear();
            world.overlaps.UnionWith(now);
            foreach (var (a, b) in touching)
            {
                Stop(a, b, from);
                Stop(b, a, from);
            }
            foreach (var (a, b) in begun)
            {
                // Trigger messages go out here even when neither collider has a Rigidbody, which
                // Unity requires. Only Enter messages exist, where Unity also sends Stay and Exit
                // for triggers and collisions.
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter", b);
                    Send(b, "OnTriggerEnter", a);
                }
                else if (a.attachedRigidbody != null || b.attachedRigidbody != null || a is CharacterController || b is CharacterController)
                {
                    Send(a, "OnCollisionEnter", new Collision(b));
                    Send(b, "OnCollisionEnter", new Collision(a));
                }
            }
        }

        // A body moved this step that overlaps a static non-trigger collider is put back out on the side
        // it came from (the axis it crossed last; the shallowest if it started inside), and its speed into
        // that collider is lost; friction (Unity's default, 0.6) takes up to 0.6 of that from its speed along
        // it. Shapes count as boxes here, a sphere as the cube around it.
        const float Friction = 0.6f;

        static void Stop(Shape moving, Shape other, Dictionary<Rigidbody, Vector3> from)
        {
            Vector3 was;
            if (moving.body == null || !from.TryGetValue(moving.body, out was) || moving.collider.isTrigger
                || other.body != null || other.collider.isTrigger || other.collider is CharacterController) return;
            var body = moving.body;
            var now = moving.collider.WorldCenter;
            var before = now - (body.transform.position - was);
            var reach = (moving.radius >= 0 ? Vector3.one * moving.radius : moving.half) + (other.radius >= 0 ? Vector3.one * other.radius : other.half);
            int axis = -1;
            float latest = float.NegativeInfinity, least = float.PositiveInfinity, side = 1;
            for (int i = 0; i < 3; i++)
            {
                float depth = At(reach, i) - Mathf.Abs(At(now, i) - At(other.center, i));
                if (depth <= 0) return;
                float gap = Mathf.Abs(At(before, i) - At(other.center, i)) - At(reach, i);
                float entry = gap >= 0 ? gap / Mathf.Max(Mathf.Abs(At(now, i) - At(before, i)), 1e-6f) : float.NegativeInfinity;
                if (entry > latest || latest == float.NegativeInfinity && gap < 0 && depth < least)
                {
                    axis = i;
                    latest = entry;
                    least = depth;
                    side = (gap >= 0 ? At(before, i) : At(now, i)) >= At(other.center, i) ? 1 : -1;
                }
            }
            var normal = new Vector3(axis == 0 ? side : 0, axis == 1 ? side : 0, axis == 2 ? side : 0);
            body.transform.position += normal * (At(reach, axis) - side * (At(now, axis) - At(other.center, axis)));
            float into = Vector3.Dot(body.velocity, normal);
            if (into >= 0) return;
            var along = body.velocity - normal * into;
            body.velocity = along * Mathf.Max(0, 1 - Friction * -into / Mathf.Max(along.magnitude, 1e-6f));
        }

        static float At(Vector3 v, int i)
        {
            return i == 0 ? v.x : i == 1 ? v.y : v.z;
        }

        static void Send(Collider to, string message, object arg)
        {
            if (to.destroyed || !to.gameObject.activeInHierarchy) return;
            // Only the collider's own GameObject gets the message. Unity also sends it to the
            // GameObject that holds the attached Rigidbody, for example a parent with several
            // child colliders.
            foreach (var m in to.GetComponents<MonoBehaviour>()) World.Call(m, message, arg);
        }

        // A collider's world shape for one step: a sphere (radius >= 0) or an axis-aligned box.
        struct Shape
        {
            public Collider collider;
            public Rigidbody body;
            public Vector3 center, half;
            public float radius;
            public int id;

            public Shape(Collider c)
            {
                collider = c;
                body = c.attachedRigidbody;
                center = c.WorldCenter;
                half = c.HalfExtents;
                radius = c.Radius;
                id = c.GetInstanceID();
            }

            public bool Overlaps(Shape b)
            {
                if (radius >= 0 && b.radius >= 0) return Vector3.Distance(center, b.center) < radius + b.radius;
                if (radius >= 0) return b.Distance(center) < radius;
                if (b.radius >= 0) return Distance(b.center) < b.radius;
                return Mathf.Abs(center.x - b.center.x) < half.x + b.half.x && Mathf.Abs(center.y - b.center.y) < half.y + b.half.y
                    && Mathf.Abs(center.z - b.center.z) < half.z + b.half.z;
            }

            // From a point to the nearest point of this box.
            float Distance(Vector3 p)
            {
                var closest = new Vector3(Mathf.Clamp(p.x, center.x - half.x, center.x + half.x), Mathf.Clamp(p.y, center.y - half.y, center.y + half.y),
                    Mathf.Clamp(p.z, center.z - half.z, center.z + half.z));
                return Vector3.Distance(p, closest);
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        }

        // The nearest active non-trigger collider along the ray; colliders holding the origin are not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = new RaycastHit();
            var dir = direction.normalized;
            float best = maxDistance;
            foreach (var c in World.Current.Colliders())
            {
                // Trigger colliders are always skipped, where Unity's queries hit them by default.
                // No layer mask can be given; leaving out layer 2 matches Unity's default mask,
                // which ignores the Ignore Raycast layer.
                if (!c.enabled || c.isTrigger || c.gameObject.layer == 2) continue;
                float? d = c.Radius >= 0 ? RaySphere(origin, dir, c.WorldCenter, c.Radius) : RayBox(origin, dir, c.WorldCenter, c.HalfExtents);
                if (d != null && d.Value <= best)
                {
                    best = d.Value;
                    hitInfo = new RaycastHit { point = origin + dir * d.Value, distance = d.Value, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        static float? RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            var oc = o - c;
            if (oc.sqrMagnitude <= r * r) return null;
            float b = Vector3.Dot(oc, d);
            float disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0) return null;
            float t = -b - Mathf.Sqrt(disc);
            return t >= 0 ? t : (float?)null;
        }

        static float? RayBox(Vector3 o, Vector3 d, Vector3 c, Vector3 h)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = (i == 0 ? c.x - h.x : i == 1 ? c.y - h.y : c.z - h.z), hi = (i == 0 ? c.x + h.x : i == 1 ? c.y + h.y : c.z + h.z);
                if (Mathf.Abs(di) < 1e-8f)
                {
                    if (oi < lo || oi > hi) return null;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (near > far || near < 0) return null;
            return near;
        }
    }
}
