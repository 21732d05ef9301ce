/*
 * Shows one entry in the custom campaign list and routes its play and edit buttons. DoSetup stores
 * the campaign and an entry to follow, then fills in the name, description, author and preview.
 * UGC campaigns get an author line, a preview fetched by the campaign and an edit button
 * relabelled to open the item's workshop page in the Steam overlay. Each frame Update grows the
 * entry and shows its prompts while it or one of its buttons is selected, and stacks it below the
 * followed entry.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Steamworks;
using I2.Loc;

public class CustomCampaignMenuItemScript : MonoBehaviour
{
    /// <summary>
    /// Holds the last entry that gained selection; it is not cleared when the selection moves away.
    /// </summary>
    public static CustomCampaignMenuItemScript activeItem;

    CampaignHandler.Campaign campaign;

    RectTransform followRectTransform;

    internal RectTransform theRectTransform;
    GameObject buttonPrompts;
    Vector2 startSize;
    bool selectedDoOnce;

    GameObject playButton;
    GameObject editButton;

    /// <summary>
    /// follow may be null, and then the entry keeps its own position.
    /// </summary>
    public void DoSetup(CampaignHandler.Campaign useCampaign, RectTransform follow)
    {
        followRectTransform = follow;

        campaign = useCampaign;

        RefreshUI();
    }

    void RefreshUI()
    {
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = campaign.name;

        transform.Find("Description").GetComponent<TextMeshProUGUI>().text = campaign.GetDescription();

        if (CampaignHandler.isUGC)
        {
            transform.Find("ButtonPrompts/Edit/Text").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("mccViewInWorkshop");
            // The HUDInputPrompt locId changes together with the text, so the prompt keeps the
            // workshop label.
            transform.Find("ButtonPrompts/Edit/Text").GetComponent<HUDInputPrompt>().locId = "mccViewInWorkshop";

            transform.Find("Author").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("mccBy") + campaign.ugcAuthor;

            // The RawImage is handed to the campaign to fill, instead of a texture being returned
            // as in the non-UGC branch.
            campaign.GetUGCImage(transform.Find("Preview/Image").GetComponent<RawImage>());
        }
        else
        {
            transform.Find("Author").gameObject.SetActive(false);

            transform.Find("Preview/Image").GetComponent<RawImage>().texture = campaign.GetImage();
        }
    }

    public void PlayCampaign()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1, true);
        campaign.PlayCampaign();
    }

    public void EditCampaign()
    {
        // Editing does nothing in the bonus-levels view, which matches the edit button that Start
        // hides there.
        if (CampaignHandler.showBonusLevels == false)
        {
            SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1, true);

            if (CampaignHandler.isUGC)
            {
                // For UGC campaigns the edit action opens the item's workshop page by its file id
                // instead of the editor.
                SteamFriends.OpenWebOverlay("https://steamcommunity.com/sharedfiles/filedetails/?id=" + campaign.GetSteamworksFileId().ToString(), true);
            }
            else
            {
                campaign.EditCampaign();
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        theRectTransform = GetComponent<RectTransform>();

        buttonPrompts = transform.Find("ButtonPrompts").gameObject;

        playButton = buttonPrompts.transform.Find("Play").gameObject;

        editButton = buttonPrompts.transform.Find("Edit").gameObject;

        buttonPrompts.SetActive(false);

        if (CampaignHandler.showBonusLevels)
        {
            editButton.SetActive(false);
        }
        else
        {
            editButton.SetActive(true);
        }

        // Stores the resting size so that growing on selection targets a fixed size instead of
        // building on the current one.
        startSize = theRectTransform.sizeDelta;
    }

    // Update is called once per frame
    void Update()
    {
        // Selecting the Play or Edit child counts as selecting the entry, so moving focus onto its
        // buttons keeps the prompts visible.
        if (EventSystem.current.currentSelectedGameObject == gameObject || 
            EventSystem.current.currentSelectedGameObject == playButton ||
            EventSystem.current.currentSelectedGameObject == editButton)
        {
            if (!selectedDoOnce)
            {
                buttonPrompts.SetActive(true);

                activeItem = this;

                selectedDoOnce = true;
            }

            // Each frame passes a target 10 units taller than startSize, the current size and 0.3
            // to Dampen.Damp, and stores the result as the new size.
            theRectTransform.sizeDelta = Dampen.Damp(startSize + Vector2.up * 10, theRectTransform.sizeDelta, 0.3f);
        }
        else
        {
            if(selectedDoOnce)
            {
                buttonPrompts.SetActive(false);

                selectedDoOnce = false;
            }

            theRectTransform.sizeDelta = Dampen.Damp(startSize, theRectTransform.sizeDelta, 0.3f);
        }

        if (followRectTransform != null)
        {
            // Places this entry below the followed one with a 10-unit gap: a followed entry at y
            // -100 with a height of 80 puts this one at y -190.
            theRectTransform.anchoredPosition = followRectTransform.anchoredPosition + Vector2.down * (followRectTransform.sizeDelta.y + 10);
        }
    }
}
