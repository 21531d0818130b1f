/*
 * Builds a physics bone chain for one hair strand mesh and rebinds the mesh to it. GeneratePoints
 * groups vertices into rings that grow outward from the lowest vertices, averages each ring into a
 * point, and places a bone every loopsPerBone rings starting at offset. The bones are linked with
 * rigidbodies, capsule colliders and character joints. Every vertex is then weighted fully to one
 * bone, and the mesh's bone weights and bind poses and the renderer's bones are replaced. points
 * is kept for the gizmo, and hairBones lets the next run destroy the previous bones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AutoHairStrand : MonoBehaviour
{
    private const string BONE_NAME = "AutoHairBone_";

    public PhysicMaterial physicMaterial;

    /// <summary>
    /// Number of lowest-y vertices that form the first ring.
    /// </summary>
    [Min(2)]
    public int loopSize = 4;
    /// <summary>
    /// Number of rings between consecutive bones.
    /// </summary>
    [Min(1)]
    public int loopsPerBone = 3;
    /// <summary>
    /// Index of the first ring that gets a bone; it also shifts which bone the vertices are
    /// weighted to.
    /// </summary>
    [Min(0)]
    public int offset = 0;

    [HideInInspector]
    public Transform[] hairBones;
    [HideInInspector]
    public Rigidbody[] rigidbodies;
    [HideInInspector]
    public List<Vector3> points = new List<Vector3>();

    public void GeneratePoints()
    {
        //Get base mesh
        Mesh baseMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;

        //Remove existing bones
        foreach (Transform child in hairBones)
        {
            if (child != null)
            {
                DestroyImmediate(child.gameObject);
            }
        }

        //Create a neighbouring database
        HashSet<int>[] neighbours = new HashSet<int>[baseMesh.vertices.Length];
        // Each vertex collects every vertex that shares a triangle with it, itself included, and
        // the self entry is dropped at the next loop; for example, triangle (0,1,2) gives 0→{1,2}.
        for (int i = 0; i < neighbours.Length; i++)
        {
            neighbours[i] = new HashSet<int>();
        }
        for (int i = 0; i < baseMesh.triangles.Length; i += 3)
        {
            neighbours[baseMesh.triangles[i]].Add(baseMesh.triangles[i]);
            neighbours[baseMesh.triangles[i]].Add(baseMesh.triangles[i + 1]);
            neighbours[baseMesh.triangles[i]].Add(baseMesh.triangles[i + 2]);

            neighbours[baseMesh.triangles[i + 1]].Add(baseMesh.triangles[i]);
            neighbours[baseMesh.triangles[i + 1]].Add(baseMesh.triangles[i + 1]);
            neighbours[baseMesh.triangles[i + 1]].Add(baseMesh.triangles[i + 2]);

            neighbours[baseMesh.triangles[i + 2]].Add(baseMesh.triangles[i]);
            neighbours[baseMesh.triangles[i + 2]].Add(baseMesh.triangles[i + 1]);
            neighbours[baseMesh.triangles[i + 2]].Add(baseMesh.triangles[i + 2]);
        }
        int[][] verticiesNeighbours = new int[baseMesh.vertices.Length][];
        for (int i = 0; i < neighbours.Length; i++)
        {
            neighbours[i].Remove(i);
            verticiesNeighbours[i] = neighbours[i].ToArray();
        }

        //Closest search
        HashSet<int> alreadyUsed = new HashSet<int>();
        List<(int, Vector3)> sorted = new List<(int, Vector3)>();
        for (int i = 0; i < baseMesh.vertices.Length; i++)
        {
            sorted.Add((i, baseMesh.vertices[i]));
        }
        // Vertices are sorted by local y in ascending order, so the first ring is the bottom of
        // the strand. The mesh therefore needs at least loopSize vertices.
        sorted = sorted.OrderBy(p => p.Item2.y).ToList();
        List<int[]> loops = new List<int[]>();
        {
            int[] firstLoop = new int[loopSize];
            for (int i = 0; i < loopSize; i++)
            {
                firstLoop[i] = sorted[i].Item1;
                alreadyUsed.Add(sorted[i].Item1);
            }
            loops.Add(firstLoop);

            // Each later ring is the unused neighbours of the previous ring, a breadth-first
            // layer, and rings keep being added until every vertex belongs to one.
            while (alreadyUsed.Count < baseMesh.vertices.Length)
            {
                HashSet<int> newLoop = new HashSet<int>();
                foreach (int position in loops.Last())
                {
                    foreach (int neighbour in verticiesNeighbours[position])
                    {
                        if (!alreadyUsed.Contains(neighbour))
                        {
                            newLoop.Add(neighbour);
                            alreadyUsed.Add(neighbour);
                        }
                    }
                }

                loops.Add(newLoop.ToArray());
            }

            // After the reversal the ring farthest from the lowest vertices comes first, so points
            // and bones run from the top down.
            loops.Reverse();

            points = new List<Vector3>();
            foreach (int[] loop in loops)
            {
                Vector3 averagePos = Vector3.zero;
                foreach (int vertex in loop)
                {
                    averagePos += baseMesh.vertices[vertex];
                }
                points.Add(averagePos / loop.Length);
            }
        }

        //Generate bones
        List<Transform> bones = new List<Transform>();
        // Bones sit at ring indices offset, offset+loopsPerBone and so on; for example, 10 rings
        // with loopsPerBone 3 and offset 0 give bones at 0, 3, 6 and 9. The position is set in
        // world space before parenting, so parenting keeps it.
        for (int i = offset; i < loops.Count; i += loopsPerBone)
        {
            GameObject bone = new GameObject(BONE_NAME + i);
            bone.transform.position = transform.TransformPoint(points[i]);
            bone.transform.parent = transform;
            bones.Add(bone.transform);
        }
        // A chain needs at least two bones: the last one only aims the one before it.
        if (bones.Count <= 1)
        {
            foreach (Transform bone in bones)
            {
                DestroyImmediate(bone.gameObject);
            }
            Debug.LogWarning("No hair bones to generate. Lower the loops per bone.");
            return;
        }
        // Every bone except the last gets a rigidbody; the last only sets the direction and length
        // of the one before it.
        rigidbodies = new Rigidbody[bones.Count - 1];
        List<Matrix4x4> bindposes = new List<Matrix4x4>();
        for (int i = 0; i < bones.Count - 1; i++)
        {
            bones[i].gameObject.layer = 10;
            // Aiming each bone at the next makes its local +Z run along the strand. Collider
            // direction 2 is the Z axis, so the capsule centred at half the distance spans from
            // this bone to the next.
            bones[i].LookAt(bones[i + 1], Vector3.up);
            // The bind pose maps the strand's local space into this bone's rest space, which
            // matches rootBone being this transform.
            bindposes.Add(bones[i].worldToLocalMatrix * transform.localToWorldMatrix);

            CapsuleCollider collider = bones[i].gameObject.AddComponent<CapsuleCollider>();
            collider.direction = 2;
            float distance = Vector3.Distance(bones[i].position, bones[i + 1].position);
            collider.height = distance;
            collider.radius = 0.01f;
            collider.center = new Vector3(0, 0, distance / 2);
            collider.material = physicMaterial;

            Rigidbody rigidbody = bones[i].gameObject.AddComponent<Rigidbody>();
            rigidbodies[i] = rigidbody;

            // Bone 0 is kinematic and anchors the chain; every later bone is parented to and
            // jointed with the previous one.
            if (i != 0)
            {
                bones[i].parent = bones[i - 1];

                CharacterJoint joint = bones[i].gameObject.AddComponent<CharacterJoint>();
                joint.connectedBody = bones[i - 1].GetComponent<Rigidbody>();
                // After parenting, localPosition is this bone's position in the previous bone's
                // space, which is where the connected anchor belongs.
                joint.connectedAnchor = bones[i].localPosition;
                // Twist around the strand direction is held to ±10 degrees, while both swing
                // limits are left at 360.
                joint.axis = Vector3.forward;
                joint.enableProjection = true;
                joint.enablePreprocessing = false;
                joint.lowTwistLimit = new SoftJointLimit
                {
                    limit = -10,
                    bounciness = 0,
                    contactDistance = 0
                };
                joint.highTwistLimit = new SoftJointLimit
                {
                    limit = 10,
                    bounciness = 0,
                    contactDistance = 0
                };
                joint.swing1Limit = new SoftJointLimit
                {
                    limit = 360,
                    bounciness = 0,
                    contactDistance = 0
                };
                joint.swing2Limit = new SoftJointLimit
                {
                    limit = 360,
                    bounciness = 0,
                    contactDistance = 0
                };

                rigidbody.drag = 10;
                rigidbody.angularDrag = 0.8f;
                // Mass falls along the chain: bone 1 weighs 1, bone 2 0.5 and bone 3 about 0.33.
                rigidbody.mass = 1f / i;
            }
            else
            {
                rigidbody.isKinematic = true;
            }
        }
        // The last bone has no rigidbody, so parenting is what makes it follow its neighbour.
        bones[bones.Count - 1].parent = bones[bones.Count - 2];

        //Weight vertices to bones
        BoneWeight[] weights = new BoneWeight[baseMesh.vertices.Length];
        // Each ring adds 1/loopsPerBone, so a ring's bone is floor((ring − offset)/loopsPerBone)
        // clamped to 0..bones.Count−2. For example, with loopsPerBone 3 and offset 2, rings 0 and
        // 1 clamp to bone 0, rings 2–4 go to bone 0, and rings 5–7 go to bone 1.
        float progress = -(1f / loopsPerBone) * offset;
        foreach (int[] loop in loops)
        {
            for (int i = 0; i < loop.Length; i++)
            {
                int index = Mathf.FloorToInt(progress);
                index = Mathf.Clamp(index, 0, bones.Count - 2);
                weights[loop[i]].boneIndex0 = index;
                weights[loop[i]].weight0 = 1;
            }

            progress += 1f / loopsPerBone;
        }

        //Assign bone and mesh
        baseMesh.boneWeights = weights;
        baseMesh.bindposes = bindposes.ToArray();
        baseMesh.RecalculateBounds();

        GetComponent<SkinnedMeshRenderer>().rootBone = transform;
        GetComponent<SkinnedMeshRenderer>().bones = bones.ToArray();
        GetComponent<SkinnedMeshRenderer>().sharedMesh = baseMesh;

        hairBones = bones.ToArray();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Draws the polyline through the ring centroids in world space.
        for (int i = 0; i < points.Count - 1; i++)
        {
            Gizmos.DrawLine(transform.TransformPoint(points[i]), transform.TransformPoint(points[i + 1]));
        }
    }
}
