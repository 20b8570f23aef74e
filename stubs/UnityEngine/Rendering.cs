// Stand-in of the Unity engine: plain rendering. Nothing is drawn; materials, meshes, cameras,
// shader globals and particles keep the values the scripts give them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        Material own;

        /// <summary>
        /// Hands this renderer its own copy of the material, once.
        /// </summary>
        public Material material
        {
            get => own ??= new Material { name = sharedMaterial?.name + " (Instance)" };
            set => own = value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int vertexCount => vertices.Length;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Camera : Behaviour
    {
        public Matrix4x4 projectionMatrix = Matrix4x4.identity;
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        /// <summary>
        /// World to camera space, where the camera looks down negative z.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Quaternion r = Quaternion.Inverse(transform.rotation);
                Matrix4x4 view = new Matrix4x4(), flip = new Matrix4x4();
                view.SetTRS(r * -transform.position, r, Vector3.one);
                flip.SetTRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
                return flip * view;
            }
        }
    }

    public static class Shader
    {
        static Dictionary<string, Matrix4x4> globals = new Dictionary<string, Matrix4x4>();
        public static void SetGlobalMatrix(string name, Matrix4x4 m) => globals[name] = m;
        public static Matrix4x4 GetGlobalMatrix(string name) => globals[name];
    }

    public class ParticleSystem : Component
    {
        public float emissionRate;
        public bool isPlaying;
        // What the engine would simulate: a run sets it.
        public int particleCount;
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// Plain: straight lines between the keys, flat past the ends.
    /// </summary>
    public class AnimationCurve
    {
        Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public float Evaluate(float time)
        {
            int i = 1;
            while (i < keys.Length - 1 && keys[i].time < time)
            {
                i++;
            }
            Keyframe a = keys[i - 1], b = keys[i];
            return a.value + (b.value - a.value) * Mathf.Clamp01((time - a.time) / (b.time - a.time));
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// The objects' meshes become one mesh that they all share.
        /// </summary>
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
            var filters = new List<MeshFilter>();
            var combined = new Mesh();
            int count = 0;
            foreach (GameObject g in gos)
            {
                MeshFilter f = g.GetComponent<MeshFilter>();
                if (f && f.sharedMesh)
                {
                    filters.Add(f);
                    count += f.sharedMesh.vertexCount;
                }
            }
            combined.vertices = new Vector3[count];
            filters.ForEach(f => f.sharedMesh = combined);
        }
    }
}
