/*
 * Checks transform helpers and twist-bone angle readouts against hand-worked poses.
 */
using UnityEngine;
using Xunit;

public class CoreTests : SceneTest
{
    [Fact]
    public void TransformPointUnscaledIgnoresScaleAndRoundTrips()
    {
        var parent = new GameObject("Parent").transform;
        parent.position = new Vector3(1, 2, 3);
        parent.rotation = Quaternion.Euler(0, 90, 0);
        parent.localScale = new Vector3(2, 2, 2);
        var child = new GameObject("Child").transform;
        child.parent = parent;
        child.localPosition = new Vector3(1, 0, 0);
        child.localRotation = Quaternion.Euler(0, 0, 90);
        child.localScale = new Vector3(3, 3, 3);

        // The parent's 90° yaw turns local x into world -z, and its scale of 2 doubles the offset:
        // (1,2,3) + (0,0,-2).
        Near(new Vector3(1, 2, 1), child.position);
        var world = child.TransformPointUnscaled(new Vector3(0, 1, 0));
        Near(new Vector3(1, 2, 2), world);
        Near(new Vector3(0, 1, 0), child.InverseTransformPointUnscaled(world));
        // Scaled, the child's 3 and the parent's 2 stretch the same unit offset to 6: (1,2,1) +
        // (0,0,6).
        Near(new Vector3(1, 2, 7), child.TransformPoint(new Vector3(0, 1, 0)));
    }

    [Fact]
    public void TwistBoneShowsLocalXAnglesOfBoneAndParent()
    {
        Start();
        Get<Transform>("Wrist").localRotation = Quaternion.Euler(-20, 0, 0);
        Frames(1);
        var twist = Get<TwistBone>("Wrist");
        // A -20° local x rotation reads back wrapped into 0–360, as 340.
        Assert.Equal(340, twist.wristAngDelta, 3);
        Assert.Equal(30, twist.elbowAngDelta, 3);
    }
}
