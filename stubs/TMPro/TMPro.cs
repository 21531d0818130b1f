// Stand-in for TextMesh Pro (TMPro), not the package itself: holds the text.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }
}
