/*
 * Splits the base skinned mesh into one mesh per group of triangles that share vertices, then
 * gives each piece its own child object with a SkinnedMeshRenderer and an AutoHairStrand.
 * GenerateMeshes builds the pieces, stores them in meshes and creates the children. SortHairs
 * later orders those child renderers by distance so that nearer strands get a lower
 * rendererPriority. The children reuse the base renderer's material, bones, root bone and bind
 * poses, so the copied bone weights still refer to the same skeleton.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class AutoHair : MonoBehaviour
{
    private const string STRAND_NAME = "AutoHairStrand_";

    public SkinnedMeshRenderer baseRenderer;

    public Mesh[] meshes;

    public void GenerateMeshes()
    {
        //Make sure we have a base mesh
        if (!baseRenderer || !baseRenderer.sharedMesh)
        {
            Debug.LogWarning("No base mesh to generate hairs");
            return;
        }

        //Get base mesh
        Mesh baseMesh = baseRenderer.sharedMesh;

        //Merge all triangles that share vertices
        List<HashSet<int>> hairIndices = new List<HashSet<int>>();
        // Each triangle starts as its own set of three vertex indices; for example, triangles
        // (0,1,2) and (2,3,4) give the sets {0,1,2} and {2,3,4}.
        for (int i = 0; i < baseMesh.triangles.Length; i += 3)
        {
            HashSet<int> hair = new HashSet<int>();
            hair.Add(baseMesh.triangles[i]);
            hair.Add(baseMesh.triangles[i + 1]);
            hair.Add(baseMesh.triangles[i + 2]);

            hairIndices.Add(hair);
        }

        foreach (HashSet<int> hair1 in hairIndices)
        {
            foreach (HashSet<int> hair2 in hairIndices)
            {
                // When two non-empty sets share a vertex, the second is folded into the first and
                // emptied, so the example becomes {0,1,2,3,4} and {}. Merging happens in this
                // single pass over the pairs, in list order.
                if (hair1 != hair2 && hair1.Count > 0 && hair2.Count > 0 && hair1.Overlaps(hair2))
                {
                    hair1.UnionWith(hair2);
                    hair2.Clear();
                }
            }
        }

        //Generate meshes based on hairIndices
        List<Mesh> meshes = new List<Mesh>();
        foreach (HashSet<int> hairIndex in hairIndices)
        {
            // Emptied sets were absorbed into another group and produce no mesh.
            if (hairIndex.Count > 0)
            {
                Mesh newMesh = new Mesh();
                // oldToIndex maps a base-mesh vertex index to its compact index in the new mesh,
                // and indexToOld maps it back; for example, a group {5,9,12} enumerated in that
                // order becomes 0,1,2.
                Dictionary<int, int> oldToIndex = new Dictionary<int, int>();
                Dictionary<int, int> indexToOld = new Dictionary<int, int>();
                Vector3[] vertices = new Vector3[hairIndex.Count];

                int index = 0;
                foreach (int oldIndex in hairIndex)
                {
                    vertices[index] = baseMesh.vertices[oldIndex];

                    oldToIndex[oldIndex] = index;
                    indexToOld[index] = oldIndex;

                    index++;
                }

                List<int> triangles = new List<int>();
                for (int i = 0; i < baseMesh.triangles.Length; i += 3)
                {
                    // Every base triangle that touches the group is copied, with its corners
                    // remapped through oldToIndex.
                    if (hairIndex.Contains(baseMesh.triangles[i]) || hairIndex.Contains(baseMesh.triangles[i + 1]) || hairIndex.Contains(baseMesh.triangles[i + 2]))
                    {
                        triangles.Add(oldToIndex[baseMesh.triangles[i]]);
                        triangles.Add(oldToIndex[baseMesh.triangles[i + 1]]);
                        triangles.Add(oldToIndex[baseMesh.triangles[i + 2]]);
                    }
                }

                Vector3[] normals = new Vector3[vertices.Length];
                Vector2[] uv = new Vector2[vertices.Length];
                BoneWeight[] boneWeights = new BoneWeight[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    // Normals, UVs and bone weights are fetched per new vertex through indexToOld,
                    // so the base mesh needs all three arrays sized to its vertex count.
                    normals[i] = baseMesh.normals[indexToOld[i]];
                    uv[i] = baseMesh.uv[indexToOld[i]];
                    boneWeights[i] = baseMesh.boneWeights[indexToOld[i]];
                }

                newMesh.SetVertices(vertices);
                newMesh.SetTriangles(triangles.ToArray(), 0);
                newMesh.SetNormals(normals);
                newMesh.SetUVs(0, uv);
                newMesh.boneWeights = boneWeights;
                // The bind poses carry over unchanged because each child renderer receives the
                // base renderer's bones below.
                newMesh.bindposes = baseMesh.bindposes;

                // The suffix is the number of meshes kept so far, giving strands 0, 1, 2 and so
                // on; the name is also used for the child GameObject.
                newMesh.name = STRAND_NAME + meshes.Count;

                meshes.Add(newMesh);
            }
        }

        // The local list shadows the public field here; only this assignment publishes the result.
        this.meshes = meshes.ToArray();

        //Generate renderers for all the meshes
        foreach (Mesh newMesh in this.meshes)
        {
            GameObject newHair = new GameObject(newMesh.name);
            // Each child sits at this object's origin with no rotation, so the mesh data is used
            // in this object's space.
            newHair.transform.parent = transform;
            newHair.transform.localRotation = Quaternion.identity;
            newHair.transform.localPosition = Vector3.zero;

            SkinnedMeshRenderer newRenderer = newHair.AddComponent<SkinnedMeshRenderer>();
            newRenderer.sharedMesh = newMesh;
            newRenderer.sharedMaterial = baseRenderer.sharedMaterial;
            newRenderer.bones = baseRenderer.bones;
            newRenderer.rootBone = baseRenderer.rootBone;

            // Each strand gets an AutoHairStrand so that it can later build its own bone chain
            // through GeneratePoints.
            newHair.AddComponent<AutoHairStrand>();
        }

        //Move adaptor to base mesh's space to avoid local and world offset issues
        transform.position = baseRenderer.transform.position;
    }

    /// <summary>
    /// Camera.current, when set, replaces sortPoint. Renderers are sorted by squared distance from
    /// that point to their bounds, and the nearest gets priority 0; for example, distances 4 and 1
    /// give priorities 1 and 0.
    /// </summary>
    public void SortHairs(Vector3 sortPoint)
    {
        List<SkinnedMeshRenderer> renderers = transform.GetComponentsInChildren<SkinnedMeshRenderer>().ToList();
        // The base renderer is excluded when it is itself a child, so that only generated strands
        // are prioritised.
        if (renderers.Contains(baseRenderer)) renderers.Remove(baseRenderer);
        if (Camera.current)
        {
            sortPoint = Camera.current.transform.position;
        }
        renderers = renderers.OrderBy(r => r.bounds.SqrDistance(sortPoint)).ToList();
        for (int i = 0; i < renderers.Count; i++)
        {
            renderers[i].rendererPriority = i;
        }
    }
}
