/*
 * Exercises the scene's settings persistence against real files in the working directory. The
 * cases cover camera apply and clear, the FOV slider range, monitor and post-processing options,
 * and the light rig UI. Each test drives the scene through `Do` strings, which name an object and
 * then a member, a value or a call, or give a frame wait. Most tests check state both right after
 * the UI change and after `Restart`, so they prove that the values were saved and loaded again.
 */
using System.IO;
using System.Linq;
using EVMC4U;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : SceneTest
{
    [Fact]
    public void CameraApplyBlendsOutputToPreviewAndNextStartAppliesIt()
    {
        Start();
        var output = Get<Camera>("Output Camera");
        var preview = Get<Camera>("Preview Camera");
        var face = Get<Transform>("Face").position;
        // Apply starts a blend of the output camera toward the preview. After 15 frames the
        // expected values are halfway: FOV 57.5 is the midpoint of 45 and 70, and the position is
        // halfway from (0, 1.4, -1.5) to the face.
        Do("Camera Settings.AlignFace", "FOV Slider.value 70", "Camera Settings.SliderUpdate", "Camera Settings.Apply");
        Frames(15);
        Assert.Equal(57.5f, output.fieldOfView, 3);
        Near(Vector3.Lerp(new Vector3(0, 1.4f, -1.5f), face, 0.5f), output.transform.position);
        // After 16 more frames the blend has finished on the preview values.
        Frames(16);
        Assert.Equal(70, output.fieldOfView);
        Near(face, output.transform.position);

        // Moving the preview away first shows that Clear puts it back on the applied output pose,
        // not that it stayed there.
        preview.transform.position = Vector3.zero;
        Do("Camera Settings.Clear");
        Near(face, preview.transform.position);

        Restart();
        Assert.Equal(70, Get<Camera>("Output Camera").fieldOfView);
        Near(face, Get<Camera>("Output Camera").transform.position);
    }

    [Fact]
    public void SavedFovWidensSliderOnlyWithinOneTo179()
    {
        // A saved FOV beyond the default 20 to 100 slider range widens the range to include it.
        // 150 raises the maximum and 10 lowers the minimum. Values of 0.5 and 179.5 fall outside 1
        // to 179, so the slider keeps 20 to 100.
        foreach (var (fov, min, max) in new[] { (150f, 20f, 150f), (10f, 10f, 100f), (0.5f, 20f, 100f), (179.5f, 20f, 100f) })
        {
            // The previous iteration's scene is quit before its settings file is overwritten.
            scene?.Quit();
            File.WriteAllText("settings_camera.json", $"{{\"fov\": {fov}}}");
            Start();
            var slider = Get<Slider>("FOV Slider");
            Assert.Equal((min, max), (slider.minValue, slider.maxValue));
        }
    }

    [Fact]
    public void MonitorSettingsFollowTheUiAndComeBackAtNextStart()
    {
        Start();
        Do("Glow Slider.value 2.5", "Ambient Slider.value 0.5", "Bloom Slider.value 4", "Reflections Toggle.isOn false",
            "Tonemapping Toggle.isOn false", "1.isOn true", "Sync Position Toggle.isOn false", "Sync Rotation Toggle.isOn false",
            "Full Movement Toggle.isOn true", "Monitor Settings.UIUpdate", "wait 1");
        for (int run = 0; run < 2; run++)
        {
            Assert.Equal(2.5f, Get<Light>("Glow").intensity);
            Assert.Equal(2.5f, Get<MeshRenderer>("Monitor").material.GetFloat("_Brightness"));
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f), RenderSettings.ambientLight);
            var profile = Get<PostProcessVolume>("Monitor Settings").profile;
            Assert.Equal(4, profile.GetSetting<Bloom>().intensity.value);
            Assert.Equal(Tonemapper.None, profile.GetSetting<ColorGrading>().tonemapper.value);
            // With reflections off, the reflection renders no frames and its camera is disabled.
            Assert.Equal(0, Get<MonitorReflection>("Monitor Reflection").frameCountToRender);
            Assert.False(Get<Camera>("Monitor Reflection").enabled);
            // Turning on toggle "1" selects monitor 1 for the desktop capture and leaves toggle
            // "0" off.
            Assert.Equal(1, Get<uDesktopDuplication.Texture>("Desktop").monitorId);
            Assert.False(Get<Toggle>("0").isOn);
            var receiver = Get<ExternalReceiver>("VMC Receiver");
            Assert.Equal((false, false, true, true), (receiver.RootPositionSynchronize, receiver.RootRotationSynchronize, receiver.BonePositionFilterEnable, receiver.BoneRotationFilterEnable));
            Restart();
        }
        Do("Reflections Toggle.isOn true", "Monitor Settings.UIUpdate", "wait 1");
        Assert.True(Get<Camera>("Monitor Reflection").enabled);
    }

    [Fact]
    public void SavedMonitorThatIsGoneLeavesTheCaptureAsItIs()
    {
        // Only monitor toggles "0" and "1" exist here. A saved index of 2 leaves the capture on
        // monitor 0 with neither toggle on.
        File.WriteAllText(MonitorSettings.PATH, "{\"monitorIndex\": 2}");
        Start();
        Assert.Equal(0, Get<uDesktopDuplication.Texture>("Desktop").monitorId);
        Assert.False(Get<Toggle>("0").isOn || Get<Toggle>("1").isOn);
    }

    [Fact]
    public void LightRowsDriveTheRigAndAreSavedAndTheDefaultSlotResets()
    {
        Start();
        var ui = scene.Find("Light UI").transform;
        // The light UI has a hidden template row followed by one row per rig light, in rig order.
        Assert.Equal(new[] { "Light Row", "Key Light", "Fill Light", "Rim Light" }, Enumerable.Range(0, ui.childCount).Select(i => ui.GetChild(i).name));
        Assert.False(ui.Find("Light Row").gameObject.activeSelf);
        ui.Find("Key Light").GetComponentInChildren<Slider>().value = 2;
        ui.Find("Fill Light").GetComponentInChildren<Toggle>().isOn = false;
        Do("Light Settings.SetFromSliders");

        for (int run = 0; run < 2; run++)
        {
            var key = Get<Light>("Key Light");
            Assert.Equal(2, key.intensity);
            Assert.False(scene.Find("Fill Light Parent").activeSelf);
            Color.RGBToHSV(key.color, out float hue, out _, out _);
            // The slider handle is tinted with the light's hue, compared to four decimal places.
            Color.RGBToHSV(scene.Find("Light UI").transform.Find("Key Light").GetComponentInChildren<Slider>().handleRect.GetComponent<Image>().color, out float handleHue, out _, out _);
            Assert.Equal(hue, handleHue, 4);
            Restart();
        }

        // The default slot restores key intensity 1.2 and re-enables the fill light.
        Do("Default Light Slot.Load");
        Assert.Equal(1.2f, Get<Light>("Key Light").intensity);
        Assert.True(scene.Find("Fill Light Parent").activeSelf);
    }

    [Fact]
    public void LightFileForAnotherRigOrWithALostLightIsDeleted()
    {
        const string light = "{\"light\": {\"instanceID\": 0}, \"intensity\": 5, \"enabled\": true}";
        // Saved lists of two and three lights are checked. In both cases the file is expected to
        // be deleted on start and the defaults kept.
        foreach (var lights in new[] { light + "," + light, light + "," + light + "," + light })
        {
            File.WriteAllText("settings_light_shutdown.json", $"{{\"array\": {{\"lights\": [{lights}]}}}}");
            Start();
            Assert.False(File.Exists("settings_light_shutdown.json"));
            Assert.Equal(1.2f, Get<Light>("Key Light").intensity);
            scene.Quit();
        }
        scene = null;
    }
}
