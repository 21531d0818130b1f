/*
 * Simulates a row of objects sliding along a straight rail that runs length units along this
 * transform's forward axis, under a gravity vector with static and sliding friction. Each object's
 * place is a fraction t of the rail, and Start packs their offsets from their widths. Update
 * integrates velocity, passes half the speed to a neighbor on contact, clamps each object between
 * its end stops, and places it with MoveToPosition. The fastest contact in a frame sets the volume
 * of a random clip.
 */
using UnityEngine;

public class TransformSlider : MonoBehaviour
{
    [System.Serializable]
    public struct SliderTransform
    {
        public Transform transform;
        [HideInInspector]
        public float t;
        [HideInInspector]
        public float velocity;
        [Range(0f, 1f)]
        public float staticFriction;
        [Range(0f, 1f)]
        public float slidingFriction;
        [Range(0f, 180f)]
        public float maxAngleStart;
        [Range(0f, 180f)]
        public float maxAngleEnd;
        public float width;
        [HideInInspector]
        public float offset;
    }

    [Min(0.01f)]
    public float length = 0.1f;
    public float scale = 0.05f;
    public Vector3 gravity;

    public AnimationCurve scaleCurve = AnimationCurve.Linear(0, 1, 1, 0.5f);

    [HideInInspector]
    public AudioSource audioSource;
    [Min(0f)]
    public float velocityVolumeMultiplier;
    public AudioClip[] audioClips;

    public SliderTransform[] sliderTransforms;

