/*
 * Checks option defaults at boot, the options submenus, rebinding, language, the demo save
 * transfer and achievement unlocking against the scene that Scene.Build makes. Boot here builds
 * and steps three frames but leaves the data folder to each test. A test can therefore write a
 * save, call StandInPlayerLoop.Reset and boot again over the same folder to see what is read back.
 * Frame, Button and Option find the options menu's parts by label key or save key, so the submenu
 * a test has opened decides which rows exist.
 */
using static TestSupport;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using Xunit;

/// <summary>Boot, the options menus, rebinding, language, the demo save transfer and achievements, on the host's scene.</summary>
public class OptionsPlatformTests
{
    static void Boot()
    {
        Scene.Build();
        Steps(3);
    }

    static Transform Frame => GameOptionsHandler.instance.transform.Find("Frame");

    /// <summary>
    /// Returns null when no button has that label, which is how a missing button is asserted; it
    /// throws if a button lacks a Text child.
    /// </summary>
    static OptionButton Button(string text) => Frame.GetComponentsInChildren<OptionButton>().FirstOrDefault(b => b.transform.Find("Text").GetComponent<TextMeshProUGUI>().text == text);

    /// <summary>Opens the options from the main menu, then one of its submenus by its button.</summary>
    static void OpenOptions(string submenu)
    {
        // ShowSettings opens the options from the main menu; the submenu button is pressed and a
        // frame passes before its rows are searched.
        ModeSelectorScript.instance.ShowSettings();
        Button(submenu).InteractedWithButton();
        Steps(1);
    }

    /// <summary>
    /// First throws if the open submenu has no row with that save key, so the right submenu must be
    /// open.
    /// </summary>
    static GameOption Option(string key) => Frame.GetComponentsInChildren<GameOption>().First(g => g.saveString == key);

    static float Mixer(string name)
    {
        // GetFloat's success result is not checked here.
        ModeSelectorScript.instance.theAudioMixer.GetFloat(name, out float value);
        return value;
    }

    /// <summary>
    /// Throws if nothing has written achievements yet, which is why the demo test checks
    /// File.Exists instead.
    /// </summary>
    static string Achievements() => File.ReadAllText(Path.Combine(Application.persistentDataPath, "SteamWorkshopStandIn", "achievements.txt"));

    [Fact]
    public void FirstBootWritesTheDefaultOptionsAndASecondBootReadsThemAndFillsInNewerOnes()
    {
        TestSupport.NewDataDir();
        Boot();
        string save = File.ReadAllText(PCSaveHandler.saveDataPath);
        // A first boot saves 100 for both of these and records that the defaults were set.
        Assert.Contains("\"OptionSFXVolume\": 100", save);
        Assert.Contains("\"OptionGameScreenshake\": 100", save);
        Assert.Contains("\"HaveSetDefaultValues\": 1", save);

        // A save from before the mouse options existed, with a value of the player's own.
        GameOption.SetOptionValue("GameScreenshake", 40);
        SaveHandler.DeleteKey("OptionMouseSensitivity");
        // Reset and a new Boot read the same folder back.
        StandInPlayerLoop.Reset();
        Boot();

        // The kept 40 is applied as a 0.4 multiplier, and the missing option is filled with 25,
        // which RootScript applies as a sensitivity of 1.
        Assert.Equal(40, GameOption.GetOptionValue("GameScreenshake"));
        Assert.Equal(0.4f, CameraScript.screenshakeMultiplier);
        Assert.Equal(25, GameOption.GetOptionValue("MouseSensitivity"));
        Assert.Equal(1f, RootScript.mouseSensitivity);
    }

