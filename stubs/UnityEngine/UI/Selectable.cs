// Stand-in for UnityEngine.UI selectables (Selectable, Button) with their ColorBlock and Navigation settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        bool isInteractable = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        /// <summary>Turning it off deselects it when it is the EventSystem's selection, as in Unity.</summary>
        public bool interactable
        {
            get { return isInteractable; }
            set
            {
                isInteractable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }
    }

    public class Button : Selectable { }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1, 1, 1, 1),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5f),
            colorMultiplier = 1,
            fadeDuration = 0.1f
        };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
}
