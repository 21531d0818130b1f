/*
 * Drives an orbit-style preview camera that only responds while the pointer hovers its view, with
 * sleep handling that turns the camera off when idle. PointerEnter and PointerExit set the hover
 * flag, and Update reads mouse buttons, WASD and Shift each frame to move, pan or rotate the
 * camera. Any movement, or a left click through Wake, refreshes the activity time. Once
 * SLEEP_DELAY seconds pass with no activity, the camera is disabled and disableOverlay is shown.
 */
using UnityEngine;

public class PreviewCameraController : MonoBehaviour
{
    private static PreviewCameraController instance;
    
    public float moveSpeed = 1;
    public float panSpeed = 1;
    public float rotateSpeed = 1;
    public float turbo = 2f;
    [Min(1)] public float maxRange = 7;
    /// <summary>
    /// Starting far in the past means the camera begins asleep until the first interaction.
    /// </summary>
    private float lastModifyTime = -1000f;
    private bool hovered;
    private bool moving;
    private bool pan;
    private const float SLEEP_DELAY = 10;
    private Camera cam;
    private Vector3 prevMousePosition;

    public GameObject disableOverlay;
    
    private void Start()
    {
        cam = GetComponent<Camera>();

        instance = this;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && hovered) {
            Wake();
        }
        
        if(Input.GetMouseButtonDown(1) && hovered) {
            moving = true;
            pan = false;
        }

        if (Input.GetMouseButtonDown(2) && hovered) {
            moving = true;
            pan = true;
        }

        // A left click outside the view also ends dragging, so releasing a button elsewhere cannot
        // leave movement stuck on.
        if(Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2) || (Input.GetMouseButtonDown(0) && !hovered)) {
            moving = false;
        }

        if(moving) {
            lastModifyTime = Time.time;
            var moveVector = Vector2.zero;
            if(Input.GetKey(KeyCode.W)) {
                moveVector += Vector2.up;
            }
            if(Input.GetKey(KeyCode.S)) {
                moveVector += Vector2.down;   
            }
            if(Input.GetKey(KeyCode.A)) {
                moveVector += Vector2.left;   
            }
            if(Input.GetKey(KeyCode.D)) {
                moveVector += Vector2.right;   
            }

            // Both vectors use the raw pixel mouse delta since the last frame and are not scaled
            // by deltaTime, while WASD movement is; turbo affects move and pan but not rotation.
            var panVector = (Vector2)(Input.mousePosition - prevMousePosition);
            panVector *= panSpeed;
            
            var rotateVector = (Vector2)(Input.mousePosition - prevMousePosition);
            rotateVector *= rotateSpeed;
            
            moveVector *= moveSpeed * Time.deltaTime;

            if(Input.GetKey(KeyCode.LeftShift)) {
                moveVector *= turbo;   
                panVector *= turbo;
            }
            
            // TransformPoint maps the local offset, with WASD y on the local z axis, so W moves
            // forward along the camera's own facing.
            cam.transform.position = cam.transform.TransformPoint(new Vector3(moveVector.x, 0, moveVector.y));
            if(!pan) {
                // Horizontal mouse motion adds yaw and vertical motion subtracts pitch, so
                // dragging up tilts the view up.
                cam.transform.rotation = Quaternion.Euler(cam.transform.rotation.eulerAngles + new Vector3(-rotateVector.y, rotateVector.x, 0));
            } else {
                // Panning shifts the camera along its local x and y axes, with z left at zero.
                cam.transform.position = cam.transform.TransformPoint(panVector);
            }

            // Keeps the camera within maxRange of the world origin; for example, position (0,0,10)
            // with maxRange 7 becomes (0,0,7).
            if(cam.transform.position.magnitude > maxRange) {
                cam.transform.position = cam.transform.position.normalized * maxRange;
            }
        }
        prevMousePosition = Input.mousePosition;
        
        if(Time.time > lastModifyTime + SLEEP_DELAY) {
            cam.enabled = false;
            disableOverlay.SetActive(true);
        }
        else {
            cam.enabled = true;
            disableOverlay.SetActive(false);
        }
    }

    public void PointerEnter() {
        hovered = true;
    }

    public void PointerExit() {
        hovered = false;
    }

    /// <summary>
    /// Resetting to the initial past time makes the next Update disable the camera.
    /// </summary>
    public void Sleep() {
        lastModifyTime = -1000;
    }

    private void InternalWake() {
        lastModifyTime = Time.time;
    }
    
    /// <summary>
    /// Works through the instance set in Start, so calls made before Start runs do nothing.
    /// </summary>
    public static void Wake() {
        if (instance != null) {
            instance.InternalWake();   
        }
    }
}
