// Stand-in of the Unity engine (UnityEngine.UI: Graphic, Text, Image, RawImage, Selectable,
// Button, Toggle, InputField), written for running the game's scripts here. Nothing is drawn;
// each widget keeps its state for the host to read.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        float fill = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        [System.NonSerialized] internal static Selectable selected;
        public void Select() => selected = this;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; } = true;
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
        [System.NonSerialized] internal bool focused;
        [System.NonSerialized] internal int caret;
        public void ActivateInputField() { focused = true; }
        public void MoveTextEnd(bool shift) { caret = text?.Length ?? 0; }
    }
}
