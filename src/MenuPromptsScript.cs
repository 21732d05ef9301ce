/*
 * Runs one modal prompt panel that shows a header, a body and an optional text field, and sends
 * the OK and Cancel buttons to whatever listeners callers add to OkAction and CancelAction.
 * Callers add those listeners after calling DoPrompt, because DoPrompt first removes all existing
 * listeners. While the panel is open, DoPrompt makes the custom-campaign and edit-campaign menus
 * non-interactable and shows the Holder child. ClosePrompt reverses both steps and closes the
 * on-screen keyboard. Each frame, Update enables or disables the two UISelectOnEnterScript
 * components depending on whether the field is selected. Update also raises a one-off
 * save-transfer prompt when the static flag is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.InputSystem.UI;

public class MenuPromptsScript : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; IsPromptActive reads the panel state through it, so an Awake must have run
	/// before that call.
	/// </summary>
	public static MenuPromptsScript instance;
	/// <summary>
	/// The "Holder" child found in Awake; its activeSelf is the panel's open state, read by
	/// IsPromptActive, OkButton, CancelButton and nothing else here.
	/// </summary>
	GameObject promptHolder;
	/// <summary>
	/// Cleared by DoPrompt and, after a button press, by OkButton or CancelButton unless the
	/// handler reopened the panel.
	/// </summary>
	public UnityEvent OkAction;
	public UnityEvent CancelAction;
	public TextMeshProUGUI headerText;
	public TextMeshProUGUI bodyText;
	public TMP_InputField inputField;
	public RectTransform inputHolder;
	public TextMeshProUGUI inputFieldText;
	public TextMeshProUGUI inputFieldPlaceholderText;
	public Button defaultButton;
	public Button okButton;
	public UISelectOnEnterScript okUISelectOnEnterScript;
	public UISelectOnEnterScript cancelUISelectOnEnterScript;
	RectTransform frameRect;
	PlayerInput playerInput;

	/// <summary>
	/// One-shot request read on the next Update, which resets it to false whether or not the prompt
	/// was shown.
	/// </summary>
	public static bool doDemoTransferNoticePrompt = false;

	public static bool IsPromptActive()
    {
		return instance.promptHolder.activeSelf;
    }


	public void HighlightOkButton()
    {
		// Skips the call when the EventSystem is already in the middle of a selection change,
		// since it rejects a nested SetSelectedGameObject.
		if (!EventSystem.current.alreadySelecting)
		{
			EventSystem.current.SetSelectedGameObject(okButton.gameObject);
		}
	}

	void Awake()
    {
		instance = this;
		// Needs the child paths "Holder" and "Holder/Frame" and a scene object named "PlayerInput"
		// with a PlayerInput component.
		promptHolder = transform.Find("Holder").gameObject;
        frameRect = transform.Find("Holder/Frame").GetComponent<RectTransform>();
        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();
        // Starts the panel hidden; this also re-enables an active campaign menu's canvas group.
        ClosePrompt();
	}

   

    public void DoPrompt(string header, string body, bool showInputField = false, string defaultInputText = "", bool showLongInput = false)
    {
       

		headerText.text = header;
		bodyText.text = body;

        // Drops handlers left from an earlier prompt, so the caller's AddListener must come after
        // this method returns.
        RemoveListeners();

        // Unlike ClosePrompt, this dereferences both menu instances without a null check, so both
        // must exist whenever a prompt opens.
        CustomCampaignMenuScript.instance.theCanvasGroup.interactable = false;
        EditCampaignMenuScript.instance.theCanvasGroup.interactable = false;

        promptHolder.SetActive(true);

  
        // The control scheme is matched by its name string "Gamepad"; any other scheme takes the
        // keyboard path.
        bool playerUsingController = playerInput.currentControlScheme == "Gamepad";
        // Frame height resets to 20 on every prompt; only the controller text-input branch below
        // moves it to 140.
        frameRect.anchoredPosition = new Vector2(0f, 20f);


        if (showInputField)
        {

            inputField.transform.parent.gameObject.SetActive(true);
            inputField.text = defaultInputText;
            if(showLongInput)
            {
                SetInputFieldBig();
            }
            else
            {
                SetInputFieldSmall();
               
            }

            inputField.interactable = true;

            // With a gamepad the field is made non-interactable and selection goes to
            // defaultButton, so text entry goes through OnScreenKeyboardScript, opened with a null
            // argument.
            if(playerUsingController) //ON-SCREEN KEYBOARD FOR CONTROLLER USERS!
            {
                OnScreenKeyboardScript.instance.OpenKeyboard(null); //null because the updateobject is not here anymore
                EventSystem.current.SetSelectedGameObject(defaultButton.gameObject); //temporary
                inputField.interactable = false;
                frameRect.anchoredPosition = new Vector2(0f, 140f);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(inputField.gameObject);      
            }
        }
        else
        {
            inputField.transform.parent.gameObject.SetActive(false);
            EventSystem.current.SetSelectedGameObject(defaultButton.gameObject);
        }
    }

    

    

	/// <summary>
	/// Closes first, then invokes, so an OK handler that opens a new prompt gets a fresh panel; the
	/// listeners are removed last unless a new prompt was opened.
	/// </summary>
	public void OkButton()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 1.2f, 1.4f, 0.8f);
        ClosePrompt();
        OkAction.Invoke();       
        // Listeners added during Invoke by a follow-up DoPrompt are kept.
        if (!promptHolder.activeSelf)
            RemoveListeners();
    }
	/// <summary>
	/// Same order as OkButton: close, invoke CancelAction, then clear listeners only if the panel
	/// is still closed.
	/// </summary>
	public void CancelButton()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.5f, 0.7f, 0.8f);
        ClosePrompt();
        CancelAction.Invoke();     
        if (!promptHolder.activeSelf)
            RemoveListeners();
    }

	/// <summary>
	/// Each menu's canvas group is re-enabled only if that menu's GameObject is active, and the
	/// null checks let this run even when those instances are not set.
	/// </summary>
	public void ClosePrompt()
	{
        if (CustomCampaignMenuScript.instance!= null)
        {
            if (CustomCampaignMenuScript.instance.gameObject.activeSelf)
                CustomCampaignMenuScript.instance.theCanvasGroup.interactable = true;
        }
        if (EditCampaignMenuScript.instance != null)
        {
            if (EditCampaignMenuScript.instance.gameObject.activeSelf)
                EditCampaignMenuScript.instance.theCanvasGroup.interactable = true;
        }
        if (OnScreenKeyboardScript.instance != null)
        {
            OnScreenKeyboardScript.instance.CloseKeyboard();
        }
        promptHolder.SetActive(false);
	}

    void RemoveListeners()
    {
        OkAction.RemoveAllListeners();
        CancelAction.RemoveAllListeners();
    }

    void SetInputFieldSmall()
    {
        // Only the height changes, to 60; the holder keeps its current width (x).
        inputHolder.sizeDelta = new Vector2(inputHolder.sizeDelta.x, 60f);

        inputFieldText.fontSizeMax = 25f;
        inputFieldPlaceholderText.fontSize = 25f;

        inputFieldText.alignment = TextAlignmentOptions.Left;
        inputFieldPlaceholderText.alignment = TextAlignmentOptions.Left;

        inputField.characterLimit = 30;
        inputFieldText.enableWordWrapping = false;
    }

    /// <summary>
    /// The long layout doubles the height to 120, wraps text, aligns it to the top-left and allows
    /// 300 characters instead of 30.
    /// </summary>
    void SetInputFieldBig()
    {
        inputHolder.sizeDelta = new Vector2(inputHolder.sizeDelta.x, 120f);

        inputFieldText.fontSizeMax = 19f;
        inputFieldPlaceholderText.fontSize = 19f;
        inputFieldText.alignment = TextAlignmentOptions.TopLeft;
        inputFieldPlaceholderText.alignment = TextAlignmentOptions.TopLeft;

        inputField.characterLimit = 300;
        inputFieldText.enableWordWrapping = true;
    }

    private void Update()
    {
        if(doDemoTransferNoticePrompt)
        {
            // Outside a demo build the prompt is shown, and the listener is added after DoPrompt
            // so that DoPrompt's listener reset doesn't remove it.
            if (!RootScript.rootInstance.demo)
            {
                DoPrompt(LocalizePlatformSpecificScript.Localize("mDemoSaveTransfer"), LocalizePlatformSpecificScript.Localize("mDemoSaveTransferMsg"), false, "", false);
                OkAction.AddListener(SaveHandler.TransferDemoSaveData);
            }

            doDemoTransferNoticePrompt = false;
        }

        // The OK script's enabled state stands for both scripts; they are switched together and
        // only on a change, off while the input field is selected and on otherwise.
        if ((EventSystem.current.currentSelectedGameObject == inputField.gameObject) && okUISelectOnEnterScript.enabled)
        {
            okUISelectOnEnterScript.enabled = false;
            cancelUISelectOnEnterScript.enabled = false;
        }
        else if (!(EventSystem.current.currentSelectedGameObject == inputField.gameObject) && !okUISelectOnEnterScript.enabled)
        {
            okUISelectOnEnterScript.enabled = true;
            cancelUISelectOnEnterScript.enabled = true;
        }
    }
}
