// Stand-in for the Unity engine: 2D colliders and the ray queries on them (no simulation, no trigger messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;
        [SerializeField] bool m_IsTrigger;

        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(m_Offset), Vector3.zero); } }

        // Whether a world point, taken in the collider's plane, lies inside the shape.
        internal virtual bool containsPoint(Vector2 point) { return false; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        // The box placed by the transform (position, rotation about z, scale).
        public override Bounds bounds
        {
            get
            {
                Vector2 h = m_Size * 0.5f;
                Bounds b = new Bounds(transform.TransformPoint(offset - h), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(offset + new Vector2(h.x, -h.y)));
                b.Encapsulate(transform.TransformPoint(offset + new Vector2(-h.x, h.y)));
                b.Encapsulate(transform.TransformPoint(offset + h));
                Vector3 c = b.center;
                b.center = new Vector3(c.x, c.y, transform.position.z);
                return b;
            }
        }

        internal override bool containsPoint(Vector2 point)
        {
            Vector3 scale = transform.lossyScale;
            if (scale.x == 0 || scale.y == 0) return false;
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Math.Abs(local.x - offset.x) <= Math.Abs(m_Size.x) * 0.5f && Math.Abs(local.y - offset.y) <= Math.Abs(m_Size.y) * 0.5f;
        }
    }

    public struct RaycastHit2D
    {
        Vector2 m_Point;
        float m_Distance;
        Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Distance = distance;
        }

        public Collider2D collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers = true;

        // Every live, active and enabled collider on the given layers.
        static IEnumerable<Collider2D> colliders(int layerMask)
        {
            foreach (GameObject go in Engine.liveObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    Collider2D col = c as Collider2D;
                    if (col != null && !col.m_destroyed && col.enabled && (queriesHitTriggers || !col.isTrigger)) yield return col;
                }
            }
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray)
        {
            return GetRayIntersectionAll(ray, Mathf.Infinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance)
        {
            return GetRayIntersectionAll(ray, distance, DefaultRaycastLayers);
        }

        // Each collider is met where the ray crosses the plane z = the collider's z; nearest first.
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector3 o = ray.origin, d = ray.direction;
            foreach (Collider2D col in colliders(layerMask))
            {
                float z = col.transform.position.z, t;
                if (d.z != 0) t = (z - o.z) / d.z;
                else if (o.z == z) t = 0;
                else continue;
                if (t < 0 || t > distance) continue;
                Vector3 p = ray.GetPoint(t);
                if (!col.containsPoint(p)) continue;
                hits.Add(new RaycastHit2D(col, p, t));
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
