// Stand-in for the Input System's controls and devices (InputControl, ButtonControl, StickControl, Gamepad, Switch and DualShock pads), read from the stand-in device.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        /// <summary>The stand-in device path this control reads, e.g. "&lt;Gamepad&gt;/buttonSouth".</summary>
        internal readonly string standInPath;

        internal InputControl(string name, string standInPath)
        {
            this.name = name;
            this.standInPath = standInPath;
        }

        public string name { get; }
        public string path => "/" + standInPath.Replace("<", "").Replace(">", "");

        public override string ToString() => GetType().Name + ":" + path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name, string standInPath) : base(name, standInPath) { }

        public abstract TValue ReadValue();
    }

    public class InputDevice : InputControl
    {
        internal InputDevice(string layout) : base(layout, "<" + layout + ">") { }
    }

    /// <summary>
    /// The gamepad: current while the stand-in device has one connected (a gamepad control was set), else null.
    /// Motor speeds are stored (lowFrequencyMotorSpeed, highFrequencyMotorSpeed).
    /// </summary>
    public class Gamepad : InputDevice
    {
        static Gamepad connected;

        static Gamepad() => StandInPlayerLoop.OnReset += () => connected = null;

        internal float lowFrequencyMotorSpeed, highFrequencyMotorSpeed;

        internal Gamepad() : base("Gamepad")
        {
            aButton = Button("buttonSouth");
            bButton = Button("buttonEast");
            leftShoulder = Button("leftShoulder");
            rightShoulder = Button("rightShoulder");
            leftTrigger = Button("leftTrigger");
            rightTrigger = Button("rightTrigger");
            startButton = Button("start");
            selectButton = Button("select");
            leftStick = new StickControl("leftStick", "<Gamepad>/leftStick");
            rightStick = new StickControl("rightStick", "<Gamepad>/rightStick");
        }

        static ButtonControl Button(string control) => new ButtonControl(control, "<Gamepad>/" + control);

        public static Gamepad current => InputAction.gamepadConnected ? connected ?? (connected = new Gamepad()) : null;

        public ButtonControl aButton { get; }
        public ButtonControl bButton { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            // The speeds are only kept in these fields to be read back, so no pad rumbles. Unity's
            // SetMotorSpeeds sends them to the device.
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }

        /// <summary>Haptics are never paused in the stand-in, so there is nothing to resume.</summary>
        public void ResumeHaptics() { }

        public void ResetHaptics()
        {
            lowFrequencyMotorSpeed = highFrequencyMotorSpeed = 0;
        }
    }

    /// <summary>Reads the stand-in device: a control's value, or a stick's direction ("/up", "/x", ...) from the stick's value.</summary>
    internal static class StandInControls
    {
        internal static object Read(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            object value = InputAction.StandInValue(path);
            int slash = path.LastIndexOf('/');
            if (value != null || slash <= 0 || !(InputAction.StandInValue(path.Substring(0, slash)) is Vector2 v)) return value;
            switch (path.Substring(slash + 1))
            {
                case "up": return Mathf.Max(v.y, 0);
                case "down": return Mathf.Max(-v.y, 0);
                case "left": return Mathf.Max(-v.x, 0);
                case "right": return Mathf.Max(v.x, 0);
                case "x": return v.x;
                case "y": return v.y;
                default: return null;
            }
        }

        internal static float ToFloat(object value)
        {
            switch (value)
            {
                case bool b: return b ? 1 : 0;
                case float f: return f;
                case double d: return (float)d;
                case int i: return i;
                case Vector2 v: return v.magnitude;
                default: return 0;
            }
        }

        internal static Vector2 ToVector2(object value)
        {
            switch (value)
            {
                case Vector2 v: return v;
                case Vector3 v3: return new Vector2(v3.x, v3.y);
                case null: return Vector2.zero;
                default: return new Vector2(ToFloat(value), 0);
            }
        }

        internal static float Magnitude(object value) => value is Vector2 v ? v.magnitude : Mathf.Abs(ToFloat(value));
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal AxisControl(string name, string standInPath) : base(name, standInPath) { }

        public override float ReadValue() => StandInControls.ToFloat(StandInControls.Read(standInPath));
    }

    public class ButtonControl : AxisControl
    {
        internal ButtonControl(string name, string standInPath) : base(name, standInPath) { }

        public bool wasPressedThisFrame => InputAction.StandInPressedThisFrame(standInPath);
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string name, string standInPath) : base(name, standInPath) { }

        public override Vector2 ReadValue() => StandInControls.ToVector2(StandInControls.Read(standInPath));
    }

    public class StickControl : Vector2Control
    {
        internal StickControl(string name, string standInPath) : base(name, standInPath) { }
    }
}

namespace UnityEngine.InputSystem.Switch
{
    /// <summary>A Nintendo Switch Pro controller. The stand-in's gamepad is a plain Gamepad, never this.</summary>
    public class SwitchProControllerHID : Gamepad
    {
        internal SwitchProControllerHID() { }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    /// <summary>A PlayStation controller. The stand-in's gamepad is a plain Gamepad, never this.</summary>
    public class DualShockGamepad : Gamepad
    {
        internal DualShockGamepad() { }
    }
}
