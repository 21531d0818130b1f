// Stand-in for uOSC's OSC server, not the library itself: holds the port; nothing listens.
namespace uOSC
{
    public class uOscServer : UnityEngine.MonoBehaviour
    {
        public int port = 3333;
    }
}
