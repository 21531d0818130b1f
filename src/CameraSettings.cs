/*
 * Keeps a saved pose and field of view for the output camera while the user frames a shot on a
 * separate preview camera. Apply takes the preview camera's pose as the new target and saves it.
 * Update then animates the output camera from the previous saved pose to that target over
 * animationTime, along animationCurve. Clear puts the preview camera back to the saved pose. Start
 * seeds settings from the output camera, loads the file, and applies instantly.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CameraSettings : MonoBehaviour
{
    private class InternalSettings
    {
        public Vector3 position;
        public Vector3 angle;
        public float fov = 45;
    }
    private const string PATH = "settings_camera.json";
    private InternalSettings settings;
    public Camera previewCamera, outputCamera;

    public Transform bodyTransform, faceTransform;

    public Slider fovSlider;
    public float animationTime = .5f;
    public AnimationCurve animationCurve;
    private Vector3 targetPosition;
    private Quaternion targetRotation;
    private float targetFov;

    private Vector3 prevPosition;
    private Quaternion prevRotation;
    private float prevFov;

    private float lerpStartTime;

    private bool lerp;
    private void Start()
    {
        settings = new InternalSettings();
        settings.position = outputCamera.transform.position;
        settings.angle = outputCamera.transform.rotation.eulerAngles;
        settings.fov = outputCamera.fieldOfView;

        Load();
        Apply(true);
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
            // A saved value outside the slider's range but within 1 to 179 degrees widens the
            // range so Clear can show it. For example, a 30 to 90 slider with a saved 20 gets a
            // minimum of 20.
            if (settings.fov < fovSlider.minValue && settings.fov > 1 && settings.fov <= 179)
            {
                fovSlider.minValue = settings.fov;
            }
            if (settings.fov > fovSlider.maxValue && settings.fov > 1 && settings.fov <= 179)
            {
                fovSlider.maxValue = settings.fov;
            }
        }
        Clear();
    }

    private void OnDisable()
    {
        Save();
    }
    public void Apply(bool instant = false)
    {
        // The animation starts from the last saved pose, not the output camera's current pose, so
        // calling Apply mid-animation restarts from the previous target.
        prevPosition = settings.position;
        prevRotation = Quaternion.Euler(settings.angle);
        prevFov = settings.fov;
        targetPosition = previewCamera.transform.position;
        targetRotation = previewCamera.transform.rotation;
        targetFov = previewCamera.fieldOfView;
        settings.position = targetPosition;
        settings.angle = targetRotation.eulerAngles;
        settings.fov = targetFov;
        lerpStartTime = Time.time;
        if (instant)
        {
            //trick for instant set
            lerpStartTime = -1000;
        }
        lerp = true;
    }

    public void Clear()
    {
        previewCamera.transform.position = settings.position;
        previewCamera.transform.rotation = Quaternion.Euler(settings.angle);
        previewCamera.fieldOfView = settings.fov;
        fovSlider.value = settings.fov;
    }

    /// <summary>
    /// Changes only the preview camera; the output camera follows on the next Apply.
    /// </summary>
    public void SliderUpdate()
    {
        previewCamera.fieldOfView = fovSlider.value;
        PreviewCameraController.Wake();
    }

    private void Update()
    {
        //Not using Time.deltaTime here due to chance of slider weirdness
        if (lerp)
        {
            float time = (Time.time - lerpStartTime) / animationTime;
            time = Mathf.Clamp01(time);
            float curveValue = animationCurve.Evaluate(time);
            // Forcing 1 lands exactly on the target even if the curve's last key is not 1, and it
            // ends the animation.
            if (time >= 1)
            {
                curveValue = 1;
                lerp = false;
            }
            outputCamera.fieldOfView = Mathf.Lerp(prevFov, targetFov, curveValue);
            outputCamera.transform.position = Vector3.Lerp(prevPosition, targetPosition, curveValue);
            outputCamera.transform.rotation = Quaternion.Slerp(prevRotation, targetRotation, curveValue);
        }
    }
    public void AlignBody()
    {
        AlignWithTransform(bodyTransform);
    }
    public void AlignFace()
    {
        AlignWithTransform(faceTransform);
    }

    public void AlignWithTransform(Transform t)
    {
        previewCamera.transform.position = t.position;
        previewCamera.transform.rotation = t.rotation;
        PreviewCameraController.Wake();
    }
}
