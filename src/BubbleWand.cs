/*
 * Keeps one bubble attached to the wand, blowing it out while B is held and pulling it back
 * otherwise. Once progress reaches the bubble's scale, the bubble is detached and Bubble takes
 * over, and a new bubble spawns on the next frame.
 */
using UnityEngine;

public class BubbleWand : MonoBehaviour
{
    public GameObject bubblePrefab;

    public float blowSpeed = 0.5f;

    private MeshRenderer currentBubble;

    private float progress;

    public Vector2 scaleRange;
    private float scale;

    void LateUpdate()
    {
        if(!currentBubble)
        {
            currentBubble = Object.Instantiate(bubblePrefab).GetComponent<MeshRenderer>();
            currentBubble.transform.parent = transform;
            currentBubble.transform.localScale = Vector3.one;
            currentBubble.transform.localRotation = Quaternion.identity;
            currentBubble.transform.localPosition = Vector3.zero;
            // A random size within scaleRange sets the shader's Scale and outer wand height, and a
            // random Time_Offset gives each bubble a different phase.
            scale = Random.Range(scaleRange.x, scaleRange.y);
            currentBubble.material.SetFloat("Scale", scale);
            currentBubble.material.SetFloat("Wand_Height_Outer", scale);
            currentBubble.material.SetFloat("Time_Offset", Random.Range(-500f, 500f));
            currentBubble.gameObject.SetActive(true);

            progress = 0;
        }

        if (currentBubble)
        {
            if (Input.GetKey(KeyCode.B))
            {
                progress += Time.deltaTime * blowSpeed;
            }
            else
            {
                // The bubble retracts twice as fast as it is blown, and never goes below 0.
                progress -= Time.deltaTime * blowSpeed * 2;
                progress = Mathf.Clamp(progress, 0, float.PositiveInfinity);
            }

            // With scale 1, the bubble starts at height −0.5 with Wand_Height 0.5; at progress 1
            // it is at 0.5 with Wand_Height −0.5 and is released.
            currentBubble.transform.localPosition = new Vector3(0, (-scale / 2) + progress, 0);
            currentBubble.material.SetFloat("Wand_Height", scale / 2 - progress);

            if(progress >= scale)
            {
                // Unparenting is what lets Bubble's LateUpdate start moving it.
                currentBubble.transform.parent = null;
                currentBubble = null;
            }          
        }
    }
}
