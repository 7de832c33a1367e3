// Stand-in for the Unity engine: plain physics (velocity moves, box/sphere colliders, raycasts, contact messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each fixed step moves bodies by their velocity. Rays are tested against box and sphere
    /// colliders, and colliders against one another by their world axis-aligned bounds. Enter, stay
    /// and exit messages come from the set of touching pairs kept between steps.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        /// <summary>
        /// Step applies no gravity, so this flag has no effect and defaults to false; in Unity it
        /// defaults to true and pulls the body down.
        /// </summary>
        public bool useGravity;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0, 0, value); } }
        // Unit mass: the force changes the velocity over one fixed step.
        public void AddForce(Vector2 force) { velocity += force * Time.fixedDeltaTime; }
    }

    /// <summary>
    /// Only holds its fields, which Step never reads, so the two bodies are not held together as
    /// Unity's joint would hold them.
    /// </summary>
    public class HingeJoint2D : Component
    {
        public Vector2 anchor;
        public Rigidbody2D connectedBody;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; }
                return null;
            }
        }
        // World axis-aligned bounds.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        internal virtual float RayHit(Vector3 origin, Vector3 dir) { return -1; }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 h = Abs(Vector3.Scale(size / 2, transform.lossyScale));
                Quaternion r = transform.rotation;
                Vector3 e = Abs(r * new Vector3(h.x, 0, 0)) + Abs(r * new Vector3(0, h.y, 0)) + Abs(r * new Vector3(0, 0, h.z));
                return new Bounds(transform.TransformPoint(center), e * 2);
            }
        }

        // Distance along dir (normalized) where the ray enters the box, -1 if it misses or starts inside.
        internal override float RayHit(Vector3 origin, Vector3 dir)
        {
            Vector3 o = transform.InverseTransformPoint(origin), e = transform.InverseTransformPoint(origin + dir) - o;
            Vector3 min = center - size / 2, max = center + size / 2;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, ei = i == 0 ? e.x : i == 1 ? e.y : e.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(ei) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return -1;
                    continue;
                }
                float t1 = (lo - oi) / ei, t2 = (hi - oi) / ei;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            return tMin <= tMax && tMin >= 0 ? tMin : -1;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        float WorldRadius { get { Vector3 s = Abs(transform.lossyScale); return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2); } }

        internal override float RayHit(Vector3 origin, Vector3 dir)
        {
            Vector3 c = transform.TransformPoint(center), m = origin - c;
            float r = WorldRadius, b = Vector3.Dot(m, dir), q = Vector3.Dot(m, m) - r * r;
            if (q < 0) return -1;
            float disc = b * b - q;
            if (disc < 0 || b > 0) return -1;
            return -b - (float)Math.Sqrt(disc);
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public Transform transform { get { return collider.transform; } }
    }

    public static class LayerMask
    {
        static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "TriggerOnly" };
        public static int NameToLayer(string layerName) { return Array.IndexOf(_names, layerName); }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();

        // Colliders on active objects, enabled, on a layer in the mask, entered by the segment, nearest first.
        // As in the engine, a collider the ray starts inside is not hit.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector3 dir = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t = c.RayHit(origin, dir);
                if (t >= 0 && t <= distance) hits.Add(new RaycastHit { collider = c, distance = t, point = origin + dir * t });
            }
            // Unity returns these hits in no set order; here they are sorted by distance.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, distance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(origin, direction, distance, layerMask).Length > 0;
        }

        static List<Collider> Colliders()
        {
            return Engine._all.OfType<Collider>().Where(c => !c._destroyed && c.enabled && c.gameObject.activeInHierarchy).ToList();
        }

        // One fixed step: bodies move by their velocity, then contact messages for overlapping pairs.
        internal static void Step(float dt)
        {
            // Velocity is applied as it stands, with no gravity, drag or collision response, so
            // touching bodies pass through each other. Unity's solver pulls gravity-using bodies
            // down and pushes colliding non-trigger bodies apart.
            foreach (Component c in Engine._all.ToArray())
            {
                if (c._destroyed || !c.gameObject.activeInHierarchy) continue;
                Rigidbody r = c as Rigidbody;
                if (r != null && !r.isKinematic) r.transform.position += r.velocity * dt;
                Rigidbody2D r2 = c as Rigidbody2D;
                if (r2 != null && !r2.isKinematic) r2.position += r2.velocity * dt;
            }

            List<Collider> all = Colliders();
            Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            Bounds[] bounds = all.Select(c => c.bounds).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    if (j == i || bodies[j] != null && j < i || ReferenceEquals(bodies[i], bodies[j])) continue;
                    Collider a = all[Math.Min(i, j)], b = all[Math.Max(i, j)];
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Contacts need a moving body; triggers any body.
                    if (!trigger && bodies[i].isKinematic && (bodies[j] == null || bodies[j].isKinematic)) continue;
                    if (Overlap(bounds[i], bounds[j])) now.Add((a, b));
                }
            }
            foreach ((Collider, Collider) p in now)
                Notify(p.Item1, p.Item2, _contacts.Contains(p) ? "Stay" : "Enter");
            HashSet<Collider> live = new HashSet<Collider>(all);
            foreach ((Collider, Collider) p in _contacts)
                if (!now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2) && Object.Alive(p.Item1) && Object.Alive(p.Item2))
                    Notify(p.Item1, p.Item2, "Exit");
            _contacts = now;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;
        }

        static void Notify(Collider a, Collider b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            Send(a, b, trigger, phase);
            Send(b, a, trigger, phase);
        }

        // To the collider's object, and to its body's object when that is another one.
        static void Send(Collider self, Collider other, bool trigger, string phase)
        {
            if (!Object.Alive(self) || !Object.Alive(other)) return;
            string name = (trigger ? "OnTrigger" : "OnCollision") + phase;
            object arg = trigger ? (object)other : new Collision { collider = other, rigidbody = other.attachedRigidbody };
            Rigidbody body = self.attachedRigidbody;
            Engine.Send(self.gameObject, name, arg, true, SendMessageOptions.DontRequireReceiver);
            if (body != null && !ReferenceEquals(body.gameObject, self.gameObject))
                Engine.Send(body.gameObject, name, arg, true, SendMessageOptions.DontRequireReceiver);
        }
    }
}
