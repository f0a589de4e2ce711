// Stand-in for the Unity engine (not Unity itself): colliders, queries, bodies and trigger messages,
// and the AI Navigation package with the ground plane y = 0 as its whole NavMesh.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The point of this collider nearest to p in world space (p itself when inside).</summary>
        internal abstract Vector3 ClosestPoint(Vector3 p);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 ClosestPoint(Vector3 p) => Physics.Round(transform.position + transform.rotation * center, radius, p);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            // The box ignores the transform's rotation and scale and stays aligned to the world
            // axes, while a Unity BoxCollider turns and scales with its transform.
            Vector3 c = transform.position + center;
            Vector3 h = size * 0.5f;
            return new Vector3(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y), Mathf.Clamp(p.z, c.z - h.z, c.z + h.z));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        /// <summary>
        /// The capsule always stands along the world y axis and ignores rotation and scale, while
        /// Unity's CapsuleCollider has a selectable direction and follows its transform.
        /// </summary>
        internal override Vector3 ClosestPoint(Vector3 p) => Physics.Capsule(transform.position + center, radius, height, p);
    }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        internal override Vector3 ClosestPoint(Vector3 p) => Physics.Capsule(transform.position + center, radius, height, p);

        /// <summary>Moves by motion; the ground, the plane y = 0, stops it.</summary>
        public void Move(Vector3 motion)
        {
            // Only the ground plane stops the motion, so other colliders are passed through, and
            // no collision flags are returned as in Unity. For example, with center.y 1 and height
            // 2, a move ending at y = -0.3 gives bottom -0.3, which lifts the end back to y = 0.
            Vector3 start = transform.position;
            Vector3 end = start + motion;
            float bottom = end.y + center.y - height / 2f;
            isGrounded = bottom <= 0f;
            if (isGrounded) end.y -= bottom;
            transform.position = end;
            velocity = Time.deltaTime > 0f ? (end - start) / Time.deltaTime : Vector3.zero;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Every layer but Ignore Raycast (2): the default mask of Raycast and CheckSphere.</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static Vector3 Round(Vector3 center, float radius, Vector3 p)
        {
            Vector3 d = p - center;
            return d.magnitude <= radius ? p : center + d.normalized * radius;
        }

        internal static Vector3 Capsule(Vector3 center, float radius, float height, Vector3 p)
        {
            float half = Mathf.Max(height / 2f - radius, 0f);
            Vector3 axis = new Vector3(center.x, Mathf.Clamp(p.y, center.y - half, center.y + half), center.z);
            return Round(axis, radius, p);
        }

        /// <summary>The enabled colliders on active objects.</summary>
        private static List<Collider> Colliders(int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (GameObject go in Engine.objects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && !c.destroyed) found.Add(col);
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Colliders(layerMask).FindAll(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) => OverlapSphere(position, radius, layerMask).Length > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask);
        }

        /// <summary>The nearest hit along the ray; a collider the ray starts inside is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            // Rays are cut off at 10000 units and at 256 steps per collider, limits that Unity
            // does not have; a ray that grazes a surface can use up its steps before it reaches
            // the hit.
            float limit = Mathf.Min(maxDistance, 10000f);
            bool hit = false;
            foreach (Collider c in Colliders(layerMask))
            {
                if ((c.ClosestPoint(origin) - origin).magnitude < 1e-4f) continue;
                // Sphere tracing: the distance to a convex shape is a safe step along the ray.
                float t = 0f;
                for (int i = 0; i < 256 && t <= limit && (!hit || t < hitInfo.distance); i++)
                {
                    Vector3 p = origin + dir * t;
                    float d = (c.ClosestPoint(p) - p).magnitude;
                    if (d < 1e-4f)
                    {
                        hitInfo = new RaycastHit { collider = c, point = p, distance = t };
                        hit = true;
                        break;
                    }
                    t += d;
                }
            }
            return hit;
        }

        private static bool Overlap(Collider a, Collider b)
        {
            // Alternating projections between two convex shapes meet when they overlap.
            Vector3 p = b.ClosestPoint(a.transform.position);
            for (int i = 0; i < 24; i++)
            {
                Vector3 q = a.ClosestPoint(p);
                p = b.ClosestPoint(q);
                if ((p - q).magnitude < 1e-3f) return true;
            }
            return false;
        }

        /// <summary>One physics step: bodies and agents move, then pairs that begin to overlap get OnTriggerEnter.</summary>
        internal static void Step(float deltaTime)
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                Rigidbody body = go.GetComponent<Rigidbody>();
                // A body only moves by its set velocity, with no gravity, drag or collisions,
                // unlike a Unity Rigidbody.
                if (body != null && !body.isKinematic) go.transform.position += body.velocity * deltaTime;
                AI.NavMeshAgent agent = go.GetComponent<AI.NavMeshAgent>();
                if (agent != null && agent.enabled) agent.Walk(deltaTime);
            }
            List<Collider> all = Colliders(-1);
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Only OnTriggerEnter is sent, with no Stay or Exit messages, and no Rigidbody
                    // is required on either collider, whereas Unity needs one on at least one of
                    // them.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(a, b)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    foreach (Component c in a.gameObject.components.ToArray()) Engine.Send(c, "OnTriggerEnter", b);
                    foreach (Component c in b.gameObject.components.ToArray()) Engine.Send(c, "OnTriggerEnter", a);
                }
            }
            touching = now;
        }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The point on the ground plane below or above sourcePosition, when it lies within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // The area mask is ignored, and the result is always the point on y = 0.
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Mathf.Abs(sourcePosition.y) <= maxDistance;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool isStopped;
        private Vector3 destination;

        public Vector3 velocity { get; private set; }
        public bool hasPath { get; private set; }
        public bool pathPending => false;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            destination = new Vector3(target.x, transform.position.y, target.z);
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            // Every target gives a complete path, and the path holds no corners, unlike Unity.
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        /// <summary>Walks straight toward the destination, facing the way it walks, and stops within stoppingDistance.</summary>
        internal void Walk(float deltaTime)
        {
            velocity = Vector3.zero;
            if (isStopped || !hasPath) return;
            Vector3 toTarget = destination - transform.position;
            float distance = toTarget.magnitude;
            if (distance <= Mathf.Max(stoppingDistance, 0.01f))
            {
                hasPath = false;
                return;
            }
            float step = Mathf.Min(speed * deltaTime, distance);
            transform.position += toTarget / distance * step;
            transform.rotation = Quaternion.LookRotation(toTarget);
            // The agent moves at full speed at once, with no acceleration, and turns instantly
            // rather than at Unity's angular speed.
            velocity = deltaTime > 0f ? toTarget / distance * speed : Vector3.zero;
        }
    }
}
