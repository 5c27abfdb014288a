// Stand-in for the Unity engine: box and sphere colliders, trigger messages between overlapping
// colliders, ray casts against boxes, layer masks, and a perspective camera.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal Vector3 Closest(Vector3 world)
        {
            Vector3 p = transform.InverseTransformPoint(world), h = size * 0.5f;
            return transform.TransformPoint(new Vector3(
                Mathf.Clamp(p.x, center.x - h.x, center.x + h.x),
                Mathf.Clamp(p.y, center.y - h.y, center.y + h.y),
                Mathf.Clamp(p.z, center.z - h.z, center.z + h.z)));
        }

        /// <summary>World centre and the three half-axes of the box.</summary>
        internal (Vector3 c, Vector3[] axes) World()
        {
            Vector3 c = transform.TransformPoint(center), h = size * 0.5f;
            return (c, new[]
            {
                transform.TransformPoint(center + new Vector3(h.x, 0f, 0f)) - c,
                transform.TransformPoint(center + new Vector3(0f, h.y, 0f)) - c,
                transform.TransformPoint(center + new Vector3(0f, 0f, h.z)) - c,
            });
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => _touching.Clear();

        private static IEnumerable<Collider> Live => Engine.behaviours.OfType<Collider>().Where(c => c.isActiveAndEnabled);

        /// <summary>The nearest box hit along the ray, on the mask's layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
                                   QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool found = false;
            foreach (var box in Live.OfType<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (!RayBox(ray, box, out float distance, out Vector3 normal) || distance > maxDistance) continue;
                if (found && distance >= hitInfo.distance) continue;
                found = true;
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, normal = normal, distance = distance, collider = box };
            }
            return found;
        }

        // Slab test in the box's local space; the ray parameter stays the world distance.
        private static bool RayBox(Ray ray, BoxCollider box, out float distance, out Vector3 normal)
        {
            Transform t = box.transform;
            Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = box.center - box.size * 0.5f, max = box.center + box.size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = -1;
            float side = 0f;
            distance = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -Math.Sign(d[i]);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; side = s; }
                far = Math.Min(far, t2);
            }
            if (axis < 0 || near > far || near < 0f) return false;
            distance = near;
            Vector3 n = axis == 0 ? new Vector3(side, 0f, 0f) : axis == 1 ? new Vector3(0f, side, 0f) : new Vector3(0f, 0f, side);
            normal = (t.rotation * n).normalized;
            return true;
        }

        /// <summary>Sends OnTriggerEnter / Stay / Exit for overlapping pairs where one is a trigger.</summary>
        internal static void Simulate()
        {
            var colliders = Live.ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a, b)) now.Add((a, b));
                }
            foreach (var pair in now)
                Notify(pair, _touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in _touching.Where(p => !now.Contains(p) && p.Item1.isActiveAndEnabled && p.Item2.isActiveAndEnabled).ToArray())
                Notify(pair, "OnTriggerExit");
            _touching = now;
        }

        private static void Notify((Collider a, Collider b) pair, string message)
        {
            foreach (var m in pair.a.gameObject.components.OfType<MonoBehaviour>().ToArray()) Engine.Send(m, message, pair.b);
            foreach (var m in pair.b.gameObject.components.OfType<MonoBehaviour>().ToArray()) Engine.Send(m, message, pair.a);
        }

        private static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa && b is SphereCollider sb)
                return Vector3.Distance(sa.WorldCenter, sb.WorldCenter) <= sa.WorldRadius + sb.WorldRadius;
            if (a is SphereCollider s && b is BoxCollider box) return SphereBox(s, box);
            if (a is BoxCollider box2 && b is SphereCollider s2) return SphereBox(s2, box2);
            return a is BoxCollider ba && b is BoxCollider bb && BoxBox(ba, bb);
        }

        private static bool SphereBox(SphereCollider s, BoxCollider box) =>
            Vector3.Distance(box.Closest(s.WorldCenter), s.WorldCenter) <= s.WorldRadius;

        // Separating-axis test over the two boxes' face axes and their cross products.
        private static bool BoxBox(BoxCollider a, BoxCollider b)
        {
            var (ca, ea) = a.World();
            var (cb, eb) = b.World();
            var axes = ea.Concat(eb).ToList();
            foreach (var u in ea) foreach (var v in eb) axes.Add(Vector3.Cross(u, v));
            foreach (var axis in axes)
            {
                if (axis.sqrMagnitude < 1e-12f) continue;
                Vector3 n = axis.normalized;
                float ra = ea.Sum(e => Math.Abs(Vector3.Dot(e, n))), rb = eb.Sum(e => Math.Abs(Vector3.Dot(e, n)));
                if (Math.Abs(Vector3.Dot(cb - ca, n)) > ra + rb) return false;
            }
            return true;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main =>
            Engine.behaviours.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        private float HalfHeight => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        private float Aspect => Screen.width / (float)Screen.height;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (2f * pos.x / Screen.width - 1f) * HalfHeight * Aspect;
            float y = (2f * pos.y / Screen.height - 1f) * HalfHeight;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        /// <summary>Screen pixels of a world point; z is its depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            return new Vector3(
                (v.x / (v.z * HalfHeight * Aspect) + 1f) * 0.5f * Screen.width,
                (v.y / (v.z * HalfHeight) + 1f) * 0.5f * Screen.height,
                v.z);
        }
    }
}