    [Fact]
    public void OptionsMenuHandlersSaveAndApplyEachOptionAndLeavingSaves()
    {
        TestSupport.NewDataDir();
        Boot();
        RootScript.lastInputWasKeyboardNotMouse = true;

        OpenOptions("mAudioSettings");
        // SFX at 99 puts the mixer at -40 + 0.99 × 36 = -4.36, and one click on music sets its
        // mixer value to -80.
        Option("SFXVolume").OnArrowKey(-1);
        Option("MusicVolume").OnClick();
        Assert.Equal(99, GameOption.GetOptionValue("SFXVolume"));
        Assert.Equal(-40 + 0.99f * 36, Mixer("SFXVolume"), 3);
        Assert.Equal(-80f, Mixer("MusicVolume"));

        GameOptionsHandler.instance.BackButton();
        Button("mGameSettings").InteractedWithButton();
        // Each click toggles a switch from its default (gore off, timer shown, rumble off), and
        // the arrow takes screenshake from 100 to 99.
        Option("GameBloodAndGore").OnClick();
        Option("GameScreenshake").OnArrowKey(-1);
        Option("GameShowTimer").OnClick();
        Option("GameRumble").OnClick();
        Assert.Equal(0, GameOption.GetOptionValue("GameBloodAndGore"));
        Assert.False(RootScript.bloodAndGore);
        Assert.Equal(0.99f, CameraScript.screenshakeMultiplier);
        Assert.True(InGameTimerScript.instance.gameObject.activeSelf);
        Assert.False(ControllerRumbleScript.enableRumble);

        GameOptionsHandler.instance.BackButton();
        Button("mAccessibility").InteractedWithButton();
        // Aim lock on also sets InGameTimerScript.accessibilityOptionsOn.
        Option("AccessibilityAimLock").OnClick();
        Assert.Equal(1, GameOption.GetOptionValue("AccessibilityAimLock"));
        Assert.True(PlayerScript.accessibilityAimLock);
        Assert.True(InGameTimerScript.accessibilityOptionsOn);

        // Cancel twice leaves the submenu, then the options (saving, 3 s after the boot's save).
        Steps(200);
        Press("<Keyboard>/escape");
        Press("<Keyboard>/escape");
        Assert.False(GameOptionsHandler.instance.gameObject.activeSelf);
        Assert.True(MainMenuScript.instance.gameObject.activeSelf);
        Assert.True(SaveHandler.saveTimeStamp > 3);
    }

    [Fact]
    public void SliderClickStepsUpByTenToAtMost100ThenWrapsTo0()
    {
        TestSupport.NewDataDir();
        Boot();
        RootScript.lastInputWasKeyboardNotMouse = true;
        OpenOptions("mGameSettings");
        GameOption shake = Option("GameScreenshake");
        // Five steps down take the default 100 to 95; a click raises it to 100, and a click at 100
        // wraps to 0.
        for (int i = 0; i < 5; i++) shake.OnArrowKey(-1);

        shake.OnClick();
        Assert.Equal(100, GameOption.GetOptionValue("GameScreenshake"));
        shake.OnClick();
        Assert.Equal(0, GameOption.GetOptionValue("GameScreenshake"));
        // Three steps up from 0 give 3, and a click lifts that to 10, not 13.
        shake.OnArrowKey(1);
        shake.OnArrowKey(1);
        shake.OnArrowKey(1);
        shake.OnClick();
        Assert.Equal(10, GameOption.GetOptionValue("GameScreenshake"));
    }

