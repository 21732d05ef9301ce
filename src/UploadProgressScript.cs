/*
 * Shows a modal upload screen. Showing it clears UI selection, deactivates PlayerInput and makes
 * the campaign edit menu non-interactive; hiding it reverses these steps. Awake hides it straight
 * away, and while it is visible Update spins the loading icon by 5 degrees per unit of unscaled
 * timescale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class UploadProgressScript : MonoBehaviour
{
    public static UploadProgressScript instance;

    private RectTransform loadingIcon;

    private PlayerInput playerInput;

    private void Awake()
    {
        instance = this;
        loadingIcon = transform.Find("LoadingIcon").GetComponent<RectTransform>();
        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();
        // Hiding here also turns PlayerInput back on, so input starts active even though this
        // screen begins hidden.
        HideUploadScreen();
    }

    public void ShowUploadScreen()
    {
        gameObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(null);
        playerInput.DeactivateInput();
        EditCampaignMenuScript.instance.theCanvasGroup.interactable = false;
    }

    public void HideUploadScreen()
    {
        playerInput.ActivateInput();
        gameObject.SetActive(false);
        // Unlike ShowUploadScreen, this call is null-checked, because HideUploadScreen also runs
        // from Awake.
        if (EditCampaignMenuScript.instance != null && EditCampaignMenuScript.instance.theCanvasGroup != null)
        {
            EditCampaignMenuScript.instance.theCanvasGroup.interactable = true;
        }
    }

    private void Update()
    {
        loadingIcon.rotation *= Quaternion.Euler(0f, 0f, 5f * RootScript.unscaledTimescale);
    }
}