    private float totalOffset;

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * length);
        const int segments = 13;
        for (int i = 0; i < segments; i++)
        {
            float t = i * (1f / (segments - 1));
            Gizmos.DrawWireSphere(Vector3.Lerp(transform.position, transform.position + transform.forward * length, t), scaleCurve.Evaluate(t) * scale);
        }
    }
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        totalOffset = 0;
        for (int i = 0; i < sliderTransforms.Length; i++)
        {
            sliderTransforms[i].t = 1;
            sliderTransforms[i].offset = totalOffset;
            // Offsets are widths as rail fractions, summed in order. With length 0.1 and widths
            // 0.02 and 0.03, the offsets are 0 and 0.2 and totalOffset is 0.5.
            totalOffset += sliderTransforms[i].width / length;
        }
    }

    void Update()
    {
        // Angle of the rail from horizontal, in radians. It is 0 when forward is square to gravity
        // and negative when forward points downhill; Mathf.Sign gives 1 at 0.
        float gravityAngle = Mathf.Deg2Rad * (Vector3.Angle(gravity, transform.forward) - 90);
        float gravitySign = Mathf.Sign(gravityAngle);
        gravityAngle = Mathf.Abs(gravityAngle);
        float audioVelocity = 0;
        for (int i = 0; i < sliderTransforms.Length; i++)
        {
            //static friction on start
            float friction = sliderTransforms[i].staticFriction;
            if (sliderTransforms[i].velocity != 0)
            {
                friction = sliderTransforms[i].slidingFriction;
            }
            //move according to angle and friction
            float accel = gravity.magnitude * (Mathf.Sin(gravityAngle) - Mathf.Cos(gravityAngle) * friction);
            bool invert = accel < 0;
            accel *= -gravitySign;
            sliderTransforms[i].velocity += accel * Time.deltaTime;
            if (invert)
            {
                // When friction wins, any velocity that would point uphill is zeroed, so friction
                // can stop an object but never reverse it.
                if (sliderTransforms[i].velocity > 0 && gravitySign > 0)
                {
                    sliderTransforms[i].velocity = 0;
                }
                if (sliderTransforms[i].velocity < 0 && gravitySign < 0)
                {
                    sliderTransforms[i].velocity = 0;
                }
            }
            float prevVelocity = 0;
            float prevT = sliderTransforms[i].t;
            float velocitySign = Mathf.Sign(sliderTransforms[i].velocity);
            // Velocity is in world units, so t moves by velocity / length per second. For example,
            // 0.05 units/s on a rail of 0.1 over 0.02 s adds 0.01.
            sliderTransforms[i].t += sliderTransforms[i].velocity / length * Time.deltaTime;
            if (velocitySign > 0)
            {
                //rightward, check right for collisions
                int j = i + (int)velocitySign;
                // Contact happens when this object's edge, a quarter width from its centre, passes
                // the neighbor's. The neighbor then gains half the velocity, this object keeps
                // half, and its step is undone.
                if (j >= 0 && j < sliderTransforms.Length && sliderTransforms[i].t + (sliderTransforms[i].width / length / 4) > sliderTransforms[j].t - (sliderTransforms[j].width / length / 4))
                {
                    prevVelocity = Mathf.Abs(sliderTransforms[i].velocity);
                    sliderTransforms[j].velocity += sliderTransforms[i].velocity / 2;
                    sliderTransforms[i].velocity = sliderTransforms[i].velocity / 2;
                    sliderTransforms[i].t = prevT;
                }
            }
            else if (velocitySign < 0)
            {
                //leftward, check left for collisions
                int k = i + (int)velocitySign;
                if (k >= 0 && k < sliderTransforms.Length && sliderTransforms[i].t - (sliderTransforms[i].width / length / 4) < sliderTransforms[k].t + (sliderTransforms[k].width / length / 4))
                {
                    prevVelocity = Mathf.Abs(sliderTransforms[i].velocity);
                    sliderTransforms[k].velocity += sliderTransforms[i].velocity / 2;
                    sliderTransforms[i].velocity = sliderTransforms[i].velocity / 2;
                    sliderTransforms[i].t = prevT;
                }
            }
            // totalOffset − offset is the width of this object and all after it, so the right stop
            // leaves room for them; in the example above the stops are 0.5 and 0.7. Hitting either
            // stop zeroes prevVelocity, so end stops make no sound.
            if (sliderTransforms[i].t >= 1 - (totalOffset - sliderTransforms[i].offset))
            {
                //right boundary
                sliderTransforms[i].t = 1 - (totalOffset - sliderTransforms[i].offset);
                sliderTransforms[i].velocity = 0;
                prevVelocity = 0;
            }
            if (sliderTransforms[i].t <= sliderTransforms[i].offset)
            {
                //left boundary
                sliderTransforms[i].t = sliderTransforms[i].offset;
                sliderTransforms[i].velocity = 0;
                prevVelocity = 0;
            }
            audioVelocity = Mathf.Max(prevVelocity, audioVelocity);
            float targetAngle = Mathf.Lerp(sliderTransforms[i].maxAngleStart, sliderTransforms[i].maxAngleEnd, sliderTransforms[i].t);
            MoveToPosition(sliderTransforms[i].transform, targetAngle, sliderTransforms[i].t);
        }
        //play sound
        if (audioSource != null && audioSource.enabled && audioVelocity > 0 && audioClips.Length > 0 && !audioSource.isPlaying)
        {
            audioSource.PlayOneShot(audioClips[Random.Range(0, audioClips.Length)], Mathf.Clamp01(audioVelocity * velocityVolumeMultiplier));
            audioSource.pitch = Random.Range(0.95f, 1.05f);
        }
    }

    void MoveToPosition(Transform trans, float targetAngle, float t)
    {
        float targetScale = scaleCurve.Evaluate(t) * scale;
        //project onto rail
        trans.position = Vector3.Lerp(transform.position, transform.position + transform.forward * length, t);
        //rotate to match gravity, ignore up axis
        trans.LookAt(transform.position + transform.forward * length * 2, -gravity);
        //move towards surface of rail
        trans.position += trans.up * targetScale;
        //limit angle change (keyboard key relying on this to reset)
        Quaternion prev = trans.rotation;
        // prev is the rail-aligned orientation, and the gravity-facing one is reached only up to
        // targetAngle degrees. A limit of 0 therefore keeps the object on the rail's orientation.
        trans.LookAt(trans.position + gravity, trans.forward);
        trans.rotation *= Quaternion.Euler(-90f, 0f, 0f);
        trans.rotation = Quaternion.RotateTowards(prev, trans.rotation, targetAngle);
    }
}
