/*
 * Loads an avatar model from a path kept in a JSON file, gives it to the external receiver as its
 * model, and keeps that path and the receiver's OSC port across runs. Start skips loading when the
 * receiver already has a model. Otherwise it loads the saved avatar and applies the saved port
 * before activating the receiver. LoadAvatar imports the file as VRM 0 or falls back to plain
 * glTF, and records the hips for MonitorSettings.
 */
using System.IO;
using System;

using UnityEngine;
using UnityEngine.UI;

using UniGLTF;
using VRM;

using SFB;
using System.Windows;
using EVMC4U;

public class AvatarSettings : MonoBehaviour
{
    private class InternalSettings
    {
        public string avatarPath;
        public int vmcPort;
    }
    private const string PATH = "settings_avatar.json";
    private InternalSettings settings;

    public ExternalReceiver externalReceiver;
    public MonitorSettings monitorSettings;

    private GameObject avatar;

    public void Start()
    {
        settings = new InternalSettings();
        // Seeded from the live server before any file is read. FromJsonOverwrite only replaces
        // fields present in the JSON, so a missing file or missing key keeps this port.
        settings.vmcPort = externalReceiver.GetComponent<uOSC.uOscServer>().port;
        // If a model is already assigned, skip loading and keep the receiver's current port. The
        // saved settings are still read, so OnDisable writes them back unchanged.
        if (externalReceiver.Model != null)
        {
            //hot start
            if (File.Exists(PATH))
            {
                JsonUtility.FromJsonOverwrite(File.ReadAllText(PATH), settings);
            }
            externalReceiver.gameObject.SetActive(true);
            return;
        }
        Load();
        externalReceiver.GetComponent<uOSC.uOscServer>().port = settings.vmcPort;
        externalReceiver.gameObject.SetActive(true);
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

        if (!string.IsNullOrEmpty(settings.avatarPath) && File.Exists(settings.avatarPath))
        {
            LoadAvatar(settings.avatarPath);
            Save();
        }
    }

    private void OnDisable()
    {
        Save();
    }

    public void OpenURL(string path)
    {
        Application.OpenURL(path);
    }
    public void LoadAvatar(string path)
    {
        GltfData data;
        try
        {
            // A parse failure is logged and returns before the current avatar is destroyed, so
            // that avatar stays loaded.
            data = new AutoGltfFileParser(path).Parse();
        }
        catch (Exception ex)
        {
            Debug.LogWarningFormat("parse error: {0}", ex);
            return;
        }
        // Only one avatar at a time; the previous one is destroyed once the new file parses.
        if (avatar != null)
        {
            Destroy(avatar);
        }

        try
        {
            // Each importer sits in a using block, so its context is disposed once the avatar is
            // set up. Any exception other than NotVrm0Exception propagates and skips the Wake call
            // below.
            using (var vrm = new VRMImporterContext(data))
            {
                var gltf = vrm.Load();
                avatar = gltf.gameObject;
                CacheHips();
                gltf.EnableUpdateWhenOffscreen();
                gltf.ShowMeshes();
                externalReceiver.Model = avatar;
            }
        }
        catch (NotVrm0Exception)
        {
            // The file parsed but holds no VRM 0 data, so it is imported as generic glTF with the
            // same setup steps.
            using (var loader = new ImporterContext(data))
            {
                var gltf = loader.Load();
                avatar = gltf.gameObject;
                CacheHips();
                gltf.EnableUpdateWhenOffscreen();
                gltf.ShowMeshes();
                externalReceiver.Model = avatar;
            }
        }

        PreviewCameraController.Wake();
    }

    private void CacheHips()
    {
        // Finds the hips by the fixed child path Root/J_Bip_C_Hips. If either is absent,
        // MonitorSettings keeps whatever it cached before.
        if (avatar)
        {
            var root = avatar.transform.Find("Root");
            if (root != null)
            {
                monitorSettings.cachedHips = root.Find("J_Bip_C_Hips");
                if (monitorSettings.cachedHips)
                {
                    monitorSettings.cachedHipPosition = monitorSettings.cachedHips.localPosition;
                }
            }
        }
    }
    public void OpenFileDialog()
    {
        string path = Directory.GetCurrentDirectory();
        if (!string.IsNullOrEmpty(settings.avatarPath))
        {
            path = Path.GetDirectoryName(settings.avatarPath);
        }

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Open VRM", path, "vrm", false);
        // Only the first selected path that exists is taken. If the dialog is cancelled,
        // avatarPath keeps its old value and that file is loaded again below.
        foreach (var p in paths)
        {
            if (File.Exists(p))
            {
                settings.avatarPath = p;
                break;
            }
        }

        if (!string.IsNullOrEmpty(settings.avatarPath) && File.Exists(settings.avatarPath))
        {
            LoadAvatar(settings.avatarPath);
            Save();
        }
    }
}
