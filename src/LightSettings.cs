/*
 * Captures every Light under this object into a list of color, intensity and enabled state, builds
 * one UI row per light from a template, and saves the list as JSON on disable. Start captures
 * scene values, builds the rows, applies the values, saves the default slot, then loads the file.
 * Load falls back to the captured scene values, deleting the file, when the file is missing, holds
 * a different number of lights, or has a null light reference. Row edits flow through
 * SetFromSliders into the settings and back out through SetFromSettings.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LightSettings : MonoBehaviour
{
    [Serializable]
    struct ArrayWrapper
    {
        public InternalSettings.LightSetting[] lights;
    };
    private class InternalSettings
    {
        [Serializable]
        public class LightSetting
        {
            /// <summary>
            /// JsonUtility writes this Unity object reference as an instance ID, so a file from
            /// another session can read back without a usable light, which Load checks for.
            /// </summary>
            public Light light;
            public Color color;
            public float intensity;
            public bool enabled;
        };
        public ArrayWrapper array;
    };
    private class LightSlider
    {
        public Light light;
        public Slider slider;
        public Toggle toggle;
        public TextMeshProUGUI text;
    };

    private const string PATH = "settings_light_shutdown.json";
    public SaveSlot defaultSlot;

    public GameObject prefab;
    private LightSlider[] sliders;

    private InternalSettings settings;
    public void Save(string path)
    {
        File.WriteAllText(path, JsonUtility.ToJson(settings, true));
    }

    public void Load(string path)
    {
        settings = new InternalSettings();
        if (!File.Exists(path))
        {
            InitFromScene();
            SetFromSettings();
            return;
        }
        JsonUtility.FromJsonOverwrite(File.ReadAllText(path), settings);
        // Lights and rows pair by index, so Load needs InitSliders to have run and the counts to
        // match. A file from a rig with a different light count is discarded.
        if (settings.array.lights.Length != sliders.Length)
        {
            //delete bad json
            File.Delete(path);
            InitFromScene();
            SetFromSettings();
            return;
        }
        //error check for unassigned light rig
        for (int i = 0; i < settings.array.lights.Length; i++)
        {
            if (settings.array.lights[i].light == null)
            {
                File.Delete(path);
                InitFromScene();
                SetFromSettings();
                return;
            }
        }
        SetFromSettings();
    }
    private void OnDisable()
    {
        Save(PATH);
    }

    private void Start()
    {
        InitFromScene();
        InitSliders();
        SetFromSettings();
        //need to save this now after this rig has been initialized
        //this fixes issue where load file was acquired from different model with different number of lights
        if (defaultSlot)
        {
            defaultSlot.Save();
        }
        Load(PATH);
    }

    public void InitFromScene()
    {
        // Inactive children are included, so switched-off lights still get a row. This order fixes
        // each light's index.
        Light[] lights = GetComponentsInChildren<Light>(true);
        settings = new InternalSettings();
        settings.array = new ArrayWrapper();
        settings.array.lights = new InternalSettings.LightSetting[lights.Length];
        for (int i = 0; i < lights.Length; i++)
        {
            var newSetting = new InternalSettings.LightSetting();
            newSetting.light = lights[i];
            newSetting.color = lights[i].color;
            newSetting.intensity = lights[i].intensity;
            // Enabled is read from the light's own active state, but SetFromSettings switches the
            // light's parent object.
            newSetting.enabled = lights[i].gameObject.activeInHierarchy;
            settings.array.lights[i] = newSetting;
        }
    }

    public void InitSliders()
    {
        sliders = new LightSlider[settings.array.lights.Length];
        for (int i = 0; i < settings.array.lights.Length; i++)
        {
            // Copies go under the template's parent and are then activated; the template itself is
            // left as it is.
            var newObject = GameObject.Instantiate(prefab, prefab.transform.parent);
            newObject.name = settings.array.lights[i].light.name;
            sliders[i] = new LightSlider();
            sliders[i].light = settings.array.lights[i].light;
            sliders[i].slider = newObject.GetComponentInChildren<Slider>();
            sliders[i].text = newObject.GetComponentInChildren<TextMeshProUGUI>();
            sliders[i].toggle = newObject.GetComponentInChildren<Toggle>();
            newObject.SetActive(true);
        }
    }
    public void SetFromSettings()
    {
        for (int i = 0; i < settings.array.lights.Length; i++)
        {
            //sets visual state of lights
            settings.array.lights[i].light.color = settings.array.lights[i].color;
            settings.array.lights[i].light.intensity = settings.array.lights[i].intensity;
            settings.array.lights[i].light.transform.parent.gameObject.SetActive(settings.array.lights[i].enabled);

            sliders[i].light = settings.array.lights[i].light;
            // The WithoutNotify setters update the row without firing its change callbacks.
            sliders[i].slider.SetValueWithoutNotify(settings.array.lights[i].intensity);
            sliders[i].toggle.SetIsOnWithoutNotify(settings.array.lights[i].enabled);
            sliders[i].text.text = sliders[i].light.name;
            var c = settings.array.lights[i].light.color;
            float h, s, v;
            Color.RGBToHSV(c, out h, out s, out v);
            // Row colors keep the light's hue, with saturation times 0.75 and a fixed brightness.
            // A pure red light gives a handle of (0.8, 0.2, 0.2) and a fill of (0.7, 0.175,
            // 0.175).
            var hc = Color.HSVToRGB(h, s * .75f, .8f);
            var fc = Color.HSVToRGB(h, s * .75f, .7f);
            sliders[i].slider.handleRect.GetComponent<Image>().color = hc;
            sliders[i].slider.fillRect.GetComponent<Image>().color = fc;
        }
        PreviewCameraController.Wake();
    }

    public void SetFromSliders()
    {
        for (int i = 0; i < sliders.Length; i++)
        {
            // Only intensity and enabled come from the rows; color keeps its saved value.
            settings.array.lights[i].light = sliders[i].light;
            settings.array.lights[i].intensity = sliders[i].slider.value;
            settings.array.lights[i].enabled = sliders[i].toggle.isOn;
        }
        SetFromSettings();
    }
}
