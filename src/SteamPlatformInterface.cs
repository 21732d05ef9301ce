/*
 * Steam backend for PlatformManager. Init signs in with the demo or full-game app id; if that
 * throws, initialized stays false, GetUserID returns an empty string and achievements are skipped.
 * Workshop upload and subscribed-campaign listing run as async void methods that drive the upload
 * screen, prompts and campaign menu as Steam answers.
 */
using System.IO;
using UnityEngine;
using Steamworks;
using Steamworks.Ugc;
using Steamworks.Data;

public class SteamPlatformInterface : PlatformInterface
{
    const uint fullGameAppId = 0;
    const uint demoAppId = 0;

    /// <summary>
    /// Set only when SteamClient.Init returned without throwing.
    /// </summary>
    bool initialized = false;

    public void Init()
    {
        //Different app ids for full game and demo
        try
        {
            if (GameObject.Find("Root").GetComponent<RootScript>().demo)
            {
                SteamClient.Init(demoAppId, true);
            }
            else
            {
                SteamClient.Init(fullGameAppId, true);
            }

            initialized = true;

            Debug.Log("Signed in to Steam as: " + SteamClient.Name);
        }
        catch (System.Exception)
        {
            initialized = false;
        }
    }

    public bool IsInitalized()
    {
        return initialized;
    }

    public void Update()
    {
        SteamClient.RunCallbacks();
    }

    public void Shutdown()
    {
        SteamClient.Shutdown();
    }

    /// <summary>
    /// An empty id makes PCSaveHandler keep the save file directly in the persistent data folder
    /// instead of a per-user subfolder.
    /// </summary>
    public string GetUserID()
    {
        if(initialized)
        {
            return SteamClient.SteamId.ToString();
        }

        return "";
    }

    /// <summary>
    /// A nonzero stored file id means the campaign was published before, so that item is updated in
    /// place with title, description, content folder and preview. Otherwise a new public community
    /// item tagged Campaign is created, and on success its id is stored so the next upload updates
    /// it. The preview is preview.png inside the campaign data folder.
    /// </summary>
    public async void UploadCampaign()
    {
        Debug.Log("Uploading to Steamworks... Using Path: " + CampaignHandler.activeCampaign.GetCampaignDataPath());

        UploadProgressScript.instance.ShowUploadScreen();

        Debug.Log(CampaignHandler.activeCampaign.info.steamworksFileId);

        if (CampaignHandler.activeCampaign.info.steamworksFileId != 0)
        {
            Debug.Log("Updating Campaign");

            //update item
            var editor = new Editor(CampaignHandler.activeCampaign.info.steamworksFileId);

            editor = editor.WithTitle(CampaignHandler.activeCampaign.name);
            editor = editor.WithDescription(CampaignHandler.activeCampaign.GetDescription());
            editor = editor.WithContent(CampaignHandler.activeCampaign.GetCampaignDataPath());

            editor = editor.WithPreviewFile(CampaignHandler.activeCampaign.GetCampaignDataPath() + "/preview.png");

            PublishResult r = await editor.SubmitAsync();

            UploadPromptLogic(r.Success, r.NeedsWorkshopAgreement, true);
        }
        else
        {
            Debug.Log("Creating Campaign");

            //create new item
            var editor = Editor.NewCommunityFile;

            editor = editor.WithTitle(CampaignHandler.activeCampaign.name);
            editor = editor.WithDescription(CampaignHandler.activeCampaign.GetDescription());
            editor = editor.WithTag("Campaign");
            editor = editor.WithContent(CampaignHandler.activeCampaign.GetCampaignDataPath());
            editor = editor.WithPublicVisibility();
            editor = editor.WithPreviewFile(CampaignHandler.activeCampaign.GetCampaignDataPath() + "/preview.png");

            PublishResult r = await editor.SubmitAsync();

            if(r.Success)
            {
                CampaignHandler.activeCampaign.SetSteamworksFileId(r.FileId);
            }

            UploadPromptLogic(r.Success, r.NeedsWorkshopAgreement, false);
            Debug.Log("Steamworks upload: " + r.Success + "            Needs Agreement: " + r.NeedsWorkshopAgreement);
        }
    }

