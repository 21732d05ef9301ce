/*
 * Scrolls the credits text upward and closes the credits when the end marker rises past
 * Screen.height or when a confirm, pause or cancel input is pressed. Awake caches references and
 * hides the object. TriggerCredits resets the scroll and shows it, and CloseCredits picks the next
 * screen from the flag that TriggerCredits saved.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CreditsScript : MonoBehaviour
{
    public static CreditsScript instance;

    RectTransform creditsText;
    RectTransform endOfCredits;

    PlayerInput playerInput;

    private bool goToWorldScreenOnFinish;

    private void Awake()
    {
        instance = this;

        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

        creditsText = transform.Find("Canvas/Text").GetComponent<RectTransform>();
        endOfCredits = creditsText.Find("EndOfText").GetComponent<RectTransform>();

        // The object is hidden at load so the credits appear only through TriggerCredits, which
        // also turns the component back on.
        gameObject.SetActive(false);
    }

    public void TriggerCredits(bool goToWorldMap)
    {
        // The text starts 20 units below its anchor, so every run begins from the same place.
        creditsText.anchoredPosition = new Vector2(0, -20f);

        goToWorldScreenOnFinish = goToWorldMap;

        enabled = true; 
        gameObject.SetActive(true);
    }

    public void CloseCredits()
    {
        if (goToWorldScreenOnFinish)
        {
            // Both flags are set before the world map is activated, so it opens with the
            // new-island transition and the forced explosion.
            WorldMapScript.instance.doNewIslandTransition = true;
            WorldMapScript.instance.forceExplosion = true;

            ModeSelectorScript.instance.ActivateWorldMap();
        }
        else
        {
            ModeSelectorScript.instance.ActivateMainMenu();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The base scroll is 1 unit per frame scaled by RootScript.timescale; each of the three
        // stick and navigate inputs adds up to 10 more, so holding down (negative y) slows or
        // reverses it.
        creditsText.anchoredPosition += Vector2.up * 1f * RootScript.timescale;
        creditsText.anchoredPosition += Vector2.up * playerInput.actions["Move"].ReadValue<Vector2>().y * 10f * RootScript.timescale;
        creditsText.anchoredPosition += Vector2.up * playerInput.actions["L-Stick"].ReadValue<Vector2>().y * 10f * RootScript.timescale;
        creditsText.anchoredPosition += Vector2.up * playerInput.actions["Navigate"].ReadValue<Vector2>().y * 10f * RootScript.timescale;

        var skipCredits = playerInput.actions["Interact"].WasPressedThisFrame() || playerInput.actions["Pause"].WasPressedThisFrame() || playerInput.actions["Start"].WasPressedThisFrame() || playerInput.actions["Cancel"].WasPressedThisFrame()
                      || (Gamepad.current != null && (Gamepad.current.aButton.wasPressedThisFrame || Gamepad.current.bButton.wasPressedThisFrame));

        if (endOfCredits.position.y > Screen.height || skipCredits)
        {
            CloseCredits();
        }
    }
}
