// Stand-in for the engine's 2D physics (UnityEngine): no solver. Each fixed step dynamic bodies take
// gravity and added forces and move by their velocity, kinematic ones by velocity or MovePosition;
// dynamic circles are pushed out of static colliders; new overlaps send OnTriggerEnter2D or
// OnCollisionEnter2D. Joints are settings only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum RigidbodyInterpolation2D { None, Interpolate }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "GROUND", "Animals", "Spawn" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        /// <summary>
        /// Bits are added rather than ORed, so a repeated name carries into the next layer's bit,
        /// and an unknown name (index -1) adds 1 &lt;&lt; 31; Unity's GetMask ORs the bits and
        /// skips unknown names.
        /// </summary>
        public static int GetMask(params string[] layerNames) => layerNames.Sum(n => 1 << NameToLayer(n));
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public float mass = 1f;
        public float gravityScale = 1f;
        public Vector2 linearVelocity;
        public CollisionDetectionMode2D collisionDetectionMode;
        public RigidbodyInterpolation2D interpolation;
        [NonSerialized] internal Vector2 force;
        [NonSerialized] internal Vector2? moveTarget;

        public Vector2 position { get => transform.position; set => transform.position = value; }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0f, 0f, value); }

        public void AddForce(Vector2 f) => force += f;
        public void MovePosition(Vector2 target) => moveTarget = target;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal Vector2 Center => transform.position + transform.rotation * (Vector3)offset;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        }
    }

    /// <summary>Axis-aligned: the transform's rotation is not applied to the box.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal Vector2 HalfSize
        {
            get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) / 2f; }
        }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool autoConfigureConnectedAnchor;
    }

    public class SpringJoint2D : Joint2D
    {
        public float dampingRatio;
        public float frequency = 1f;
        public float distance = 1f;
    }

    public class HingeJoint2D : Joint2D { }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        internal ContactPoint2D contact;

        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;

        /// <summary>
        /// The index is ignored and the one stored contact is returned; Unity returns the contact
        /// at that index among the collision's contacts.
        /// </summary>
        public ContactPoint2D GetContact(int index) => contact;
    }

    /// <summary>
    /// Only the collider is kept, unlike Unity's RaycastHit2D, which also carries point, normal,
    /// distance and fraction and converts to bool by whether a collider was hit.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        static readonly Vector2 defaultGravity = new Vector2(0f, -9.81f);
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity { get; set; } = defaultGravity;

        internal static void Reset()
        {
            gravity = defaultGravity;
            touching.Clear();
        }

        static List<T> Live<T>() where T : Component
        {
            var list = new List<T>();
            foreach (GameObject go in Engine.objects.ToArray())
                if (go.activeInHierarchy) list.AddRange(go.GetComponents<T>());
            return list;
        }

        static bool Simulated(Rigidbody2D rb) => rb != null && rb.simulated;

        internal static void Step(float dt)
        {
            List<Collider2D> colliders = Live<Collider2D>().Where(c => c.enabled).ToList();
            List<Collider2D> statics = colliders.Where(c => c.attachedRigidbody == null && !c.isTrigger).ToList();
            foreach (Rigidbody2D rb in Live<Rigidbody2D>())
            {
                if (!rb.simulated || rb.bodyType == RigidbodyType2D.Static) continue;
                if (rb.bodyType == RigidbodyType2D.Dynamic)
                {
                    rb.linearVelocity += gravity * rb.gravityScale * dt + rb.force / rb.mass * dt;
                    rb.force = Vector2.zero;
                }
                if (rb.moveTarget.HasValue)
                {
                    rb.position = rb.moveTarget.Value;
                    rb.moveTarget = null;
                }
                else rb.position += rb.linearVelocity * dt;
                if (rb.bodyType == RigidbodyType2D.Dynamic)
                    foreach (CircleCollider2D circle in rb.GetComponents<CircleCollider2D>())
                        if (circle.enabled && !circle.isTrigger) PushOut(rb, circle, statics);
            }
            Contacts(colliders);
        }

        // Moves the circle out of each static collider it overlaps and drops its velocity into the surface.
        static void PushOut(Rigidbody2D rb, CircleCollider2D circle, List<Collider2D> statics)
        {
            foreach (Collider2D other in statics)
            {
                if (!Overlap(circle, other, out Vector2 normal, out float depth)) continue;
                rb.position += normal * depth;
                float into = Vector2.Dot(rb.linearVelocity, normal);
                if (into < 0f) rb.linearVelocity -= normal * into;
            }
        }

        static void Contacts(List<Collider2D> colliders)
        {
            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D, Vector2)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = a.attachedRigidbody, rbB = b.attachedRigidbody;
                    // A pair needs only one simulated body of any type, so a kinematic body
                    // touching a static collider gets OnCollisionEnter2D; Unity reports
                    // kinematic/static contacts only when full kinematic contacts are enabled.
                    if (!Simulated(ra) && !Simulated(rbB)) continue;
                    if (ra != null && ra == rbB) continue;
                    if (!Overlap(a, b, out Vector2 normal, out _)) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b))) entered.Add((a, b, normal));
                }
            touching.Clear();
            touching.UnionWith(now);
            // Only entering pairs are reported and no Stay or Exit messages are sent, whereas
            // Unity also sends OnCollisionStay2D, OnCollisionExit2D, OnTriggerStay2D and
            // OnTriggerExit2D.
            foreach (var (a, b, normal) in entered)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Deliver(a, "OnTriggerEnter2D", b);
                    Deliver(b, "OnTriggerEnter2D", a);
                }
                else
                {
                    Vector2 point = (a.Center + b.Center) / 2f;
                    Deliver(a, "OnCollisionEnter2D", new Collision2D { collider = b, contact = new ContactPoint2D { point = point, normal = normal } });
                    Deliver(b, "OnCollisionEnter2D", new Collision2D { collider = a, contact = new ContactPoint2D { point = point, normal = -normal } });
                }
            }
        }

        // To the collider's object and to its body's object.
        static void Deliver(Collider2D receiver, string message, object arg)
        {
            if (receiver.destroyed || !receiver.gameObject.activeInHierarchy) return;
            var targets = new List<GameObject> { receiver.gameObject };
            Rigidbody2D rb = receiver.attachedRigidbody;
            if (rb != null && rb.gameObject != receiver.gameObject) targets.Add(rb.gameObject);
            foreach (GameObject go in targets)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Engine.Send(mb, message, arg);
        }

        // normal points from b toward a; depth is how far a must move along it to separate.
        static bool Overlap(Collider2D a, Collider2D b, out Vector2 normal, out float depth)
        {
            normal = Vector2.zero;
            depth = 0f;
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                Vector2 d = ca.Center - cb.Center;
                float r = ca.WorldRadius + cb.WorldRadius, dist = d.magnitude;
                if (dist >= r) return false;
                normal = dist > 1e-6f ? d / dist : Vector2.up;
                depth = r - dist;
                return true;
            }
            if (a is CircleCollider2D c1 && b is BoxCollider2D b1) return CircleBox(c1, b1, out normal, out depth);
            if (a is BoxCollider2D b2 && b is CircleCollider2D c2)
            {
                bool hit = CircleBox(c2, b2, out normal, out depth);
                normal = -normal;
                return hit;
            }
            if (a is BoxCollider2D ba && b is BoxCollider2D bb)
            {
                Vector2 d = ba.Center - bb.Center, h = ba.HalfSize + bb.HalfSize;
                float px = h.x - Mathf.Abs(d.x), py = h.y - Mathf.Abs(d.y);
                if (px <= 0f || py <= 0f) return false;
                if (px < py) { normal = new Vector2(Mathf.Sign(d.x), 0f); depth = px; }
                else { normal = new Vector2(0f, Mathf.Sign(d.y)); depth = py; }
                return true;
            }
            return false;
        }

        // normal points from the box toward the circle.
        static bool CircleBox(CircleCollider2D circle, BoxCollider2D box, out Vector2 normal, out float depth)
        {
            Vector2 c = circle.Center, bc = box.Center, h = box.HalfSize;
            float r = circle.WorldRadius;
            Vector2 local = c - bc;
            var closest = new Vector2(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y));
            normal = Vector2.zero;
            depth = 0f;
            if (closest != local)
            {
                Vector2 d = local - closest;
                float dist = d.magnitude;
                if (dist >= r) return false;
                normal = d / dist;
                depth = r - dist;
                return true;
            }
            float px = h.x - Mathf.Abs(local.x), py = h.y - Mathf.Abs(local.y);
            if (px < py) { normal = new Vector2(Mathf.Sign(local.x), 0f); depth = px + r; }
            else { normal = new Vector2(0f, Mathf.Sign(local.y)); depth = py + r; }
            return true;
        }

        static bool InMask(Collider2D c, int mask) => c.enabled && (mask & (1 << c.gameObject.layer)) != 0;

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            FirstOverlap(Live<Collider2D>(), point, radius, layerMask);

        static Collider2D FirstOverlap(List<Collider2D> colliders, Vector2 point, float radius, int layerMask)
        {
            foreach (Collider2D c in colliders)
            {
                if (!InMask(c, layerMask)) continue;
                if (c is CircleCollider2D cc && Vector2.Distance(cc.Center, point) < cc.WorldRadius + radius) return c;
                if (c is BoxCollider2D bc)
                {
                    Vector2 local = point - bc.Center, h = bc.HalfSize;
                    var closest = new Vector2(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y));
                    if ((local - closest).magnitude < radius) return c;
                }
            }
            return null;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            // Marches the ray in small steps; the first collider containing a sample is the hit.
            Vector2 dir = direction.normalized;
            const float step = 0.01f;
            List<Collider2D> colliders = Live<Collider2D>();
            for (float t = 0f; t <= distance; t += step)
            {
                Collider2D hit = FirstOverlap(colliders, origin + dir * t, 1e-4f, layerMask);
                if (hit != null) return new RaycastHit2D { collider = hit };
            }
            return default;
        }
    }
}
