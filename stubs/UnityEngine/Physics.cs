// Stand-in for the Unity engine (UnityEngine): physics queries against the colliders that exist, trigger messages where a trigger and a rigidbody's collider overlap; rigidbodies keep their values; no solver.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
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
        FreezeAll = 126
    }

    public class Collider : Component
    {
        // every collider made, so that queries need no scene walk; dead ones are dropped as met
        static readonly List<Collider> s_colliders = new List<Collider>();

        [SerializeField] bool m_enabled = true;
        [SerializeField] bool m_isTrigger;

        public Collider()
        {
            s_colliders.Add(this);
        }

        public bool enabled
        {
            get => m_enabled;
            set => m_enabled = value;
        }

        public bool isTrigger
        {
            get => m_isTrigger;
            set => m_isTrigger = value;
        }

        public Rigidbody attachedRigidbody => m_gameObject == null ? null : GetComponentInParent<Rigidbody>();

        // the world box around the shape
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // the colliders that queries can meet: enabled, alive, in an active object of a scene
        internal static List<Collider> Active()
        {
            s_colliders.RemoveAll(c => c.m_destroyed || (c.m_gameObject != null && c.m_gameObject.m_destroyed));
            var result = new List<Collider>();
            foreach (Collider c in s_colliders)
            {
                if (c.m_enabled && c.m_gameObject != null && c.m_gameObject.activeInHierarchy)
                    result.Add(c);
            }
            return result;
        }

        // the nearest hit of the ray, swept with the given radius, within maxDistance; the ray's direction is unit length
        internal virtual bool Cast(Ray ray, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            Bounds b = bounds;
            b.Expand(radius * 2f);
            return Geometry.RayBox(ray, b.center, b.extents, Matrix4x4.identity, maxDistance, out distance, out normal);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 direction = ray.direction.normalized;
            var unit = new Ray(ray.origin, direction);
            if (!Cast(unit, 0f, maxDistance, out float distance, out Vector3 normal))
                return false;
            hitInfo = new RaycastHit(this, unit.GetPoint(distance), normal, distance);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_center;
        [SerializeField] Vector3 m_size = Vector3.one;

        public Vector3 center { get => m_center; set => m_center = value; }
        public Vector3 size { get => m_size; set => m_size = value; }

        public override Bounds bounds => Geometry.TransformBounds(new Bounds(m_center, m_size), transform.localToWorldMatrix);

        internal override bool Cast(Ray ray, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            // in the box's own space; the sweep radius is taken into it by the box's scale, which is exact
            // for uniform scale and close enough otherwise
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Vector3 scale = transform.lossyScale;
            Vector3 extents = m_size * 0.5f;
            if (radius > 0f)
                extents += new Vector3(Div(radius, scale.x), Div(radius, scale.y), Div(radius, scale.z));
            return Geometry.RayBox(ray, m_center, extents, toWorld, maxDistance, out distance, out normal);
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / Mathf.Abs(b);
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_center;
        [SerializeField] float m_radius = 0.5f;

        public Vector3 center { get => m_center; set => m_center = value; }
        public float radius { get => m_radius; set => m_radius = value; }

        Vector3 worldCenter => transform.TransformPoint(m_center);
        float worldRadius => m_radius * Geometry.MaxAbs(transform.lossyScale);

        public override Bounds bounds => new Bounds(worldCenter, Vector3.one * worldRadius * 2f);

        internal override bool Cast(Ray ray, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            return Geometry.RaySphere(ray, worldCenter, worldRadius + radius, maxDistance, out distance, out normal);
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_center;
        [SerializeField] float m_radius = 0.5f;
        [SerializeField] float m_height = 2f;
        [SerializeField] int m_direction = 1;

        public Vector3 center { get => m_center; set => m_center = value; }
        public float radius { get => m_radius; set => m_radius = value; }
        public float height { get => m_height; set => m_height = value; }
        // the axis of the capsule: 0 = x, 1 = y, 2 = z
        public int direction { get => m_direction; set => m_direction = value; }

        // the segment between the centres of the end spheres, and the radius, in world space
        void World(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 scale = transform.lossyScale;
            var axis = Vector3.zero;
            axis[Mathf.Clamp(m_direction, 0, 2)] = 1f;
            float axisScale = Mathf.Abs(scale[Mathf.Clamp(m_direction, 0, 2)]);
            float radialScale = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (i != m_direction)
                    radialScale = Mathf.Max(radialScale, Mathf.Abs(scale[i]));
            }
            r = m_radius * radialScale;
            float half = Mathf.Max(0f, m_height * 0.5f * axisScale - r);
            Vector3 c = transform.TransformPoint(m_center);
            Vector3 worldAxis = transform.rotation * axis;
            a = c - worldAxis * half;
            b = c + worldAxis * half;
        }

        public override Bounds bounds
        {
            get
            {
                World(out Vector3 a, out Vector3 b, out float r);
                var box = new Bounds(a, Vector3.zero);
                box.Encapsulate(b);
                box.Expand(r * 2f);
                return box;
            }
        }

        internal override bool Cast(Ray ray, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            return Geometry.RayCapsule(ray, a, b, r + radius, maxDistance, out distance, out normal);
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_sharedMesh;
        [SerializeField] bool m_convex;
        bool m_meshSet;

        // as in Unity, a mesh collider takes the mesh of the object's MeshFilter unless given one
        public Mesh sharedMesh
        {
            get
            {
                if (m_sharedMesh == null && !m_meshSet && m_gameObject != null)
                    m_sharedMesh = GetComponent<MeshFilter>()?.sharedMesh;
                return m_sharedMesh;
            }
            set
            {
                m_meshSet = true;
                m_sharedMesh = value;
            }
        }

        public bool convex { get => m_convex; set => m_convex = value; }

        public override Bounds bounds
        {
            get
            {
                Mesh mesh = sharedMesh;
                return mesh == null ? base.bounds : Geometry.TransformBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        // the triangles for a ray, the bounds for a sweep or a convex collider
        internal override bool Cast(Ray ray, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            Mesh mesh = sharedMesh;
            if (mesh == null || radius > 0f || m_convex || mesh.rawTriangles.Length < 3)
                return base.Cast(ray, radius, maxDistance, out distance, out normal);
            return Geometry.RayMesh(ray, mesh.rawVertices, mesh.rawTriangles, transform.localToWorldMatrix, maxDistance, out distance, out normal);
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] Vector3 m_velocity;
        [SerializeField] Vector3 m_angularVelocity;
        [SerializeField] float m_mass = 1f;
        [SerializeField] float m_drag;
        [SerializeField] float m_angularDrag = 0.05f;
        [SerializeField] bool m_useGravity = true;
        [SerializeField] bool m_isKinematic;
        [SerializeField] bool m_freezeRotation;
        [SerializeField] RigidbodyConstraints m_constraints;
        [SerializeField] CollisionDetectionMode m_collisionDetectionMode;
        [SerializeField] RigidbodyInterpolation m_interpolation;
        [SerializeField] Vector3 m_centerOfMass;
        [SerializeField] float m_maxAngularVelocity = 7f;
        bool m_sleeping;

        public Vector3 velocity { get => m_velocity; set { m_velocity = value; m_sleeping = false; } }
        public Vector3 angularVelocity { get => m_angularVelocity; set { m_angularVelocity = value; m_sleeping = false; } }
        public float mass { get => m_mass; set => m_mass = Mathf.Max(1e-7f, value); }
        public float drag { get => m_drag; set => m_drag = value; }
        public float angularDrag { get => m_angularDrag; set => m_angularDrag = value; }
        public bool useGravity { get => m_useGravity; set => m_useGravity = value; }
        public bool isKinematic { get => m_isKinematic; set => m_isKinematic = value; }
        public bool freezeRotation { get => m_freezeRotation; set => m_freezeRotation = value; }
        public RigidbodyConstraints constraints { get => m_constraints; set => m_constraints = value; }
        public CollisionDetectionMode collisionDetectionMode { get => m_collisionDetectionMode; set => m_collisionDetectionMode = value; }
        public RigidbodyInterpolation interpolation { get => m_interpolation; set => m_interpolation = value; }
        public Vector3 centerOfMass { get => m_centerOfMass; set => m_centerOfMass = value; }
        public float maxAngularVelocity { get => m_maxAngularVelocity; set => m_maxAngularVelocity = value; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        public void Sleep()
        {
            m_sleeping = true;
            m_velocity = Vector3.zero;
            m_angularVelocity = Vector3.zero;
        }

        public bool IsSleeping()
        {
            return m_sleeping;
        }
    }

    // a contact of a collision; made by whoever reports the collision (a test or the start)
    public struct ContactPoint
    {
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider, float separation)
        {
            this.point = point;
            this.normal = normal;
            this.thisCollider = thisCollider;
            this.otherCollider = otherCollider;
            this.separation = separation;
        }

        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
        public float separation { get; }
    }

    // what OnCollisionEnter/Stay/Exit receive; the stand-in has no solver, so a test or the start builds one
    public class Collision
    {
        readonly ContactPoint[] m_contacts;

        public Collision()
        {
            m_contacts = new ContactPoint[0];
        }

        // collider is the other object's collider; relativeVelocity and impulse as Unity reports them
        public Collision(Collider collider, Vector3 relativeVelocity, Vector3 impulse, params ContactPoint[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.impulse = impulse;
            m_contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
        public GameObject gameObject => collider == null ? null : collider.gameObject;
        public Transform transform => collider == null ? null : collider.transform;
        public int contactCount => m_contacts.Length;
        public ContactPoint[] contacts => (ContactPoint[])m_contacts.Clone();

        public ContactPoint GetContact(int index)
        {
            return m_contacts[index];
        }
    }

    public struct RaycastHit
    {
        Collider m_collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_collider;
        public Transform transform => m_collider == null ? null : m_collider.transform;
        public Rigidbody rigidbody => m_collider == null ? null : m_collider.attachedRigidbody;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly bool[,] s_ignoredLayers = new bool[32, 32];
        static readonly HashSet<(Collider, Collider)> s_ignoredPairs = new HashSet<(Collider, Collider)>();
        public static bool queriesHitTriggers { get; set; } = true;

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
                throw new ArgumentException("layer numbers must be between 0 and 31");
            s_ignoredLayers[layer1, layer2] = ignore;
            s_ignoredLayers[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return s_ignoredLayers[layer1, layer2];
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null)
                return;
            if (ignore)
            {
                s_ignoredPairs.Add((collider1, collider2));
                s_ignoredPairs.Add((collider2, collider1));
            }
            else
            {
                s_ignoredPairs.Remove((collider1, collider2));
                s_ignoredPairs.Remove((collider2, collider1));
            }
        }

        // transforms are read directly by every query, so there is nothing to sync
        public static void SyncTransforms()
        {
        }

        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction triggers)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0)
                return false;
            if (c.isTrigger)
            {
                if (triggers == QueryTriggerInteraction.Ignore)
                    return false;
                if (triggers == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers)
                    return false;
            }
            return true;
        }

        // every hit of a (swept) ray, nearest first
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            if (direction == Vector3.zero || maxDistance < 0f)
                return hits;
            var ray = new Ray(origin, direction.normalized);
            foreach (Collider c in Collider.Active())
            {
                if (!Accepts(c, layerMask, triggers))
                    continue;
                if (c.Cast(ray, radius, maxDistance, out float distance, out Vector3 normal))
                    hits.Add(new RaycastHit(c, ray.GetPoint(distance) - normal * radius, normal, distance));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = hits[i];
            return count;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, Mathf.Max(0f, radius), maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        internal static RaycastHit First(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            List<RaycastHit> hits = Cast(origin, direction, 0f, maxDistance, layerMask, triggers);
            return hits.Count > 0 ? hits[0] : default;
        }

        // the trigger pairs that overlapped at the last physics step: (trigger, other collider)
        static HashSet<(Collider, Collider)> s_triggerPairs = new HashSet<(Collider, Collider)>();

        // after each physics step: a trigger collider and a collider with a rigidbody (of another body) that overlap
        // get OnTriggerEnter when they begin to, OnTriggerStay while they do and OnTriggerExit when they stop (or one
        // of them goes), on the scripts of both objects and of the rigidbody's object
        internal static void UpdateTriggers()
        {
            List<Collider> active = Collider.Active();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider body in active)
            {
                Rigidbody rigidbody = body.attachedRigidbody;
                if (rigidbody == null)
                    continue;
                foreach (Collider trigger in active)
                {
                    if (!trigger.isTrigger || trigger == body || trigger.attachedRigidbody == rigidbody || now.Contains((body, trigger))
                        || s_ignoredLayers[trigger.gameObject.layer, body.gameObject.layer] || s_ignoredPairs.Contains((trigger, body)))
                        continue;
                    if (Geometry.Overlap(trigger, body))
                        now.Add((trigger, body));
                }
            }
            HashSet<(Collider, Collider)> before = s_triggerPairs;
            s_triggerPairs = now;
            foreach ((Collider, Collider) pair in before)
            {
                if (!now.Contains(pair))
                    SendTrigger(pair.Item1, pair.Item2, "OnTriggerExit");
            }
            foreach ((Collider, Collider) pair in now)
                SendTrigger(pair.Item1, pair.Item2, before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        static void SendTrigger(Collider trigger, Collider other, string message)
        {
            SendTrigger(trigger.m_gameObject, message, other);
            SendTrigger(other.m_gameObject, message, trigger);
            Rigidbody rigidbody = other.attachedRigidbody;
            if (rigidbody != null && rigidbody.m_gameObject != other.m_gameObject)
                SendTrigger(rigidbody.m_gameObject, message, trigger);
        }

        static void SendTrigger(GameObject target, string message, Collider other)
        {
            if (target == null)
                return;
            foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
                PlayerLoop.CallByName(script, message, other);
        }
    }

    // a batch of raycasts; ScheduleBatch runs them at once and hands back a finished job
    public struct RaycastCommand
    {
        public RaycastCommand(Vector3 from, Vector3 direction, float distance = float.MaxValue, int layerMask = Physics.DefaultRaycastLayers, int maxHits = 1)
        {
            this.from = from;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
            this.maxHits = maxHits;
        }

        public Vector3 from { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public int layerMask { get; set; }
        public int maxHits { get; set; }

        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default)
        {
            dependsOn.Complete();
            for (int i = 0; i < commands.Length && i < results.Length; i++)
            {
                RaycastCommand c = commands[i];
                results[i] = Physics.First(c.from, c.direction, c.distance, c.layerMask, QueryTriggerInteraction.UseGlobal);
            }
            return default;
        }
    }

    // ray tests for the shapes; directions are unit length, distances along the ray
    internal static class Geometry
    {
        // whether two colliders overlap: boxes by their oriented shapes, other shapes by their world boxes
        internal static bool Overlap(Collider a, Collider b)
        {
            if (!a.bounds.Intersects(b.bounds))
                return false;
            if (!(a is BoxCollider boxA) || !(b is BoxCollider boxB))
                return true;
            BoxAxes(boxA, out Vector3 centerA, out Vector3[] axesA);
            BoxAxes(boxB, out Vector3 centerB, out Vector3[] axesB);
            var tests = new List<Vector3>(axesA);
            tests.AddRange(axesB);
            foreach (Vector3 u in axesA)
            {
                foreach (Vector3 v in axesB)
                    tests.Add(Vector3.Cross(u, v));
            }
            Vector3 d = centerB - centerA;
            foreach (Vector3 axis in tests)
            {
                if (axis.sqrMagnitude < 1e-8f)
                    continue;
                Vector3 n = axis.normalized;
                float ra = 0f, rb = 0f;
                foreach (Vector3 u in axesA)
                    ra += Mathf.Abs(Vector3.Dot(u, n));
                foreach (Vector3 v in axesB)
                    rb += Mathf.Abs(Vector3.Dot(v, n));
                if (Mathf.Abs(Vector3.Dot(d, n)) > ra + rb)
                    return false;
            }
            return true;
        }

        // a box's world centre and its three half-size axes
        static void BoxAxes(BoxCollider box, out Vector3 center, out Vector3[] axes)
        {
            Matrix4x4 m = box.transform.localToWorldMatrix;
            center = m.MultiplyPoint3x4(box.center);
            Vector3 half = box.size * 0.5f;
            axes = new[] { m.MultiplyVector(new Vector3(half.x, 0f, 0f)), m.MultiplyVector(new Vector3(0f, half.y, 0f)), m.MultiplyVector(new Vector3(0f, 0f, half.z)) };
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
        }

        // the world box around a local box moved by a matrix
        internal static Bounds TransformBounds(Bounds local, Matrix4x4 toWorld)
        {
            Vector3 c = toWorld.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            var extents = new Vector3(
                Mathf.Abs(toWorld.m00) * e.x + Mathf.Abs(toWorld.m01) * e.y + Mathf.Abs(toWorld.m02) * e.z,
                Mathf.Abs(toWorld.m10) * e.x + Mathf.Abs(toWorld.m11) * e.y + Mathf.Abs(toWorld.m12) * e.z,
                Mathf.Abs(toWorld.m20) * e.x + Mathf.Abs(toWorld.m21) * e.y + Mathf.Abs(toWorld.m22) * e.z);
            return new Bounds(c, extents * 2f);
        }

        // a box given in the local space of toWorld; the ray does not hit a box it starts in
        internal static bool RayBox(Ray ray, Vector3 center, Vector3 extents, Matrix4x4 toWorld, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Matrix4x4 toLocal = toWorld.inverse;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin) - center;
            Vector3 d = toLocal.MultiplyVector(ray.direction);
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -extents[i] || o[i] > extents[i])
                        return false;
                    continue;
                }
                float t1 = (-extents[i] - o[i]) / d[i];
                float t2 = (extents[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    axis = i;
                    sign = s;
                }
                tFar = Mathf.Min(tFar, t2);
                if (tNear > tFar)
                    return false;
            }
            if (axis < 0 || tNear < 0f || tNear > maxDistance)
                return false;
            var localNormal = Vector3.zero;
            localNormal[axis] = sign;
            distance = tNear;
            normal = toLocal.transpose.MultiplyVector(localNormal).normalized;
            return true;
        }

        internal static bool RaySphere(Ray ray, Vector3 center, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 oc = ray.origin - center;
            float b = Vector3.Dot(oc, ray.direction);
            float c = Vector3.Dot(oc, oc) - radius * radius;
            if (c < 0f)
                return false;
            float h = b * b - c;
            if (h < 0f)
                return false;
            float t = -b - Mathf.Sqrt(h);
            if (t < 0f || t > maxDistance)
                return false;
            distance = t;
            normal = (ray.GetPoint(t) - center).normalized;
            return true;
        }

        // a capsule is the points within radius of the segment a-b
        internal static bool RayCapsule(Ray ray, Vector3 a, Vector3 b, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if ((ClosestOnSegment(ray.origin, a, b) - ray.origin).sqrMagnitude < radius * radius)
                return false;
            float best = float.PositiveInfinity;
            Vector3 ba = b - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                // the side: the infinite cylinder, kept where it lies between the caps
                Vector3 oa = ray.origin - a;
                float bard = Vector3.Dot(ba, ray.direction);
                float baoa = Vector3.Dot(ba, oa);
                float qa = baba - bard * bard;
                float qb = baba * Vector3.Dot(ray.direction, oa) - baoa * bard;
                float qc = baba * Vector3.Dot(oa, oa) - baoa * baoa - radius * radius * baba;
                float h = qb * qb - qa * qc;
                if (qa > 1e-12f && h >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(h)) / qa;
                    float y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba)
                        best = t;
                }
            }
            foreach (Vector3 end in new[] { a, b })
            {
                if (RaySphere(ray, end, radius, maxDistance, out float t, out _) && t < best)
                    best = t;
            }
            if (best > maxDistance)
                return false;
            distance = best;
            Vector3 p = ray.GetPoint(best);
            normal = (p - ClosestOnSegment(p, a, b)).normalized;
            return true;
        }

        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = Vector3.Dot(ab, ab);
            float t = len < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
            return a + ab * t;
        }

        // triangles in the local space of toWorld, both faces count
        internal static bool RayMesh(Ray ray, Vector3[] vertices, int[] triangles, Matrix4x4 toWorld, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 v0 = toWorld.MultiplyPoint3x4(vertices[triangles[i]]);
                Vector3 v1 = toWorld.MultiplyPoint3x4(vertices[triangles[i + 1]]);
                Vector3 v2 = toWorld.MultiplyPoint3x4(vertices[triangles[i + 2]]);
                Vector3 e1 = v1 - v0, e2 = v2 - v0;
                Vector3 pv = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, pv);
                if (Mathf.Abs(det) < 1e-12f)
                    continue;
                float inv = 1f / det;
                Vector3 tv = ray.origin - v0;
                float u = Vector3.Dot(tv, pv) * inv;
                if (u < 0f || u > 1f)
                    continue;
                Vector3 qv = Vector3.Cross(tv, e1);
                float v = Vector3.Dot(ray.direction, qv) * inv;
                if (v < 0f || u + v > 1f)
                    continue;
                float t = Vector3.Dot(e2, qv) * inv;
                if (t < 0f || t > maxDistance || t >= distance)
                    continue;
                distance = t;
                normal = Vector3.Cross(e1, e2).normalized;
            }
            if (float.IsPositiveInfinity(distance))
            {
                distance = 0f;
                return false;
            }
            // the face the ray meets
            if (Vector3.Dot(normal, ray.direction) > 0f)
                normal = -normal;
            return true;
        }
    }
}
