/*
 * Shows the end-of-level rating screen and reports when the player has chosen to move on.
 * RootScript calls TriggerRatingScreen once its fade to black completes. That call fills in the
 * title and the four challenge rows, unlocks campaign achievements and resets the reveal
 * animation. Update then holds the game paused and fades the panel in. It reveals the rows one
 * after another and finally shows the Continue and Restart buttons. CloseRatingScreen sets
 * okToProceed, which RootScript polls to load the next level; RestartLevel also sets
 * doRestartLevel so RootScript reloads the current level instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class RatingScreenScript : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so that RootScript and the rating rows can reach this screen, including
    /// its sounds and success curve, before it is ever shown.
    /// </summary>
    public static RatingScreenScript instance;
    CanvasGroup canvasGroup;

    PlayerInput playerInput;

    /// <summary>
    /// Hit counter for the current level. RootScript reads it as zero-or-less to grant the
    /// no-damage challenge, and it is also printed on the noDamage row.
    /// </summary>
    public static int hurtNrOfTimes = 0;

    TextMeshProUGUI title;
    RatingScreenItemScript killAll, speedrun, noDamage, allInOne;
    RectTransform continueButton, restartButton;

    RectTransform framing;
    Vector2 framingStartSize;
    RectTransform lineTop;
    RectTransform lineBottom;
    Vector2 lineStartSize;

    private float timer;

    /// <summary>
    /// okToProceed is the signal RootScript waits for after the fade. beenTriggered stops
    /// RootScript from triggering the screen again while it waits, and RootScript clears it once it
    /// proceeds.
    /// </summary>
    internal bool okToProceed = false;
    internal bool beenTriggered = false, doRestartLevel = false;

    public AnimationCurve successAnimationCurve;

    public AudioClip triggerSound, badgeWinSound, badgeLoseSound;

    void Awake()
    {
        instance = this;
    }

    public void TriggerRatingScreen()
    {
        beenTriggered = true;
        // These are cleared here because Start's CloseRatingScreen call leaves okToProceed true;
        // without the reset RootScript would continue in the same frame.
        okToProceed = doRestartLevel = false;
        timer = 0;

        SFX.Play(triggerSound, transform.position, 0.9f, 1.1f, 0.9f, 1, priority: 128);

        canvasGroup.alpha = 0;

        SFX.instance.theAudioMixer.FindSnapshot("EndScreen").TransitionTo(0.5f);

        if (CampaignHandler.IsMainCampaignActive())
        {
            title.text = WorldMapScript.instance.GetMainCampaignLevelName(LvlBuilderScript.lvlName);
        }
        else
        {
            title.text = LvlBuilderScript.lvlName;
        }

        // Challenges
        killAll.SetStats(RootScript.nrOfEnemiesKilled.ToString() + "  /  " + RootScript.nrOfEnemies.ToString(), RootScript.activeLevelChallengeState.killAll);
        // The speedrun row shows the recorded time against the target, both as mm:ss.ff, for
        // example 00:40.00 / 00:45.00.
        speedrun.SetStats(RootScript.ConvertFloatToTime(RootScript.activeLevelChallengeState.bestTime) + "  /  " + RootScript.ConvertFloatToTime(RootScript.levelTimeToBeat), RootScript.activeLevelChallengeState.beatTime);
        noDamage.SetStats(I2.Loc.LocalizationManager.GetTranslation("mHitsTaken") + "  " + hurtNrOfTimes.ToString(), RootScript.activeLevelChallengeState.dontDie);
        allInOne.SetStats(I2.Loc.LocalizationManager.GetTranslation("mAllInOneInfo"), RootScript.activeLevelChallengeState.allInOne);

        // Achievements are unlocked only for the main campaign and only when the platform allows
        // them. Ground skip checks the player's total ground time, not the challenge state.
        if (PlatformManager.instance.AllowAchievements() && CampaignHandler.IsMainCampaignActive())
        {
            if (RootScript.activeLevelChallengeState.dontDie)
                PlatformManager.instance.UnlockAchievement((int)PlatformManager.AchievementsList.MC_NoHits);
            if (RootScript.activeLevelChallengeState.killAll)
                PlatformManager.instance.UnlockAchievement((int)PlatformManager.AchievementsList.MC_AllKilled);
            if (RootScript.activeLevelChallengeState.beatTime)
                PlatformManager.instance.UnlockAchievement((int)PlatformManager.AchievementsList.MC_TimeChallenge);
            if (PlayerScript.instance.totalTimeSpentOnGround < 5f)
                PlatformManager.instance.UnlockAchievement((int)PlatformManager.AchievementsList.MC_GroundSkip);
        }


        continueButton.gameObject.SetActive(false);
        restartButton.gameObject.SetActive(false);

        framing.sizeDelta = new Vector2(1000, framing.sizeDelta.y);
        lineTop.sizeDelta = lineBottom.sizeDelta = new Vector2(0, lineTop.sizeDelta.y);

        // The rows were deactivated by SetStats, so only the panel appears now; Update turns the
        // rows on later.
        gameObject.SetActive(true);
    }

    public void CloseRatingScreen()
    {
        // The audio snapshot change and click sound are skipped when no level builder exists or
        // the level was built within the last 5 frames.
        if (LvlBuilderScript.instance != null && LvlBuilderScript.instance.framesSinceLvlBuilt > 5)
        {
            SFX.instance.theAudioMixer.FindSnapshot("Default").TransitionTo(1f);
            SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 1.3f, 1.4f, 0.9f, 1, priority: 128);
        }

        okToProceed = true;
        gameObject.SetActive(false);
    }

    public void RestartLevel()
    {
        // The flag must be set before closing, because RootScript reads doRestartLevel once
        // okToProceed becomes true.
        doRestartLevel = true;
        CloseRatingScreen();
    }

    void Start()
    {
        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

        canvasGroup = GetComponent<CanvasGroup>();

        title = transform.Find("Title").GetComponent<TextMeshProUGUI>();
        killAll = transform.Find("KillAll").GetComponent<RatingScreenItemScript>();
        speedrun = transform.Find("Speedrun").GetComponent<RatingScreenItemScript>();
        noDamage = transform.Find("NoDamage").GetComponent<RatingScreenItemScript>();
        allInOne = transform.Find("AllInOne").GetComponent<RatingScreenItemScript>();
        continueButton = transform.Find("Continue").GetComponent<RectTransform>();
        restartButton = transform.Find("Restart").GetComponent<RectTransform>();

        // The start sizes are read before any animation changes them, so they serve as the resting
        // sizes that Update damps toward.
        framing = transform.Find("Framing").GetComponent<RectTransform>();
        framingStartSize = framing.sizeDelta;

        lineTop = transform.Find("LineTop").GetComponent<RectTransform>();
        lineBottom = transform.Find("LineBottom").GetComponent<RectTransform>();
        lineStartSize = lineTop.sizeDelta;

        // Hides the screen at startup. This also leaves okToProceed true, so RootScript is not
        // blocked when challenges never trigger the screen.
        CloseRatingScreen();
    }

    void Update()
    {
        // Pause has to be called every frame: each call only keeps RootScript paused for a couple
        // of its updates.
        RootScript.rootInstance.Pause();

        if (playerInput.currentControlScheme != "Gamepad" && !Cursor.visible)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }


        // The timer counts 60 fps ticks of unscaled time, so it still advances while the game is
        // paused. Alpha reaches 1 at tick 20, about a third of a second at 60 fps.
        timer += RootScript.unscaledTimescale;
        canvasGroup.alpha = Mathf.Clamp01(timer / 20);

        framing.sizeDelta = Dampen.DampUnscaled(framingStartSize, framing.sizeDelta, 0.3f);
        lineTop.sizeDelta = lineBottom.sizeDelta = Dampen.DampUnscaled(lineStartSize, lineTop.sizeDelta, 0.1f);

        // The rows appear 15 ticks apart, at ticks 20, 35, 50 and 65, and the buttons at tick 80.
        // Each row plays its own sound and animation when it is activated.
        if (timer > 20 && !killAll.gameObject.activeSelf)
        {
            killAll.gameObject.SetActive(true);
        }
        if (timer > 35 && !speedrun.gameObject.activeSelf)
        {
            speedrun.gameObject.SetActive(true);
        }
        if (timer > 50 && !noDamage.gameObject.activeSelf)
        {
            noDamage.gameObject.SetActive(true);
        }
        if (timer > 65 && !allInOne.gameObject.activeSelf)
        {
            allInOne.gameObject.SetActive(true);
        }

        if (timer > 80)
        {
            if (!continueButton.gameObject.activeSelf)
            {
                continueButton.gameObject.SetActive(true);
                EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
            }
            if (!restartButton.gameObject.activeSelf)
            {
                restartButton.gameObject.SetActive(true);
            }

            // Selection is forced back to Continue whenever it is empty or has moved off both
            // buttons, so a gamepad can always confirm.
            if (EventSystem.current.currentSelectedGameObject == null || (EventSystem.current.currentSelectedGameObject != continueButton.gameObject && EventSystem.current.currentSelectedGameObject != restartButton.gameObject))
            {
                EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
            }

            // Let players NOT in gamepad-mode use the interact action to exit
            if (!RootScript.gamepad && playerInput.actions["Interact"].triggered)
            {
                CloseRatingScreen();
            }
        }
    }
}
