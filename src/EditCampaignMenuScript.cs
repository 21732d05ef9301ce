/*
 * Runs the menu for editing the active campaign: playing, uploading, renaming, describing,
 * changing its image and deleting it. Text edits open the shared prompt and add a confirm handler
 * to its OkAction; the handler reads the prompt's input field, updates the campaign and calls
 * RefreshMenu, which copies the name, description and image into the UI and rebuilds the level
 * playlist. Awake sets the static instance, Start looks up PlayerInput, and Update keeps a
 * selection for gamepad or keyboard, matches the cursor to the input device and maps Cancel to the
 * back button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using I2.Loc;

public class EditCampaignMenuScript : MonoBehaviour {
	public static EditCampaignMenuScript instance;
	public Button fallbackButton;
	public LevelPlaylistMenuScript levelPlaylist;
	PlayerInput playerInput;
	public TextMeshProUGUI campaignName;
	public TextMeshProUGUI campaignDescription;
	public RawImage campaignImage;
	public Button uploadButton;
	TextMeshProUGUI uploadButtonText;
	internal CanvasGroup theCanvasGroup;

	public void PlayCampaign(){
		SFX.Play (SFX.instance.clickExecuteAudio, transform.position);
		CampaignHandler.activeCampaign.PlayCampaign ();
	}

	public void UploadToSteamWorkshop(){
		// The upload is also checked here, not only through the button state set in OnEnable.
		if (PlatformManager.instance.IsInitailized ()) {
			SFX.Play (SFX.instance.clickExecuteAudio, transform.position);
			PlatformManager.instance.UploadCampaign ();
		}
	}

	public void EditName(){
		SFX.Play (SFX.instance.clickExecuteAudio, transform.position);
		MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccRenameCamp"), 
			LocalizationManager.GetTranslation("mccRenameCampInfo"), true, CampaignHandler.activeCampaign.name, false);
		MenuPromptsScript.instance.OkAction.AddListener (ConfirmEditName);
	}

	void ConfirmEditName(){
		string inputText = MenuPromptsScript.instance.inputField.text;
		// The existence check comes first, so a name that already exists shows that error even if
		// it would be valid; only a name that is both new and valid renames the campaign.
		if (CampaignHandler.DoesCampaignExist (inputText)) {
			MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccError"), 
				LocalizationManager.GetTranslation("mccCampaignExists") + " " + inputText, false, "", false);
		}else if (CampaignHandler.ValidName (inputText)) {
			CampaignHandler.activeCampaign.RenameCampaign (inputText);
			RefreshMenu ();
		} else {
			CampaignHandler.InvalidNameErrorMessage ();
		}
	}

	public void EditDescription(){
		SFX.Play (SFX.instance.clickExecuteAudio, transform.position);
		MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccEditDesc"), 
			LocalizationManager.GetTranslation("mccEditDescInfo"), true, CampaignHandler.activeCampaign.GetDescription (), true);
		MenuPromptsScript.instance.OkAction.AddListener (ConfirmEditDescription);
	}

	void ConfirmEditDescription(){
		string inputText = MenuPromptsScript.instance.inputField.text;
		CampaignHandler.activeCampaign.SetDescripition (inputText);
		RefreshMenu ();
	}

	public void ChangeImage(){
		SFX.Play (SFX.instance.clickExecuteAudio, transform.position);
		ImageEditorScript.instance.gameObject.SetActive (true);
	}

	public void DeleteCampaign(){
		SFX.Play (SFX.instance.clickExecuteAudio, transform.position);
		MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mWarning"), 
			LocalizationManager.GetTranslation("mccDeleteCamp") + " " + CampaignHandler.activeCampaign.name, false, "", false);
		MenuPromptsScript.instance.OkAction.AddListener (ConfirmDeleteCampaign);
	}

	void ConfirmDeleteCampaign(){
		CampaignHandler.activeCampaign.DeleteCampaign ();
		ModeSelectorScript.instance.ActivateCustomCampaignMenu (false);
	}

	public void BackButton(){
		SFX.Play (SFX.instance.clickExecuteAudio, transform.position);
		ModeSelectorScript.instance.ActivateCustomCampaignMenu (false);
	}

	public void RefreshMenu(){
		campaignName.text = CampaignHandler.activeCampaign.name;
		// A null or empty description shows the localised placeholder text instead of a blank
		// field.
		if (CampaignHandler.activeCampaign.GetDescription () == null || CampaignHandler.activeCampaign.GetDescription () == "") {
			campaignDescription.text = LocalizationManager.GetTranslation ("mccCampaignNoDesc");
		} else {
			campaignDescription.text = CampaignHandler.activeCampaign.GetDescription ();
		}
		campaignImage.texture = CampaignHandler.activeCampaign.GetImage ();
		levelPlaylist.BuildPlaylist ();
		levelPlaylist.CloseLevelMenu ();
	}

	void OnEnable(){
		// OnEnable runs before Start on the first activation, while playerInput is still null, so
		// the action map switch only happens on later enables.
		if (playerInput) {
			playerInput.SwitchCurrentActionMap ("UI");
		}
		// Without an initialised platform the upload button is disabled and its text is dimmed to
		// alpha 0.1, against 0.698 when it can be used.
		if (PlatformManager.instance.IsInitailized ()) {
			uploadButton.interactable = true;
			uploadButtonText.color = new Color (1, 1, 1, 0.698f);
		} else {
			uploadButton.interactable = false;
			uploadButtonText.color = new Color (1, 1, 1, 0.1f);
		}
		if(theCanvasGroup == null){
			theCanvasGroup = GetComponent<CanvasGroup> ();
		}
		theCanvasGroup.interactable = true;
	}

	void Awake(){
		instance = this;
		uploadButtonText = uploadButton.transform.Find ("Text").GetComponent<TextMeshProUGUI> ();
	}

	void Start () {
		playerInput = GameObject.Find ("PlayerInput").GetComponent<PlayerInput> ();
	}
	
	void Update () {
		if (!ImageEditorScript.instance.gameObject.activeSelf && !MenuPromptsScript.IsPromptActive()) {
			if (RootScript.gamepad || RootScript.lastInputWasKeyboardNotMouse) {
				// Selects the fallback button when nothing is selected or the selected object has
				// been deactivated, so keyboard or gamepad navigation has a target; this is
				// skipped while the image editor or a prompt is open.
				if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy) {
					EventSystem.current.SetSelectedGameObject (fallbackButton.gameObject);
				}
			}
		}
		if (RootScript.gamepad) {
			if (Cursor.visible) {
				Cursor.visible = false;
			}
		} else {
			if (!Cursor.visible) {
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;
			}
		}
		// Cancel only goes back when no prompt and no level menu are open.
		if (!MenuPromptsScript.IsPromptActive () && !levelPlaylist.levelMenu.gameObject.activeSelf) {
			if(playerInput.actions["Cancel"].triggered){
				BackButton ();
			}
		}
	}
}