    [Fact]
    public void ClearAllSavedDataIsOfferedInTheMainMenuOnlyAndWritesTheDefaultsAgain()
    {
        TestSupport.NewDataDir();
        Boot();
        // Opened from a level (the pause menu), the game settings have no such button.
        ModeSelectorScript.instance.activeMode = ModeSelectorScript.ActiveMode.Game;
        OpenOptions("mGameSettings");
        Assert.Null(Button("mClearSave"));
        GameOptionsHandler.instance.BackButton();
        // The mode goes back to MainMenu and a frame passes before the submenu buttons are looked
        // up again.
        ModeSelectorScript.instance.activeMode = ModeSelectorScript.ActiveMode.MainMenu;
        Steps(1);

        // Throw rebound to G on the controls screen, which is hidden while the game settings are shown.
        Button("mControlsSettings").InteractedWithButton();
        InputAction throwAction = RootScript.rootInstance.playerInput.actions["Throw"];
        // Binding 0 of Throw is the keyboard binding, which the clear must bring back to F.
        throwAction.ApplyBindingOverride(0, "<Keyboard>/g");
        GameOptionsHandler.instance.BackButton();
        Button("mGameSettings").InteractedWithButton();
        Option("GameBloodAndGore").OnClick();
        // A progress key is written so the clear can be seen to remove it.
        SaveHandler.SetString("Main/GameProgress", "Level2");
        Button("mClearSave").InteractedWithButton();
        Assert.True(MenuPromptsScript.IsPromptActive());
        // Confirming removes saved keys and writes the defaults again: gore is back on, Throw is
        // back on F, and the gore row shows 1 a frame later.
        MenuPromptsScript.instance.OkButton();

        Assert.False(SaveHandler.HasKey("Main/GameProgress"));
        Assert.Equal(1, GameOption.GetOptionValue("GameBloodAndGore"));
        Assert.True(RootScript.bloodAndGore);
        Assert.Equal("<Keyboard>/f", throwAction.bindings[0].effectivePath);
        Steps(1);
        Assert.Equal(1, Option("GameBloodAndGore").curValue);
    }

    [Fact]
    public void VideoOptionsAreAppliedThroughScreenAndQualitySettingsWhenApplyIsPressed()
    {
        TestSupport.NewDataDir();
        Boot();
        RootScript.lastInputWasKeyboardNotMouse = true;
        OpenOptions("mVideoSettings");
        // The video submenu starts by showing 1920 x 1080, and the frame-rate row takes no input
        // until VSync is turned off.
        Assert.Equal("1920 x 1080", Option("VideoResolution").transform.Find("OptionText").GetComponent<TextMeshProUGUI>().text);
        Assert.False(Option("VideoTargetFrameRate").GetComponent<CanvasGroup>().interactable);

        Option("VideoResolution").OnClick();
        Option("VideoFullscreen").OnClick();
        Option("VideoVSync").OnClick();
        Assert.True(Option("VideoTargetFrameRate").GetComponent<CanvasGroup>().interactable);
        Option("VideoTargetFrameRate").OnClick();
        Option("VideoTargetFrameRate").OnClick();
        // The clicks change only the options; screen width and vSyncCount stay as they were until
        // Apply.
        Assert.Equal(1920, Screen.width);
        Assert.Equal(1, QualitySettings.vSyncCount);

        // Apply sets 2560 × 1440 windowed, vSync off and a 60 fps target, with the frame-rate
        // option saved as 2.
        GameOptionsHandler.instance.TriggerApplyButton();
        Assert.Equal(2560, Screen.width);
        Assert.Equal(1440, Screen.height);
        Assert.False(Screen.fullScreen);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(2, GameOption.GetOptionValue("VideoTargetFrameRate"));
    }

