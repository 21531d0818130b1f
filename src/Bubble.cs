/*
 * Moves a bubble once BubbleWand has released it. The bubble drifts along its up axis plus gravity
 * with small random tilts, stretches its shader's Wand_Height, and destroys itself when lifeTime
 * runs out.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{
    private MeshRenderer meshRenderer;

    public float speed = 0.5f;
    public float wanderSpeed = 1f;
    public float lifeTime = 5f;
    public Vector3 gravity = new Vector3(0, -0.1f, 0);

    private float wandHeight;

    private float scale;

    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    void LateUpdate()
    {
        // While parented, the bubble is still on the wand and BubbleWand drives it.
        if (transform.parent != null)
        {
            return;
        }

        lifeTime -= Time.deltaTime;
        if(lifeTime <= 0)
        {
            Destroy(gameObject);
            // The material instance made by reading meshRenderer.material is not destroyed with
            // the bubble.
            Destroy(meshRenderer.material);
        }

        // Zero means the values have not been read yet, so the first released frame only reads
        // them.
        if(wandHeight == 0 || scale == 0)
        {
            wandHeight = meshRenderer.material.GetFloat("Wand_Height");
            scale = meshRenderer.material.GetFloat("Scale");
        }
        else
        {
            if (wandHeight > -scale * 2)
            {
                // A negative height moves 2.5% further from zero each frame until it reaches
                // −2×Scale; at release it is at most −Scale/2.
                wandHeight *= 1.025f;
                meshRenderer.material.SetFloat("Wand_Height", wandHeight);
            }
        }

        transform.position += transform.up * Time.deltaTime * speed + gravity * Time.deltaTime;
        // Each frame the bubble tilts randomly about X and Z by up to deltaTime × wanderSpeed
        // degrees.
        transform.rotation *= Quaternion.Euler(Random.Range(-Time.deltaTime, Time.deltaTime) * wanderSpeed, 0, Random.Range(-Time.deltaTime, Time.deltaTime) * wanderSpeed);
    }
}
