using UnityEngine;

/// <summary>
/// Renders the monitor's reflection camera on every frameCountToRender-th frame; 0 never renders.
/// </summary>
public class MonitorReflection : MonoBehaviour
{
    public int frameCountToRender = 1;
    public Camera reflectionCamera;

    private void Update()
    {
        reflectionCamera.enabled = frameCountToRender > 0 && Time.frameCount % frameCountToRender == 0;
    }
}