    /// <summary>
    /// Shows one result prompt. When no workshop agreement is needed it shows the upload or update
    /// status, and on success both buttons open the item page. When an agreement is needed it shows
    /// a terms prompt whose OK opens the agreement in the Steam overlay.
    /// </summary>
    private void UploadPromptLogic(bool success, bool needsWorkshopAgreement, bool updatingItem)
    {
        UploadProgressScript.instance.HideUploadScreen();

        if (!needsWorkshopAgreement)
        {
            if (updatingItem)
            {
                MenuPromptsScript.instance.DoPrompt(I2.Loc.LocalizationManager.GetTranslation("mccUploadStatus"), success ? I2.Loc.LocalizationManager.GetTranslation("mccUpdateSuccess") : I2.Loc.LocalizationManager.GetTranslation("mccUpdateFail"), false);
            }
            else
            {
                MenuPromptsScript.instance.DoPrompt(I2.Loc.LocalizationManager.GetTranslation("mccUploadStatus"), success ? I2.Loc.LocalizationManager.GetTranslation("mccUploadSuccess") : I2.Loc.LocalizationManager.GetTranslation("mccUploadFail"), false);
            }

            if (success)
            {
                MenuPromptsScript.instance.OkAction.AddListener(OpenSteamWorkshopItemInBrowser);
                MenuPromptsScript.instance.CancelAction.AddListener(OpenSteamWorkshopItemInBrowser);
            }
        }

        if (needsWorkshopAgreement)
        {
            MenuPromptsScript.instance.DoPrompt(I2.Loc.LocalizationManager.GetTranslation("mccSteamTerms"), I2.Loc.LocalizationManager.GetTranslation("mccSteamTermsInfo"), false);

            MenuPromptsScript.instance.OkAction.AddListener(ShowSteamWorkshopTerms);
        }
    }

    void ShowSteamWorkshopTerms()
    {
        SteamFriends.OpenWebOverlay("https://steamcommunity.com/sharedfiles/workshoplegalagreement", true);
    }

    void OpenSteamWorkshopItemInBrowser()
    {
        SteamFriends.OpenWebOverlay("https://steamcommunity.com/sharedfiles/filedetails/?id=" + CampaignHandler.activeCampaign.GetSteamworksFileId(), true);
    }

    /// <summary>
    /// Fetches subscribed items one page at a time, starting from page 1 and sorted by subscription
    /// date, until a page is missing or empty. Items that are not installed, need an update or lack
    /// a folder are downloaded first. Items are added only while the custom campaign mode with UGC
    /// is active; otherwise the rest of that page is skipped, but later pages are still fetched.
    /// </summary>
    public async void GetUGCCampaigns()
    {
        Query query = Query.Items.WhereUserSubscribed();

        query = query.SortBySubscriptionDate();

        CustomCampaignMenuScript.instance.ShowLoadingIndicator();

        int pageNr = 1;

        while (true)
        {
            var page = await query.GetPageAsync(pageNr);

            if (!page.HasValue)
            {
                break;
            }

            Debug.Log("Page " + pageNr + " results: " + page.Value.ResultCount);

            if(page.Value.ResultCount <= 0)
            {
                break;
            }

            foreach (var entry in page.Value.Entries)
            {
                if (!entry.IsInstalled || entry.NeedsUpdate || !Directory.Exists(entry.Directory))
                {
                    await entry.DownloadAsync(null, 60);
                }

                if(ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.CustomCampaign && CampaignHandler.isUGC)
                {
                    CampaignHandler.Campaign c = new CampaignHandler.Campaign(entry.Title, entry.Description, entry.Owner.Name, entry.Directory, entry.PreviewImageUrl, entry.Id);

                    c.ugcItem = entry;

                    CampaignHandler.campaignList.Add(c);
                    CustomCampaignMenuScript.instance.AddToList(c, true);
                }
                else
                {
                    break;
                }
            }

            pageNr++;
        }

        CustomCampaignMenuScript.instance.HideLoadingIndicator();
    }

    /// <summary>
    /// Achievement names are Ach_ plus the number; nothing is sent when Steam did not initialise.
    /// </summary>
    public void UnlockAchievement(int nr)
    {
        Debug.Log("Trying to unlock achievement: Ach_" + nr.ToString());
        
        if (IsInitalized())
        {
            Steamworks.Data.Achievement a = new Steamworks.Data.Achievement("Ach_" + nr.ToString());
            a.Trigger();
        }
    }

    /// <summary>
    /// Uses the Steam overlay when signed in and the system browser otherwise.
    /// </summary>
    public void OpenShopPage()
    {
        if (initialized)
        {
            SteamFriends.OpenWebOverlay("https://store.steampowered.com/app/" + fullGameAppId + "/Shotgun_Cop_Man");
        }
        else
        {
            Application.OpenURL("https://store.steampowered.com/app/" + fullGameAppId + "/Shotgun_Cop_Man");
        }
    }

    /// <summary>
    /// Demo builds never allow achievements, whatever the Steam state.
    /// </summary>
    public bool AllowAchievements()
    {
        if(RootScript.rootInstance.demo)
        {
            return false;
        }

        return IsInitalized();
    }
}