    [Fact]
    public void ARebindOnTheControlsScreenIsSavedWhenRebindSaveLoadIsDisabledLoadedAtStartAndResetToDefault()
    {
        TestSupport.NewDataDir();
        Boot();
        OpenOptions("mControlsSettings");
        InputActionMap player = RootScript.rootInstance.playerInput.actions.FindActionMap("Player");
        // The controls screen has one RebindActionUI row per Player action, in the map's order.
        Assert.Equal(player.actions.Select(a => a.name), RebindActionUI.allRebindActions.Select(r => r.actionReference.action.name));
        // The Throw row's binding, rebound to K as its interactive rebind does.
        RebindActionUI row = RebindActionUI.allRebindActions.Single(r => r.actionReference.action == player.FindAction("Throw"));
        // ResolveActionAndBinding gives the row's action and binding index, which starts on F.
        Assert.True(row.ResolveActionAndBinding(out InputAction throwAction, out int binding));
        Assert.Equal("<Keyboard>/f", throwAction.bindings[binding].effectivePath);
        throwAction.ApplyBindingOverride(binding, "<Keyboard>/k");
        // Disabling RebindSaveLoad writes the overrides as JSON under the rebinds key.
        GameObject.Find("Root").GetComponent<RebindSaveLoad>().enabled = false;
        Assert.Contains("\"path\":\"<Keyboard>/k\"", SaveHandler.GetString("rebinds"));

        StandInPlayerLoop.Reset();
        Boot();
        OpenOptions("mControlsSettings");
        row = RebindActionUI.allRebindActions.Single(r => r.actionReference.action.name == "Throw");
        row.ResolveActionAndBinding(out throwAction, out binding);
        // At the next boot the K override is loaded into the row's binding, and ResetToDefault
        // restores F on the live player input.
        Assert.Equal("<Keyboard>/k", throwAction.bindings[binding].effectivePath);
        row.ResetToDefault();
        Assert.Equal("<Keyboard>/f", RootScript.rootInstance.playerInput.actions["Throw"].bindings[binding].effectivePath);
    }

    [Fact]
    public void QuittingAndTheHostsLastFrameUnloadTheSceneSoARebindIsReadBackAtTheNextStart()
    {
        TestSupport.NewDataDir();
        Program.Main(new[] { "--frames", "3" });           // the host's last frame: RebindSaveLoad saves the controls as it is disabled
        // After the host's three frames the rebinds key exists even though nothing was rebound.
        Assert.True(SaveHandler.HasKey("rebinds"));

        Boot();
        RootScript.rootInstance.playerInput.actions["Throw"].ApplyBindingOverride(0, "<Keyboard>/k");
        // Quit ends the loop, and the false Step unloads the scene, which saves the K override
        // before the next Boot reads it.
        MainMenuScript.instance.Quit();
        Assert.False(StandInPlayerLoop.Step());
        Boot();                                             // the next start
        Assert.Equal("<Keyboard>/k", RebindSaveLoad.instance.actions["Throw"].bindings[0].effectivePath);
    }

