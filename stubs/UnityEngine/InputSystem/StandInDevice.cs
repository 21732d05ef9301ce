// Stand-in for the input devices (keyboard, mouse, gamepad) behind the Input System and the old Input class.
// A test or the host presses a control with InputAction.StandInSet; nothing is pressed until then.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public partial class InputAction
    {
        static readonly Dictionary<string, (object value, int pressFrame)> controls = new Dictionary<string, (object, int)>();
        internal static bool gamepadConnected;
        internal static string lastDevice = "Keyboard";

        static InputAction() => StandInPlayerLoop.OnReset += () => { controls.Clear(); gamepadConnected = false; lastDevice = "Keyboard"; };

        /// <summary>
        /// Stand-in hook: sets a control, named by its Input System path ("&lt;Keyboard&gt;/space",
        /// "&lt;Mouse&gt;/leftButton", "&lt;Mouse&gt;/position", "&lt;Gamepad&gt;/buttonSouth", "&lt;Gamepad&gt;/leftStick"),
        /// to a bool, a float or a Vector2; false, 0 or zero releases it. A press set between frames counts as
        /// pressed in the next frame. Setting a gamepad control connects a gamepad.
        /// </summary>
        public static void StandInSet(string path, object value)
        {
            bool wasPressed = StandInPressed(path);
            int frame = controls.TryGetValue(path, out var old) ? old.pressFrame : -1;
            controls[path] = (value, !wasPressed && IsPressed(value) ? Time.frameCount + 1 : frame);
            lastDevice = path.StartsWith("<Gamepad>") ? "Gamepad" : path.StartsWith("<Mouse>") ? "Mouse" : "Keyboard";
            gamepadConnected |= lastDevice == "Gamepad";
        }

        internal static object StandInValue(string path) => controls.TryGetValue(path, out var c) ? c.value : null;

        internal static bool StandInPressed(string path) => IsPressed(StandInValue(path));

        internal static bool StandInPressedThisFrame(string path)
            => controls.TryGetValue(path, out var c) && IsPressed(c.value) && c.pressFrame == Time.frameCount;

        internal static bool AnyPressed(bool thisFrame)
        {
            foreach (var pair in controls)
            {
                if (!pair.Key.EndsWith("/position") && IsPressed(pair.Value.value) && (!thisFrame || pair.Value.pressFrame == Time.frameCount)) return true;
            }
            return false;
        }

        static bool IsPressed(object value)
        {
            switch (value)
            {
                case bool b: return b;
                case float f: return f > 0.5f || f < -0.5f;
                case Vector2 v: return v.sqrMagnitude > 0.25f;
                default: return false;
            }
        }
    }
}
