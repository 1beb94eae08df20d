// Stand-in for Unity's 2D physics, kept plain: bodies move by their velocity and gravity at each
// physics step, honouring freezes; there is no collision detection or response. Raycasts and box
// casts test the enabled BoxCollider2D boxes of active objects. Contacts come from the host
// (StandIn.Host.Touch).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }
    public enum ForceMode2D { Force, Impulse }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public float drag, angularDrag;
        public RigidbodyConstraints2D constraints;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool simulated = true;
        public bool freezeRotation;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }
        public void MovePosition(Vector2 p) => position = p;
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode) =>
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        public void Sleep() { }
        public void WakeUp() { }

        internal void Simulate(float dt)
        {
            if (!simulated || bodyType == RigidbodyType2D.Static) return;
            if (bodyType == RigidbodyType2D.Dynamic) velocity += Physics2D.gravity * gravityScale * dt;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity.x = 0;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) velocity.y = 0;
            if ((constraints & RigidbodyConstraints2D.FreezeRotation) == 0 && angularVelocity != 0)
                transform.Rotate(0, 0, angularVelocity * dt);
            transform.position += (Vector3)(velocity * dt);
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size / 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public bool usedByEffector;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);
        public bool OverlapPoint(Vector2 point) => bounds.Contains(point);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public float edgeRadius;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(size.x * s.x) + 2 * edgeRadius, Math.Abs(size.y * s.y) + 2 * edgeRadius, 0));
            }
        }
    }
    public class CircleCollider2D : Collider2D { public float radius = 0.5f; }
    public enum CapsuleDirection2D { Vertical, Horizontal }
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public CapsuleDirection2D direction;
    }
    public class PolygonCollider2D : Collider2D { public Vector2[] points = new Vector2[0]; }
    public class EdgeCollider2D : Collider2D { public Vector2[] points = new Vector2[0]; }
    public class CompositeCollider2D : Collider2D { }
    public class TilemapCollider2D : Collider2D { }
    public class Joint2D : Behaviour { }
    public class HingeJoint2D : Joint2D { }
    public class PlatformEffector2D : Behaviour { }

    public struct ContactPoint2D
    {
        public Vector2 point, normal;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Rigidbody2D rigidbody => gameObject.GetComponent<Rigidbody2D>();
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
        public int contactCount => contacts.Length;
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        public const int DefaultRaycastLayers = -5;

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D rb in Engine.FindAll<Rigidbody2D>(false).ToList())
                if (!rb.destroyed) rb.Simulate(dt);
        }

        static IEnumerable<BoxCollider2D> Boxes(int layerMask) =>
            Engine.FindAll<BoxCollider2D>(false).Where(b => b.enabled && (layerMask & 1 << b.gameObject.layer) != 0);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, Mathf.Infinity, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            BoxCast(origin, Vector2.zero, 0f, direction, distance, layerMask);

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction) => BoxCast(origin, size, angle, direction, Mathf.Infinity, DefaultRaycastLayers);
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance) => BoxCast(origin, size, angle, direction, distance, DefaultRaycastLayers);

        // Sweeps an axis-aligned box (a point when size is zero) along direction; the nearest box met wins.
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            var best = new RaycastHit2D { distance = float.MaxValue };
            foreach (BoxCollider2D box in Boxes(layerMask))
            {
                Bounds b = box.bounds;
                Vector2 min = (Vector2)b.min - size / 2f, max = (Vector2)b.max + size / 2f;
                float tMin = 0f, tMax = float.IsInfinity(distance) ? float.MaxValue : distance;
                if (!Slab(origin.x, d.x, min.x, max.x, ref tMin, ref tMax) || !Slab(origin.y, d.y, min.y, max.y, ref tMin, ref tMax)) continue;
                if (tMin < best.distance)
                    best = new RaycastHit2D { collider = box, distance = tMin, point = origin + d * tMin, normal = -d };
            }
            return best.collider == null ? default : best;
        }

        static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Boxes(layerMask).FirstOrDefault(b => b.bounds.Contains(point));
    }
}
