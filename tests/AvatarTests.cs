/*
 * Drives avatar loading through the scene's text commands: Open answers the file dialog by feeding
 * a path to standard input, and Avatar writes a small glTF binary to load. The tests check that a
 * loaded model replaces and destroys the previous one, that its path and the receiver port are
 * saved to settings_avatar.json and read at the next start, and that turning full movement off
 * returns the hips to their cached pose.
 */
using System;
using System.IO;
using System.Text;
using EVMC4U;
using UnityEngine;
using Xunit;

public class AvatarTests : SceneTest
{
    /// <summary>A GLB with only a JSON chunk: Root with the hips under it, and a Face node.</summary>
    static string Avatar(string file, bool vrm)
    {
        string json = "{\"asset\":{\"version\":\"2.0\"}," + (vrm ? "\"extensionsUsed\":[\"VRM\"]," : "") +
            "\"scene\":0,\"scenes\":[{\"nodes\":[0,2]}],\"nodes\":[{\"name\":\"Root\",\"children\":[1]}," +
            "{\"name\":\"J_Bip_C_Hips\",\"translation\":[0,0.9,0.1]},{\"name\":\"Face\",\"scale\":[2,2,2]}]}";
        // GLB chunks must be 4-byte aligned, so the JSON is padded with spaces up to the next
        // multiple of four; for example, 301 bytes become 304.
        var bytes = Encoding.UTF8.GetBytes(json.PadRight((json.Length + 3) / 4 * 4));
        using (var w = new BinaryWriter(File.Create(file)))
        {
            w.Write(0x46546C67);
            w.Write(2);
            // The total length is the 12-byte file header plus the 8-byte chunk header plus the
            // chunk data.
            w.Write(20 + bytes.Length);
            w.Write(bytes.Length);
            w.Write(0x4E4F534A);
            w.Write(bytes);
        }
        return Path.GetFullPath(file);
    }

    void Open(string line)
    {
        // The dialog reads its answer from Console.In, so the line must be in place before the
        // command runs.
        Console.SetIn(new StringReader(line + "\n"));
        Do("Avatar Settings.OpenFileDialog", "wait 1");
    }

    [Fact]
    public void OpenFileDialogLoadsVrmOrGltfAndReplacesTheAvatar()
    {
        Start();
        var receiver = Get<ExternalReceiver>("VMC Receiver");
        var monitor = Get<MonitorSettings>("Monitor Settings");
        Open(Avatar("first.vrm", true));
        var first = receiver.Model;
        Assert.Equal("first", first.name);
        var hips = first.transform.Find("Root").Find("J_Bip_C_Hips");
        Near(new Vector3(0, 0.9f, 0.1f), hips.localPosition);
        Near(new Vector3(2, 2, 2), first.transform.Find("Face").localScale);
        Assert.Same(hips, monitor.cachedHips);
        Assert.Equal(hips.localPosition, monitor.cachedHipPosition);

        Open(Avatar("second.glb", false));
        Assert.Equal("second", receiver.Model.name);
        // Unity-style equality makes a destroyed object compare equal to null, so this checks that
        // the old avatar was destroyed.
        Assert.True(first == null);

        var second = receiver.Model;
        // An empty answer reloads the path already saved, giving a fresh object with the same
        // name.
        Open("");
        Assert.Contains("second.glb", File.ReadAllText("settings_avatar.json"));
        Assert.True(second == null);
        Assert.Equal("second", receiver.Model.name);

        File.WriteAllText("broken.vrm", "not a model");
        second = receiver.Model;
        Open(Path.GetFullPath("broken.vrm"));
        Assert.Contains("Warning: parse error", log.ToString());
        Assert.Same(second, receiver.Model);
    }

    [Fact]
    public void SavedAvatarAndPortLoadAtNextStartUnlessHotStarted()
    {
        Start();
        Assert.Equal(39539, Get<uOSC.uOscServer>("VMC Receiver").port);
        Open(Avatar("saved.vrm", true));
        scene.Quit();
        File.WriteAllText("settings_avatar.json", File.ReadAllText("settings_avatar.json").Replace("39539", "40000"));

        Start();
        Assert.Equal("saved", Get<ExternalReceiver>("VMC Receiver").Model.name);
        Assert.Equal(40000, Get<uOSC.uOscServer>("VMC Receiver").port);
        Assert.True(scene.Find("VMC Receiver").activeSelf);
        scene.Quit();

        // Assigning a model before the first frame counts as a hot start: the saved avatar and
        // port are not applied, and the default port remains.
        Build();
        var model = new GameObject("Hot");
        Get<ExternalReceiver>("VMC Receiver").Model = model;
        Frames(1);
        Assert.Same(model, Get<ExternalReceiver>("VMC Receiver").Model);
        Assert.Equal(39539, Get<uOSC.uOscServer>("VMC Receiver").port);
        Assert.True(scene.Find("VMC Receiver").activeSelf);
    }

    [Fact]
    public void FullMovementOffPutsHipsBackAndOpenUrlGoesToTheBrowser()
    {
        Start();
        Open(Avatar("moving.vrm", true));
        var hips = Get<MonitorSettings>("Monitor Settings").cachedHips;
        hips.localPosition = new Vector3(1, 2, 3);
        Do("Full Movement Toggle.isOn false", "Monitor Settings.UIUpdate");
        Near(new Vector3(0, 0.9f, 0.1f), hips.localPosition);

        Do("Avatar Settings.OpenURL https://example.org/help");
        Assert.Contains("OpenURL: https://example.org/help", log.ToString());
    }
}
