/*
 * Scene-level front for platform services. It holds one SteamPlatformInterface, initialises it and
 * publishes itself through the static instance in Awake, pumps its callbacks every frame and shuts
 * it down on quit. Every other method forwards straight to that backend.
 */
using UnityEngine;

public class PlatformManager : MonoBehaviour
{
    private PlatformInterface m_platformInterface = new SteamPlatformInterface();

    public static PlatformManager instance;

    /// <summary>
    /// Achievement numbers; the Steam id is "Ach_" + number. 11 is the 17 finished levels of campaign 1.
    /// </summary>
    public enum AchievementsList
    {
        MC_NoHits = 0,
        MC_AllKilled = 1,
        MC_TimeChallenge = 2,
        MC_GroundSkip = 3,
        Editor = 4
    }

    void Awake()
    {
        instance = this;

        m_platformInterface.Init();
    }

    // Update is called once per frame
    void Update()
    {
        m_platformInterface.Update();
    }

    void OnApplicationQuit()
    {
        m_platformInterface.Shutdown();
    }

    public string GetUserID()
    {
        return m_platformInterface.GetUserID();
    }

    public void UploadCampaign()
    {
        m_platformInterface.UploadCampaign();
    }
    public void GetUGCCampaigns()
    {
        m_platformInterface.GetUGCCampaigns();
    }

    /// <summary>
    /// The number reaches the backend unchanged; SaveHandler passes plain ints (0 to 2 and 11)
    /// rather than enum values.
    /// </summary>
    public void UnlockAchievement(int nr)
    {
        m_platformInterface.UnlockAchievement(nr);
    }

    public void OpenShopPage()
    {
        m_platformInterface.OpenShopPage();
    }

    public bool AllowAchievements()
    {
        return m_platformInterface.AllowAchievements();
    }

    public bool IsInitailized()
    {
        return m_platformInterface.IsInitalized();
    }
}
