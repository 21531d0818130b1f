/*
 * Keeps the scene's monitor and rendering options, plus the receiver's sync flags, in one JSON
 * file. These cover which desktop monitor the captured texture shows, glow, ambient light, bloom,
 * reflections, ACES tonemapping, and root and bone sync. Start seeds the settings from the scene's
 * current values, and Load overlays the file. Clear then pushes the settings to the UI, without
 * firing callbacks, and to the scene. UIUpdate reads every widget back into the settings before
 * calling Clear, so the two stay in step.
 */
using System.IO;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

using uDesktopDuplication;
using EVMC4U;

public class MonitorSettings : MonoBehaviour
{
    private class InternalSettings
    {
        public int monitorIndex;
        public float glowValue;
        public float ambientValue;
        public float bloomValue;
        public bool reflections;
        public bool tonemapping;
        public bool syncPosition;
        public bool syncRotation;
        public bool fullMovement;
    }
    public const string PATH = "settings_monitor.json";
    private InternalSettings settings;

    public PostProcessVolume volume;
    public MonitorReflection monitorReflection;
    public ExternalReceiver externalReceiver;

    public Light glow;
    public MeshRenderer monitor;

    public ToggleGroup monitorIndexToggle;

    public Slider glowSlider;
    public Slider ambientSlider;
    public Slider bloomSlider;

    public Toggle reflectionsToggle;
    public Toggle tonemappingToggle;

    public Toggle syncPositionToggle;
    public Toggle syncRotationToggle;
    public Toggle fullMovementToggle;

    [HideInInspector]
    public Transform cachedHips;
    [HideInInspector]
    public Vector3 cachedHipPosition;
    public uDesktopDuplication.Texture desktopTexture;
    private void Start()
    {
        settings = new InternalSettings();
        settings.glowValue = glow.intensity;
        settings.monitorIndex = desktopTexture.monitorId;
        // Ambient is kept as one grey level read from the red channel; Clear writes it to red,
        // green and blue alike.
        settings.ambientValue = RenderSettings.ambientLight.r;
        settings.bloomValue = volume.profile.GetSetting<Bloom>().intensity.value;
        settings.reflections = monitorReflection.frameCountToRender > 0;
        // Only ACES counts as on; any other tonemapper reads as off and becomes None on the next
        // Clear.
        settings.tonemapping = volume.profile.GetSetting<ColorGrading>().tonemapper.value == Tonemapper.ACES;
        settings.syncPosition = externalReceiver.RootPositionSynchronize;
        settings.syncRotation = externalReceiver.RootRotationSynchronize;
        settings.fullMovement = externalReceiver.BonePositionFilterEnable;
        Load();
    }
    public void Save()
    {
        File.WriteAllText(PATH, JsonUtility.ToJson(settings, true));
    }

    public void Load()
    {
        if (File.Exists(PATH))
        {
            JsonUtility.FromJsonOverwrite(File.ReadAllText(PATH), settings);
        }
        Clear();
    }

    private void OnDisable()
    {
        Save();
    }
    private void Clear()
    {
        // An index at or above the current monitor count is not applied to the texture, though it
        // stays in the settings.
        if (Manager.monitorCount > settings.monitorIndex)
        {
            desktopTexture.monitorId = settings.monitorIndex;
        }
        var toggles = monitorIndexToggle.GetComponentsInChildren<Toggle>();
        foreach (var toggle in toggles)
        {
            int res;
            // Toggles are matched by their name parsed as an integer. A name that does not parse
            // gives 0 and so matches monitor 0.
            int.TryParse(toggle.name, out res);
            if (res == settings.monitorIndex)
            {
                toggle.SetIsOnWithoutNotify(true);
            }
        }
        glowSlider.SetValueWithoutNotify(settings.glowValue);
        ambientSlider.SetValueWithoutNotify(settings.ambientValue);
        bloomSlider.SetValueWithoutNotify(settings.bloomValue);
        reflectionsToggle.SetIsOnWithoutNotify(settings.reflections);
        tonemappingToggle.SetIsOnWithoutNotify(settings.tonemapping);
        syncPositionToggle.SetIsOnWithoutNotify(settings.syncPosition);
        syncRotationToggle.SetIsOnWithoutNotify(settings.syncRotation);
        fullMovementToggle.SetIsOnWithoutNotify(settings.fullMovement);

        glow.intensity = settings.glowValue;
        // One glow value drives both the glow light's intensity and the monitor material's
        // _Brightness.
        monitor.material.SetFloat("_Brightness", settings.glowValue);
        RenderSettings.ambientLight = new Color(settings.ambientValue, settings.ambientValue, settings.ambientValue, 1);
        volume.profile.GetSetting<Bloom>().intensity.value = settings.bloomValue;

        monitorReflection.frameCountToRender = settings.reflections ? 1 : 0;
        volume.profile.GetSetting<ColorGrading>().tonemapper.value = settings.tonemapping ? Tonemapper.ACES : Tonemapper.None;

        externalReceiver.RootPositionSynchronize = settings.syncPosition;
        externalReceiver.RootRotationSynchronize = settings.syncRotation;
        externalReceiver.BonePositionFilterEnable = settings.fullMovement;
        // The full movement flag switches both the bone position filter and the bone rotation
        // filter.
        externalReceiver.BoneRotationFilterEnable = settings.fullMovement;

        // When full movement is off, the hips return to the local position cached when the avatar
        // was loaded.
        if (!settings.fullMovement && cachedHips)
        {
            cachedHips.localPosition = cachedHipPosition;
        }
    }
    public void UIUpdate()
    {
        //force update "all" values
        foreach (var t in monitorIndexToggle.ActiveToggles())
        {
            int refResult;
            int.TryParse(t.name, out refResult);
            settings.monitorIndex = refResult;
        }
        settings.glowValue = glowSlider.value;
        settings.ambientValue = ambientSlider.value;
        settings.bloomValue = bloomSlider.value;
        settings.reflections = reflectionsToggle.isOn;
        settings.tonemapping = tonemappingToggle.isOn;
        settings.syncPosition = syncPositionToggle.isOn;
        settings.syncRotation = syncRotationToggle.isOn;
        settings.fullMovement = fullMovementToggle.isOn;

        Clear();

        PreviewCameraController.Wake();
    }
}
