// Stand-in for Unity's 2D physics, kept plain: bodies move by their velocity and gravity at each
// physics step, honouring freezes; there is no collision detection or response. Raycasts and box
// casts test the enabled BoxCollider2D boxes of active objects. Contacts come from the host
// (StandIn.Host.Touch).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Static }
    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezeAll = 7 }
    public enum ForceMode2D { Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public RigidbodyConstraints2D constraints;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        // The scripts only push with impulses, on bodies of mass 1.
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force;

        internal void Simulate(float dt)
        {
            if (bodyType == RigidbodyType2D.Static) return;
            velocity += Physics2D.gravity * gravityScale * dt;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity.x = 0;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) velocity.y = 0;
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
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public bool usedByEffector;
        public Vector2 offset;
        /// <summary>
        /// Colliders other than BoxCollider2D get point bounds of zero size here, since no shape is
        /// modelled; in Unity their bounds cover their shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }
    public class CircleCollider2D : Collider2D { }
    public class CapsuleCollider2D : Collider2D { public Vector2 size; }
    public class PolygonCollider2D : Collider2D { }
    public class Joint2D : Behaviour { }
    public class HingeJoint2D : Joint2D { }
    public class PlatformEffector2D : Behaviour { }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        // The other body's velocity less this one's, as they meet.
        public Vector2 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        public const int DefaultRaycastLayers = -5;

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D rb in Engine.FindAll<Rigidbody2D>().ToList())
                if (!rb.destroyed) rb.Simulate(dt);
        }

        static IEnumerable<BoxCollider2D> Boxes(int layerMask) =>
            Engine.FindAll<BoxCollider2D>().Where(b => b.enabled && (layerMask & 1 << b.gameObject.layer) != 0);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, Mathf.Infinity, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            BoxCast(origin, Vector2.zero, 0f, direction, distance, layerMask);

        // Sweeps an axis-aligned box (a point when size is zero) along direction; the nearest box met wins.
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            // The angle argument is ignored, so the box always sweeps axis-aligned; Unity's
            // BoxCast rotates the box by angle degrees.
            Vector2 d = direction.normalized;
            var best = new RaycastHit2D { distance = float.MaxValue };
            foreach (BoxCollider2D box in Boxes(layerMask))
            {
                Bounds b = box.bounds;
                Vector2 min = (Vector2)b.min - size / 2f, max = (Vector2)b.max + size / 2f;
                float tMin = 0f, tMax = float.IsInfinity(distance) ? float.MaxValue : distance;
                if (!Slab(origin.x, d.x, min.x, max.x, ref tMin, ref tMax) || !Slab(origin.y, d.y, min.y, max.y, ref tMin, ref tMax)) continue;
                if (tMin < best.distance)
                    best = new RaycastHit2D { collider = box, distance = tMin };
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
    }
}
