// Stand-in of the Unity engine: plain physics. Every static collider is the plane through its
// transform with normal up; bodies move by their forces and gravity, and rest on their wheels.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>
        /// Hits the nearest enabled static collider on the layers, skipping triggers and wheels.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            foreach (GameObject g in GameObject.all)
            {
                Collider c = g.GetComponent<Collider>();
                if (c && c.enabled && !c.isTrigger && !(c is WheelCollider) && !g.GetComponent<Rigidbody>() && (layerMask & 1 << g.layer) != 0 && g.activeInHierarchy)
                {
                    Vector3 n = g.transform.up;
                    float d = Vector3.Dot(g.transform.position - ray.origin, n) / Vector3.Dot(ray.direction, n);
                    if (d >= 0 && d <= maxDistance)
                    {
                        maxDistance = d;
                        hit = new RaycastHit { point = ray.origin + ray.direction * d, normal = n, collider = c };
                    }
                }
            }
            return hit.collider;
        }
    }

    public struct WheelFrictionCurve
    {
        public float stiffness;
    }

    public struct WheelHit
    {
        public Vector3 point;
        public Collider collider;
        public float sidewaysSlip, forwardSlip;
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f, suspensionDistance = 0.3f;
        public float steerAngle, brakeTorque;
        public WheelFrictionCurve sidewaysFriction, forwardFriction;
        // What the engine would compute and no ray gives: a run sets them.
        public float rpm, sidewaysSlip, forwardSlip;

        /// <summary>
        /// The wheel touches the ground within radius plus suspensionDistance below its centre.
        /// </summary>
        public bool GetGroundHit(out WheelHit hit)
        {
            bool grounded = Physics.Raycast(new Ray(transform.position, -transform.up), out RaycastHit h, radius + suspensionDistance, ~0);
            hit = new WheelHit { point = h.point, collider = h.collider, sidewaysSlip = sidewaysSlip, forwardSlip = forwardSlip };
            return grounded;
        }
    }

    public enum ForceMode { Force, Impulse }

    public class Rigidbody : Component
    {
        public Vector3 velocity, centerOfMass;
        public float mass = 1;
        public bool isKinematic;
        Vector3 force;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse)
            {
                velocity += f / mass;
            }
            else
            {
                force += f;
            }
        }

        /// <summary>
        /// Plain: a force at a point moves the body and does not turn it.
        /// </summary>
        public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(f, mode);

        /// <summary>
        /// Grounded wheels hold the body up, roll it along its forward without sliding sideways,
        /// brake it and turn it by their steer angle over the wheelbase.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic)
            {
                return;
            }
            Transform t = transform;
            velocity += (force / mass + new Vector3(0, -9.81f, 0)) * dt;
            force = Vector3.zero;
            float sink = 0, steer = 0, brake = 0, front = -1e9f, back = 1e9f;
            var wheels = new List<WheelCollider>();
            Wheels(t, wheels);
            foreach (WheelCollider w in wheels)
            {
                if (w.GetGroundHit(out WheelHit h))
                {
                    sink = Mathf.Max(sink, w.radius - Vector3.Dot(w.transform.position - h.point, t.up));
                    steer = Mathf.Abs(w.steerAngle) > Mathf.Abs(steer) ? w.steerAngle : steer;
                    brake += w.brakeTorque / w.radius;
                    float z = t.InverseTransformPoint(w.transform.position).z;
                    front = Mathf.Max(front, z);
                    back = Mathf.Min(back, z);
                }
            }
            if (front >= back)
            {
                float speed = Mathf.MoveTowards(Vector3.Dot(velocity, t.forward), 0, brake / mass * dt);
                float rise = Vector3.Dot(velocity, t.up);
                velocity = t.forward * speed + t.up * (sink > 0 ? Mathf.Max(rise, 0) : rise);
                t.Rotate(0, speed * steer / Mathf.Max(front - back, 1) * dt, 0);
            }
            t.position = t.position + velocity * dt + t.up * sink;
        }

        static void Wheels(Transform t, List<WheelCollider> wheels)
        {
            if (t.GetComponent<WheelCollider>() is WheelCollider w)
            {
                wheels.Add(w);
            }
            foreach (Transform c in t)
            {
                Wheels(c, wheels);
            }
        }
    }
}
