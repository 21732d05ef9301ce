/*
 * Drives gamepad rumble from the camera's shake values on every physics step. FixedUpdate first
 * sets pauseRumble when the control scheme isn't "Gamepad", the player is dead, the mode is
 * neither Game nor EditMode, the level editor is editing, or the pause menu is open. It then
 * resumes or resets haptics when the state changes, writes the motor speeds, and clears
 * pauseRumble at the end, so an outside write to it lasts for one step only.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ControllerRumbleScript : MonoBehaviour
{
    /// <summary>
    /// Master switch: while it is false, both motors are held at zero.
    /// </summary>
    public static bool enableRumble;

    /// <summary>
    /// True while haptics are resumed, so ResumeHaptics and ResetHaptics each run once per change
    /// of state instead of on every step.
    /// </summary>
    private bool enableRumbleDoOnce;

    public static bool pauseRumble;

    public static void ResetRumble()
    {
        if (Gamepad.current != null)
        {
            Gamepad.current.ResetHaptics();
        }
    }

    private void FixedUpdate()
    {
        if (PlayerScript.instance.playerInput.currentControlScheme != "Gamepad" ||
            PlayerScript.instance.dead ||
           (ModeSelectorScript.instance.activeMode != ModeSelectorScript.ActiveMode.Game
        && ModeSelectorScript.instance.activeMode != ModeSelectorScript.ActiveMode.EditMode) ||
            LvlEditorScript.editMode ||
           PauseMenuScript.instance.gameObject.activeSelf)

        {
            pauseRumble = true;
        }

        if (enableRumble && !pauseRumble)
        {
            //Resume haptics
            if (Gamepad.current != null && !enableRumbleDoOnce)
            {
                Gamepad.current.ResumeHaptics();

                enableRumbleDoOnce = true;
            }
        }
        else
        {
            //Stop haptics
            if (Gamepad.current != null && enableRumbleDoOnce)
            {
                Gamepad.current.ResetHaptics();

                enableRumbleDoOnce = false;
            }
        }

        if (enableRumble && !pauseRumble)
        {
            if (Gamepad.current != null)
            {
                // The low-frequency motor takes the magnitude of the pushback shake speed; the
                // high-frequency motor takes the two shake amounts summed and clamped to 0..1, so
                // 0.7 plus 0.5 gives 1.
                Gamepad.current.SetMotorSpeeds(CameraScript.instance.pushbackShakeSpeed.magnitude, Mathf.Clamp01(CameraScript.instance.shakeAmount + CameraScript.instance.shakeAmountUnscaled));
            }
        }
        else
        {
            if (Gamepad.current != null)
            {
                Gamepad.current.SetMotorSpeeds(0, 0);
            }
        }

        pauseRumble = false;
    }
}
