/*
 * Copies blend shape weights each frame from the parent object onto this object's
 * SkinnedMeshRenderer. If the parent has a SkinnedMeshRenderer, weights are copied by index;
 * otherwise, values from a parent VRMBlendShapeProxy are matched by name. Start caches the
 * components and a name-to-index map that LateUpdate relies on.
 */
using System.Collections.Generic;
using UnityEngine;
using VRM;
using System.Linq;

public class BlendShapeTransfer : MonoBehaviour
{
    private VRMBlendShapeProxy parentVRMBlendShapeProxy;
    private SkinnedMeshRenderer parentSkinnedMeshRenderer;
    private SkinnedMeshRenderer skinnedMeshRenderer;

    private Dictionary<string, int> weightIndices = new Dictionary<string, int>();

    private void Start()
    {
        parentVRMBlendShapeProxy = transform.parent.GetComponent<VRMBlendShapeProxy>();
        parentSkinnedMeshRenderer = transform.parent.GetComponent<SkinnedMeshRenderer>();
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();

        for (int i = 0; i < skinnedMeshRenderer.sharedMesh.blendShapeCount; i++)
        {
            // If two shapes share a name, the later index wins.
            weightIndices[skinnedMeshRenderer.sharedMesh.GetBlendShapeName(i)] = i;
        }
    }

    private void LateUpdate()
    {
        if (parentSkinnedMeshRenderer)
        {
            // Copying by index assumes both meshes list their shapes in the same order, and stops
            // at the shorter count.
            for (int i = 0; i < parentSkinnedMeshRenderer.sharedMesh.blendShapeCount && i < skinnedMeshRenderer.sharedMesh.blendShapeCount; i++)
            {
                skinnedMeshRenderer.SetBlendShapeWeight(i, parentSkinnedMeshRenderer.GetBlendShapeWeight(i));
            }
        }
        else if (parentVRMBlendShapeProxy)
        {
            KeyValuePair<BlendShapeKey, float>[] sourceWeights = parentVRMBlendShapeProxy.GetValues().ToArray();
            for (int i = 0; i < sourceWeights.Length && i < skinnedMeshRenderer.sharedMesh.blendShapeCount; i++)
            {
                if (weightIndices.ContainsKey(sourceWeights[i].Key.Name))
                {
                    // Proxy values are multiplied by 100, so 0.5 becomes a renderer weight of 50.
                    skinnedMeshRenderer.SetBlendShapeWeight(weightIndices[sourceWeights[i].Key.Name], sourceWeights[i].Value * 100);
                }
            }
        }
    }
}
