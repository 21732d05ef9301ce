/*
 * Drives the booted game through TestSupport's Scene.Build and Steps, then reads the results
 * through each script's static instance. The checks cover the mode ModeSelectorScript reports,
 * which screen objects GameObject.Find can see, prompts, the on-screen keyboard, input hints,
 * audio sources, mixer values and AutoSplitterData fields. Boot gives each test a fresh data
 * folder before building, so saves from one test do not reach the next. BootAndPlayFirstLevel
 * builds on Boot to reach Level1 through the world map. The frame counts passed to Steps give
 * loads, fades and timers time to finish before the asserts read them.
 */
using static TestSupport;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Mode = ModeSelectorScript.ActiveMode;

/// <summary>The booted game's modes, menus, prompts, input hints, audio, screens and auto-splitter data.</summary>
public class ModesAndMenusTests
{
    /// <summary>
    /// The eight mode screens AssertMode checks; GameObject.Find only returns active objects, so
    /// these paths tell which screens are switched on.
    /// </summary>
    static readonly string[] screens = { "Menus/MainMenu", "Menus/CustomCampaignMenu", "Menus/EditCampaignMenu", "Menus/Credits",
        "Menus/UGCRating", "WorldMap", "GameAssets", "LvlEditor/LvlEditorAssets" };

    /// <summary>The active mode, and of the mode screens only the given one switched on.</summary>
    static void AssertMode(Mode mode, string screen, string snapshot = null)
    {
        Assert.Equal(mode, ModeSelectorScript.instance.activeMode);
        // Keeps the screens that are found and compares them to a one-item array, so the given
        // screen must be active and the other seven inactive; passing WorldMap fails if
        // Menus/MainMenu is still found.
        Assert.Equal(new[] { screen }, screens.Where(s => GameObject.Find(s) != null));
        // A null snapshot skips the mixer check, so callers name a snapshot only where they test
        // it.
        if (snapshot != null) Assert.Equal(snapshot, ModeSelectorScript.instance.theAudioMixer.currentSnapshot.name);
    }

    /// <summary>Boots to the main menu with a new data folder.</summary>
    static void Boot()
    {
        // A fresh data folder per boot keeps campaigns or options saved by earlier tests from
        // changing this boot.
        TestSupport.NewDataDir();
        Scene.Build();
        // Two frames let the main menu come up before callers assert on it.
        Steps(2);
    }

    /// <summary>Boots and plays the main campaign's first level from the world map.</summary>
    static void BootAndPlayFirstLevel()
    {
        Boot();
        MainMenuScript.instance.OpenWorldMap();
        Steps(2);
        WorldMapScript.instance.PlayLevel();
        // Twenty-five frames let the level load, since callers assert Mode.Game and Level1 right
        // after.
        Steps(25);
    }

