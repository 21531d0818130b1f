// Stand-in for uDesktopDuplication, not the library itself: stands for the desktop and its monitors.
namespace uDesktopDuplication
{
    public class Texture : UnityEngine.MonoBehaviour
    {
        public int monitorId;
    }

    public static class Manager
    {
        public static int monitorCount = 1;
    }
}
