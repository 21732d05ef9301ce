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
    static readonly string[] screens = { "Menus/MainMenu", "Menus/CustomCampaignMenu", "Menus/EditCampaignMenu", "Menus/Credits",
        "Menus/UGCRating", "WorldMap", "GameAssets", "LvlEditor/LvlEditorAssets" };

    static void Steps(int n)
    {
        for (int i = 0; i < n; i++) StandInPlayerLoop.Step();
    }

    static void Press(string control)
    {
        InputAction.StandInSet(control, true);
        StandInPlayerLoop.Step();
        InputAction.StandInSet(control, false);
    }

    /// <summary>The active mode, and of the mode screens only the given one switched on.</summary>
    static void AssertMode(Mode mode, string screen)
    {
        Assert.Equal(mode, ModeSelectorScript.instance.activeMode);
        Assert.Equal(new[] { screen }, screens.Where(s => GameObject.Find(s) != null));
    }

    /// <summary>Boots to the main menu and plays the main campaign's first level from the world map.</summary>
    static void BootAndPlayFirstLevel()
    {
        Scene.Build();
        Steps(2);
        MainMenuScript.instance.OpenWorldMap();
        Steps(2);
        WorldMapScript.instance.PlayLevel();
        Steps(25);
    }

    [Fact]
    public void MainMenuItemsSwitchTheModesAndTheirScreens()
    {
        TestSupport.NewDataDir();
        Scene.Build();
        Steps(2);
        AssertMode(Mode.MainMenu, "Menus/MainMenu");

        MainMenuScript.instance.OpenWorldMap();
        Steps(2);
        AssertMode(Mode.WorldMap, "WorldMap");
        Assert.Equal(new[] { "Level1", "Level2" }, WorldMapScript.instance.GetComponentsInChildren<WorldMapMarkerScript>().Select(m => m.levelName));
        WorldMapScript.instance.PlayLevel();
        Steps(25);
        AssertMode(Mode.Game, "GameAssets");
        Assert.Equal("Level1", LvlBuilderScript.lvlName);
        ModeSelectorScript.instance.ActivateUGCRatingScreen();
        AssertMode(Mode.UGCRating, "Menus/UGCRating");
        UGCRatingScreenScript.instance.Continue();
        AssertMode(Mode.WorldMap, "WorldMap");
        WorldMapScript.instance.BackButton();
        AssertMode(Mode.MainMenu, "Menus/MainMenu");

        MainMenuScript.instance.BonusCampaigns();
        AssertMode(Mode.CustomCampaign, "Menus/CustomCampaignMenu");
        Assert.Equal("mBonusCamp", CustomCampaignMenuScript.instance.headerText.text);
        CustomCampaignMenuScript.instance.BackButton();
        MainMenuScript.instance.CustomCampaigns();
        Assert.Equal("mCustomCamp", CustomCampaignMenuScript.instance.headerText.text);
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        MenuPromptsScript.instance.OkButton();
        AssertMode(Mode.CampaignEdit, "Menus/EditCampaignMenu");
        Steps(2);
        LevelPlaylistMenuItemScript.activeItem = EditCampaignMenuScript.instance.levelPlaylist.GetComponentsInChildren<LevelPlaylistMenuItemScript>().Single();
        EditCampaignMenuScript.instance.levelPlaylist.OpenLevelMenu();
        EditCampaignMenuScript.instance.levelPlaylist.LevelMenuEdit();
        Steps(2);
        AssertMode(Mode.EditMode, "LvlEditor/LvlEditorAssets");

        ModeSelectorScript.instance.ActivateMainMenu();
        MainMenuScript.instance.Credits();
        AssertMode(Mode.Credits, "Menus/Credits");
        ModeSelectorScript.instance.ActivateMainMenu();
        MainMenuScript.instance.ShowOptions();
        Steps(1);
        Assert.NotNull(GameObject.Find("Menus/Options"));
        Assert.Null(GameObject.Find("Menus/MainMenu"));

        var printed = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(printed);
        try { MainMenuScript.instance.OpenShopPage(); }
        finally { Console.SetOut(stdout); }
        Assert.Contains("https://store.steampowered.com/app/", printed.ToString());
        Assert.True(StandInPlayerLoop.Step());
        MainMenuScript.instance.Quit();
        Assert.False(StandInPlayerLoop.Step());
    }

    [Fact]
    public void PauseMenuPausesResumesRestartsAndExitsToTheMapItWasOpenedFrom()
    {
        TestSupport.NewDataDir();
        BootAndPlayFirstLevel();
        Transform player = PlayerScript.instance.transform;
        Vector3 start = player.position;

        Press("<Keyboard>/escape");
        Steps(1);
        Assert.True(PauseMenuScript.instance.IsPauseMenuEnabled());
        Assert.Equal(0f, RootScript.timescale);
        Assert.Equal(0f, Time.timeScale);
        Press("<Keyboard>/escape");
        Steps(4);
        Assert.False(PauseMenuScript.instance.IsPauseMenuEnabled());
        Assert.Equal(1f, RootScript.timescale);

        player.position = start + Vector3.right * 6;
        Press("<Keyboard>/escape");
        PauseMenuScript.instance.RestartLevel();
        Assert.True(MenuPromptsScript.IsPromptActive());
        Assert.False(PauseMenuScript.instance.GetComponent<CanvasGroup>().interactable);
        MenuPromptsScript.instance.CancelButton();
        Assert.True(PauseMenuScript.instance.GetComponent<CanvasGroup>().interactable);
        Assert.Equal(start + Vector3.right * 6, player.position);
        PauseMenuScript.instance.RestartLevel();
        MenuPromptsScript.instance.OkButton();
        Steps(1);
        Assert.False(PauseMenuScript.instance.IsPauseMenuEnabled());
        Assert.Equal(start, player.position);

        Steps(3);
        Press("<Keyboard>/escape");
        PauseMenuScript.instance.ExitToMainMenu();
        MenuPromptsScript.instance.OkButton();
        Steps(1);
        AssertMode(Mode.WorldMap, "WorldMap");
    }

    [Fact]
    public void RootScriptFreezesFramesFadesAndFormatsTimes()
    {
        TestSupport.NewDataDir();
        BootAndPlayFirstLevel();
        RootScript.FreezeFrame(3);
        RootScript.FreezeFrame(1);
        Steps(1);
        Assert.Equal(0f, RootScript.timescale);
        Steps(2);
        Assert.Equal(0f, RootScript.timescale);
        Steps(2);
        Assert.Equal(1f, RootScript.timescale);

        GameObject blackfade = GameObject.Find("GameAssets/Canvas/Blackfade");
        RootScript.rootInstance.FadeInFromBlack(2f);
        Assert.Equal(1f, blackfade.GetComponent<UnityEngine.UI.Image>().color.a);
        Steps(11);
        Assert.Null(GameObject.Find("GameAssets/Canvas/Blackfade"));

        Assert.Equal("02:05.50", RootScript.ConvertFloatToTime(3725.5f));
        Assert.Equal("01:02:05.50", RootScript.ConvertFloatToTime(3725.5f, true, true));
        Assert.Equal("01:02:05", RootScript.ConvertFloatToTime(3725.5f, false, true));
        Assert.Equal("00:59", RootScript.ConvertFloatToTime(59.99f, false));
    }
}