    [Fact]
    public void MainMenuItemsSwitchTheModesAndTheirScreens()
    {
        Boot();
        // After boot the main menu is the only active screen and the mixer is on its MenuLow
        // snapshot.
        AssertMode(Mode.MainMenu, "Menus/MainMenu", "MenuLow");

        MainMenuScript.instance.OpenWorldMap();
        Steps(2);
        AssertMode(Mode.WorldMap, "WorldMap", "Menu");
        // The world map of a fresh data folder holds exactly two markers, in this order.
        Assert.Equal(new[] { "Level1", "Level2" }, WorldMapScript.instance.GetComponentsInChildren<WorldMapMarkerScript>().Select(m => m.levelName));
        WorldMapScript.instance.PlayLevel();
        Steps(25);
        AssertMode(Mode.Game, "GameAssets");
        Assert.Equal("Level1", LvlBuilderScript.lvlName);
        // The rating screen is switched to directly; Continue on it returns to the world map, not
        // the main menu.
        ModeSelectorScript.instance.ActivateUGCRatingScreen();
        AssertMode(Mode.UGCRating, "Menus/UGCRating", "Default");
        UGCRatingScreenScript.instance.Continue();
        AssertMode(Mode.WorldMap, "WorldMap");
        WorldMapScript.instance.BackButton();
        AssertMode(Mode.MainMenu, "Menus/MainMenu");

        MainMenuScript.instance.BonusCampaigns();
        AssertMode(Mode.CustomCampaign, "Menus/CustomCampaignMenu", "MenuLow");
        // The same menu script serves bonus and custom campaigns; only the header key differs.
        Assert.Equal("mBonusCamp", CustomCampaignMenuScript.instance.headerText.text);
        CustomCampaignMenuScript.instance.BackButton();
        MainMenuScript.instance.CustomCampaigns();
        Assert.Equal("mCustomCamp", CustomCampaignMenuScript.instance.headerText.text);
        // A new campaign first asks for a name; OK with the suggested name creates it and opens
        // the campaign editor.
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        MenuPromptsScript.instance.OkButton();
        AssertMode(Mode.CampaignEdit, "Menus/EditCampaignMenu");
        Steps(2);
        // The new campaign's only playlist row is made the active item before the level menu is
        // opened; Single throws if the playlist holds other than one row.
        LevelPlaylistMenuItemScript.activeItem = EditCampaignMenuScript.instance.levelPlaylist.GetComponentsInChildren<LevelPlaylistMenuItemScript>().Single();
        EditCampaignMenuScript.instance.levelPlaylist.OpenLevelMenu();
        EditCampaignMenuScript.instance.levelPlaylist.LevelMenuEdit();
        Steps(2);
        // Editing the level switches to the level editor screen and the Editor snapshot.
        AssertMode(Mode.EditMode, "LvlEditor/LvlEditorAssets", "Editor");

        // ActivateMainMenu jumps straight back from the editor, so the credits and then the
        // options can be opened from the main menu.
        ModeSelectorScript.instance.ActivateMainMenu();
        MainMenuScript.instance.Credits();
        AssertMode(Mode.Credits, "Menus/Credits", "Default");
        ModeSelectorScript.instance.ActivateMainMenu();
        MainMenuScript.instance.ShowOptions();
        Steps(1);
        Assert.NotNull(GameObject.Find("Options"));
        // The options replace the main menu: the Options object is found while the main menu's is
        // not.
        Assert.Null(GameObject.Find("Menus/MainMenu"));

        // OpenShopPage writes the store address to the console here, so Console.Out is swapped for
        // a StringWriter to read it.
        var printed = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(printed);
        // The finally puts the console back even if the call throws, so later output is not lost
        // into the StringWriter.
        try { MainMenuScript.instance.OpenShopPage(); }
        finally { Console.SetOut(stdout); }
        Assert.Contains("https://store.steampowered.com/app/", printed.ToString());
        // Step returns true while the loop keeps running, and false once Quit has been called.
        Assert.True(StandInPlayerLoop.Step());
        MainMenuScript.instance.Quit();
        Assert.False(StandInPlayerLoop.Step());
    }

    [Fact]
    public void PauseMenuPausesResumesRestartsAndExitsToTheMapItWasOpenedFrom()
    {
        BootAndPlayFirstLevel();
        Transform player = PlayerScript.instance.transform;
        // The start position lets the restart be seen to move the player back.
        Vector3 start = player.position;

        // Escape opens the pause menu, which sets both RootScript.timescale and Unity's
        // Time.timeScale to 0.
        Press("<Keyboard>/escape", 0);
        Steps(1);
        Assert.True(PauseMenuScript.instance.IsPauseMenuEnabled());
        Assert.Equal(0f, RootScript.timescale);
        Assert.Equal(0f, Time.timeScale);
        Press("<Keyboard>/escape", 0);
        // Four frames after the second escape the menu is closed and the game timescale is 1
        // again.
        Steps(4);
        Assert.False(PauseMenuScript.instance.IsPauseMenuEnabled());
        Assert.Equal(1f, RootScript.timescale);

        // The player is moved six units right so that a cancelled restart leaves it there and a
        // confirmed one does not.
        player.position = start + Vector3.right * 6;
        Press("<Keyboard>/escape", 0);
        PauseMenuScript.instance.RestartLevel();
        // Restart asks for confirmation first; while the prompt is up the pause menu's CanvasGroup
        // takes no input, and Cancel gives input back.
        Assert.True(MenuPromptsScript.IsPromptActive());
        Assert.False(PauseMenuScript.instance.GetComponent<CanvasGroup>().interactable);
        MenuPromptsScript.instance.CancelButton();
        Assert.True(PauseMenuScript.instance.GetComponent<CanvasGroup>().interactable);
        Assert.Equal(start + Vector3.right * 6, player.position);
        PauseMenuScript.instance.RestartLevel();
        // OK restarts: one frame later the pause menu is closed and the player is back at the
        // start.
        MenuPromptsScript.instance.OkButton();
        Steps(1);
        Assert.False(PauseMenuScript.instance.IsPauseMenuEnabled());
        Assert.Equal(start, player.position);

        Steps(3);
        Press("<Keyboard>/escape", 0);
        PauseMenuScript.instance.ExitToMainMenu();
        MenuPromptsScript.instance.OkButton();
        Steps(1);
        // Exit from a main campaign level lands on the world map rather than the main menu.
        AssertMode(Mode.WorldMap, "WorldMap");
    }

