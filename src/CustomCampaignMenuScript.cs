/*
 * Drives the campaign menu that lists the player's custom campaigns, Steam Workshop campaigns or
 * bonus campaigns as cards cloned from one hidden template card. The Show methods set
 * CampaignHandler's static isUGC and showBonusLevels flags, restyle the tab row and call
 * BuildList. BuildList destroys the old cards, asks CampaignHandler to refresh its list and clones
 * the template once per campaign through AddToList. Update reads PlayerInput each frame to keep a
 * selection for keyboard and gamepad, hide or show the cursor, handle Cancel and EditCampaign, and
 * ease the card holder toward scrollPos. BuildList needs the text references that Start looks up,
 * so it cannot run before Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using Steamworks;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class CustomCampaignMenuScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other scripts can reach this menu; if several exist, the last one to wake
    /// wins.
    /// </summary>
    public static CustomCampaignMenuScript instance;

    public Button fallbackButton;
    /// <summary>
    /// Hidden template card: every list entry is a clone of it, and its anchoredPosition is the
    /// first card's slot.
    /// </summary>
    public RectTransform campaignMenuRef;
    /// <summary>
    /// Captured in Start so ShowMyCampaigns and ShowUGCCampaigns can put the list back after
    /// ShowBonusCampaigns moves it; backButtonStartPos does the same for the back button.
    /// </summary>
    private Vector2 campaignMenuRefStartPos;
    public ScrollbarScript scrollbar;
    public RectTransform newCampaignButton;
    public Button steamWorkshopButton;

    public RectTransform loadingIndicator;
    public TextMeshProUGUI loadingIndicatorText;
    public RectTransform loadingIndicatorImage;
    public RectTransform backButton;
    private Vector2 backButtonStartPos;
    public TextMeshProUGUI headerText;
    /// <summary>
    /// The Activated child marks the chosen tab; its parent is the whole tab row, which bonus mode
    /// hides.
    /// </summary>
    private Transform myCampaignsButtonActivated;
    private TextMeshProUGUI myCampaignsButtonText;
    private Transform steamWorkshopButtonActivated;
    private TextMeshProUGUI steamWorkshopButtonText;
    private TextMeshProUGUI newCampaignButtonText;

    /// <summary>
    /// Scroll offset of the card holder, which Update eases toward y = -scrollPos; the clamp in
    /// Update keeps it at or below 0, and more negative values show lower cards.
    /// </summary>
    private float scrollPos;

    PlayerInput playerInput;
    bool gamepad;

    GameObject prevEventSystemSelectedGameObject;

    /// <summary>
    /// Cards in display order; the last entry sets the lower scroll limit in Update.
    /// </summary>
    private List<CustomCampaignMenuItemScript> allMenuItems = new List<CustomCampaignMenuItemScript>();
    /// <summary>
    /// Set at the end of Start; until then OnApplicationFocus must not rebuild, because BuildList
    /// uses text references Start looks up.
    /// </summary>
    bool initialized;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Rebuilds the list whenever the window regains focus, so the cards match whatever
    /// CampaignHandler.RefreshCampaignList finds at that moment.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            if (initialized)
            {
                BuildList();
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Child objects are found by fixed hierarchy paths; renaming any of them in the scene
        // makes Find return null and these lines throw.
        newCampaignButtonText = newCampaignButton.Find("Text").GetComponent<TextMeshProUGUI>();
        myCampaignsButtonActivated = transform.Find("Background/Box/MyCampaigns/Activated");
        myCampaignsButtonText = transform.Find("Background/Box/MyCampaigns/Text").GetComponent<TextMeshProUGUI>();
        steamWorkshopButtonActivated = steamWorkshopButton.transform.Find("Activated");
        steamWorkshopButtonText = steamWorkshopButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();

        steamWorkshopButtonActivated.gameObject.SetActive(false);

        campaignMenuRefStartPos = campaignMenuRef.anchoredPosition;
        backButtonStartPos = backButton.anchoredPosition;

        // ShowMyCampaigns only acts when a CampaignHandler flag shows another mode, so if both
        // flags are already false this call leaves the list as it is.
        ShowMyCampaigns();

        initialized = true;
    }

    public void ShowLoadingIndicator()
    {
        loadingIndicator.gameObject.SetActive(true);
    }
    public void HideLoadingIndicator()
    {
        loadingIndicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches to bonus mode. The flags are set before BuildList so it builds the non-UGC list;
    /// the list is then moved to y = -10 and the back button to y = 457, while the tab row, the
    /// new-campaign button and the workshop button are hidden.
    /// </summary>
    public void ShowBonusCampaigns()
    {
        CampaignHandler.showBonusLevels = true;
        headerText.text = I2.Loc.LocalizationManager.GetTranslation("mBonusCamp");

        CampaignHandler.isUGC = false;
        BuildList();
        scrollPos = 0;
        campaignMenuRef.anchoredPosition = new Vector2(campaignMenuRefStartPos.x, -10f);
        backButton.anchoredPosition = new Vector2(backButtonStartPos.x, 457f);

        newCampaignButton.gameObject.SetActive(false);
        myCampaignsButtonActivated.parent.gameObject.SetActive(false);
        steamWorkshopButton.gameObject.SetActive(false);
    }
    /// <summary>
    /// Switches to the local list only when the menu is in UGC or bonus mode, so pressing the
    /// already active tab plays no sound and rebuilds nothing. Positions saved in Start are
    /// restored, and the tab highlight plus text alpha (0.8 active, 0.3 inactive) mark the chosen
    /// tab.
    /// </summary>
    public void ShowMyCampaigns()
    {
        if (CampaignHandler.isUGC || CampaignHandler.showBonusLevels)
        {
            SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1f, true, 128);
            headerText.text = I2.Loc.LocalizationManager.GetTranslation("mCustomCamp");

            CampaignHandler.isUGC = false;
            CampaignHandler.showBonusLevels = false;
            BuildList();
            scrollPos = 0;
            campaignMenuRef.anchoredPosition = campaignMenuRefStartPos;
            backButton.anchoredPosition = backButtonStartPos;
            newCampaignButton.gameObject.SetActive(true);
            myCampaignsButtonActivated.parent.gameObject.SetActive(true);

            myCampaignsButtonActivated.gameObject.SetActive(true);
            steamWorkshopButtonActivated.gameObject.SetActive(false);
            myCampaignsButtonText.color = new Color(1f, 1f, 1f, 0.8f);
            steamWorkshopButtonText.color = new Color(1f, 1f, 1f, 0.3f);


            // Without an initialized platform the workshop tab is hidden.
            if (!PlatformManager.instance.IsInitailized())
            {
                steamWorkshopButton.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Switches to the Workshop tab when the menu is in local or bonus mode. The highlight changes
    /// first; isUGC is set and the list rebuilt only if the platform is initialized, otherwise the
    /// workshop button is hidden and the list keeps its current cards.
    /// </summary>
    public void ShowUGCCampaigns()
    {
        if (!CampaignHandler.isUGC || CampaignHandler.showBonusLevels)
        {
            SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1f, true, 128);
            headerText.text = I2.Loc.LocalizationManager.GetTranslation("mCustomCamp");
            CampaignHandler.showBonusLevels = false;
            campaignMenuRef.anchoredPosition = campaignMenuRefStartPos;
            backButton.anchoredPosition = backButtonStartPos;
            newCampaignButton.gameObject.SetActive(true);
            myCampaignsButtonActivated.parent.gameObject.SetActive(true);

            myCampaignsButtonActivated.gameObject.SetActive(false);
            steamWorkshopButtonActivated.gameObject.SetActive(true);
            myCampaignsButtonText.color = new Color(1f, 1f, 1f, 0.3f);
            steamWorkshopButtonText.color = new Color(1f, 1f, 1f, 0.8f);

            if (PlatformManager.instance.IsInitailized())
            {
                CampaignHandler.isUGC = true;
                BuildList();
            }
            else
            {
                steamWorkshopButton.gameObject.SetActive(false);
            }
            scrollPos = 0;
        }
    }

    /// <summary>
    /// Returns to the main menu through ModeSelectorScript; Update also calls this on Cancel.
    /// </summary>
    public void BackButton()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1f, true, 128);
        ModeSelectorScript.instance.ActivateMainMenu();
    }

    /// <summary>
    /// In UGC mode this opens the Steam overlay on the workshop page. Otherwise it shows a name
    /// prompt pre-filled with a free name from CampaignHandler, and ConfirmCreateNewCampaign runs
    /// when the prompt's OK action fires.
    /// </summary>
    public void CreateNewCampaign()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1f, true, 128);
        if (CampaignHandler.isUGC)
        {
            SteamFriends.OpenWebOverlay("https://steamcommunity.com/app/YOUR_APP_ID/workshop/", true);
        }
        else
        {
            MenuPromptsScript.instance.DoPrompt(I2.Loc.LocalizationManager.GetTranslation("mccNewCampaign"), I2.Loc.LocalizationManager.GetTranslation("mccNewCampaignName"), true, CampaignHandler.GetAvailableNewCampaignName());
            MenuPromptsScript.instance.OkAction.AddListener(ConfirmCreateNewCampaign);
        }
    }
    /// <summary>
    /// Checks the typed name in order: an invalid name gets CampaignHandler's error message, a name
    /// already in use gets an error prompt, and only a new valid name creates the campaign, makes
    /// it active and opens the edit menu.
    /// </summary>
    private void ConfirmCreateNewCampaign()
    {
        string campaignName = MenuPromptsScript.instance.inputField.text;
        if (CampaignHandler.ValidName(campaignName))
        {
            if (CampaignHandler.DoesCampaignExist(campaignName))
            {
                MenuPromptsScript.instance.DoPrompt(I2.Loc.LocalizationManager.GetTranslation("mccError"), I2.Loc.LocalizationManager.GetTranslation("mccCampaignExists") + " " + campaignName);
            }
            else
            {
                CampaignHandler.CampaignCreationStatus campaignCreationStatus;
                CampaignHandler.Campaign newCampaign = CampaignHandler.CreateNewCampaign(MenuPromptsScript.instance.inputField.text, out campaignCreationStatus);
                CampaignHandler.activeCampaign = newCampaign;
                ModeSelectorScript.instance.ActivateCampaignEditMenu();
            }
        }
        else
        {
            CampaignHandler.InvalidNameErrorMessage();
        }
    }

    /// <summary>
    /// DestroyImmediate removes the cards at once, so they are gone before BuildList clones new
    /// ones in the same frame; the null check skips cards that were already destroyed.
    /// </summary>
    private void ClearList()
    {
        foreach (CustomCampaignMenuItemScript izzy in allMenuItems)
        {
            if (izzy != null)
            {
                DestroyImmediate(izzy.gameObject);
            }
        }
    }

    Button campaignMenuRefButton;
    RectTransform prevRectTransform;

    /// <summary>
    /// Rebuilds all cards from scratch. The template is made active and interactable only while
    /// cloning, so each clone copies that state, then hidden again so only the clones show. In UGC
    /// mode no cards are added here, and the new-campaign button is relabelled as a workshop browse
    /// button.
    /// </summary>
    public void BuildList()
    {
        //destroy all existing campaign level cards
        ClearList();

        allMenuItems = new List<CustomCampaignMenuItemScript>();

        //make sure campaignMenuRefButton is initialized
        if (campaignMenuRefButton == null)
        {
            campaignMenuRefButton = campaignMenuRef.GetComponent<Button>();
        }

        campaignMenuRefButton.interactable = true;
        campaignMenuRef.gameObject.SetActive(true);
        // Reset so the first card gets null as its previous transform.
        prevRectTransform = null;
        // Refresh before reading campaignList so the loop and the scroll size below see current
        // data.
        CampaignHandler.RefreshCampaignList();
        if (!CampaignHandler.isUGC)
        {
            HideLoadingIndicator();

            //add the custom campaigns
            newCampaignButtonText.text = I2.Loc.LocalizationManager.GetTranslation("mccAddCampaign");
            for (int i = 0; i < CampaignHandler.campaignList.Count; i++)
            {
                AddToList(CampaignHandler.campaignList[i], false);
            }
        }
        else
        {
            newCampaignButtonText.text = I2.Loc.LocalizationManager.GetTranslation("mccBrowseSteamWorkshop");
        }

        campaignMenuRefButton.interactable = false;
        campaignMenuRef.gameObject.SetActive(false);

        // Scroll length is the template's offset plus one slot (card height + 10) per campaign:
        // with the template at y = -10, height 80 and 3 campaigns, |-10 - 90 × 3| = 280.
        float scrollBarSize = Mathf.Abs(campaignMenuRef.anchoredPosition.y - (campaignMenuRef.sizeDelta.y + 10) * CampaignHandler.campaignList.Count);
        scrollbar.SetupScrollbar(scrollBarSize);
    }

    /// <summary>
    /// Clones the template as the next card. With addingAsync true, the call opens and closes the
    /// template itself and resizes the scrollbar. With false, it relies on BuildList having opened
    /// the template and sizing the scrollbar once at the end.
    /// </summary>
    public void AddToList(CampaignHandler.Campaign campaignToAdd, bool addingAsync)
    {
        if (addingAsync)
        {
            campaignMenuRefButton.interactable = true;
            campaignMenuRef.gameObject.SetActive(true);
        }

        GameObject newMenuItem = Instantiate(campaignMenuRef.gameObject, campaignMenuRef.transform.parent);
        RectTransform newTransform = newMenuItem.GetComponent<RectTransform>();
        CustomCampaignMenuItemScript newMenuItemScript = newMenuItem.GetComponent<CustomCampaignMenuItemScript>();

        allMenuItems.Add(newMenuItemScript);
        // Cards stack downward one slot apart, slot = card height + 10: with the template at y =
        // -10 and height 80, card 0 sits at -10, card 1 at -100 and card 2 at -190.
        newTransform.anchoredPosition = campaignMenuRef.anchoredPosition + Vector2.down * (campaignMenuRef.sizeDelta.y + 10) * (allMenuItems.Count - 1);
        // Each card receives the previous card's transform, null for the first, then becomes the
        // previous one for the next call.
        newMenuItemScript.DoSetup(campaignToAdd, prevRectTransform);
        prevRectTransform = newTransform;

        if (addingAsync)
        {
            campaignMenuRefButton.interactable = false;
            campaignMenuRef.gameObject.SetActive(false);
            float scrollBarSize = Mathf.Abs(campaignMenuRef.anchoredPosition.y - (campaignMenuRef.sizeDelta.y + 10) * CampaignHandler.campaignList.Count);
            scrollbar.SetupScrollbar(scrollBarSize);
        }

    }

    /// <summary>
    /// The first enable only finds the PlayerInput object by name; later enables switch it to the
    /// UI action map. The workshop button shows only with an initialized platform outside bonus
    /// mode. Each time the menu opens, the loading indicator is hidden and the canvas group made
    /// interactable.
    /// </summary>
    private void OnEnable()
    {
        if (playerInput)
        {
            playerInput.SwitchCurrentActionMap("UI");
        }
        else
        {
            playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();
        }

        if (PlatformManager.instance.IsInitailized() && !CampaignHandler.showBonusLevels)
        {
            steamWorkshopButton.gameObject.SetActive(true);
        }
        else
        {
            steamWorkshopButton.gameObject.SetActive(false);
        }

        if (theCanvasGroup == null)
        {
            theCanvasGroup = GetComponent<CanvasGroup>();
        }
        HideLoadingIndicator();
        theCanvasGroup.interactable = true;
    }

    /// <summary>
    /// Looked up on the first OnEnable and reused afterwards.
    /// </summary>
    internal CanvasGroup theCanvasGroup;

    // Update is called once per frame
    void Update()
    {
        gamepad = playerInput.currentControlScheme == "Gamepad";

        if (gamepad || RootScript.lastInputWasKeyboardNotMouse)
        {
            // Keyboard and gamepad navigation need a selected object, so when none is selected or
            // it has been hidden, the back button takes focus.
            if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(backButton.gameObject);
            }
        }

        // A gamepad hides and locks the cursor and other schemes bring it back, each only when the
        // cursor state actually has to change.
        if (gamepad)
        {
            if (Cursor.visible)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
        else
        {
            if (!Cursor.visible)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        // Spins the indicator by 10 degrees times the unscaled timescale each frame and pulses the
        // text: the factor 0.8 + 0.3·sin swings from 0.5 to 1.1 and scales all four channels,
        // alpha included.
        if (loadingIndicator.gameObject.activeSelf)
        {
            loadingIndicatorImage.rotation *= Quaternion.Euler(0f, 0f, 10f * RootScript.unscaledTimescale);
            loadingIndicatorText.color = new Color(0.8f, 0.8f, 0.8f, 1f) * (0.8f + Mathf.Sin(Time.time * 2.5f) * 0.3f);
        }

        // Cancel and EditCampaign are ignored while a prompt is open, so the prompt keeps those
        // inputs.
        if (!MenuPromptsScript.IsPromptActive())
        {
            if (playerInput.actions["Cancel"].triggered)
            {
                BackButton();
            }

            if (CustomCampaignMenuItemScript.activeItem != null)
            {
                if (playerInput.actions["EditCampaign"].triggered)
                {
                    CustomCampaignMenuItemScript.activeItem.EditCampaign();
                }
            }
                
        }

        if (scrollbar.isShowing)
        {
            Vector2 pointPosition = playerInput.actions["Point"].ReadValue<Vector2>();

            //selection scrolling
            if (CustomCampaignMenuItemScript.activeItem != null)
            {
                if (RootScript.lastInputWasKeyboardNotMouse || gamepad)
                {
                    // The visible window spans scrollPos minus the mask height up to scrollPos. If
                    // the active card's bottom, with a 20 margin, falls below it, scrollPos moves
                    // down to fit. If the card's y plus its height plus 20 goes above scrollPos,
                    // scrollPos jumps up to that value.
                    if (CustomCampaignMenuItemScript.activeItem.theRectTransform.anchoredPosition.y - CustomCampaignMenuItemScript.activeItem.theRectTransform.sizeDelta.y - 20f < scrollPos - scrollbar.mask.rect.size.y)
                    {
                        scrollPos = CustomCampaignMenuItemScript.activeItem.theRectTransform.anchoredPosition.y - CustomCampaignMenuItemScript.activeItem.theRectTransform.sizeDelta.y - 20f + (scrollbar.mask.rect.size.y);
                    }
                    else if (CustomCampaignMenuItemScript.activeItem.theRectTransform.anchoredPosition.y + CustomCampaignMenuItemScript.activeItem.theRectTransform.sizeDelta.y + 20f > scrollPos)
                    {
                        scrollPos = CustomCampaignMenuItemScript.activeItem.theRectTransform.anchoredPosition.y + CustomCampaignMenuItemScript.activeItem.theRectTransform.sizeDelta.y + 20f;
                    }
                }
            }

            // Selecting the new-campaign button scrolls back to the top.
            if (EventSystem.current.currentSelectedGameObject == newCampaignButton.gameObject)
            {
                scrollPos = 0;
            }

            float wheelMovement = playerInput.actions["ScrollWheel"].ReadValue<Vector2>().y;
            // Wheel input of 0.1 or less is ignored. Larger input adds straight to scrollPos and
            // clears the active card, so selection scrolling above stops pulling the view back.
            if (Mathf.Abs(wheelMovement) > 0.1f)
            {
                CustomCampaignMenuItemScript.activeItem = null;
                scrollPos += wheelMovement;
            }

            // The lower limit puts the last card's bottom plus 10 at the mask's bottom edge: last
            // card at y = -190, height 80 and mask 200 give -190 - 80 - 10 + 200 = -80, so
            // scrollPos stays in [-80, 0]. With no cards, scrollPos is left unclamped.
            if (allMenuItems != null && allMenuItems.Count > 0 && allMenuItems[allMenuItems.Count - 1] != null && allMenuItems[allMenuItems.Count - 1].theRectTransform != null)
            {
                scrollPos = Mathf.Clamp(scrollPos, allMenuItems[allMenuItems.Count - 1].theRectTransform.anchoredPosition.y - allMenuItems[allMenuItems.Count - 1].theRectTransform.sizeDelta.y - 10f + scrollbar.mask.rect.size.y, 0f);
            }

            // The holder eases toward -scrollPos through Dampen with smoothing 0.3; without a
            // scrollbar it snaps to the top.
            scrollbar.holder.anchoredPosition = Dampen.Damp(new Vector2(0f, -scrollPos), scrollbar.holder.anchoredPosition, 0.3f);
        }
        else
        {
            scrollbar.holder.anchoredPosition = Vector2.zero;
        }

        prevEventSystemSelectedGameObject = EventSystem.current.currentSelectedGameObject;
    }
}
