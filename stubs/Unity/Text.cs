// A plain stand-in for the Unity engine, written for this project: TextMesh Pro's text and input
// field components, holding what the game sets.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center, BottomRight }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public string text = "";
        public void ActivateInputField() { }
    }
}
