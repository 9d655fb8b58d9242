// Stand-in for the Unity engine's physics, kept plain: bodies move by velocity and gravity,
// colliders have world bounds for queries and trigger messages, joints and articulation bodies only
// hold their data (no collision response, no joint solving). The host delivers collisions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse }
    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public bool useGravity = true, isKinematic;
        public int solverIterations = Physics.defaultSolverIterations;
        public RigidbodyConstraints constraints;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            // Velocity changes at once here; Unity accumulates the force and applies it during the
            // next physics step.
            velocity += mode switch
            {
                ForceMode.Force => force * (Time.fixedDeltaTime / mass),
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / mass,
                _ => force
            };
        }

        // At rest when its kinetic energy per mass is below the engine's default sleep threshold.
        public bool IsSleeping() => 0.5f * (velocity.sqrMagnitude + angularVelocity.sqrMagnitude) < 0.005f;

        /// <summary>
        /// Drag, angular drag and maxAngularVelocity are not applied in this step; Unity damps
        /// velocity by drag and caps angular speed.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (isKinematic || constraints == RigidbodyConstraints.FreezeAll) return;
            if (useGravity) velocity += Physics.gravity * dt;
            position += velocity * dt;
            if (angularVelocity.sqrMagnitude > 0)
                rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * rotation;
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public abstract Bounds bounds { get; }
        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;

        // World bounds of a local box, turned and scaled with the transform.
        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var e = Vector3.Scale(transform.lossyScale, size * 0.5f);
            var r = transform.rotation;
            Vector3 ax = r * new Vector3(e.x, 0, 0), ay = r * new Vector3(0, e.y, 0), az = r * new Vector3(0, 0, e.z);
            var extents = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(transform.TransformPoint(center), extents * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * (2f * radius);
                var length = Math.Max(height, 2f * radius);
                if (direction == 0) size.x = length; else if (direction == 1) size.y = length; else size.z = length;
                return WorldBox(center, size);
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public ContactPoint(Vector3 point, Collider thisCollider, Collider otherCollider)
        {
            this.point = point;
            this.thisCollider = thisCollider;
            this.otherCollider = otherCollider;
        }
        public Vector3 point { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
    }

    // A collision as the receiving object sees it; the host builds it and sends OnCollisionEnter.
    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity, Vector3 impulse, params ContactPoint[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.impulse = impulse;
            this.contacts = contacts;
        }
        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        public ContactPoint[] contacts { get; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Transform transform => rigidbody ? rigidbody.transform : collider.transform;
        public GameObject gameObject => transform.gameObject;
    }

    public struct LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "Environment", "Water", "UI", "Player", "Arrow" };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        /// <summary>
        /// Layer names come from this fixed list; Unity reads them from the project's layer
        /// settings, and an unknown name gives -1 in both.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int defaultSolverIterations = 6;
        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        private static readonly Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        private static (int, int) Key(Collider a, Collider b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        internal static void Clear()
        {
            ignored.Clear();
            touching.Clear();
            gravity = new Vector3(0, -9.81f, 0);
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(a, b)); else ignored.Remove(Key(a, b));
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains(Key(a, b));

        private static IEnumerable<Collider> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.Live && (layerMask & 1 << c.gameObject.layer) != 0);

        /// <summary>
        /// Tests each collider's world bounds rather than its shape, so hits can lie in the box
        /// corners around a sphere or capsule; Unity tests the collider shapes.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) =>
            Colliders(layerMask).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        /// <summary>
        /// The orientation is ignored and an axis-aligned box is tested against bounds; Unity turns
        /// the box by orientation and tests collider shapes.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = -1) =>
            Colliders(layerMask).Where(c => c.bounds.Intersects(new Bounds(center, halfExtents * 2f))).ToArray();

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = -1) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);

        // The nearest collider whose bounds the ray enters; one it starts inside is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            // A default mask of -1, here and in Linecast, includes the Ignore Raycast layer, which
            // Unity's DefaultRaycastLayers leaves out; rays are tested against bounds, not shapes.
            hitInfo = default;
            var dir = direction.normalized;
            var best = float.PositiveInfinity;
            foreach (var c in Colliders(layerMask))
            {
                var b = c.bounds;
                if (b.Contains(origin) || !Enter(b, origin, dir, out var t) || t > maxDistance || t >= best) continue;
                best = t;
                hitInfo = new RaycastHit { collider = c, distance = t, point = origin + dir * t };
            }
            return hitInfo.collider;
        }

        private static bool Enter(Bounds b, Vector3 o, Vector3 d, out float t)
        {
            float near = 0, far = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { b.min.x, b.min.y, b.min.z }, maxs = { b.max.x, b.max.y, b.max.z };
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) { t = 0; return false; }
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            t = near;
            return near <= far;
        }

        // The physics step: bodies move, then trigger messages for bounds that began or stopped overlapping.
        internal static void Simulate(float dt)
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody>()) body.Integrate(dt);
            var colliders = Colliders(-1).ToList();
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (var i = 0; i < colliders.Count; i++)
                for (var j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!(a.isTrigger || b.isTrigger)) continue;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((!ra && !rb) || ra == rb && ra) continue;
                    if (a.bounds.Intersects(b.bounds)) now[Key(a, b)] = (a, b);
                }
            // Only enter and exit messages are sent; Unity also sends OnTriggerStay each step to
            // pairs that keep overlapping.
            foreach (var pair in now.Where(p => !touching.ContainsKey(p.Key)).ToList()) Trigger(pair.Value, "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.ContainsKey(p.Key)).ToList())
                if (pair.Value.Item1.Live && pair.Value.Item2.Live) Trigger(pair.Value, "OnTriggerExit");
            touching.Clear();
            foreach (var pair in now) touching[pair.Key] = pair.Value;
        }

        private static void Trigger((Collider a, Collider b) pair, string message)
        {
            void To(Collider self, Collider other)
            {
                var targets = new List<GameObject> { self.gameObject };
                var body = self.attachedRigidbody;
                if (body && body.gameObject != self.gameObject) targets.Add(body.gameObject);
                foreach (var target in targets) target.SendMessage(message, other);
            }
            To(pair.a, pair.b);
            To(pair.b, pair.a);
        }
    }

    public struct SoftJointLimit { public float limit, bounciness, contactDistance; }
    public struct SoftJointLimitSpring { public float spring, damper; }
    public struct JointDrive { public float positionSpring, positionDamper, maximumForce; }
    public struct JointMotor { public float targetVelocity; }
    public enum JointProjectionMode { None, PositionAndRotation }
    public enum ConfigurableJointMotion { Locked }

    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public ArticulationBody connectedArticulationBody;
        public Vector3 anchor, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true, enableCollision, enablePreprocessing = true;
        public float massScale = 1f, breakForce = Mathf.Infinity, breakTorque = Mathf.Infinity;
    }

    public class FixedJoint : Joint { }

    public class HingeJoint : Joint
    {
        public JointMotor motor;
    }

    public class ConfigurableJoint : Joint
    {
        public SoftJointLimit linearLimit, lowAngularXLimit, highAngularXLimit;
        public SoftJointLimitSpring angularXLimitSpring;
        public JointDrive angularXDrive;
        public Quaternion targetRotation = Quaternion.identity;
        public JointProjectionMode projectionMode;
        public float projectionDistance = 0.1f, projectionAngle = 180f;
        public bool swapBodies;
        public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
    }

    public struct ArticulationDrive { public float target, stiffness, damping; }

    public class ArticulationBody : Component
    {
        public ArticulationDrive xDrive, yDrive, zDrive;
        /// <summary>
        /// Set directly here; in Unity dofCount is read-only and follows the joint type and its
        /// free motions.
        /// </summary>
        public int dofCount;
        internal List<float> driveTargets = new List<float>(), driveTargetVelocities = new List<float>();

        // Start index of each body's degrees of freedom in the hierarchy; returns their total.
        public int GetDofStartIndices(List<int> dofStartIndices)
        {
            dofStartIndices.Clear();
            var total = 0;
            foreach (var body in GetComponentsInChildren<ArticulationBody>())
            {
                dofStartIndices.Add(total);
                total += body.dofCount;
            }
            return total;
        }

        public void SetDriveTargets(List<float> targets) => driveTargets = targets.ToList();
        public void SetDriveTargetVelocities(List<float> targetVelocities) => driveTargetVelocities = targetVelocities.ToList();
    }
}