    [Fact]
    public void LanguageOptionSetsTheCurrentLanguageAndIsSaved()
    {
        TestSupport.NewDataDir();
        Boot();
        RootScript.lastInputWasKeyboardNotMouse = true;
        OpenOptions("mLanguage");
        GameOption language = Option("Language");
        // The row first shows the first translated language name.
        Assert.Equal(GameOptionsHandler.supportedLanguagesTranslated[0], language.transform.Find("OptionText").GetComponent<TextMeshProUGUI>().text);

        // The shipped CSV has one language, so the next choice wraps round to it.
        language.OnClick();
        Assert.True(SaveHandler.HasKey("OptionLanguage"));
        Assert.Equal(0, GameOption.GetOptionValue("Language"));
        Assert.Equal(LocalizationManager.GetAllLanguages()[0], LocalizationManager.CurrentLanguage);
        Assert.Equal("mLanguage", Frame.Find("Header").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void ADemoSaveBesideTheDataFolderIsOfferedAndTransferredWithTheAchievementsItEarns()
    {
        string dir = TestSupport.NewDataDir();
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(dir, "Game"));
        Boot();
        // The demo's folder name is the game's own string: read where the handler looks instead of repeating it.
        object handler = typeof(SaveHandler).GetField("saveInterface", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        string demoSave = (string)handler.GetType().GetField("demoSaveDataPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
        // The demo save lies three folders below the folder the test made, while GAME_DATA_DIR
        // puts the game's own data in its Game subfolder.
        Assert.Equal(dir, Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(demoSave))));

        // Progress played in the demo: Level1 of campaign 1 beaten with all challenges.
        LvlBuilderScript.instance.SetLevelUnlockState("Main", "Level1", true);
        // Level1 is unlocked and saved with all four challenges and a 10 s time, and gore is
        // turned off so options can be seen to carry over too.
        LvlBuilderScript.instance.SetLevelChallengeState("Main", "Level1", true, true, true, true, 10f, false);
        GameOption.SetOptionValue("GameBloodAndGore", 0);
        StandInPlayerLoop.Reset();
        Directory.CreateDirectory(Path.GetDirectoryName(demoSave));
        // Moving the save file leaves the game with no save of its own, only the demo's.
        File.Move(PCSaveHandler.saveDataPath, demoSave);

        Boot();
        // Boot finds the demo save and asks with mDemoSaveTransfer; OK copies progress and options
        // and writes three achievements to the Game folder's file.
        Assert.True(MenuPromptsScript.IsPromptActive());
        Assert.Equal("mDemoSaveTransfer", MenuPromptsScript.instance.headerText.text);
        MenuPromptsScript.instance.OkButton();

        Assert.Equal(1, SaveHandler.GetInt("Main/Level1/LevelUnlocked"));
        Assert.False(RootScript.bloodAndGore);
        Assert.Equal(new[] { "Ach_0", "Ach_1", "Ach_2" }, File.ReadAllLines(Path.Combine(dir, "Game", "SteamWorkshopStandIn", "achievements.txt")));

        // Now the game has a save of its own: no prompt.
        StandInPlayerLoop.Reset();
        Boot();
        Assert.False(MenuPromptsScript.IsPromptActive());
    }

    [Fact]
    public void AchievementsQueuedInALevelReachSteamWhenTheLevelEndsAndTheCounterIsRestored()
    {
        TestSupport.NewDataDir();
        Boot();
        // A counter of 12 is saved and read into AchievementsStats at the next boot.
        SaveHandler.SetInt("AchEnemyBlownToPieces", 12);
        StandInPlayerLoop.Reset();
        Boot();
        Assert.Equal(12, AchievementsStats.instance.nrOfEnemiesBlownToPieces);

        // Level1 is played and a boss kill queues its achievement; the end point then moves on to Level2.
        LvlBuilderScript.lvlName = "Level1";
        // Achievement 13 is queued and the counter is raised to 13 while Level1 is current.
        RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(13);
        AchievementsStats.instance.nrOfEnemiesBlownToPieces++;
        RootScript.rootInstance.TransitionToLevel("Level2", false);
        // Single frames run, up to 60, until the rating screen shows, and nothing has been written
        // by then.
        for (int i = 0; i < 60 && !RatingScreenScript.instance.gameObject.activeSelf; i++) Steps(1);
        Assert.DoesNotContain("Ach_13", Achievements());
        // Closing it writes Ach_13, empties the queue, saves the counter and moves on to Level2.
        RatingScreenScript.instance.CloseRatingScreen();
        Steps(1);

        Assert.Contains("Ach_13", Achievements().Split('\n'));
        Assert.Empty(RootScript.rootInstance.triggerAchivementsOnLevelComplete);
        Assert.Equal(13, SaveHandler.GetInt("AchEnemyBlownToPieces"));
        Assert.Equal("Level2", LvlBuilderScript.lvlName);
    }

    [Fact]
    public void TheDemoGrantsNoAchievementsAtTheEndOfALevel()
    {
        TestSupport.NewDataDir();
        Boot();
        // With demo set, the level end still empties the queue and moves to Level2, but no
        // achievements file is created.
        RootScript.rootInstance.demo = true;
        LvlBuilderScript.lvlName = "Level1";
        RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(13);
        RootScript.rootInstance.TransitionToLevel("Level2", false);
        for (int i = 0; i < 60 && !RatingScreenScript.instance.gameObject.activeSelf; i++) Steps(1);
        RatingScreenScript.instance.CloseRatingScreen();
        Steps(1);

        Assert.Equal("Level2", LvlBuilderScript.lvlName);
        Assert.Empty(RootScript.rootInstance.triggerAchivementsOnLevelComplete);
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "SteamWorkshopStandIn", "achievements.txt")));
    }
}
