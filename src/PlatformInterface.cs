/// <summary>
/// Platform backend (Steam, Switch or none) behind PlatformManager.
/// </summary>
public interface PlatformInterface
{
    void Init();

    void Update();

    void Shutdown();

    string GetUserID();

    void UploadCampaign();

    void GetUGCCampaigns();

    void UnlockAchievement(int nr);

    void OpenShopPage();

    bool AllowAchievements();

    bool IsInitalized();
}
