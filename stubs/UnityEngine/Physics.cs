// Stand-in for the Unity engine's physics: box colliders at their transform, rigidbodies moved by
// velocity, gravity and forces each fixed step, enter/stay/exit trigger and collision messages on
// both objects, ray and sphere queries and IgnoreCollision. The one collision response: a
// non-kinematic rigidbody's solid collider is moved out of a solid collider with no rigidbody along
// the axis of least overlap and loses its velocity along that axis (no friction, no bounce).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Unlike Unity, these bounds ignore the transform's rotation. The box keeps its local size
        /// times the absolute lossy scale and stays axis-aligned in world space, while Unity's
        /// bounds enclose the rotated box.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 abs = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
                return new Bounds(transform.position + Vector3.Scale(center, s), Vector3.Scale(size, abs));
            }
        }
        internal bool Live { get { return this && enabled && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider : Collider { }
    public class CharacterController : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        [NonSerialized] Vector3 m_Force, m_Torque;

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Force += force / mass; break;
                case ForceMode.Acceleration: m_Force += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force) { AddForce(transform.rotation * force); }
        /// <summary>
        /// Unlike Unity, which turns torque into angular acceleration through the rigidbody's
        /// inertia tensor, this stub only divides the torque by mass.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque) { m_Torque += transform.rotation * torque / mass; }

        internal void Step(float dt)
        {
            if (isKinematic) { m_Force = m_Torque = Vector3.zero; return; }
            if (useGravity) velocity += Physics.gravity * dt;
            velocity += m_Force * dt;
            angularVelocity += m_Torque * dt;
            m_Force = m_Torque = Vector3.zero;
            transform.position += velocity * dt;
            float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity) * transform.rotation;
        }
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<Tuple<Collider, Collider>> s_Ignored = new HashSet<Tuple<Collider, Collider>>();
        static HashSet<Tuple<Collider, Collider>> s_Touching = new HashSet<Tuple<Collider, Collider>>();

        internal static void Reset() { s_Ignored.Clear(); s_Touching.Clear(); }

        public static void IgnoreCollision(Collider a, Collider b)
        {
            s_Ignored.Add(Tuple.Create(a, b));
            s_Ignored.Add(Tuple.Create(b, a));
        }

        static List<Collider> Colliders()
        {
            List<Collider> r = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>()) if (c.Live) r.Add(c);
            return r;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 d = a.center - b.center, e = a.extents + b.extents;
            return Mathf.Abs(d.x) <= e.x && Mathf.Abs(d.y) <= e.y && Mathf.Abs(d.z) <= e.z;
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) rb.Step(dt);
            List<Collider> cs = Colliders();
            foreach (Collider c in cs) if (!c.isTrigger && c.gameObject.GetComponent<Rigidbody>() is Rigidbody rb && !rb.isKinematic) PushOut(c, rb, cs);
            HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
            List<Tuple<Collider, Collider, string>> messages = new List<Tuple<Collider, Collider, string>>();
            for (int i = 0; i < cs.Count; i++)
                for (int j = i + 1; j < cs.Count; j++)
                {
                    Tuple<Collider, Collider> pair = Tuple.Create(cs[i], cs[j]);
                    // No rigidbody is needed on either collider, so two static colliders that
                    // overlap still get Enter, Stay and Exit messages here. Unity sends trigger
                    // and collision messages only when at least one of the pair has a Rigidbody.
                    if (cs[i].gameObject == cs[j].gameObject || s_Ignored.Contains(pair) || !Overlap(cs[i].bounds, cs[j].bounds)) continue;
                    now.Add(pair);
                    messages.Add(Tuple.Create(cs[i], cs[j], s_Touching.Contains(pair) ? "Stay" : "Enter"));
                }
            foreach (Tuple<Collider, Collider> old in s_Touching)
                if (!now.Contains(old) && old.Item1.Live && old.Item2.Live) messages.Add(Tuple.Create(old.Item1, old.Item2, "Exit"));
            s_Touching = now;
            foreach (Tuple<Collider, Collider, string> m in messages)
            {
                bool trigger = m.Item1.isTrigger || m.Item2.isTrigger;
                Send(m.Item1, m.Item2, trigger, m.Item3);
                Send(m.Item2, m.Item1, trigger, m.Item3);
            }
        }

        static void PushOut(Collider c, Rigidbody rb, List<Collider> cs)
        {
            foreach (Collider o in cs)
            {
                if (o.isTrigger || o.gameObject.GetComponent<Rigidbody>() != null || s_Ignored.Contains(Tuple.Create(c, o))) continue;
                Bounds a = c.bounds, b = o.bounds;
                if (!Overlap(a, b)) continue;
                Vector3 d = a.center - b.center, e = a.extents + b.extents;
                float[] depth = { e.x - Mathf.Abs(d.x), e.y - Mathf.Abs(d.y), e.z - Mathf.Abs(d.z) };
                float[] side = { d.x < 0 ? -1 : 1, d.y < 0 ? -1 : 1, d.z < 0 ? -1 : 1 }, v = { rb.velocity.x, rb.velocity.y, rb.velocity.z };
                int axis = depth[0] <= depth[1] && depth[0] <= depth[2] ? 0 : depth[1] <= depth[2] ? 1 : 2;
                float[] push = new float[3];
                push[axis] = side[axis] * depth[axis];
                v[axis] = 0;
                rb.transform.position += new Vector3(push[0], push[1], push[2]);
                rb.velocity = new Vector3(v[0], v[1], v[2]);
            }
        }

        static void Send(Collider to, Collider other, bool trigger, string phase)
        {
            if (!to || !other) return;
            if (trigger) to.gameObject.SendMessage("OnTrigger" + phase, other, SendMessageOptions.DontRequireReceiver);
            else to.gameObject.SendMessage("OnCollision" + phase, new Collision { collider = other }, SendMessageOptions.DontRequireReceiver);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(new Ray(origin, direction), out hitInfo, Mathf.Infinity); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity); }

        /// <summary>The nearest collider the ray enters within maxDistance; a ray starting inside a box misses it.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            bool hit = false;
            foreach (Collider c in Colliders())
            {
                Bounds b = c.bounds;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
                float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
                bool miss = false;
                for (int a = 0; a < 3 && !miss; a++)
                {
                    if (Math.Abs(d[a]) < 1e-8f) { if (o[a] < lo[a] || o[a] > hi[a]) miss = true; continue; }
                    float t1 = (lo[a] - o[a]) / d[a], t2 = (hi[a] - o[a]) / d[a];
                    tmin = Math.Max(tmin, Math.Min(t1, t2));
                    tmax = Math.Min(tmax, Math.Max(t1, t2));
                }
                if (miss || tmin > tmax || tmin <= 0 || tmin > best) continue;
                best = tmin;
                hit = true;
                hitInfo.collider = c;
                hitInfo.distance = tmin;
                hitInfo.point = ray.GetPoint(tmin);
            }
            return hit;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> r = new List<Collider>();
            foreach (Collider c in Colliders())
            {
                Bounds b = c.bounds;
                Vector3 min = b.min, max = b.max;
                Vector3 q = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                if ((q - position).sqrMagnitude <= radius * radius) r.Add(c);
            }
            return r.ToArray();
        }
    }
}
