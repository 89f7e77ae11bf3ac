// Stand-in for Unity's physics. There is no simulation: each fixed step a non-kinematic Rigidbody moves by its
// velocity; collisions and trigger entries come from the host (Physics.Collide / Physics.Enter), and rays hit
// the axis-aligned bounds of colliders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Internal;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 centerOfMass { get; set; }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>
        /// Only velocity and angularVelocity move the body here, and useGravity, mass and drag
        /// change nothing, whereas Unity accelerates a non-kinematic body that uses gravity on
        /// every physics step.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            if (velocity != Vector3.zero) transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 1E-5f) transform.rotation = Quaternion.AngleAxis(w * Mathf.Rad2Deg * dt, angularVelocity / w) * transform.rotation;
        }
    }

    public partial class Collider : Component
    {
        private bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return m_GameObject.GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return WorldBounds(Vector3.zero, Vector3.one); } }

        internal Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(corner, size)));
            }
            return b;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            float d;
            hitInfo = new RaycastHit();
            if (!bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
            // The ray is tested against the axis-aligned world bounds, not against the collider's
            // true shape as in Unity. The hit normal always points back along the ray, where Unity
            // gives the normal of the surface that was hit.
            hitInfo = new RaycastHit(this, ray.GetPoint(d), -ray.direction, d);
            return true;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return WorldBounds(center, size); } }
    }

    public struct WheelHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 forwardDir { get; set; }
        public Vector3 sidewaysDir { get; set; }
        public float force { get; set; }
    }

    public struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
    }

    /// <summary>A wheel on the ground: it touches it while its car stands on its wheels (the wheel's up points upward),
    /// and turns with the body's speed.</summary>
    public partial class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float mass { get; set; } = 1f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        /// <summary>
        /// A wheel counts as grounded whenever its up axis has a positive y. Unity instead casts
        /// along the suspension and reports contact only when that cast touches a collider.
        /// </summary>
        public bool isGrounded { get { return enabled && gameObject.activeInHierarchy && transform.up.y > 0f; } }
        public override Bounds bounds { get { return WorldBounds(center, Vector3.one * radius * 2f); } }

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            if (!isGrounded) return false;
            hit.point = transform.position - transform.up * radius;
            hit.normal = Vector3.up;
            hit.forwardDir = transform.forward;
            hit.sidewaysDir = transform.right;
            // The force is a fixed quarter of the body's weight, for example a mass of 1000 gives
            // 2452.5, and the normal is always straight up. Unity reports the suspension force and
            // the normal of the surface it actually touches.
            hit.force = attachedRigidbody != null ? attachedRigidbody.mass * 9.81f / 4f : 0f;
            return true;
        }
    }

    public partial class Joint : Component
    {
        /// <summary>
        /// Joints here only hold their settings. Nothing constrains the bodies or breaks at
        /// breakForce or breakTorque, as it does in Unity.
        /// </summary>
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
    }

    public partial class HingeJoint : Joint
    {
        public JointLimits limits { get; set; }
        public bool useLimits { get; set; }
    }

    public partial class FixedJoint : Joint { }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }

    public partial class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
        public GameObject gameObject { get { return transform.gameObject; } }
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 impulse { get; internal set; }
    }

    public struct RaycastHit
    {
        internal RaycastHit(Collider c, Vector3 point, Vector3 normal, float distance) : this()
        {
            collider = c; this.point = point; this.normal = normal; this.distance = distance;
        }
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public struct LayerMask
    {
        private static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        private int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>The built-in layers keep Unity's numbers; another name takes the next free layer from 8 on.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            if (names.Count >= 32) return -1;
            // An unknown name becomes a new layer here. Unity's NameToLayer returns -1 for a name
            // that no layer has.
            names.Add(layerName);
            return names.Count - 1;
        }

    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        private static readonly List<Action> pending = new List<Action>();

        /// <summary>Host: a collision between two colliders, delivered to both at the next fixed step; each is hit at
        /// the point of its bounds nearest the other.</summary>
        public static void Collide(Collider a, Collider b, Vector3 relativeVelocity)
        {
            pending.Add(() =>
            {
                Bounds ab = a.bounds, bb = b.bounds;
                Vector3 normal = (ab.center - bb.center).normalized;
                Deliver(a, b, relativeVelocity, Vector3.Max(ab.min, Vector3.Min(ab.max, bb.center)), normal);
                Deliver(b, a, relativeVelocity, Vector3.Max(bb.min, Vector3.Min(bb.max, ab.center)), -normal);
            });
        }

        /// <summary>Host: a collider enters a trigger, delivered at the next fixed step.</summary>
        public static void Enter(Collider other, Collider trigger)
        {
            pending.Add(() =>
            {
                // Trigger messages go out here even when neither collider has a Rigidbody, unlike
                // Unity, which needs at least one of them to have one.
                foreach (GameObject receiver in Receivers(trigger)) Engine.SendMessage(receiver, "OnTriggerEnter", other);
                foreach (GameObject receiver in Receivers(other)) Engine.SendMessage(receiver, "OnTriggerEnter", trigger);
            });
        }

        private static IEnumerable<GameObject> Receivers(Collider c)
        {
            yield return c.gameObject;
            Rigidbody body = c.attachedRigidbody;
            if (body != null && body.gameObject != c.gameObject) yield return body.gameObject;
        }

        private static void Deliver(Collider self, Collider other, Vector3 relativeVelocity, Vector3 point, Vector3 normal)
        {
            if (Object.IsNull(self) || Object.IsNull(other)) return;
            Collision collision = new Collision
            {
                relativeVelocity = relativeVelocity,
                collider = other,
                contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } },
                impulse = relativeVelocity * (other.attachedRigidbody != null ? other.attachedRigidbody.mass : 1f),
            };
            foreach (GameObject receiver in Receivers(self)) Engine.SendMessage(receiver, "OnCollisionEnter", collision);
        }

        internal static void Step(float dt)
        {
            foreach (Action a in pending.ToArray()) a();
            pending.Clear();
            foreach (GameObject go in Engine.Objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                Rigidbody body = go.GetComponent<Rigidbody>();
                if (body != null) body.Integrate(dt);
            }
        }

        internal static void Reset() { pending.Clear(); }


        public static bool Raycast(Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(origin, direction, out h, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        /// <summary>Hits on the bounds of active, solid colliders, nearest first; a ray starting inside one doesn't hit it.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Ray ray = new Ray(origin, direction);
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in Engine.Objects.ToArray())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    // Triggers are never hit here. Unity hits them by default, because
                    // Physics.queriesHitTriggers starts true.
                    if (!c.enabled || c.isTrigger || c.bounds.Contains(origin)) continue;
                    RaycastHit hit;
                    if (c.Raycast(ray, out hit, maxDistance)) hits.Add(hit);
                }
            }
            // The hits come back sorted nearest first. Unity's RaycastAll returns them in no
            // guaranteed order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

    }
}
