/*
 * Runs a rating screen for the active user-made campaign. When enabled, it fills in the title, the
 * author line and the image from CampaignHandler.activeCampaign, hides both vote marks and sets a
 * black fade, which Update then clears. Each frame it also puts UI selection back on
 * defaultUISelection when nothing active is selected. The vote buttons pass the vote to SteamVote
 * and show only the chosen mark. Continue returns to the world map with forceExplosion set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UGCRatingScreenScript : MonoBehaviour
{
    public static UGCRatingScreenScript instance;

    public GameObject defaultUISelection;

    private Image fade;

    private void Awake()
    {
        instance = this;

        fade = transform.Find("Fade").GetComponent<Image>();
    }

    private void Update()
    {
        // If selection is lost or sits on an inactive object, it goes back to defaultUISelection,
        // so keyboard and gamepad navigation always has a starting point.
        if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
        {
            EventSystem.current.SetSelectedGameObject(defaultUISelection);
        }


        if (fade.color.a > 0)
        {
            // Alpha falls by 0.05 per unit of unscaled timescale, so from the opaque black set in
            // OnEnable the fade takes about 20 frames at a timescale of 1.
            fade.color = new Color(0f, 0f, 0f, fade.color.a - RootScript.unscaledTimescale * 0.05f);
        }
    }

    private void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
        }

        if (CampaignHandler.activeCampaign != null)
        {
            transform.Find("Title").GetComponent<TextMeshProUGUI>().text = CampaignHandler.activeCampaign.name;
            transform.Find("Author").GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("mccBy") + " " + CampaignHandler.activeCampaign.ugcAuthor;
            transform.Find("ImageHolder/Image").GetComponent<RawImage>().texture = CampaignHandler.activeCampaign.GetImage();
            // Both marks stay hidden until a vote is cast on this showing of the screen.
            transform.Find("VoteUp").GetComponent<Image>().enabled = false;
            transform.Find("VoteDown").GetComponent<Image>().enabled = false;

            // Opaque black, so the screen fades in from black each time a campaign is shown.
            fade.color = Color.black;
        }
    }

    public void VoteUp()
    {
        CampaignHandler.activeCampaign.SteamVote(true);
        SetVoteColour(true);
    }

    public void VoteDown()
    {
        CampaignHandler.activeCampaign.SteamVote(false);
        SetVoteColour(false);
    }

    private void SetVoteColour(bool voteUp)
    {
        // Exactly one of the two marks is visible after a vote, and a later vote replaces the
        // earlier mark.
        transform.Find("VoteUp").GetComponent<Image>().enabled = voteUp;
        transform.Find("VoteDown").GetComponent<Image>().enabled = !voteUp;
    }

    public void Continue()
    {
        WorldMapScript.instance.forceExplosion = true;
        ModeSelectorScript.instance.ActivateWorldMap();
    }
}
