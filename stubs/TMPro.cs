// Stands in for TextMeshPro in the Unity engine (TMPro): only the members that the game calls.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text = "";
        public float fontSize = 36;
        public Color color = Color.white;
    }
}
