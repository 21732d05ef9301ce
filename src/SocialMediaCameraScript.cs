/*
 * Lets a gamepad fly this camera freely whenever a gamepad is connected and the cinematic
 * character is not in arm-control mode. B restores the starting pose.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class SocialMediaCameraScript : MonoBehaviour {

    Vector3 startPos;
    Quaternion startRot;

    void Start() {
        startPos = transform.position;
        startRot = transform.rotation;
    }

    void Update() {

        if (!CinematicCharacterForSocialMediaScript.controlArms && Gamepad.current != null) {

            Vector2 leftStickInput = Gamepad.current.leftStick.ReadValue();
            Vector2 rightStickInput = Gamepad.current.rightStick.ReadValue();

            // Shoulders scale movement speed: holding the right shoulder alone gives a factor of
            // 0.1, and the left shoulder alone gives 1.9.
            float upDownInput = Gamepad.current.rightShoulder.ReadValue() - Gamepad.current.leftShoulder.ReadValue();
            // Triggers move the camera along its own up axis.
            float archInput = Gamepad.current.rightTrigger.ReadValue() - Gamepad.current.leftTrigger.ReadValue();

            transform.position += (transform.right * leftStickInput.x + transform.forward * leftStickInput.y + transform.up * archInput) * (1 - upDownInput*0.9f) * Time.deltaTime;
            transform.Rotate(Vector3.up, rightStickInput.x * 100 * Time.deltaTime);
            // Stick y is negated, so pushing up pitches the camera up.
            transform.Rotate(Vector3.right, rightStickInput.y * -100 * Time.deltaTime);

            if (Gamepad.current.bButton.wasPressedThisFrame) {
                transform.position = startPos;
                transform.rotation = startRot;
            }
        }
    }
}
