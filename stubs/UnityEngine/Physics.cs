// Stand-in for Unity's physics: colliders, rigidbodies, Physics queries (plain stand-in: no engine; box, sphere and capsule shapes, a simple fall and ground stop).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every collider's world shape is an oriented box, a sphere or a capsule. Ray, sphere-sweep
    /// and overlap queries test each enabled collider on a masked layer in turn. Physics.Simulate
    /// steps each live rigidbody: gravity, then a move by its velocity, then a downward ray from
    /// its lowest collider point that lands it on the highest surface with no rigidbody. Raycast
    /// keeps the nearest of RaycastAll's hits.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide,
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezePosition = 14,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
        FreezeAll = 126,
    }

    /// <summary>
    /// Holds only point, distance and collider, while Unity's RaycastHit also reports normal,
    /// transform, rigidbody and more.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider m_collider;

        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider => m_collider;
    }

    /// <summary>A collider's shape in the world: an oriented box, a sphere, or a capsule (a segment with a radius).</summary>
    internal struct Shape
    {
        public int Kind; // 0 box, 1 sphere, 2 capsule
        public Vector3 Centre;
        public Quaternion Rotation;
        public Vector3 Half;
        public Vector3 A, B;
        public float Radius;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>(true);

        /// <summary>The world box round the shape.</summary>
        public Bounds bounds
        {
            get
            {
                // The box is built from the shape even when the collider is disabled or its object
                // inactive, where Unity returns an empty box.
                Shape s = WorldShape();
                switch (s.Kind)
                {
                    case 0:
                        return Physics.WorldBox(new Bounds(Vector3.zero, s.Half * 2f), Matrix4x4.TRS(s.Centre, s.Rotation, Vector3.one));
                    case 1:
                        return new Bounds(s.Centre, Vector3.one * (s.Radius * 2f));
                    default:
                        var b = new Bounds(s.A, Vector3.one * (s.Radius * 2f));
                        b.Encapsulate(new Bounds(s.B, Vector3.one * (s.Radius * 2f)));
                        return b;
                }
            }
        }

        internal virtual Shape WorldShape() => new Shape { Kind = 1, Centre = transform.position };

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape WorldShape()
        {
            Transform t = transform;
            return new Shape
            {
                Kind = 0,
                Centre = t.TransformPoint(center),
                Rotation = t.rotation,
                Half = Vector3.Scale(Abs(size), Abs(t.lossyScale)) * 0.5f,
            };
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis it runs along: 0 x, 1 y, 2 z.</summary>
        public int direction { get; set; } = 1;

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 s = Abs(t.lossyScale);
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            float across = direction == 0 ? Math.Max(s.y, s.z) : direction == 2 ? Math.Max(s.x, s.y) : Math.Max(s.x, s.z);
            float r = radius * across;
            float half = Math.Max(0f, height * along * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            Vector3 dir = t.rotation * axis;
            return new Shape { Kind = 2, Centre = c, A = c - dir * half, B = c + dir * half, Radius = r };
        }
    }

    /// <summary>Falls under gravity and moves by its velocity each physics step; stops on what is below it.</summary>
    public class Rigidbody : Component
    {
        private Vector3 m_velocity;
        internal bool m_grounded;

        public Vector3 linearVelocity
        {
            get => m_velocity;
            set => m_velocity = value;
        }

        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public RigidbodyConstraints constraints { get; set; }

        public Vector3 position
        {
            get => transform.position;
            // This moves the transform at once, whereas Unity's Rigidbody.position setter leaves
            // the transform to be updated after the next physics step.
            set => transform.position = value;
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: m_velocity += force / m * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: m_velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: m_velocity += force / m; break;
                default: m_velocity += force; break;
            }
            m_velocity = Frozen(m_velocity);
            if (force.sqrMagnitude > 0f) m_grounded = false;
        }

        /// <summary>At rest on the ground.</summary>
        public bool IsSleeping() => m_grounded && m_velocity.sqrMagnitude < 1e-4f && angularVelocity.sqrMagnitude < 1e-4f;

        internal Vector3 Frozen(Vector3 v)
        {
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            return v;
        }

        /// <summary>One physics step: gravity, the move, and a stop on what lies below.</summary>
        internal void Simulate(float dt)
        {
            if (isKinematic) return;
            if (useGravity) m_velocity += Physics.gravity * dt;
            m_velocity = Frozen(m_velocity);

            Transform t = transform;
            Collider[] own = GetComponentsInChildren<Collider>();
            float bottom = t.position.y;
            bool solid = false;
            foreach (Collider c in own)
            {
                if (!c.enabled || c.isTrigger) continue;
                float low = c.bounds.min.y;
                bottom = solid ? Math.Min(bottom, low) : low;
                solid = true;
            }
            float lift = t.position.y - bottom;

            Vector3 move = m_velocity * dt;
            Vector3 next = t.position + move;
            m_grounded = false;
            // Contact is checked only while falling or at rest and only below the body, so rising
            // or sideways motion passes through walls and ceilings that Unity would block.
            if (m_velocity.y <= 0f)
            {
                // The highest solid surface under the body's lowest point, from a little above it.
                const float Above = 0.5f;
                var from = new Vector3(next.x, bottom + Above, next.z);
                float reach = Above - move.y + 0.01f;
                float best = float.NegativeInfinity;
                foreach (RaycastHit hit in Physics.RaycastAll(from, Vector3.down, reach, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                {
                    // Only what stands still (the ground, rocks, walls) stops a fall, so bodies do not stack.
                    if (hit.collider.transform.IsChildOf(t) || hit.collider.attachedRigidbody != null) continue;
                    if (hit.point.y > best) best = hit.point.y;
                }
                if (best > float.NegativeInfinity && next.y - lift <= best + 0.001f)
                {
                    next.y = best + lift;
                    m_velocity.y = 0f;
                    m_grounded = true;
                    // Friction: sliding on the ground slows down.
                    float keep = Math.Max(0f, 1f - 4f * dt);
                    m_velocity.x *= keep;
                    m_velocity.z *= keep;
                }
            }
            t.position = next;

            Vector3 spin = angularVelocity;
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) spin.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) spin.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) spin.z = 0f;
            if (spin.sqrMagnitude > 1e-12f)
                t.rotation = Quaternion.AngleAxis(spin.magnitude * dt * Mathf.Rad2Deg, spin) * t.rotation;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>One step for every live, non-kinematic rigidbody in the scene.</summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in Scene.Found<Rigidbody>(false))
                if (body && body.gameObject.IsLive) body.Simulate(dt);
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            // As Unity by default: a query that does not say hits triggers.
            bool triggers = query != QueryTriggerInteraction.Ignore;
            foreach (Collider c in Scene.Found<Collider>(false))
            {
                if (!c.enabled || (c.isTrigger && !triggers)) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                yield return c;
            }
        }

        // Raycast
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            if (hits.Length == 0) return false;
            hitInfo = hits.OrderBy(h => h.distance).First();
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Every collider the ray enters (not those it starts inside), in no set order.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return hits.ToArray();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (Cast(c.WorldShape(), origin, dir, 0f, out float distance, out Vector3 point, out _) && distance > 0f && distance <= maxDistance)
                    hits.Add(new RaycastHit { m_collider = c, point = point, distance = distance });
            }
            return hits.ToArray();
        }

        /// <summary>A sphere swept along the ray: every collider it touches; those it starts in have distance 0.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                Shape s = c.WorldShape();
                if ((Closest(s, origin) - origin).sqrMagnitude <= radius * radius)
                {
                    // Unity gives the zero vector as point for a collider overlapped at the start
                    // of the sweep; here it is the sweep's origin.
                    hits.Add(new RaycastHit { m_collider = c, point = origin, distance = 0f });
                    continue;
                }
                if (dir.sqrMagnitude == 0f) continue;
                if (Cast(s, origin, dir, radius, out float distance, out Vector3 centre, out Vector3 normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit { m_collider = c, point = centre - normal * radius, distance = distance });
            }
            return hits.ToArray();
        }

        /// <summary>The colliders touching the sphere, written into results; the count written.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (count >= results.Length) break;
                if ((Closest(c.WorldShape(), position) - position).sqrMagnitude <= radius * radius) results[count++] = c;
            }
            return count;
        }

        // Shapes

        /// <summary>The world box round a local box placed by a matrix.</summary>
        internal static Bounds WorldBox(Bounds local, Matrix4x4 toWorld)
        {
            Bounds b = default;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = local.center + new Vector3(
                    (i & 1) == 0 ? -local.extents.x : local.extents.x,
                    (i & 2) == 0 ? -local.extents.y : local.extents.y,
                    (i & 4) == 0 ? -local.extents.z : local.extents.z);
                Vector3 p = toWorld.MultiplyPoint3x4(corner);
                if (i == 0) b = new Bounds(p, Vector3.zero);
                else b.Encapsulate(p);
            }
            return b;
        }

        internal static Vector3 Closest(Shape s, Vector3 p)
        {
            switch (s.Kind)
            {
                case 0:
                {
                    Quaternion back = Quaternion.Inverse(s.Rotation);
                    Vector3 local = back * (p - s.Centre);
                    local = new Vector3(Mathf.Clamp(local.x, -s.Half.x, s.Half.x), Mathf.Clamp(local.y, -s.Half.y, s.Half.y), Mathf.Clamp(local.z, -s.Half.z, s.Half.z));
                    return s.Centre + s.Rotation * local;
                }
                case 1:
                {
                    Vector3 off = p - s.Centre;
                    return off.sqrMagnitude <= s.Radius * s.Radius ? p : s.Centre + off.normalized * s.Radius;
                }
                default:
                {
                    Vector3 onAxis = OnSegment(s.A, s.B, p);
                    Vector3 off = p - onAxis;
                    return off.sqrMagnitude <= s.Radius * s.Radius ? p : onAxis + off.normalized * s.Radius;
                }
            }
        }

        private static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float sqr = ab.sqrMagnitude;
            if (sqr < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / sqr);
        }

        /// <summary>
        /// Where a ray (a sphere of radius <paramref name="grow"/> when swept) first meets the shape from outside:
        /// the distance along the ray, the point reached (the sweep's centre when swept) and the surface normal.
        /// A ray that starts inside the shape does not meet it.
        /// </summary>
        private static bool Cast(Shape s, Vector3 origin, Vector3 dir, float grow, out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = 0f;
            point = origin;
            normal = -dir;
            switch (s.Kind)
            {
                case 0:
                {
                    Quaternion back = Quaternion.Inverse(s.Rotation);
                    Vector3 o = back * (origin - s.Centre), d = back * dir;
                    // Growing the box by the radius on each axis sweeps against square edges, so
                    // near a box's edges and corners a hit comes sooner than in Unity's rounded
                    // sweep.
                    Vector3 half = s.Half + Vector3.one * grow;
                    float near = float.NegativeInfinity, far = float.PositiveInfinity;
                    int axis = -1;
                    float sign = 0f;
                    for (int i = 0; i < 3; i++)
                    {
                        if (Math.Abs(d[i]) < 1e-9f)
                        {
                            if (o[i] < -half[i] || o[i] > half[i]) return false;
                            continue;
                        }
                        float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                        float s1 = -1f;
                        if (t1 > t2)
                        {
                            (t1, t2) = (t2, t1);
                            s1 = 1f;
                        }
                        if (t1 > near)
                        {
                            near = t1;
                            axis = i;
                            sign = s1;
                        }
                        far = Math.Min(far, t2);
                    }
                    if (axis < 0 || near > far || near < 0f) return false;
                    distance = near;
                    point = origin + dir * near;
                    Vector3 n = Vector3.zero;
                    n[axis] = sign;
                    normal = s.Rotation * n;
                    return true;
                }
                case 1:
                    return CastSphere(s.Centre, s.Radius + grow, origin, dir, out distance, out point, out normal);
                default:
                {
                    float r = s.Radius + grow;
                    bool found = false;
                    distance = float.PositiveInfinity;
                    // The two end caps.
                    foreach (Vector3 end in new[] { s.A, s.B })
                    {
                        if (CastSphere(end, r, origin, dir, out float d1, out Vector3 p1, out Vector3 n1) && d1 < distance)
                        {
                            found = true;
                            distance = d1;
                            point = p1;
                            normal = n1;
                        }
                    }
                    // The side: a cylinder between them.
                    Vector3 axisV = s.B - s.A;
                    float length = axisV.magnitude;
                    if (length > 1e-6f)
                    {
                        Vector3 ax = axisV / length;
                        Vector3 oc = origin - s.A;
                        Vector3 dPerp = dir - ax * Vector3.Dot(dir, ax);
                        Vector3 oPerp = oc - ax * Vector3.Dot(oc, ax);
                        float a = dPerp.sqrMagnitude, b = 2f * Vector3.Dot(dPerp, oPerp), c = oPerp.sqrMagnitude - r * r;
                        if (c < 0f)
                        {
                            // Starting inside the infinite cylinder: inside the capsule if between the ends.
                            float along = Vector3.Dot(oc, ax);
                            if (along >= 0f && along <= length) return false;
                        }
                        else if (a > 1e-12f)
                        {
                            float disc = b * b - 4f * a * c;
                            if (disc >= 0f)
                            {
                                float t = (-b - (float)Math.Sqrt(disc)) / (2f * a);
                                float along = Vector3.Dot(oc + dir * t, ax);
                                if (t >= 0f && along >= 0f && along <= length && t < distance)
                                {
                                    found = true;
                                    distance = t;
                                    point = origin + dir * t;
                                    normal = (point - (s.A + ax * along)).normalized;
                                }
                            }
                        }
                    }
                    if (found && (Closest(new Shape { Kind = 2, A = s.A, B = s.B, Radius = r }, origin) - origin).sqrMagnitude < 1e-10f)
                        return false;
                    return found;
                }
            }
        }

        private static bool CastSphere(Vector3 centre, float radius, Vector3 origin, Vector3 dir, out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = 0f;
            point = origin;
            normal = -dir;
            Vector3 oc = origin - centre;
            float c = oc.sqrMagnitude - radius * radius;
            if (c <= 0f) return false;
            float b = Vector3.Dot(oc, dir);
            if (b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            distance = -b - (float)Math.Sqrt(disc);
            point = origin + dir * distance;
            normal = (point - centre).normalized;
            return true;
        }
    }
}
