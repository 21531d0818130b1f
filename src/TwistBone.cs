using UnityEngine;

/// <summary>
/// Shows this bone's and its parent's local X Euler angles in the inspector every frame.
/// </summary>
public class TwistBone : MonoBehaviour
{
    /// <summary>
    /// Index 0 is this transform and index 1 is its parent.
    /// </summary>
    Transform[] bones = new Transform[2];
    public float wristAngDelta;
    public float elbowAngDelta;
    // Start is called before the first frame update
    void Start()
    {
        bones[0] = transform;
        bones[1] = transform.parent;
    }

    // Update is called once per frame
    void Update()
    {
        wristAngDelta = bones[0].localRotation.eulerAngles.x;
        elbowAngDelta = bones[1].localRotation.eulerAngles.x;
    }
}
