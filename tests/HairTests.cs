/*
 * Exercises AutoHair, which splits a base skinned hair mesh into one strand object per connected
 * strip and sets their render priorities, and AutoHairStrand, which builds a physics bone chain
 * along a strand and weights the mesh to it. Strips and Tube build meshes whose vertex attributes
 * and positions make every vertex traceable, so the tests can match generated data back to its
 * source.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class HairTests : SceneTest
{
    /// <summary>Three separate strips of three quads each, at x = 0, 1 and 2, skinned to bone k.</summary>
    static SkinnedMeshRenderer Strips(Transform parent)
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        for (int k = 0; k < 3; k++)
        {
            for (int row = 0; row < 4; row++)
            {
                vertices.Add(new Vector3(k, row, 0));
                vertices.Add(new Vector3(k + 0.5f, row, 0));
                if (row > 0)
                {
                    // After a row's two vertices are added, a is the left vertex of the row below,
                    // so each pass emits the quad between two rows: 3 quads and 18 indices per
                    // strip.
                    int a = vertices.Count - 4;
                    triangles.AddRange(new[] { a, a + 2, a + 1, a + 1, a + 2, a + 3 });
                }
            }
        }
        // Normals, UVs and bone weights all derive from the position, and the bone index equals
        // the strip's x, so any copied vertex can be checked against its original.
        var mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            triangles = triangles.ToArray(),
            normals = vertices.Select(v => new Vector3(0, 0, -v.y)).ToArray(),
            uv = vertices.Select(v => new Vector2(v.x, v.y)).ToArray(),
            boneWeights = vertices.Select(v => new BoneWeight { boneIndex0 = (int)v.x, weight0 = 1 }).ToArray(),
            bindposes = new Matrix4x4[3]
        };
        var hair = new GameObject("Hair", typeof(SkinnedMeshRenderer));
        hair.transform.parent = parent;
        hair.transform.position = new Vector3(0, 1, 0);
        var renderer = hair.GetComponent<SkinnedMeshRenderer>();
        renderer.sharedMesh = mesh;
        renderer.sharedMaterial = new Material { name = "Hair" };
        renderer.bones = new[] { hair.transform, hair.transform, hair.transform };
        renderer.rootBone = hair.transform;
        return renderer;
    }

    [Fact]
    public void GenerateMeshesMakesOneStrandPerStripAndSortHairsOrdersThem()
    {
        var auto = new GameObject("Auto Hair").AddComponent<AutoHair>();
        var hair = Strips(auto.transform);
        auto.baseRenderer = hair;
        var basePosition = hair.transform.position;
        auto.GenerateMeshes();
        // Generation moves the AutoHair object onto the base renderer's position.
        Near(basePosition, auto.transform.position);

        var baseMesh = hair.sharedMesh;
        var strands = Enumerable.Range(0, 3).Select(k => auto.transform.Find("AutoHairStrand_" + k).GetComponent<SkinnedMeshRenderer>()).ToArray();
        foreach (var strand in strands)
        {
            var mesh = strand.sharedMesh;
            Assert.Equal(strand.name, mesh.name);
            Assert.NotNull(strand.GetComponent<AutoHairStrand>());
            Assert.Same(hair.sharedMaterial, strand.sharedMaterial);
            Assert.Same(hair.bones, strand.bones);
            Assert.Same(hair.rootBone, strand.rootBone);
            Assert.Equal(8, mesh.vertices.Length);
            int k = (int)mesh.vertices[0].x;
            // Strip k's triangles are indices 18k to 18k+17 of the base mesh; they are compared by
            // vertex position because strands re-index their vertices.
            var strip = baseMesh.triangles.Skip(18 * k).Take(18).Select(i => baseMesh.vertices[i]);
            Assert.Equal(strip, mesh.triangles.Select(i => mesh.vertices[i]));
            for (int i = 0; i < 8; i++)
            {
                int old = System.Array.IndexOf(baseMesh.vertices, mesh.vertices[i]);
                Assert.Equal((baseMesh.normals[old], baseMesh.uv[old], baseMesh.boneWeights[old]), (mesh.normals[i], mesh.uv[i], mesh.boneWeights[i]));
            }
        }

        hair.rendererPriority = 9;
        // From a point at x = 2.2, strip 2 is nearest and strip 0 farthest; the farthest strand
        // gets the highest priority, and the base renderer keeps its own.
        auto.SortHairs(new Vector3(2.2f, 1, 0));
        Assert.Equal(new[] { 2, 1, 0 }, strands.Select(s => s.rendererPriority));
        Assert.Equal(9, hair.rendererPriority);
    }

    [Fact]
    public void GenerateMeshesWithoutABaseMeshMakesNothing()
    {
        var auto = new GameObject("Auto Hair").AddComponent<AutoHair>();
        auto.GenerateMeshes();
        auto.baseRenderer = new GameObject("Empty").AddComponent<SkinnedMeshRenderer>();
        auto.GenerateMeshes();
        // A missing renderer and a renderer without a mesh each log the message once.
        Assert.Equal(2, log.ToString().Split("No base mesh to generate hairs").Length - 1);
        Assert.Equal(0, auto.transform.childCount);
    }

    /// <summary>Ten rings of four vertices, ring r at height r / 10, leaning along x.</summary>
    static AutoHairStrand Tube()
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        for (int r = 0; r < 10; r++)
        {
            foreach (var (x, z) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
            {
                // Ring r is centred at (0.05r, 0.1r, 0), so the strand leans along x as it rises.
                vertices.Add(new Vector3(r * 0.05f + x * 0.01f, r * 0.1f, z * 0.01f));
            }
            for (int side = 0; r > 0 && side < 4; side++)
            {
                // The modulo closes each ring, so side 3 joins back to side 0.
                int a = 4 * (r - 1) + side, b = 4 * (r - 1) + (side + 1) % 4;
                triangles.AddRange(new[] { a, a + 4, b, b, a + 4, b + 4 });
            }
        }
        var strand = new GameObject("Strand", typeof(SkinnedMeshRenderer));
        strand.GetComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
        return strand.AddComponent<AutoHairStrand>();
    }

    [Fact]
    public void GeneratePointsBuildsAChainOfBonesAndWeightsEachRing()
    {
        var strand = Tube();
        strand.GeneratePoints();
        var first = strand.hairBones;
        strand.GeneratePoints();
        // Running the generation again destroys the previous chain.
        Assert.All(first, b => Assert.True(b == null));

        var bones = strand.hairBones;
        // Bones sit every third ring from the top down, starting at ring 9, so bone i is at ring 9
        // - 3i.
        Assert.Equal(new[] { "AutoHairBone_0", "AutoHairBone_3", "AutoHairBone_6", "AutoHairBone_9" }, bones.Select(b => b.name));
        Assert.Equal(10, strand.points.Count);
        for (int i = 0; i < 4; i++)
        {
            Near(new Vector3((9 - 3 * i) * 0.05f, (9 - 3 * i) * 0.1f, 0), bones[i].position);
            Assert.Same(i == 0 ? strand.transform : bones[i - 1], bones[i].parent);
        }
        var bindposes = strand.GetComponent<SkinnedMeshRenderer>().sharedMesh.bindposes;
        // Only the three bones that have a next bone get a bind pose, and the tip bone gets no
        // rigidbody.
        Assert.Equal(3, bindposes.Length);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(10, bones[i].gameObject.layer);
            var capsule = bones[i].GetComponent<CapsuleCollider>();
            Assert.Equal(2, capsule.direction);
            Assert.Equal(Vector3.Distance(bones[i].position, bones[i + 1].position), capsule.height, 4);
            // The capsule runs along local z with its centre halfway to the next bone, so doubling
            // the centre lands on that bone.
            Near(bones[i + 1].position, bones[i].TransformPoint(capsule.center * 2));
            Near(Vector3.zero, bindposes[i].MultiplyPoint3x4(strand.points[3 * i]));
            var body = bones[i].GetComponent<Rigidbody>();
            // The root body is kinematic, and mass falls as 1/i down the chain; for example, bone
            // 2 has mass 0.5.
            Assert.Equal(i == 0, body.isKinematic);
            if (i > 0)
            {
                Assert.Equal(1f / i, body.mass);
                Assert.Same(bones[i - 1].GetComponent<Rigidbody>(), bones[i].GetComponent<CharacterJoint>().connectedBody);
            }
        }
        Assert.Null(bones[3].GetComponent<Rigidbody>());
        var weights = strand.GetComponent<SkinnedMeshRenderer>().sharedMesh.boneWeights;
        // Vertex v lies in ring v/4 and is weighted wholly to bone (9 - ring)/3, clamped to 2:
        // ring 9 gives bone 0, ring 5 bone 1, and ring 0 would give 3 but takes 2.
        Assert.Equal(Enumerable.Range(0, 40).Select(v => System.Math.Min((9 - v / 4) / 3, 2)), weights.Select(w => w.boneIndex0));
        Assert.All(weights, w => Assert.Equal(1, w.weight0));
    }

    [Fact]
    public void GeneratePointsWithFewerThanTwoBonesAddsNone()
    {
        // Offset 10 leaves no ring for a bone; offset 7 leaves one bone, at ring 7.
        foreach (int offset in new[] { 10, 7 })
        {
            var strand = Tube();
            strand.offset = offset;
            strand.GeneratePoints();
            Assert.Empty(strand.hairBones);
            Assert.Equal(0, strand.transform.childCount);
        }
        // Each of the two failed generations logs the message once.
        Assert.Equal(2, log.ToString().Split("No hair bones to generate. Lower the loops per bone.").Length - 1);
    }
}
