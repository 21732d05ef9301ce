// Stand-in for the Input System's PlayerInput: an action asset with one enabled (current) map and the control scheme of the device used last; no messages are sent.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        InputActionAsset asset;
        InputActionMap current;
        bool inputActive;

        public InputActionAsset actions
        {
            get { return asset; }
            set
            {
                if (asset == value) return;
                bool wasActive = inputActive;
                if (asset != null) DeactivateInput();
                current = null;
                asset = value;
                if (asset != null && (wasActive || enabledState)) ActivateInput();
            }
        }

        /// <summary>Setting it disables the old map and enables the new one, as in Unity.</summary>
        public InputActionMap currentActionMap
        {
            get { return current; }
            set
            {
                InputActionMap old = current;
                current = null;
                old?.Disable();
                current = value;
                current?.Enable();
            }
        }

        /// <summary>"Gamepad" when a gamepad was the device used last, else "Keyboard&amp;Mouse".</summary>
        public string currentControlScheme => asset == null ? null : InputAction.lastDevice == "Gamepad" ? "Gamepad" : "Keyboard&Mouse";

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            if (asset == null)
            {
                Debug.Log("Cannot switch to action map '" + mapNameOrId + "': no actions are set on PlayerInput '" + name + "'");
                return;
            }
            InputActionMap map = asset.FindActionMap(mapNameOrId);
            if (map == null)
            {
                Debug.Log("Cannot find action map '" + mapNameOrId + "' in actions '" + asset.name + "'");
                return;
            }
            currentActionMap = map;
        }

        public void ActivateInput()
        {
            inputActive = true;
            if (asset == null) return;
            // With no current map, the asset's first map is enabled.
            if (current == null) currentActionMap = asset.maps.Count > 0 ? asset.maps[0] : null;
            else current.Enable();
        }

        public void DeactivateInput()
        {
            current?.Disable();
            inputActive = false;
        }

        void OnEnable()
        {
            if (asset != null) ActivateInput();
        }

        void OnDisable() => DeactivateInput();
    }
}
