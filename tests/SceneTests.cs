/*
 * Checks the lock button and the preview camera controller by feeding mouse and key commands to
 * the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneTests : SceneTest
{
    [Fact]
    public void LockButtonToggleFlipsLockAndSprite()
    {
        Start();
        bool locked = LockButton.locked;
        var button = Get<LockButton>("Lock Button");
        Do("Lock Button.Toggle");
        Assert.Equal(!locked, LockButton.locked);
        // The sprite shows the new state, so the expected sprite depends on where the static lock
        // began.
        Assert.Same(locked ? button.unlockedSprite : button.lockedSprite, Get<Image>("Lock Button").sprite);
        Do("Lock Button.Toggle");
        Assert.Equal(locked, LockButton.locked);
        Assert.Same(locked ? button.lockedSprite : button.unlockedSprite, Get<Image>("Lock Button").sprite);
    }

    [Fact]
    public void PreviewCameraTurnsPansMovesAndSleeps()
    {
        Start();
        var cam = Get<Camera>("Preview Camera");
        var overlay = scene.Find("Preview Overlay");
        Assert.False(cam.enabled);
        Assert.True(overlay.activeSelf);

        Do("Preview Camera.PointerEnter", "move 100 100", "wait 1", "mouse 1", "wait 1", "move 110 100", "wait 1");
        // A 10-pixel horizontal drag with the right button turns the camera by 10° of yaw and
        // wakes it.
        Assert.Equal(10, cam.transform.rotation.eulerAngles.y, 3);
        Assert.True(cam.enabled);
        Assert.False(overlay.activeSelf);

        var start = cam.transform.position;
        Do("mouse 1 up", "wait 1", "mouse 2", "wait 1", "move 110 101", "wait 1");
        // A 1-pixel vertical drag with the middle button pans the camera up by one unit.
        Near(start + Vector3.up, cam.transform.position);

        start = cam.transform.position;
        Do("key W", "wait 1");
        var forward = cam.transform.position - start;
        // W moves the camera one unit per second along forward, which is 1/60 in a 60 Hz frame;
        // Shift doubles that.
        Near(cam.transform.forward / 60, forward);
        Do("key LeftShift", "wait 1");
        Assert.Equal(2 * forward.magnitude, Vector3.Distance(start + forward, cam.transform.position), 4);

        Do("key W up", "key LeftShift up", "mouse 2 up");
        // 601 idle frames, just over ten seconds, put the camera to sleep and bring the overlay
        // back.
        Frames(601);
        Assert.False(cam.enabled);
        Assert.True(overlay.activeSelf);
        PreviewCameraController.Wake();
        Frames(1);
        Assert.True(cam.enabled);
        Assert.False(overlay.activeSelf);
    }

    [Fact]
    public void PreviewCameraStaysInRangeAndLeftClickOutsideEndsDrag()
    {
        Start();
        var cam = Get<Camera>("Preview Camera");
        Do("Preview Camera.PointerEnter", "mouse 2", "wait 1", "move 0 100", "wait 1");
        // Panning far sideways is clamped so that the camera stays 7 units from the origin.
        Assert.Equal(7, cam.transform.position.magnitude, 4);

        Do("mouse 2 up", "wait 1", "mouse 1", "wait 1", "Preview Camera.PointerExit", "mouse 0", "wait 1", "move 50 100", "wait 1");
        // The left click after leaving the view ends the right drag, so the later move does not
        // turn the camera.
        Assert.Equal(0, cam.transform.rotation.eulerAngles.y, 3);
    }
}
