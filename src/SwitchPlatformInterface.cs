using UnityEngine;

/// <summary>
/// No store features here; only Init does any work.
/// </summary>
public class SwitchPlatformInterface : PlatformInterface
{
    public void Init()
    {
        // by default, a developer console will pop up
        Debug.developerConsoleVisible = false;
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
        // No Workshop on Switch
    }

    public void GetUGCCampaigns()
    {
        // No Workshop on Switch
    }

    public void UnlockAchievement(int nr)
    {
        // No Achievement on Switch
    }

    public void OpenShopPage()
    {
    }

    public bool AllowAchievements()
    {
        // Always false, matching UnlockAchievement doing nothing.
        return false;
    }

    public bool IsInitalized()
    {
        return false;
    }

}
