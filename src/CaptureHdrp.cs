/*
 * Declares a component whose Start and Update do nothing.
 */
using UnityEngine;

public class CaptureHdrp : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
