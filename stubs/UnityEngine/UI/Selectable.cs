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
        public Color selectedColor { get; set; }

        internal static ColorBlock defaultColorBlock => new ColorBlock { selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1) };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }

        internal static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
}
