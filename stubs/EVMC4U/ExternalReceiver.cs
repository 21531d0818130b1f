// Stand-in for EVMC4U's VMC protocol receiver, not the library itself: holds the model and the flags.
using UnityEngine;

namespace EVMC4U
{
    public class ExternalReceiver : MonoBehaviour
    {
        public GameObject Model;
        public bool RootPositionSynchronize = true, RootRotationSynchronize = true;
        public bool BonePositionFilterEnable, BoneRotationFilterEnable;
    }
}
