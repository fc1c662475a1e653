// Stand-in for the Unity engine's UI (not Unity itself): plain holders of what a text, an image and an input field show.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
        public Color color;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class InputField : Behaviour
    {
        public string text;
    }
}
