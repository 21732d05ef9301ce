/*
 * Static save API: every call forwards to one shared SaveHandlerInterface, a PCSaveHandler created
 * when the class is first used. Awake must run before any read or write, because PCSaveHandler's
 * Awake builds the save file path. TransferDemoSaveData also re-derives campaign achievements from
 * the copied save.
 */
using UnityEngine;

public class SaveHandler : MonoBehaviour
{
    static SaveHandlerInterface saveInterface = new PCSaveHandler();

    public static SaveHandler instance;
    public static float saveTimeStamp;

    void Awake()
    {
        saveInterface.Awake();
    }

    /// <summary>
    /// Replaces the current save with the demo save and reloads the level playlist so that unlock
    /// and challenge state come from the new file. Achievements 0, 1 and 2 are granted for the
    /// first unlocked campaign 1 level whose enabled challenges include dontDie, killAll and
    /// beatTime respectively, and 11 is granted when 17 or more campaign 1 levels are unlocked.
    /// Settings are then re-checked and applied from the new save.
    /// </summary>
    public static void TransferDemoSaveData()
    {
        saveInterface.TransferDemoSaveData();

        LvlBuilderScript.RefreshPlaylist(true);

        int finishedLevelCount = 0;

        bool unbeatenKillingSpree = true;
        bool unbeatenTime = true;
        bool unbeatenAntiKiller = true;

        for (int i = 0; i < LvlBuilderScript.lvlPlaylist.Count; ++i)
        {
            int campaignNr;
            bool bossLvl;
            bool tutorialLvl;

            LvlBuilderScript.instance.GetLevelInfo(LvlBuilderScript.lvlPlaylist[i], out campaignNr, out bossLvl, out tutorialLvl);

            if (campaignNr == 1)
            {
                if(LvlBuilderScript.instance.GetLevelUnlockState(CampaignHandler.activeCampaign.name, LvlBuilderScript.lvlPlaylist[i]))
                {
                    finishedLevelCount++;

                    // Challenge state is read only while at least one of the three achievements
                    // has not been granted.
                    if (unbeatenKillingSpree || unbeatenAntiKiller || unbeatenTime)
                    {
                        LvlBuilderScript.LevelChallengeState challengeState = LvlBuilderScript.instance.GetLevelChallengeState(CampaignHandler.activeCampaign.name, LvlBuilderScript.lvlPlaylist[i]);

                        if (!challengeState.disableChallenges)
                        {
                            if (unbeatenAntiKiller && challengeState.dontDie)
                            {
                                PlatformManager.instance.UnlockAchievement(0);
                                unbeatenAntiKiller = false;
                            }

                            if (unbeatenKillingSpree && challengeState.killAll)
                            {
                                PlatformManager.instance.UnlockAchievement(1);
                                unbeatenKillingSpree = false;
                            }

                            if (unbeatenTime && challengeState.beatTime)
                            {
                                PlatformManager.instance.UnlockAchievement(2);
                                unbeatenTime = false;
                            }
                        }
                    }
                }
            }
        }

        if (finishedLevelCount >= 17)
        {
            PlatformManager.instance.UnlockAchievement(11);
        }

        GameOptionsHandler.instance.NewlyAddedOptionsFromGameUpdateCheck();
        GameOptionsHandler.instance.ApplyAllSettings(false);
    }

    public static void SetInt(string saveString, int saveData)
    {
        saveInterface.SetInt(saveString, saveData);
    }

    /// <summary>
    /// PCSaveHandler returns this default when the key or the file is missing.
    /// </summary>
    public static int GetInt(string saveString, int defaultValue = 0)
    {
        return saveInterface.GetInt(saveString, defaultValue);
    }


    public static void SetString(string saveString, string saveData)
    {
        saveInterface.SetString(saveString, saveData);
    }

    public static string GetString(string saveString, string defaultValue = "")
    {
        return saveInterface.GetString(saveString, defaultValue);
    }


    public static void SetFloat(string saveString, float saveData)
    {
        saveInterface.SetFloat(saveString, saveData);
    }

    public static float GetFloat(string saveString, float defaultValue = 0f)
    {
        return saveInterface.GetFloat(saveString, defaultValue);
    }


    public static bool HasKey(string saveString)
    {
        return saveInterface.HasKey(saveString);
    }

    public static void DeleteKey(string saveString)
    {
        saveInterface.DeleteKey(saveString);
    }

    public static void DeleteAll()
    {
        saveInterface.DeleteAll();
    }

    /// <summary>
    /// Records when a save was requested. With PCSaveHandler the forwarded call writes nothing
    /// further, because each Set call has already stored its value.
    /// </summary>
    public static void Save()
    {
        saveTimeStamp = Time.time;
        saveInterface.Save();
    }
}
