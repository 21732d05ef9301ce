/*
 * Runs each frame's global timing, input mode and level transitions. Update turns Unity's delta
 * time into shared static values that other code reads. timescale is the fraction of a 60 fps
 * frame that passed in scaled time, and unscaledTimescale is the same in real time. Pause and
 * FreezeFrame hold these at zero, and slow motion and targetTimescale change them.
 * TransitionToLevel records the challenge results and starts a fade to black. When the fade
 * completes, Update opens the rating screen and waits for its okToProceed flag. It then saves and
 * restarts the level, shows the credits, returns to the world map or loads the next level.
 * LevelJustBuilt resets the per-level counters whenever a level is built.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using TMPro;

using UnityEngine.InputSystem;

public class RootScript : MonoBehaviour
{
    public static RootScript rootInstance;
    /// <summary>
    /// Both values count 60 fps frames: at 30 fps, one frame gives timescale 2.
    /// </summary>
    public static float timescale = 1f, unscaledTimescale = 1f;
    /// <summary>
    /// Ticks per second: timescale 1 is one frame of 1/framerate seconds. A constant, so checkpoint loads
    /// (which write back every other static field) leave it alone.
    /// </summary>
    public const float framerate = 60f;
    /// <summary>
    /// referenceTimescale is damped toward targetTimescale each frame (or toward 0.3 in slow
    /// motion), and unless paused it becomes Time.timeScale.
    /// </summary>
    public static float referenceTimescale = 1f;
    public static float targetTimescale = 1f;

    public static bool trailerMode = false;

    public static bool gamepad = false;

    public static bool lastInputWasKeyboardNotMouse;
    public static bool bloodAndGore;
    public static bool confineAimCursor;
    public static float mouseSensitivity;
    Vector2 prevMousePos;

    public static float deltaTime;

    /// <summary>
    /// Remaining freeze measured in unscaled 60 fps ticks; Update counts it down by
    /// unscaledTimescale.
    /// </summary>
    static float freezeFrames;

    /// <summary>
    /// The kill counts are compared as killed &gt;= total, so a level with no enemies passes the
    /// kill-all challenge.
    /// </summary>
    public static int nrOfSpawnedEnemies = 0, nrOfSpawnedEnemiesKilled = 0, nrOfEnemies = 0, nrOfEnemiesKilled = 0;

    public static LvlBuilderScript.LevelChallengeState activeLevelChallengeState;

    internal System.Collections.Generic.List<int> triggerAchivementsOnLevelComplete = new System.Collections.Generic.List<int>();

    public static bool disableChallenges = false;

    public static float levelTimeToBeat = 45f;

    float startFixedDeltaTime;

    /// <summary>
    /// Only a longer request replaces the current one, so a short freeze never cuts off a longer
    /// freeze in progress. Example: FreezeFrame(6) zeroes timescale for 6 frames at 60 fps, or 3
    /// frames at 30 fps.
    /// </summary>
    public static void FreezeFrame(float nrOfFrames)
    {
        if (nrOfFrames > freezeFrames)
        {
            freezeFrames = nrOfFrames;
        }
    }

    /// <summary>
    /// Uses TimeSpan custom formats. Example: 75.5 gives 01:15.50. mm is only the minutes
    /// component, so 3700 seconds shows as 01:40.00 unless showHours is set.
    /// </summary>
    public static System.String ConvertFloatToTime(float time, bool showMilliseconds = true, bool showHours = false)
    {
        System.TimeSpan t = System.TimeSpan.FromSeconds(time);
        if (showHours && showMilliseconds)
        {
            return t.ToString(@"hh\:mm\:ss\.ff");
        }
        else if (showHours)
        {
            return t.ToString(@"hh\:mm\:ss");
        }
        else if (showMilliseconds)
        {
            return t.ToString(@"mm\:ss\.ff");
        }
        else
        {
            return t.ToString(@"mm\:ss");
        }
    }

    bool slowMotion = false;
    bool slowMotionDoOnce = false;

    public bool debugMode = false;
    public bool demo = false;

    /// <summary>
    /// When set, Start skips all UI lookups and Update skips the fade, death and debug handling, so
    /// only the timing and input part runs.
    /// </summary>
    public bool onlyHandleTimescale = false;

    Image blackfade;

    internal bool fadeToBlack;

    float blackFadeSpeedMultiplier;

    string lvlToLoadName;
    bool exitToWorldMapAndDoIslandTransitionOnLevelChange;
    bool transitionToCredits;

    public AudioMixer audioMixer;

    TextMeshProUGUI debugText;

    string debugPrevLevelTimeLog;

    internal PlayerInput playerInput;

    /// <summary>
    /// Called through the level-built event registered in Start. It resets the counters, the time
    /// target of 45 seconds and the challenge flags before each level.
    /// </summary>
    void LevelJustBuilt()
    {
        nrOfSpawnedEnemies = 0;
        nrOfSpawnedEnemiesKilled = 0;
        nrOfEnemies = 0;
        nrOfEnemiesKilled = 0;

        levelTimeToBeat = 45f;
        activeLevelChallengeState = null;
        disableChallenges = false;
    }

    internal float time = 0;
    internal bool paused = false;
    int pauseFrames;

    /// <summary>
    /// Update clears paused after two of its own runs, so the pause holds only while someone keeps
    /// calling this every frame.
    /// </summary>
    public void Pause()
    {
        paused = true;
        pauseFrames = 2;
    }

    public void TransitionToLevel(string lvlName, bool goToWorldMapAndTriggerIslandTransition, bool showGameCredits = false)
    {
        // While a fade is already running, further calls are ignored, so the first requested
        // destination wins.
        if (!fadeToBlack)
        {
            LvlBuilderScript.instance.usingDebugSpawnPoint = false;

            MusicMixerScript.instance.ChangeSong(false);

            lvlToLoadName = lvlName;
            blackfade.gameObject.SetActive(true);
            blackFadeSpeedMultiplier = 1f;
            fadeToBlack = true;

            transitionToCredits = showGameCredits;

            if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.EditMode)
            {
                exitToWorldMapAndDoIslandTransitionOnLevelChange = false;
            }
            else
            {
                exitToWorldMapAndDoIslandTransitionOnLevelChange = goToWorldMapAndTriggerIslandTransition;
            }

            // Results are computed at the moment of the call, measured in scaled time from when
            // the level was built. Example: built at 10 s and finished at 50 s gives a bestTime of
            // 40, which is under 45, so beatTime is true.
            activeLevelChallengeState = new LvlBuilderScript.LevelChallengeState();
            activeLevelChallengeState.killAll = nrOfEnemiesKilled >= nrOfEnemies;
            activeLevelChallengeState.dontDie = RatingScreenScript.hurtNrOfTimes <= 0;
            activeLevelChallengeState.bestTime = Time.time - LvlBuilderScript.instance.lvlBuiltAtTime;
            activeLevelChallengeState.bestTimeUnscaled = Time.unscaledTime - LvlBuilderScript.instance.lvlBuiltAtTimeUnscaled;
            activeLevelChallengeState.beatTime = (Time.time - LvlBuilderScript.instance.lvlBuiltAtTime) < levelTimeToBeat;
            activeLevelChallengeState.allInOne = activeLevelChallengeState.killAll && activeLevelChallengeState.dontDie && activeLevelChallengeState.beatTime;

            // In edit mode nothing is saved: no progression, unlocks or challenge results.
            if (ModeSelectorScript.instance.activeMode != ModeSelectorScript.ActiveMode.EditMode)
            {
                LvlBuilderScript.instance.SetGameProgression(CampaignHandler.activeCampaign.name, lvlToLoadName);
                LvlBuilderScript.instance.SetLevelUnlockState(CampaignHandler.activeCampaign.name, lvlToLoadName, true);
                LvlBuilderScript.instance.SetLevelChallengeState(CampaignHandler.activeCampaign.name, LvlBuilderScript.lvlName, activeLevelChallengeState.killAll, activeLevelChallengeState.dontDie, activeLevelChallengeState.beatTime, activeLevelChallengeState.allInOne, activeLevelChallengeState.bestTime, disableChallenges);
            }

            if (debugMode)
            {
                // Convert time to time format.
                float currentTime = Time.time - LvlBuilderScript.instance.lvlBuiltAtTime;
                int hours = Mathf.FloorToInt(currentTime / 3600);
                int minutes = Mathf.FloorToInt((currentTime % 3600) / 60);
                int seconds = Mathf.FloorToInt(currentTime % 60);
                debugPrevLevelTimeLog = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
            }
        }
    }

    public void FadeInFromBlack(float fadeSpeedMultiplier = 1f, float startFadeValue = 1f)
    {
        blackFadeSpeedMultiplier = fadeSpeedMultiplier;
        fadeToBlack = false;
        blackfade.color = new Color(0, 0, 0, startFadeValue);
        blackfade.gameObject.SetActive(true);
    }

    void Awake()
    {
        // With script simulation mode, 2D physics only steps when Physics2D.Simulate is called.
        Physics2D.simulationMode = SimulationMode2D.Script;

        // A fixed en-US culture keeps number formatting and parsing the same on every system
        // locale.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

        UnityEngine.Rendering.DebugManager.instance.enableRuntimeUI = false;

        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

        // The starting fixed step is kept so that Update can scale it by Time.timeScale each
        // frame.
        startFixedDeltaTime = Time.fixedDeltaTime;

        rootInstance = this;
    }

    public bool showSkipPrompt = false;

    GameObject skipPrompt;

    void Start()
    {
        if (!onlyHandleTimescale)
        {
            blackfade = GameObject.Find("GameAssets/Canvas/Blackfade").GetComponent<Image>();
            blackfade.gameObject.SetActive(false);

            skipPrompt = GameObject.Find("GameAssets/Canvas/SkipPrompt");
            skipPrompt.SetActive(false);

            GameObject.Find("FPSCounter").SetActive(false); // Hide fps counter

            BulletScript.instance = null;
            Instantiate(Resources.Load("Bullet"));

            if (LvlEditorScript.instance != null && debugMode)
            {
                debugText = GameObject.Find("GameAssets/Canvas/DebugText").GetComponent<TextMeshProUGUI>();
            }

            // Registers the whole canvas with the checkpoint handler. RootScript itself is added
            // outside the onlyHandleTimescale check, so it is registered in both modes.
            CheckpointHandlerScript.AddRectTransformAndCHildrenToHandleList(GameObject.Find("GameAssets/Canvas").GetComponent<RectTransform>());

            LvlBuilderScript.levelJustBuilt.AddListener(LevelJustBuilt);
        }

        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void Update()
    {
        gamepad = playerInput.currentControlScheme == "Gamepad";

        Vector2 curMousePos = playerInput.actions["Point"].ReadValue<Vector2>();
        // Any key sets keyboard mode, but mouse movement or a held mouse button in the same frame
        // overrides it back to mouse.
        if (Input.anyKey)
        {
            lastInputWasKeyboardNotMouse = true;
        }

        if (curMousePos != prevMousePos || Input.GetMouseButton(0) || Input.GetMouseButton(1))
        {
            lastInputWasKeyboardNotMouse = false;
        }

        prevMousePos = curMousePos;

        if (debugMode)
        {
            if (Input.GetKeyDown(KeyCode.F12) && Input.GetKey(KeyCode.RightShift))
            {
                if (audioMixer != null)
                {
                    audioMixer.SetFloat("MusicVolume", -80);
                }

                debugText.gameObject.SetActive(false);
                trailerMode = true;
            }
        }

        if (!LvlEditorScript.editMode)
        {
            if (debugMode && Input.GetKeyDown(KeyCode.Home))
            {
                slowMotion = !slowMotion;
            }
        }
        else
        {
            slowMotion = false;
        }

        if (slowMotion)
        {
            if (!slowMotionDoOnce)
            {
                slowMotionDoOnce = true;
            }

            referenceTimescale = Dampen.Damp(0.3f, referenceTimescale, 0.3f);

            timescale *= 0.1f;
        }
        else
        {
            if (slowMotionDoOnce)
            {
                slowMotionDoOnce = false;
            }

            referenceTimescale = Dampen.Damp(targetTimescale, referenceTimescale, 0.15f);
        }

        // While paused, Time.timeScale, deltaTime and timescale are all zero, and controller
        // rumble is paused.
        if (!paused)
        {
            Time.timeScale = referenceTimescale;
            deltaTime = Time.deltaTime;
            timescale = deltaTime * 60f;
        }
        else
        {
            ControllerRumbleScript.pauseRumble = true;
            Time.timeScale = 0;
            deltaTime = 0;
            timescale = 0;
        }

        Time.fixedDeltaTime = startFixedDeltaTime * Time.timeScale;

        // Computed even while paused, so fades, freezes and the rating screen keep running in real
        // time.
        unscaledTimescale = Time.unscaledDeltaTime * 60f;

        // A freeze zeroes only the shared values, not Time.timeScale, and it counts down in real
        // time.
        if (freezeFrames > 0)
        {
            timescale = 0f;
            deltaTime = 0f;
            freezeFrames -= unscaledTimescale;
        }

        if (!onlyHandleTimescale)
        {
            if (fadeToBlack)
            {
                // The fade-out adds 0.05 times the speed multiplier per tick, clamped at 1.2. From
                // 0 at 60 fps with multiplier 1, it reaches 1.2 after 24 frames, about 4 frames
                // after full black.
                blackfade.color = new Color(0, 0, 0, Mathf.Clamp(blackfade.color.a + (0.05f * blackFadeSpeedMultiplier) * unscaledTimescale, 0, 1.2f));

                if (blackfade.color.a >= 1.2f)
                {
                    // killAll is recomputed here because kills may have changed since
                    // TransitionToLevel. The rating screen is triggered only once per transition.
                    if (!disableChallenges && RatingScreenScript.instance.beenTriggered == false)
                    {
                        if (activeLevelChallengeState != null) { activeLevelChallengeState.killAll = nrOfEnemiesKilled >= nrOfEnemies; }

                        RatingScreenScript.instance.TriggerRatingScreen();
                    }

                    // fadeToBlack stays true until this passes, so the block repeats each frame at
                    // alpha 1.2 while the rating screen is open.
                    if (disableChallenges || RatingScreenScript.instance.okToProceed)
                    {
                        RatingScreenScript.instance.beenTriggered = false;

                        if (PlatformManager.instance.AllowAchievements())
                        {
                            SaveHandler.SetInt("AchEnemyBlownToPieces", AchievementsStats.instance.nrOfEnemiesBlownToPieces);

                            foreach (int ach in triggerAchivementsOnLevelComplete)
                            {
                                PlatformManager.instance.UnlockAchievement(ach);
                            }
                        }
                        triggerAchivementsOnLevelComplete.Clear();

                        SaveHandler.Save();

                        // Priority order: a restart reloads the current level, then credits, then
                        // the world map, and otherwise the level named in TransitionToLevel.
                        if (RatingScreenScript.instance.doRestartLevel)
                        {
                            LvlBuilderScript.curPlaylistLvlNr = LvlBuilderScript.FindLvlPosInPlaylist(LvlBuilderScript.lvlName);
                            LvlBuilderScript.instance.LoadLevel();
                        }
                        else if (transitionToCredits)
                        {
                            if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.EditMode)
                            {
                                LvlEditorScript.instance.enterEditMode();
                            }
                            else
                            {
                                WorldMapScript.instance.doNewIslandTransition = true;

                                if (CampaignHandler.IsMainCampaignActive())
                                {
                                    ModeSelectorScript.instance.ActivateCredits(true);

                                }
                                else
                                {
                                    WorldMapScript.instance.forceExplosion = true;

                                    if (CampaignHandler.isUGC)
                                    {
                                        ModeSelectorScript.instance.ActivateUGCRatingScreen();
                                    }
                                    else
                                    {
                                        ModeSelectorScript.instance.ActivateWorldMap();
                                    }
                                }
                            }
                        }
                        else if (exitToWorldMapAndDoIslandTransitionOnLevelChange == true)
                        {
                            WorldMapScript.instance.doNewIslandTransition = true;
                            ModeSelectorScript.instance.ActivateWorldMap();
                        }
                        else
                        {
                            LvlBuilderScript.lvlName = lvlToLoadName;
                            LvlBuilderScript.instance.LoadLevel();
                        }

                        if (MusicHandlerScript.instance != null)
                        {
                            MusicHandlerScript.instance.NextSong(false);
                        }

                        CheckpointHandlerScript.instance.ClearCheckpoint();

                        fadeToBlack = false;
                    }
                }
            }
            else
            {
                // Fading in waits until the level has existed for more than 3 frames. The overlay
                // is deactivated once alpha reaches 0.
                if (blackfade.color.a > 0 && LvlBuilderScript.instance.framesSinceLvlBuilt > 3)
                {
                    blackfade.color = new Color(0, 0, 0, Mathf.Clamp01(blackfade.color.a - (0.05f * blackFadeSpeedMultiplier) * unscaledTimescale));

                    if (blackfade.color.a <= 0)
                    {
                        blackfade.gameObject.SetActive(false);
                    }
                }
            }

            // A dead player stops gameplay time even when the game is not paused.
            if (PlayerScript.instance.dead)
            {
                timescale = 0;
            }

            if (LvlEditorScript.instance != null && debugMode && !trailerMode)
            {
                // Convert time to time format.
                float tRealtime = Time.realtimeSinceStartup;
                int hoursRealtime = Mathf.FloorToInt(tRealtime / 3600);
                int minutesRealtime = Mathf.FloorToInt((tRealtime % 3600) / 60);
                int secondsRealtime = Mathf.FloorToInt(tRealtime % 60);
                System.String timeSinceStartup = System.String.Format("{0:00}:{1:00}:{2:00}", hoursRealtime, minutesRealtime, secondsRealtime);

                // Convert time to time format.
                float tTime = Time.time - LvlBuilderScript.instance.lvlBuiltAtTime;
                int hoursTime = Mathf.FloorToInt(tTime / 3600);
                int minutesTime = Mathf.FloorToInt((tTime % 3600) / 60);
                int secondsTime = Mathf.FloorToInt(tTime % 60);
                System.String timeSinceStartOfCurLevel = System.String.Format("{0:00}:{1:00}:{2:00}", hoursTime, minutesTime, secondsTime);

                debugText.text = "Level: " + LvlBuilderScript.lvlName + "\n" + "Total Time: " + timeSinceStartup + "\n" + "Level Time: " + timeSinceStartOfCurLevel + "\n" + "Previous Level Time: " + debugPrevLevelTimeLog;
            }
        }

        // showSkipPrompt has to be set again every frame: it is cleared once read, so the prompt
        // hides on the first frame it is not set.
        if (showSkipPrompt && skipPrompt != null)
        {
            if (!skipPrompt.activeSelf)
            {
                skipPrompt.SetActive(true);
            }

            showSkipPrompt = false;
        }
        else if (skipPrompt != null && skipPrompt.activeSelf)
        {
            skipPrompt.SetActive(false);
        }

        // Accumulates scaled time, so it stands still while the game is paused, frozen or the
        // player is dead.
        time += deltaTime;

        // Counted down last, so a Pause call made earlier in this frame still keeps this update
        // paused.
        if (pauseFrames > 0)
        {
            pauseFrames--;

            if (pauseFrames <= 0)
            {
                paused = false;
            }
        }

        Physics2D.Simulate(0);
    }
}
