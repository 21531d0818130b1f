// Stand-in for UniVRM that hands glTF parsing to SharpGLTF.Core.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using SharpGLTF.Schema2;
using V3 = UnityEngine.Vector3;

namespace UniGLTF
{
    public class GltfData
    {
        public readonly ModelRoot Model; public readonly string Name;
        public GltfData(ModelRoot model, string name = "glTF") { Model = model; Name = name; }
    }

    public class AutoGltfFileParser
    {
        readonly string _path;
        public AutoGltfFileParser(string path) { _path = path; }
        // Skip validation: VRM files list extensions SharpGLTF does not know.
        public GltfData Parse() => new GltfData(ModelRoot.Load(_path, new ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.Skip }), Path.GetFileNameWithoutExtension(_path));
    }

    public class ImporterContext : IDisposable
    {
        protected readonly GltfData Data;
        public ImporterContext(GltfData data) { Data = data; }
        public void Dispose() { }

        public RuntimeGltfInstance Load()
        {
            var root = new GameObject(Data.Name ?? "glTF");
            var scene = Data.Model.DefaultScene;
            if (scene != null) foreach (var n in scene.VisualChildren) Add(n, root.transform);
            return root.AddComponent<RuntimeGltfInstance>();
        }

        static void Add(Node node, Transform parent)
        {
            var go = new GameObject(node.Name ?? "node" + node.LogicalIndex);
            var t = go.transform; t.parent = parent;
            // Local TRS kept as in the file (right-handed, no X flip unlike real UniVRM).
            var x = node.LocalTransform.GetDecomposed();
            t.localPosition = new V3(x.Translation.X, x.Translation.Y, x.Translation.Z);
            t.localRotation = new UnityEngine.Quaternion(x.Rotation.X, x.Rotation.Y, x.Rotation.Z, x.Rotation.W);
            t.localScale = new V3(x.Scale.X, x.Scale.Y, x.Scale.Z);
            if (node.Mesh != null)
            {
                var mesh = new UnityEngine.Mesh { name = node.Mesh.Name };
                var pos = node.Mesh.Primitives.FirstOrDefault()?.GetVertexAccessor("POSITION");
                if (pos != null) mesh.vertices = pos.AsVector3Array().Select(v => new V3(v.X, v.Y, v.Z)).ToArray();
                var r = go.AddComponent<SkinnedMeshRenderer>();
                r.sharedMesh = mesh; r.enabled = false;
            }
            foreach (var c in node.VisualChildren) Add(c, t);
        }
    }

    public class RuntimeGltfInstance : MonoBehaviour
    {
        IEnumerable<SkinnedMeshRenderer> Renderers => gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        public void ShowMeshes() { foreach (var r in Renderers) r.enabled = true; }
        public void EnableUpdateWhenOffscreen() { foreach (var r in Renderers) r.updateWhenOffscreen = true; }
    }
}

namespace VRM
{
    public class NotVrm0Exception : Exception { public NotVrm0Exception() : base("not a VRM 0.x model") { } }

    public class VRMImporterContext : UniGLTF.ImporterContext
    {
        public VRMImporterContext(UniGLTF.GltfData data) : base(data)
        {
            if (!data.Model.ExtensionsUsed.Contains("VRM")) throw new NotVrm0Exception();
        }
    }

    public struct BlendShapeKey : IEquatable<BlendShapeKey>
    {
        public string Name { get; }
        public BlendShapeKey(string name) { Name = name; }
        public bool Equals(BlendShapeKey o) => Name == o.Name;
        public override bool Equals(object o) => o is BlendShapeKey k && Equals(k);
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    }

    public class VRMBlendShapeProxy : MonoBehaviour
    {
        readonly List<KeyValuePair<BlendShapeKey, float>> _values = new List<KeyValuePair<BlendShapeKey, float>>();
        public IEnumerable<KeyValuePair<BlendShapeKey, float>> GetValues() => _values;
        public void ImmediatelySetValue(BlendShapeKey key, float value)
        {
            var i = _values.FindIndex(p => p.Key.Equals(key)); var kv = KeyValuePair.Create(key, value);
            if (i < 0) _values.Add(kv); else _values[i] = kv;
        }
    }
}
