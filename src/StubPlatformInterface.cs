/*
 * Implements every platform call as a no-op: setup, updates, campaign uploads and fetches, shop
 * pages and achievement unlocks do nothing, and both yes-or-no queries answer false.
 */
using UnityEngine;

public class StubPlatformInterface : PlatformInterface
{
    public void Init()
    {
    }

    public void Update()
    {
    }

    public void Shutdown()
    {
    }

    public string GetUserID()
    {
        return "";
    }

    public void UploadCampaign()
    {
    }

    public void GetUGCCampaigns()
    {
    }

    public void OpenShopPage()
    {
    }

    public void UnlockAchievement(int nr)
    {
    }

    public bool AllowAchievements()
    {
        return false;
    }

    /// <summary>
    /// Stays false even after Init, because Init keeps no state.
    /// </summary>
    public bool IsInitalized()
    {
        return false;
    }

}
