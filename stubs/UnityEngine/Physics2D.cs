// Plain stand-in of the Unity engine's 2D physics, made for contacts: bodies move each fixed step,
// axis-aligned bounds decide what touches, contact messages reach the scripts, and dynamic bodies
// are pushed out of solid colliders that have no dynamic body. Friction, bounce and rotation of
// shapes are left out. It is not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
        public float bounciness;
        public PhysicsMaterial2D(string name = "PhysicsMaterial2D") { this.name = name; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float drag;
        public float mass = 1f;
        public bool simulated = true;
        public RigidbodyType2D bodyType;
        public PhysicsMaterial2D sharedMaterial;
        [NonSerialized] internal Vector2 m_force;

        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>Applied on the next step as force / mass x dt.</summary>
        public void AddForce(Vector2 force) => m_force += force;

        internal bool IsDynamic => simulated && bodyType == RigidbodyType2D.Dynamic;
    }

    public abstract class Collider2D : Behaviour
    {
        private static int s_nextId;
        [NonSerialized] internal readonly int m_id = ++s_nextId;

        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        internal abstract Vector2 Extent { get; }

        /// <summary>
        /// Bounds here ignore the transform's rotation and scale, which Unity's collider bounds
        /// take into account.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position + (Vector3)offset, Extent);

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 Extent => size;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        /// <summary>
        /// A circle is treated as the square around it, so its corners touch where Unity's circle
        /// would not.
        /// </summary>
        internal override Vector2 Extent => new Vector2(radius * 2, radius * 2);
    }

    /// <summary>A shape holder only (camera confiners): it takes part in no contact.</summary>
    public class PolygonCollider2D : Collider2D
    {
        internal override Vector2 Extent => Vector2.zero;
    }

    public class Collision2D
    {
        /// <summary>The other body's object, else the other collider's.</summary>
        public GameObject gameObject { get; }
        public Collider2D collider { get; }

        internal Collision2D(Collider2D other)
        {
            collider = other;
            var body = other.attachedRigidbody;
            gameObject = body != null ? body.gameObject : other.gameObject;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        private const float Touch = 0.01f;
        public static Vector2 gravity = new Vector2(0, -9.81f);
        private static readonly bool[,] s_ignored = new bool[32, 32];
        private static Dictionary<(Collider2D, Collider2D), bool> s_contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        internal static void ResetState()
        {
            Array.Clear(s_ignored);
            s_contacts.Clear();
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            s_ignored[layer1, layer2] = ignore;
            s_ignored[layer2, layer1] = ignore;
        }

        /// <summary>The first collider on the mask whose bounds meet the box swept along direction.</summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            // angle is ignored, and the cast is the axis-aligned box around start and end. The hit
            // carries only collider, without the point, normal and distance Unity fills in, and
            // the nearest hit is picked by projected center rather than by first contact.
            var end = origin + direction.normalized * distance;
            var min = new Vector2(Math.Min(origin.x, end.x) - size.x / 2, Math.Min(origin.y, end.y) - size.y / 2);
            var max = new Vector2(Math.Max(origin.x, end.x) + size.x / 2, Math.Max(origin.y, end.y) + size.y / 2);
            var swept = new Bounds((Vector3)((min + max) / 2), (Vector3)(max - min));
            Collider2D best = null;
            float bestDistance = float.MaxValue;
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !Overlap(swept, c.bounds, out _, out _)) { continue; }
                var toward = (Vector2)c.bounds.center - origin;
                float along = toward.x * direction.x + toward.y * direction.y;
                if (along < bestDistance) { bestDistance = along; best = c; }
            }
            return new RaycastHit2D { collider = best };
        }

        private static List<Collider2D> Colliders()
        {
            var result = new List<Collider2D>();
            foreach (var go in EngineLoop.s_objects)
            {
                if (!go.activeInHierarchy) { continue; }
                foreach (var comp in go.m_components)
                {
                    if (comp is Collider2D c && c.enabled && !(c is PolygonCollider2D))
                    {
                        var body = c.attachedRigidbody;
                        if (body == null || body.simulated) { result.Add(c); }
                    }
                }
            }
            return result;
        }

        /// <summary>Touching counts as overlapping, so resting contacts hold.</summary>
        private static bool Overlap(Bounds a, Bounds b, out float ox, out float oy)
        {
            ox = Math.Min(a.max.x, b.max.x) - Math.Max(a.min.x, b.min.x);
            oy = Math.Min(a.max.y, b.max.y) - Math.Max(a.min.y, b.min.y);
            return ox > -Touch && oy > -Touch;
        }

        private static bool Ignored(Collider2D a, Collider2D b) => s_ignored[a.gameObject.layer, b.gameObject.layer];

        internal static void Step(float dt)
        {
            var bodies = EngineLoop.s_objects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.m_components.OfType<Rigidbody2D>()).Where(b => b.simulated).ToList();
            foreach (var body in bodies)
            {
                if (body.bodyType == RigidbodyType2D.Static) { continue; }
                if (body.bodyType == RigidbodyType2D.Dynamic)
                {
                    body.velocity += (body.m_force / body.mass + gravity * body.gravityScale) * dt;
                    body.velocity *= 1f / (1f + dt * body.drag);
                }
                body.m_force = Vector2.zero;
                body.position += body.velocity * dt;
                var angles = body.transform.localEulerAngles;
                body.transform.localEulerAngles = new Vector3(angles.x, angles.y, angles.z + body.angularVelocity * dt);
            }

            var colliders = Colliders();
            var owners = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            var solidsWithoutDynamicBody = colliders.Where(c => !c.isTrigger && (owners[c] == null || !owners[c].IsDynamic)).ToList();
            foreach (var c in colliders)
            {
                if (c.isTrigger || owners[c] == null || !owners[c].IsDynamic) { continue; }
                // Only dynamic bodies are separated, and only from non-dynamic solids, so two
                // overlapping dynamic bodies stay overlapped here, whereas Unity pushes them
                // apart.
                foreach (var solid in solidsWithoutDynamicBody)
                {
                    if (Ignored(c, solid) || !Overlap(c.bounds, solid.bounds, out var ox, out var oy) || ox <= 0 || oy <= 0) { continue; }
                    PushOut(owners[c], c.bounds, solid.bounds, ox, oy);
                }
            }

            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = owners[a], rb = owners[b];
                    // Any pair with at least one body counts as a contact unless both share that
                    // body, including kinematic with kinematic or static for non-trigger
                    // colliders, which Unity reports only with full kinematic contacts enabled.
                    if ((ra == null && rb == null) || ra == rb || Ignored(a, b) || !Overlap(a.bounds, b.bounds, out _, out _)) { continue; }
                    now[a.m_id < b.m_id ? (a, b) : (b, a)] = a.isTrigger || b.isTrigger;
                }
            }
            var before = s_contacts;
            s_contacts = now;
            // Only Enter and Exit messages go out; Unity also sends Stay messages on every step a
            // contact lasts.
            foreach (var pair in before)
            {
                if (!now.ContainsKey(pair.Key)) { Notify(pair.Key, pair.Value, "Exit"); }
            }
            foreach (var pair in now)
            {
                if (!before.ContainsKey(pair.Key)) { Notify(pair.Key, pair.Value, "Enter"); }
            }
        }

        private static void PushOut(Rigidbody2D body, Bounds mine, Bounds solid, float ox, float oy)
        {
            var v = body.velocity;
            if (oy <= ox)
            {
                float dir = mine.center.y >= solid.center.y ? 1 : -1;
                body.position += new Vector2(0, dir * oy);
                if (v.y * dir < 0) { v.y = 0; }
            }
            else
            {
                float dir = mine.center.x >= solid.center.x ? 1 : -1;
                body.position += new Vector2(dir * ox, 0);
                if (v.x * dir < 0) { v.x = 0; }
            }
            body.velocity = v;
        }

        /// <summary>Each side hears of the other on its collider's object and its body's object.</summary>
        private static void Notify((Collider2D a, Collider2D b) pair, bool trigger, string phase)
        {
            Tell(pair.a, pair.b, trigger, phase);
            Tell(pair.b, pair.a, trigger, phase);
        }

        private static void Tell(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if (Object.IsNull(self)) { return; }
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) { targets.Add(body.gameObject); }
            foreach (var target in targets)
            {
                if (trigger) { EngineLoop.SendToObject(target, "OnTrigger" + phase + "2D", other); }
                else { EngineLoop.SendToObject(target, "OnCollision" + phase + "2D", new Collision2D(other)); }
            }
        }
    }
}
