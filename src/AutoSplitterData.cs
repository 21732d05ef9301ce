/*
 * Copies game state into plain public fields every frame. These cover run and level timers in
 * scaled and unscaled time, pause totals, the current mode and menu flags, level names,
 * results-screen state, challenge outcomes and campaign kind. It only reads other singletons and
 * writes its own fields. Pause time is summed here, so the pause-adjusted timers count only pauses
 * seen while this component is updating.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoSplitterData : MonoBehaviour
{
    public static AutoSplitterData instance;

    public float totalTime = 0;
    public float levelTime = 0;
    public float totalTimeUnscaled = 0;
    public float levelTimeUnscaled = 0;
    public float totalTimeUnscaledMinusPauseTime = 0;
    public float levelTimeUnscaledMinusPauseTime = 0;
    public float totalPausedTimeUnscaled = 0;
    public float levelPausedTimeUnscaled = 0;

    public bool accessibilityOptionsOn = false;
    public string currentActiveMode = "";

    public bool isInGame = false;
    public bool isPaused = false;
    public bool isInMainMenu = false;
    public bool isInSettings = false;
    public bool isInWorldMap = false;

    public string lvlName = "";
    public string lvlDisplayName = "";

    public bool isShowingResultsScreen = false;
    public bool lvlCompleted = false;

    string lvlNameUpdateLogicVariablePleaseIgnore = "";

    public int framesSinceLvlWasBuilt = 0;

    public bool challengeKillAll = false;
    public bool challengeSpeedRun = false;
    public bool challengeNoHarm = false;
    public bool challengeAllInOne = false;

    public bool isMainCampaign = false;
    public bool isBonusCampaign = false;
    public bool isCustomCampaign = false;
    public string campaignName = "";

    private void Awake()
    {
        instance = this;
    }

    void Update()
    {
        // Run timers count from when the first level was built; level timers count from the
        // current level's build time.
        totalTime = Time.time - LvlBuilderScript.instance.firstLvlBuiltAtTime;
        totalTimeUnscaled = Time.unscaledTime - LvlBuilderScript.instance.firstLvlBuiltAtTimeUnscaled;
        // The run pause total is never reset here; the level pause total is cleared further down
        // when a level has just been built.
        if (RootScript.rootInstance.paused)
        {
            totalPausedTimeUnscaled += Time.unscaledDeltaTime;
            levelPausedTimeUnscaled += Time.unscaledDeltaTime;
        }

        // While the rating screen is shown, level time comes from the challenge state's bestTime
        // instead of the live clock.
        if (RatingScreenScript.instance.gameObject.activeSelf) levelTime = RootScript.activeLevelChallengeState.bestTime;
        else levelTime = Time.time - LvlBuilderScript.instance.lvlBuiltAtTime;

        levelTimeUnscaled = Time.unscaledTime - LvlBuilderScript.instance.lvlBuiltAtTimeUnscaled;
        // For example, 100 s of unscaled level time with 15 s paused gives 85.
        levelTimeUnscaledMinusPauseTime = levelTimeUnscaled - levelPausedTimeUnscaled;
        totalTimeUnscaledMinusPauseTime = totalTimeUnscaled - totalPausedTimeUnscaled;

        accessibilityOptionsOn = InGameTimerScript.accessibilityOptionsOn;
        currentActiveMode = ModeSelectorScript.instance.activeMode.ToString();

        if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game) isInGame = true;
        else isInGame = false;

        isPaused = RootScript.rootInstance.paused;

        if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.MainMenu) isInMainMenu = true;
        else isInMainMenu = false;

        isInSettings = GameOptionsHandler.instance.gameObject.activeSelf;

        if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.WorldMap) isInWorldMap = true;
        else isInWorldMap = false;

        // Holds last frame's name so that lvlDisplayName is recomputed only when the level
        // changes. The main campaign looks up its name on the world map; any other campaign uses
        // the raw level name.
        lvlNameUpdateLogicVariablePleaseIgnore = lvlName;
        lvlName = LvlBuilderScript.lvlName;
        if (lvlNameUpdateLogicVariablePleaseIgnore != lvlName)
        {
            if (CampaignHandler.IsMainCampaignActive())
            {
                lvlDisplayName = WorldMapScript.instance.GetMainCampaignLevelName(LvlBuilderScript.lvlName);
            }
            else
            {
                lvlDisplayName = lvlName;
            }
        }

        isShowingResultsScreen = RatingScreenScript.instance.gameObject.activeSelf;
        // The fade to black is reported as level completion.
        lvlCompleted = RootScript.rootInstance.fadeToBlack;
        framesSinceLvlWasBuilt = LvlBuilderScript.instance.framesSinceLvlBuilt;
        // The level pause total resets while the level's frame count is at or below zero, so each
        // level starts with no pause time.
        if (framesSinceLvlWasBuilt <= 0) levelPausedTimeUnscaled = 0;

        // Challenge flags are reported only while the results screen is visible and a challenge
        // state exists; otherwise all four are cleared.
        if (RootScript.activeLevelChallengeState != null && isShowingResultsScreen)
        {
            challengeKillAll = RootScript.activeLevelChallengeState.killAll;
            challengeSpeedRun = RootScript.activeLevelChallengeState.beatTime;
            challengeNoHarm = RootScript.activeLevelChallengeState.dontDie;
            challengeAllInOne = RootScript.activeLevelChallengeState.allInOne;
        }
        else
        {
            challengeKillAll = false;
            challengeSpeedRun = false;
            challengeNoHarm = false;
            challengeAllInOne = false;
        }

        isMainCampaign = CampaignHandler.IsMainCampaignActive();
        isBonusCampaign = CampaignHandler.showBonusLevels;
        // Custom means neither main nor bonus. campaignName is fixed for the main campaign and
        // otherwise taken from activeCampaign.
        isCustomCampaign = !isMainCampaign && !isBonusCampaign;
        if (isMainCampaign) campaignName = "Main Campaign";
        else campaignName = CampaignHandler.activeCampaign.name;
    }
}
