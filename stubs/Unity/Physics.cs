// Stand-in for UnityEngine (Unity engine): layers, colliders as axis-aligned boxes, raycasts and rigidbodies that
// fall until the ray test finds a collider below them. No other physics simulation. Not the real engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        internal static readonly Dictionary<string, int> layers = new Dictionary<string, int>();
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

        // "Default" is 0; any other name gets the next free layer from 8 up the first time it is seen.
        public static int NameToLayer(string layerName)
        {
            if (layerName == "Default") return 0;
            if (!layers.TryGetValue(layerName, out int l)) layers[layerName] = l = 8 + layers.Count;
            return l;
        }
        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
    }

    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin;
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

        // Run by the player loop before Update: each body that is not kinematic nor asleep, on an active object,
        // falls and moves by its velocity; one that meets a collider below it within the step stops on it and
        // sleeps, so that where a script then puts it, it stays until a force wakes it.
        internal static void Simulate(float deltaTime)
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body.isKinematic || body.sleeping) continue;
                body.velocity += gravity * deltaTime;
                Vector3 step = body.velocity * deltaTime;
                if (step.y < 0 && Raycast(body.transform.position, Vector3.down, out RaycastHit hit, -step.y))
                    (body.transform.position, body.velocity, body.sleeping) = (hit.point, Vector3.zero, true);
                else body.transform.position += step;
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        // In the order the objects were made, not by distance. A ray that starts inside a box does not hit it.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction == Vector3.zero) return hits.ToArray();
            foreach (var g in EngineHost.Live())
            {
                if (!g.activeInHierarchy || ((1 << g.layer) & layerMask) == 0) continue;
                foreach (var c in g.components.OfType<Collider>())
                    if (c.enabled && Intersect(c, ray, out float d, out Vector3 n) && d <= maxDistance)
                        hits.Add(new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c });
            }
            return hits.ToArray();
        }

        static bool Intersect(Collider c, Ray ray, out float dist, out Vector3 normal)
        {
            // Slab test; the entry face gives the normal.
            Vector3 half = c.Size * 0.5f, min = c.transform.position - half, max = c.transform.position + half, o = ray.origin, d = ray.direction;
            float tmax = float.PositiveInfinity;
            int axis = -1;
            dist = float.NegativeInfinity; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > dist) { dist = t1; axis = i; }
                tmax = Math.Min(tmax, t2);
            }
            if (axis < 0 || dist > tmax || dist < 0) return false;
            normal[axis] = d[axis] > 0 ? -1f : 1f;
            return true;
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger;
        internal virtual Vector3 Size => Vector3.one;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 Size => size;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        internal override Vector3 Size => new Vector3(2 * radius, height, 2 * radius);
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f, height = 2f;
        internal override Vector3 Size => new Vector3(2 * radius, height, 2 * radius);
        public void Move(Vector3 motion)
        {
            if (enabled) transform.position += motion;
        }
    }

    public enum ForceMode { Impulse }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112,
    }

    // Moved by Physics.Simulate; a force wakes a sleeping body.
    public class Rigidbody : Component
    {
        internal bool sleeping;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 velocity, angularVelocity;
        public float mass = 1f;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        // An impulse changes the velocity at once.
        public void AddForce(Vector3 force, ForceMode mode) { velocity += force / mass; sleeping = false; }
    }
}
