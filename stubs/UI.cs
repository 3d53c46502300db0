// Stands in for the Unity engine's UI package (UnityEngine.UI): only the members that the game calls.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }
}
