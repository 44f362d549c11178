// Stand-in for Unity's 2D physics (UnityEngine): box colliders, composite colliders, dynamic bodies
// moved by gravity and velocity and stopped by solid boxes, the queries the scripts make, and the
// collision and trigger Enter/Stay/Exit messages. Plain box physics, not Unity's solver.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// The layer names are fixed here, with Ground, Platform and Player at 8, 9 and 10; in
        /// Unity they come from the project's tag and layer settings.
        /// </summary>
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground", "Platform", "Player" };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Sum(l => 1 << l);
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public Vector2 velocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        internal Vector2 force;
        public Vector2 position { get => transform.position; set => transform.position = value; }
        /// <summary>Rotation is not simulated, so the point only matters for Unity's torque.</summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else this.force += force;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public bool usedByComposite;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        internal Box WorldBox()
        {
            // A rotated or scaled box is taken as the axis-aligned box around its four transformed
            // corners, where Unity keeps the oriented box.
            var box = new Box { xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue };
            foreach (var (sx, sy) in new[] { (-1, -1), (-1, 1), (1, -1), (1, 1) })
            {
                Vector3 p = transform.TransformPoint(new Vector3(offset.x + sx * size.x / 2f, offset.y + sy * size.y / 2f, 0f));
                box.xMin = Math.Min(box.xMin, p.x); box.xMax = Math.Max(box.xMax, p.x);
                box.yMin = Math.Min(box.yMin, p.y); box.yMax = Math.Max(box.yMax, p.y);
            }
            return box;
        }
    }

    /// <summary>Made of the BoxCollider2Ds under it that are usedByComposite.</summary>
    public sealed class CompositeCollider2D : Collider2D { }

    internal struct Box
    {
        public float xMin, yMin, xMax, yMax;
        public bool Overlaps(Box o, float margin = 1e-5f) =>
            xMin < o.xMax - margin && xMax > o.xMin + margin && yMin < o.yMax - margin && yMax > o.yMin + margin;
        public Box Grow(float d) => new Box { xMin = xMin - d, yMin = yMin - d, xMax = xMax + d, yMax = yMax + d };
    }

    public sealed class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        private static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        private static Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();
        private const float Skin = 0.01f;

        internal static void Reset() { ignored.Clear(); contacts.Clear(); gravity = new Vector2(0f, -9.81f); }

        /// <summary>Every box in the running scene with the collider that answers for it: its own,
        /// or the composite it is part of.</summary>
        private static List<(Collider2D owner, Box box)> Shapes()
        {
            var shapes = new List<(Collider2D, Box)>();
            foreach (var c in Host.colliders)
            {
                if (!(c is BoxCollider2D b) || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                Collider2D owner = b;
                if (b.usedByComposite)
                {
                    owner = b.GetComponentInParent<CompositeCollider2D>();
                    if (!owner || !owner.enabled) continue;
                }
                shapes.Add((owner, b.WorldBox()));
            }
            return shapes;
        }

        private static bool InMask(Collider2D c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        /// <summary>
        /// The angle is ignored and the query box stays axis-aligned, where Unity rotates it; and
        /// the default mask of -1, here and in the other queries, takes in Ignore Raycast, which
        /// Unity's default query mask leaves out.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = -1)
        {
            var query = new Box { xMin = point.x - size.x / 2f, xMax = point.x + size.x / 2f, yMin = point.y - size.y / 2f, yMax = point.y + size.y / 2f };
            return Shapes().FirstOrDefault(s => InMask(s.owner, layerMask) && s.box.Overlaps(query, 0f)).owner;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1) =>
            Shapes().FirstOrDefault(s =>
            {
                float dx = point.x - Mathf.Clamp(point.x, s.box.xMin, s.box.xMax), dy = point.y - Mathf.Clamp(point.y, s.box.yMin, s.box.yMax);
                return InMask(s.owner, layerMask) && dx * dx + dy * dy < radius * radius;
            }).owner;

        /// <summary>The nearest box along the ray; one that holds the origin is hit at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
        {
            var hit = new RaycastHit2D { distance = float.MaxValue };
            direction = direction.normalized;
            foreach (var (owner, box) in Shapes())
            {
                if (!InMask(owner, layerMask)) continue;
                float near = 0f, far = distance;
                if (!Slab(origin.x, direction.x, box.xMin, box.xMax, ref near, ref far) || !Slab(origin.y, direction.y, box.yMin, box.yMax, ref near, ref far)) continue;
                if (near < hit.distance) hit = new RaycastHit2D { collider = owner, distance = near, point = origin + direction * near };
            }
            return hit.collider ? hit : default;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(direction) < 1e-9f) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }

        /// <summary>One step: forces, gravity and velocity move each dynamic body an axis at a time;
        /// a solid box it runs into stops it on that axis, one that moved into it pushes it out the
        /// shortest way. Then contacts are compared with the last step's and the messages sent.</summary>
        internal static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            var shapes = Shapes();
            var bodies = Host.components.OfType<Rigidbody2D>().Where(r => r.gameObject.activeInHierarchy).ToList();
            // Only Dynamic bodies move; a Kinematic body keeps its place here whatever its
            // velocity, where Unity moves it by its velocity.
            foreach (var body in bodies.Where(r => r.bodyType == RigidbodyType2D.Dynamic))
            {
                body.velocity += (gravity * body.gravityScale + body.force / body.mass) * dt;
                body.force = Vector2.zero;
                // Only a BoxCollider2D on the body's own object is its shape; Unity also counts
                // colliders on child objects as part of the body.
                var own = body.GetComponent<BoxCollider2D>();
                if (!own || !own.enabled || own.isTrigger) { body.position += body.velocity * dt; continue; }
                var solids = shapes.Where(s => !s.owner.isTrigger && s.owner.gameObject != body.gameObject && !ignored.Contains((own, s.owner))).ToList();
                var inside = solids.Where(s => own.WorldBox().Overlaps(s.box)).ToList();
                Move(body, own, solids, inside, 0, body.velocity.x * dt);
                Move(body, own, solids, inside, 1, body.velocity.y * dt);
                foreach (var s in inside.Where(s => own.WorldBox().Overlaps(s.box)))
                {
                    var b = own.WorldBox();
                    var pushes = new[] { (s.box.xMax - b.xMin, 0), (s.box.xMin - b.xMax, 0), (s.box.yMax - b.yMin, 1), (s.box.yMin - b.yMax, 1) };
                    var (shift, axis) = pushes.OrderBy(p => Math.Abs(p.Item1)).First();
                    Shift(body, axis, shift);
                }
            }
            Contacts(bodies, Shapes());
        }

        private static void Move(Rigidbody2D body, BoxCollider2D own, List<(Collider2D owner, Box box)> solids, List<(Collider2D, Box)> inside, int axis, float delta)
        {
            if (delta == 0f) return;
            var p = body.position;
            body.position = axis == 0 ? new Vector2(p.x + delta, p.y) : new Vector2(p.x, p.y + delta);
            foreach (var s in solids)
            {
                var b = own.WorldBox();
                if (inside.Contains(s) || !b.Overlaps(s.box)) continue;
                float shift = axis == 0 ? (delta > 0 ? s.box.xMin - b.xMax : s.box.xMax - b.xMin) : (delta > 0 ? s.box.yMin - b.yMax : s.box.yMax - b.yMin);
                Shift(body, axis, shift);
            }
        }

        private static void Shift(Rigidbody2D body, int axis, float shift)
        {
            var p = body.position;
            var v = body.velocity;
            if (axis == 0) { body.position = new Vector2(p.x + shift, p.y); if (v.x * shift < 0f) body.velocity = new Vector2(0f, v.y); }
            else { body.position = new Vector2(p.x, p.y + shift); if (v.y * shift < 0f) body.velocity = new Vector2(v.x, 0f); }
        }

        private static void Contacts(List<Rigidbody2D> bodies, List<(Collider2D owner, Box box)> shapes)
        {
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            foreach (var body in bodies)
            {
                var own = body.GetComponent<BoxCollider2D>();
                if (!own || !own.enabled) continue;
                var box = own.WorldBox();
                foreach (var (owner, other) in shapes)
                {
                    if (owner.gameObject == body.gameObject || ignored.Contains((own, owner)) || now.ContainsKey((owner, own))) continue;
                    bool trigger = own.isTrigger || owner.isTrigger;
                    if (trigger ? box.Overlaps(other) : box.Grow(Skin).Overlaps(other)) now[(own, owner)] = trigger;
                }
            }
            var before = contacts;
            contacts = now;
            foreach (var pair in before.Where(p => !now.ContainsKey(p.Key)))
                Send(pair.Key, pair.Value, "Exit");
            foreach (var pair in now)
                Send(pair.Key, pair.Value, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
        }

        private static void Send((Collider2D a, Collider2D b) pair, bool trigger, string phase)
        {
            foreach (var (self, other) in new[] { (pair.a, pair.b), (pair.b, pair.a) })
            {
                if (!self) continue;
                object argument = trigger ? (object)other : new Collision2D { collider = other };
                Host.Send(self.gameObject, (trigger ? "OnTrigger" : "OnCollision") + phase + "2D", argument);
            }
        }
    }
}
