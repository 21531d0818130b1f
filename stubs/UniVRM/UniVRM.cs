// Stand-in for UniVRM's importers (UniGLTF, VRM), not the library itself: the parsing is handed to
// SharpGLTF.Core, and loading makes the scene's nodes as GameObjects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpGLTF.Schema2;
using UnityEngine;

namespace UniGLTF
{
    public class GltfData
    {
        public readonly ModelRoot Model;
        public readonly string Name;

        public GltfData(ModelRoot model, string name)
        {
            Model = model;
            Name = name;
        }
    }

    public class AutoGltfFileParser
    {
        readonly string path;

        public AutoGltfFileParser(string path) => this.path = path;

        /// <summary>Reads .gltf, .glb and .vrm (a GLB); throws on anything else. Validation is skipped for VRM's own extensions.</summary>
        public GltfData Parse() => new GltfData(ModelRoot.Load(path, new ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.Skip }), Path.GetFileNameWithoutExtension(path));
    }

    public class ImporterContext : IDisposable
    {
        readonly GltfData data;

        public ImporterContext(GltfData data) => this.data = data;

        /// <summary>
        /// Disposes nothing in this stub, whereas UniGLTF's context releases the assets it loaded.
        /// </summary>
        public void Dispose() { }

        /// <summary>One root object holding the default scene's nodes, each with its local pose as in the file.</summary>
        public RuntimeGltfInstance Load()
        {
            var root = new GameObject(data.Name);
            foreach (var node in data.Model.DefaultScene?.VisualChildren ?? Enumerable.Empty<Node>())
            {
                Add(node, root.transform);
            }
            return root.AddComponent<RuntimeGltfInstance>();
        }

        static void Add(Node node, Transform parent)
        {
            var t = new GameObject(node.Name ?? "node" + node.LogicalIndex).transform;
            t.parent = parent;
            var pose = node.LocalTransform.GetDecomposed();
            t.localPosition = new UnityEngine.Vector3(pose.Translation.X, pose.Translation.Y, pose.Translation.Z);
            t.localRotation = new UnityEngine.Quaternion(pose.Rotation.X, pose.Rotation.Y, pose.Rotation.Z, pose.Rotation.W);
            t.localScale = new UnityEngine.Vector3(pose.Scale.X, pose.Scale.Y, pose.Scale.Z);
            if (node.Mesh != null)
            {
                // Each mesh node gets a disabled SkinnedMeshRenderer with no sharedMesh, whereas
                // UniGLTF's loader builds the mesh, materials and skinning.
                t.gameObject.AddComponent<SkinnedMeshRenderer>().enabled = false;
            }
            foreach (var child in node.VisualChildren)
            {
                Add(child, t);
            }
        }
    }

    public class RuntimeGltfInstance : MonoBehaviour
    {
        SkinnedMeshRenderer[] Renderers => GetComponentsInChildren<SkinnedMeshRenderer>(true);

        public void ShowMeshes()
        {
            foreach (var r in Renderers)
            {
                r.enabled = true;
            }
        }

        public void EnableUpdateWhenOffscreen()
        {
            foreach (var r in Renderers)
            {
                r.updateWhenOffscreen = true;
            }
        }
    }
}

namespace VRM
{
    public class NotVrm0Exception : Exception
    {
    }

    public class VRMImporterContext : UniGLTF.ImporterContext
    {
        /// <summary>Throws NotVrm0Exception unless the file's extensionsUsed names VRM.</summary>
        public VRMImporterContext(UniGLTF.GltfData data) : base(data)
        {
            if (!data.Model.ExtensionsUsed.Contains("VRM"))
            {
                throw new NotVrm0Exception();
            }
        }
    }

    public struct BlendShapeKey
    {
        public string Name { get; }

        public BlendShapeKey(string name) => Name = name;
    }

    public class VRMBlendShapeProxy : MonoBehaviour
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public IEnumerable<KeyValuePair<BlendShapeKey, float>> GetValues() => values.Select(v => KeyValuePair.Create(new BlendShapeKey(v.Key), v.Value));

        /// <summary>
        /// Only stores the weight, whereas UniVRM's proxy also applies it to the model's blend
        /// shapes at once.
        /// </summary>
        public void ImmediatelySetValue(BlendShapeKey key, float value) => values[key.Name] = value;
    }
}
