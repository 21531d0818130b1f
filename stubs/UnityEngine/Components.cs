// Stand-in for Unity's built-in components and assets (not Unity itself): meshes, renderers, cameras,
// lights and plain holders for physics, audio and gizmos; nothing renders, simulates or sounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];
        readonly List<string> shapes = new List<string>();

        static T[] Copy<T>(T[] a) => (T[])(a ?? new T[0]).Clone();

        public Vector3[] vertices { get => Copy(verts); set => verts = Copy(value); }
        public Vector3[] normals { get => Copy(norms); set => norms = Copy(value); }
        public Vector2[] uv { get => Copy(uvs); set => uvs = Copy(value); }
        public int[] triangles { get => Copy(tris); set => tris = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(weights); set => weights = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(poses); set => poses = Copy(value); }

        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        /// <summary>
        /// The channel is ignored, so every channel writes uv, whereas Unity writes to the channel
        /// given.
        /// </summary>
        public void SetUVs(int channel, Vector2[] inUvs) => uv = inUvs;
        /// <summary>
        /// The submesh is ignored, whereas Unity sets that submesh's triangles.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = inTriangles;
        /// <summary>
        /// Does nothing in this stub, whereas Unity sends the mesh to the GPU and can make it
        /// unreadable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        /// <summary>Bounds always follow the vertices here.</summary>
        public void RecalculateBounds() { }

        public Bounds bounds => verts.Length == 0 ? new Bounds() : Bounds.Enclosing(verts);

        public int blendShapeCount => shapes.Count;
        public string GetBlendShapeName(int shapeIndex) => shapes[shapeIndex];

        /// <summary>
        /// Only the shape's name is kept. The deltas and frame weight are dropped, though Unity
        /// stores them with the shape.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!shapes.Contains(shapeName))
            {
                shapes.Add(shapeName);
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material() { }

        public Material(Material source)
        {
            name = source?.name;
            foreach (var kv in source?.floats ?? floats)
            {
                floats[kv.Key] = kv.Value;
            }
        }

        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out var f) ? f : 0;
        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
    }

    public class Renderer : Behaviour
    {
        Material shared, instance;
        public int rendererPriority;

        public Material sharedMaterial
        {
            get => instance ?? shared;
            set { shared = value; instance = null; }
        }

        /// <summary>This renderer's own copy, made on first use.</summary>
        public Material material => instance ??= new Material(shared);

        /// <summary>The world box of the mesh under this renderer's transform.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = this is SkinnedMeshRenderer s ? s.sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
                var local = mesh ? mesh.bounds : new Bounds();
                var m = transform.localToWorldMatrix;
                var corners = Enumerable.Range(0, 8).Select(i => m.MultiplyPoint3x4(new Vector3(
                    (i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z))).ToArray();
                return Bounds.Enclosing(corners);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;

        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0;
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        /// <summary>The camera rendering now: none, since nothing renders.</summary>
        public static Camera current => null;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1;
    }

    public static class RenderSettings
    {
        public static Color ambientLight;
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        /// <summary>What it was asked to play, in order.</summary>
        public List<(AudioClip clip, float volumeScale)> played = new List<(AudioClip, float)>();

        /// <summary>
        /// Always false in this stub, whatever was played, whereas Unity reports whether the source
        /// is playing.
        /// </summary>
        public bool isPlaying => false;
        public void PlayOneShot(AudioClip clip, float volumeScale) => played.Add((clip, volumeScale));
    }

    public class PhysicMaterial : Object
    {
    }

    public class CapsuleCollider : Component
    {
        public int direction;
        public float height, radius;
        public Vector3 center;
        public PhysicMaterial material;
    }

    public class Rigidbody : Component
    {
        public float drag, angularDrag = 0.05f, mass = 1;
        public bool isKinematic;
    }

    public struct SoftJointLimit
    {
        public float limit, bounciness, contactDistance;
    }

    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 connectedAnchor, axis;
        public bool enableProjection, enablePreprocessing;
        public SoftJointLimit lowTwistLimit, highTwistLimit, swing1Limit, swing2Limit;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
