// Stand-in for Unity's old Input class and KeyCode: keys, mouse buttons and buttons read the stand-in device (InputAction.StandInSet).
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>The keys the game reads, with Unity's values.</summary>
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Space = 32,
        K = 107,
        Home = 278,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
    }

    public static class Input
    {
        static readonly string[] mouseButtons = { "<Mouse>/leftButton", "<Mouse>/rightButton", "<Mouse>/middleButton" };

        /// <summary>The Input System control of a key: "&lt;Keyboard&gt;/space", "/enter", "/leftShift", "/f1", "/k"...</summary>
        static string KeyPath(KeyCode key)
        {
            if (key == KeyCode.Return) return "<Keyboard>/enter";
            string n = key.ToString();
            return "<Keyboard>/" + char.ToLowerInvariant(n[0]) + n.Substring(1);
        }

        /// <summary>The Input Manager's buttons the game reads, as device controls.</summary>
        static string ButtonPath(string buttonName)
        {
            switch (buttonName)
            {
                case "Jump": return "<Keyboard>/space";
                case "XButton": return "<Gamepad>/buttonWest";
                default: return null;
            }
        }

        static string MousePath(int button) => button >= 0 && button < mouseButtons.Length ? mouseButtons[button] : null;

        static bool Held(string path) => path != null && InputAction.StandInPressed(path);

        static bool Down(string path) => path != null && InputAction.StandInPressedThisFrame(path);

        public static bool GetKey(KeyCode key) => Held(KeyPath(key));

        public static bool GetKeyDown(KeyCode key) => Down(KeyPath(key));

        public static bool GetMouseButton(int button) => Held(MousePath(button));

        public static bool GetMouseButtonDown(int button) => Down(MousePath(button));

        public static bool GetButton(string buttonName) => Held(ButtonPath(buttonName));

        public static bool GetButtonDown(string buttonName) => Down(ButtonPath(buttonName));

        public static bool anyKey => InputAction.AnyPressed(false);

        public static bool anyKeyDown => InputAction.AnyPressed(true);

        /// <summary>"&lt;Mouse&gt;/position" in pixels, z 0.</summary>
        public static Vector3 mousePosition
        {
            get
            {
                switch (InputAction.StandInValue("<Mouse>/position"))
                {
                    case Vector2 v: return new Vector3(v.x, v.y, 0);
                    case Vector3 v3: return new Vector3(v3.x, v3.y, 0);
                    default: return Vector3.zero;
                }
            }
        }
    }
}
