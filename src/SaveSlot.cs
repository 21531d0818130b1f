using UnityEngine;

/// <summary>
/// One saved light setup in its own file. The default slot is saved at start with the rig's scene
/// values, so loading it resets the lights.
/// </summary>
public class SaveSlot : MonoBehaviour
{
    public LightSettings lightSettings;
    public string path;

    public void Save()
    {
        lightSettings.Save(path);
    }

    public void Load()
    {
        lightSettings.Load(path);
    }
}