    [Fact]
    public void OptionsOpenedFromThePauseMenuInALevelChangeAnOptionAndEscapeGoesBackToPlay()
    {
        BootAndPlayFirstLevel();
        Press("<Keyboard>/escape", 2);
        PauseMenuScript.instance.ShowOptions();
        Steps(1);
        Transform frame = GameOptionsHandler.instance.transform.Find("Frame");
        // The game settings submenu is found by its button's label key.
        frame.GetComponentsInChildren<OptionButton>().First(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == "mGameSettings").InteractedWithButton();
        Steps(1);
        frame.GetComponentsInChildren<GameOption>().First(g => g.saveString == "GameScreenshake").OnArrowKey(-1);
        // One step left from the default 100 gives 99, which the camera applies as 0.99.
        Assert.Equal(0.99f, CameraScript.screenshakeMultiplier);

        Press("<Keyboard>/escape");                         // to the options' first page, then closed: the pause menu again
        Press("<Keyboard>/escape", 2);
        Assert.False(GameOptionsHandler.instance.gameObject.activeSelf);
        Assert.True(PauseMenuScript.instance.IsPauseMenuEnabled());
        // Escape once more from the pause menu resumes play, with Time.timeScale back at 1.
        Press("<Keyboard>/escape", 4);
        Assert.False(PauseMenuScript.instance.IsPauseMenuEnabled());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void RootScriptFreezesFramesFadesAndFormatsTimes()
    {
        BootAndPlayFirstLevel();
        // A freeze of 3 frames then one of 1 frame: the timescale is still 0 after 3 frames and
        // back to 1 after 5, so the shorter call does not end the longer one early.
        RootScript.FreezeFrame(3);
        RootScript.FreezeFrame(1);
        Steps(1);
        Assert.Equal(0f, RootScript.timescale);
        Steps(2);
        Assert.Equal(0f, RootScript.timescale);
        Steps(2);
        Assert.Equal(1f, RootScript.timescale);

        GameObject blackfade = GameObject.Find("GameAssets/Canvas/Blackfade");
        // The fade starts fully black at once, and after 11 frames the Blackfade object is gone
        // from the canvas.
        RootScript.rootInstance.FadeInFromBlack(2f);
        Assert.Equal(1f, blackfade.GetComponent<UnityEngine.UI.Image>().color.a);
        Steps(11);
        Assert.Null(GameObject.Find("GameAssets/Canvas/Blackfade"));

        // 3725.5 s is 1 h 2 min 5.5 s; with no flags the hours are left out, giving 02:05.50.
        Assert.Equal("02:05.50", RootScript.ConvertFloatToTime(3725.5f));
        // The first flag keeps the hundredths (.50) and the second adds the hours (01).
        Assert.Equal("01:02:05.50", RootScript.ConvertFloatToTime(3725.5f, true, true));
        Assert.Equal("01:02:05", RootScript.ConvertFloatToTime(3725.5f, false, true));
        // 59.99 s without hundredths gives 00:59, so seconds are cut, not rounded up to 01:00.
        Assert.Equal("00:59", RootScript.ConvertFloatToTime(59.99f, false));
    }

    [Fact]
    public void NameEntryPromptIsTypedOnTheOnScreenKeyboardWithAGamepad()
    {
        Boot();
        MainMenuScript.instance.CustomCampaigns();
        // A gamepad press before the prompt opens makes the name prompt use the on-screen
        // keyboard, and the input field itself takes no input.
        Press("<Gamepad>/buttonSouth", 0);
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        Steps(1);
        var field = MenuPromptsScript.instance.inputField;
        Assert.True(MenuPromptsScript.IsPromptActive());
        Assert.Equal("mccNewCampaign 1", field.text);
        Assert.False(field.interactable);
        Assert.True(OnScreenKeyboardScript.instance.gameObject.activeInHierarchy);

        var keys = OnScreenKeyboardScript.instance.GetComponentsInChildren<OnScreenKeyboardKeyScript>();
        // From the suggested mccNewCampaign 1, the west button takes off the 1 and north turns
        // shift on; b and 8 then type B and +, north turns shift off, and x types x.
        Press("<Gamepad>/buttonWest", 0);
        Press("<Gamepad>/buttonNorth", 0);
        keys.Single(k => k.keyChar == "b").UseKey();
        keys.Single(k => k.keyChar == "8").UseKey();
        Press("<Gamepad>/buttonNorth", 0);
        keys.Single(k => k.keyChar == "x").UseKey();
        Assert.Equal("mccNewCampaign B+x", field.text);
        // Backspace drops the x, and after the on-screen Shift key the - key types _, so the saved
        // name ends in B+_.
        keys.Single(k => k.keyChar == "Backspace").UseKey();
        keys.Single(k => k.keyChar == "Shift").UseKey();
        keys.Single(k => k.keyChar == "-").UseKey();
        MenuPromptsScript.instance.OkButton();

        Assert.False(MenuPromptsScript.IsPromptActive());
        Assert.False(OnScreenKeyboardScript.instance.gameObject.activeSelf);
        Assert.Equal("mccNewCampaign B+_", CampaignHandler.activeCampaign.name);
        Assert.Equal(Mode.CampaignEdit, ModeSelectorScript.instance.activeMode);
    }

    [Fact]
    public void InputHintsShowTheCurrentKeyboardBindingOrTheGamepadButton()
    {
        Boot();
        var hint = new GameObject("PickupHint");
        // The object stays inactive until both components are added, so enabling it runs
        // HUDInputPrompt with orgText already set.
        hint.SetActive(false);
        hint.AddComponent<TMPro.TextMeshPro>();
        hint.AddComponent<HUDInputPrompt>().orgText = "[pickup]";
        hint.SetActive(true);
        // With the default keyboard binding the [pickup] text comes out as F on the last
        // TextMeshPro under the object.
        Assert.Equal("F", hint.GetComponentsInChildren<TMPro.TextMeshPro>().Last().text);
        Assert.Equal("A", ControlsHelperScript.instance.GetKeyForCompositeAction("Move", "Left"));

        InputAction throwAction = GameObject.Find("PlayerInput").GetComponent<PlayerInput>().actions["Throw"];
        // Throw's Keyboard&Mouse binding is overridden to G, and the hint is disabled and enabled
        // again so it reads the new binding.
        throwAction.ApplyBindingOverride(throwAction.GetBindingIndex(InputBinding.MaskByGroup("Keyboard&Mouse")), "<Keyboard>/g");
        hint.SetActive(false);
        hint.SetActive(true);
        Steps(1);
        // Single requires exactly one child text besides the object's own, so the re-enable does
        // not stack a second one.
        Assert.Equal("G", hint.GetComponentsInChildren<TMPro.TextMeshPro>().Single(t => t.gameObject != hint).text);
        Assert.Equal("G", ControlsHelperScript.instance.GetKeyForAction("Throw"));

        // After a gamepad shoulder press the hint puts a sprite tag in its own text and its
        // children are gone, leaving only its own Transform.
        Press("<Gamepad>/rightShoulder", 0);
        Steps(1);
        Assert.Equal("<sprite name=\"XB_RB\" tint=1>", hint.GetComponent<TMPro.TextMeshPro>().text);
        Assert.Single(hint.GetComponentsInChildren<Transform>());
    }

    [Fact]
    public void AudioPoolsMusicReverbAndRumbleFollowTheGame()
    {
        Boot();
        AudioClip beep = Resources.Load<AudioClip>("Tests/Beep");
        // Counts only SFX sources that have the test beep clip and are playing, so other sounds do
        // not change the counts.
        AudioSource[] Playing() => SFX.instance.GetComponentsInChildren<AudioSource>().Where(a => a.clip == beep && a.isPlaying).ToArray();
        // Thirty-one beeps at x = 0..30 all play together.
        for (int i = 0; i < 31; i++) SFX.Play(beep, new Vector3(i, 0, 0));
        Assert.Equal(Enumerable.Range(0, 31).Select(i => (float)i), Playing().Select(a => a.transform.position.x).OrderBy(x => x));
        // A 32nd beep keeps the count at 31: of the old positions only x = 0 is gone, so the first
        // beep is the one that stops.
        SFX.Play(beep, new Vector3(100, 0, 0));
        Assert.Equal(31, Playing().Length);
        Assert.Equal(new[] { 100f }, Playing().Select(a => a.transform.position.x).Except(Enumerable.Range(1, 30).Select(i => (float)i)));
        // The call with its last argument true plays beyond those 31, making 32.
        SFX.Play(beep, Vector3.zero, 1, 1, 1, 1, true);
        Assert.Equal(32, Playing().Length);

        AudioSource song = MusicHandlerScript.instance.GetComponent<AudioSource>();
        AudioClip first = song.clip;
        // Right after boot, NextSong(false) keeps the current clip while NextSong(true) changes it
        // at once and plays it.
        MusicHandlerScript.instance.NextSong(false);
        Assert.Same(first, song.clip);
        MusicHandlerScript.instance.NextSong(true);
        Assert.NotSame(first, song.clip);
        Assert.True(song.isPlaying);
        // Thirty frames later the new song's volume is between 0.01 and 0.2.
        Steps(30);
        Assert.InRange(song.volume, 0.01f, 0.2f);
        AudioClip second = song.clip;
        Steps(45);
        // After 45 more frames NextSong(false) does change the song.
        MusicHandlerScript.instance.NextSong(false);
        Assert.NotSame(second, song.clip);

        AudioSource[] layers = MusicMixerScript.instance.GetComponents<AudioSource>();
        // Sources 10 to 17 are the eight named layers checked next, all playing.
        Assert.Equal(18, layers.Length);
        Assert.Equal(new[] { "lead", "poly", "kick", "kickTexture", "kickRumble", "kickAtmos", "kickPerc", "transition" }, layers.Skip(10).Select(a => a.clip.name));
        Assert.All(layers.Skip(10), a => Assert.True(a.isPlaying));
        // ChangeSong(false) does not start a change; ChangeSong(true) sets beginChangingSong,
        // which is cleared again after one frame.
        MusicMixerScript.instance.ChangeSong(false);
        Assert.False(MusicMixerScript.instance.beginChangingSong);
        Steps(7);
        MusicMixerScript.instance.ChangeSong(true);
        Assert.True(MusicMixerScript.instance.beginChangingSong);
        Steps(1);
        Assert.False(MusicMixerScript.instance.beginChangingSong);
        Steps(2);
        // The transition layer at index 17 is heard two frames later and silent after 15 more, by
        // which time the lead layer at index 10 has restarted near its start.
        Assert.True(layers[17].volume > 0f);
        Steps(15);
        Assert.Equal(0f, layers[17].volume);
        Assert.InRange(layers[10].time, 0f, 0.25f);

        float room;
        Assert.True(AudioEffectsHandlerScript.instance.audioMixer.GetFloat("ReverbRoom", out room));
        Assert.Equal(1f, AudioEffectsHandlerScript.instance.reverbSize);
        // Outside a level reverbSize is 1 and ReverbRoom reads -648.
        Assert.Equal(-648f, room);
        MainMenuScript.instance.OpenWorldMap();
        Steps(2);
        WorldMapScript.instance.PlayLevel();
        Steps(25);
        AudioEffectsHandlerScript.instance.audioMixer.GetFloat("ReverbRoom", out room);
        Assert.InRange(AudioEffectsHandlerScript.instance.reverbSize, 0.1f, 0.5f);
        // In Level1 the room value follows Lerp(0, -648, reverbSize); a size of 0.25, for
        // instance, gives -162.
        Assert.Equal(Mathf.Lerp(0, -648, AudioEffectsHandlerScript.instance.reverbSize), room);

        // With a gamepad in play, a screenshake drives the motors; the pause menu stops them.
        Assert.True(ControllerRumbleScript.enableRumble);
        InputAction.StandInSet("<Gamepad>/leftStick", Vector2.zero);
        CameraScript.instance.Screenshake(0.5f);
        Steps(2);
        Assert.True(Gamepad.current.highFrequencyMotorSpeed > 0);
        // Start on the gamepad opens the pause menu, which sets pauseRumble and brings the motor
        // speed to 0 within two frames.
        Press("<Gamepad>/start", 0);
        Steps(2);
        Assert.True(ControllerRumbleScript.pauseRumble);
        Assert.Equal(0f, Gamepad.current.highFrequencyMotorSpeed);
    }

    [Fact]
    public void IntroCreditsLoadingScreenAndDemoScreenRunToTheirEnd()
    {
        Boot();
        // Right after boot the menu items are not shown; a key press removes the press-to-start
        // object at once, and the menu appears between 30 and 61 frames later with the logo gone.
        Assert.Null(GameObject.Find("Menus/MainMenu/Menu"));
        Press("<Keyboard>/space", 0);
        Assert.Null(GameObject.Find("Menus/MainMenu/PressToStart"));
        Steps(30);
        Assert.Null(GameObject.Find("Menus/MainMenu/Menu"));
        Steps(31);
        Assert.NotNull(GameObject.Find("Menus/MainMenu/Menu"));
        Assert.Null(GameObject.Find("Menus/MainMenu/LogoHolder"));

        // The credits run for more than 1000 frames and end by themselves within 120 more, back at
        // the main menu.
        MainMenuScript.instance.Credits();
        Steps(1000);
        Assert.Equal(Mode.Credits, ModeSelectorScript.instance.activeMode);
        Steps(120);
        AssertMode(Mode.MainMenu, "Menus/MainMenu");
        // Opened with true, the credits can be left with the gamepad south button after 5 frames,
        // and this leads to the world map instead.
        ModeSelectorScript.instance.ActivateCredits(true);
        Steps(5);
        Press("<Gamepad>/buttonSouth", 0);
        AssertMode(Mode.WorldMap, "WorldMap");

        // The demo screen blocks world-map input for about 30 s (29 to 30 after one frame), and
        // escape removes it.
        ModeSelectorScript.instance.ShowDemoScreen();
        Steps(1);
        Assert.InRange(WorldMapScript.disableInputTimer, 29f, 30f);
        Press("<Keyboard>/escape", 0);
        Assert.Null(GameObject.Find("DemoScreen"));

        WorldMapScript.instance.PlayLevel();
        Steps(25);
        // A minimal intro with an Animator, an AudioSource and a FakeCam child at (7, 3, -20),
        // built while inactive so IntroScript starts with its parts in place.
        var intro = new GameObject("Intro");
        intro.SetActive(false);
        intro.AddComponent<Animator>();
        intro.AddComponent<AudioSource>();
        new GameObject("FakeCam").transform.parent = intro.transform;
        intro.transform.Find("FakeCam").position = new Vector3(7, 3, -20);
        intro.AddComponent<IntroScript>();
        intro.SetActive(true);
        Steps(2);
        // Two frames in, the game camera sits at FakeCam's position.
        Assert.Equal(new Vector3(7, 3, -20), CameraScript.instance.transform.position);
        // Setting finishTutorialIntro ends the intro within a frame: it is switched off and a
        // black fade shows, and two frames later the camera has left FakeCam's position.
        IntroScript.instance.finishTutorialIntro = true;
        Steps(1);
        Assert.False(intro.activeSelf);
        Assert.NotNull(GameObject.Find("GameAssets/Canvas/Blackfade"));
        Steps(2);
        Assert.NotEqual(new Vector3(7, 3, -20), CameraScript.instance.transform.position);

        // Reset clears the booted scene, and only a main camera, Canvas/Logos/ObtaNix and a Player
        // and Text under the loading screen are built for LoadingScreenScript.
        StandInPlayerLoop.Reset();
        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        var logos = new GameObject("Logos", typeof(RectTransform));
        logos.transform.parent = canvas.transform;
        var obtanix = new GameObject("ObtaNix", typeof(RectTransform));
        obtanix.transform.parent = logos.transform;
        var screen = new GameObject("LoadingScreen");
        screen.SetActive(false);
        new GameObject("Player").transform.parent = screen.transform;
        new GameObject("Text").AddComponent<TMPro.TextMeshPro>().transform.parent = screen.transform;
        screen.AddComponent<LoadingScreenScript>();
        screen.SetActive(true);
        Transform runner = screen.transform.Find("Player");
        // The runner moves right while the logo is at its first position, and stays put once
        // ObtaNix is moved to y = -60.
        Steps(20);
        float x = runner.position.x;
        Steps(10);
        Assert.True(runner.position.x > x);
        ((RectTransform)obtanix.transform).anchoredPosition = new Vector2(0, -60);
        Steps(2);
        x = runner.position.x;
        Steps(10);
        Assert.Equal(x, runner.position.x);
    }

    [Fact]
    public void AutoSplitterDataTracksTheModeLevelCampaignAndTimers()
    {
        Boot();
        AutoSplitterData data = AutoSplitterData.instance;
        Assert.True(data.isInMainMenu);
        Assert.Equal("MainMenu", data.currentActiveMode);
        MainMenuScript.instance.OpenWorldMap();
        Steps(2);
        Assert.True(data.isInWorldMap);
        WorldMapScript.instance.PlayLevel();
        Steps(25);
        // In Level1 the data reports a main campaign game whose level has the display name 0-1.
        Assert.True(data.isInGame && data.isMainCampaign && !data.isCustomCampaign);
        Assert.Equal("Main Campaign", data.campaignName);
        Assert.Equal(("Level1", "0-1"), (data.lvlName, data.lvlDisplayName));

        Steps(60);
        float levelTime = data.levelTime;
        // After 60 frames levelTime is between 1 and 1.2 s.
        Assert.InRange(levelTime, 1f, 1.2f);
        Press("<Keyboard>/escape", 0);
        // Paused for 59 frames, the level time grows by at most 0.05 while about 1 s of unscaled
        // pause time builds up, so unscaled time minus pause time still matches levelTime.
        Steps(59);
        Assert.True(data.isPaused);
        Assert.InRange(data.levelTime - levelTime, 0f, 0.05f);
        Assert.InRange(data.levelPausedTimeUnscaled, 0.95f, 1.05f);
        Assert.InRange(data.levelTimeUnscaledMinusPauseTime - data.levelTime, -0.05f, 0.05f);
        Press("<Keyboard>/escape", 0);
        Steps(4);

        // The move to Level2 marks the level completed a frame later and shows the results screen
        // within 40 frames, with all four challenges set for this run.
        RootScript.rootInstance.TransitionToLevel("Level2", false);
        Steps(1);
        Assert.True(data.lvlCompleted);
        Steps(40);
        Assert.True(data.isShowingResultsScreen);
        Assert.True(data.challengeKillAll && data.challengeNoHarm && data.challengeSpeedRun && data.challengeAllInOne);
        float firstLevelTime = RootScript.activeLevelChallengeState.bestTime;
        // On the results screen levelTime equals the best time saved for Level1.
        Assert.Equal(firstLevelTime, data.levelTime);
        RatingScreenScript.instance.CloseRatingScreen();
        Steps(30);
        // Once Level2 is loaded, the completion, results, challenge and paused-time values are
        // reset, and totalTime exceeds levelTime by Level1's time plus at most 0.5 s.
        Assert.Equal(("Level2", "0-2"), (data.lvlName, data.lvlDisplayName));
        Assert.False(data.lvlCompleted || data.isShowingResultsScreen || data.challengeKillAll);
        Assert.Equal(0f, data.levelPausedTimeUnscaled);
        Assert.InRange(data.totalTime - data.levelTime, firstLevelTime, firstLevelTime + 0.5f);

        ModeSelectorScript.instance.ActivateMainMenu();
        MainMenuScript.instance.BonusCampaigns();
        Steps(1);
        Assert.True(data.isBonusCampaign && !data.isCustomCampaign);
        // After ShowMyCampaigns, a newly created campaign is reported as custom only, under the
        // suggested name.
        CustomCampaignMenuScript.instance.ShowMyCampaigns();
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        MenuPromptsScript.instance.OkButton();
        Steps(1);
        Assert.True(data.isCustomCampaign && !data.isMainCampaign && !data.isBonusCampaign);
        Assert.Equal("mccNewCampaign 1", data.campaignName);
    }

    [Fact]
    public void NamePromptsRejectBadOrTakenNamesAndDropTheirOldListeners()
    {
        Boot();
        MainMenuScript.instance.CustomCampaigns();
        var prompt = MenuPromptsScript.instance;
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        // A colon makes the name invalid: OK shows mccInvalidName in the same prompt, and OK again
        // only closes it, leaving the mode on the campaign list.
        prompt.inputField.text = "my:campaign";
        prompt.OkButton();
        Assert.True(MenuPromptsScript.IsPromptActive());
        Assert.Equal("mccInvalidName", prompt.bodyText.text);
        prompt.OkButton();
        Assert.False(MenuPromptsScript.IsPromptActive());
        Assert.Equal(Mode.CustomCampaign, ModeSelectorScript.instance.activeMode);

        CustomCampaignMenuScript.instance.CreateNewCampaign();
        // The suggested name creates campaign 1, so the next suggestion is 2.
        prompt.OkButton();
        Assert.Equal(Mode.CampaignEdit, ModeSelectorScript.instance.activeMode);
        EditCampaignMenuScript.instance.BackButton();
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        Assert.Equal("mccNewCampaign 2", prompt.inputField.text);
        // Typing the taken name shows mccCampaignExists with that name, and Cancel leaves without
        // creating mccNewCampaign 2.
        prompt.inputField.text = "mccNewCampaign 1";
        prompt.OkButton();
        Assert.Equal("mccCampaignExists mccNewCampaign 1", prompt.bodyText.text);
        prompt.CancelButton();
        Assert.Equal(Mode.CustomCampaign, ModeSelectorScript.instance.activeMode);
        Assert.True(CampaignHandler.DoesCampaignExist("mccNewCampaign 1"));
        Assert.False(CampaignHandler.DoesCampaignExist("mccNewCampaign 2"));
    }

    [Fact]
    public void PauseMenuExitFromATestPlayReturnsToTheCampaignEditor()
    {
        Boot();
        MainMenuScript.instance.CustomCampaigns();
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        MenuPromptsScript.instance.OkButton();
        Steps(2);
        LevelPlaylistMenuItemScript.activeItem = EditCampaignMenuScript.instance.levelPlaylist.GetComponentsInChildren<LevelPlaylistMenuItemScript>().Single();
        EditCampaignMenuScript.instance.levelPlaylist.OpenLevelMenu();
        // Play from the level menu shows the game screen while the mode stays EditMode.
        EditCampaignMenuScript.instance.levelPlaylist.LevelMenuPlay();
        Steps(5);
        AssertMode(Mode.EditMode, "GameAssets");

        Press("<Keyboard>/escape", 0);
        PauseMenuScript.instance.RestartLevel();
        MenuPromptsScript.instance.CancelButton();
        // Restart is cancelled first and then Exit is confirmed; from a test play this returns to
        // the campaign editor.
        PauseMenuScript.instance.ExitToMainMenu();
        MenuPromptsScript.instance.OkButton();
        Steps(1);
        AssertMode(Mode.CampaignEdit, "Menus/EditCampaignMenu");
    }
}
