using static TestSupport;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The level editor, test-play, finishing levels, checkpoints, the world map and the in-game HUD.</summary>
public class EditorPlayTests
{
    static void Hold(string path, object value)
    {
        InputAction.StandInSet(path, value);
        Steps(1);
    }

    /// <summary>Moves the editor cursor (or the map selection) one step with the gamepad stick.</summary>
    static void Move(float x, float y)
    {
        Hold("<Gamepad>/leftStick", new Vector2(x, y));
        Hold("<Gamepad>/leftStick", Vector2.zero);
    }

    /// <summary>An editor action done while the alt trigger (R-Trigger) is held.</summary>
    static void Alt(string path)
    {
        Hold("<Gamepad>/rightTrigger", 1f);
        Press(path);
        Hold("<Gamepad>/rightTrigger", 0f);
    }

    /// <summary>A field the game keeps internal (the grid, the cursor, the map's state).</summary>
    static T Get<T>(object obj, string field)
        => (T)obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj);

    static string[,] Lvl => Get<string[,]>(LvlBuilderScript.instance, "lvl");
    static Vector2 Cursor => Get<Vector2>(LvlEditorScript.instance, "cursorPos");

    /// <summary>
    /// The scene's piece table (1 fill, 12 level settings and start, 13 exit) and, beside it, 20: a blank prefab
    /// (kept under an inactive holder, as assets are outside the scene) of a two-cell block that turns and mirrors
    /// and has one number option (default 3).
    /// </summary>
    static void PieceTable()
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var block = new GameObject("Block").AddComponent<ObjSettingsScript>();
        block.transform.SetParent(holder.transform, false);
        block.allowRotation = block.allowFlip = true;
        block.occupyExtraTiles = new[] { new Vector2(1, 0) };
        block.objSettings = new[] { new ObjSettingsScript.ObjSetting { id = 1, value = 3, maxValue = 9, optionType = ObjSettingsScript.ObjSetting.OptionType.Number } };
        LvlBuilderScript.instance.lvlPieces = LvlBuilderScript.instance.lvlPieces
            .Append(new LvlBuilderScript.LvlPieceInfo { id = 20, name = "Block", refObj = block.gameObject, sortOrder = 1 }).ToArray();
    }

    /// <summary>A fresh boot to the main menu, with the piece table in place before the first frame.</summary>
    static string Boot()
    {
        string dir = TestSupport.NewDataDir();
        Scene.Build();
        PieceTable();
        Steps(5);
        return dir;
    }

    /// <summary>A new custom campaign's default level (10x5: floor row, level settings at 2,1) open in the editor.</summary>
    static void OpenEditor()
    {
        InputAction.StandInSet("<Gamepad>/leftStick", Vector2.zero);    // the gamepad drives the cursor
        CampaignHandler.activeCampaign = CampaignHandler.CreateNewCampaign("Camp", out _);
        ModeSelectorScript.instance.ActivateLevelEditor(CampaignHandler.activeCampaign.GetRawPlaylist().Split('\n')[0]);
        Steps(2);
    }

    [Fact]
    public void EditorPlacesErasesFillsUndoesSetsOptionsAndMovesCopiesTurnsAndMirrorsABlock()
    {
        Boot();
        OpenEditor();
        Assert.Equal(new Vector2(2, 1), Cursor);

        Move(1, 0); Move(1, 0); Move(0, 1);
        Press("<Gamepad>/buttonSouth");                     // place a fill piece at 4,2
        Assert.Equal("1", Lvl[4, 2]);
        Press("<Gamepad>/buttonNorth");                     // erase it: the emptied top row is trimmed
        Assert.Equal(2, Lvl.GetLength(1));

        Move(1, -1);                                        // box fill 5,1 to 7,2
        Hold("<Gamepad>/buttonSouth", true);
        Move(1, 0); Move(1, 1);
        Hold("<Gamepad>/buttonSouth", false);
        Assert.All(new[] { Lvl[5, 1], Lvl[7, 1], Lvl[5, 2], Lvl[7, 2] }, v => Assert.Equal("1", v));
        Hold("<Gamepad>/buttonNorth", true);                // box erase 6,1 to 7,2
        Move(-1, -1);
        Hold("<Gamepad>/buttonNorth", false);
        Assert.Equal(new[] { "1", "0", "0" }, new[] { Lvl[5, 2], Lvl[6, 2], Lvl[7, 1] });
        Alt("<Gamepad>/leftShoulder");                      // undo
        Assert.Equal("1", Lvl[7, 1]);
        Alt("<Gamepad>/rightShoulder");                     // redo
        Assert.Equal("0", Lvl[7, 1]);

        Press("<Gamepad>/buttonWest");                      // piece menu (no options here): down to the block under fill, start and exit, pick it
        Assert.True(PieceMenuScript.instance.gameObject.activeSelf);
        Move(0, -1);
        Press("<Gamepad>/buttonSouth", 12);
        Assert.False(PieceMenuScript.instance.gameObject.activeSelf);
        Press("<Gamepad>/buttonSouth");                     // the block at 6,1 takes 7,1 too, with its default option
        Assert.Equal(new[] { "20.0003", "6x1" }, new[] { Lvl[6, 1], Lvl[7, 1] });
        Press("<Gamepad>/buttonWest");                      // its options menu: value up one, close
        Move(1, 0);
        Press("<Gamepad>/buttonEast", 6);
        Assert.Equal("20.0004", Lvl[6, 1]);

        Alt("<Gamepad>/buttonSouth");                       // select it; releasing alt lifts it
        Assert.True(Lvl[6, 1] == null || Lvl[6, 1] == "0");
        Move(0, 1);
        Hold("<Gamepad>/rightStick", new Vector2(1, 0));    // turn right: upright, rotation 0 -> 3
        Hold("<Gamepad>/rightStick", Vector2.zero);
        Press("<Gamepad>/rightStickPress");                 // mirror: 3 -> flipped 1 (6)
        Alt("<Gamepad>/buttonWest");                        // copy
        Press("<Gamepad>/buttonSouth");                     // put down at 6,2
        Assert.Equal(new[] { "20.0604", "6x3" }, new[] { Lvl[6, 3], Lvl[6, 2] });
        Move(1, 0); Move(1, 0);
        Alt("<Gamepad>/buttonWest");                        // paste
        Press("<Gamepad>/buttonSouth");
        Assert.Equal(new[] { "20.0604", "8x3" }, new[] { Lvl[8, 3], Lvl[8, 2] });

        Move(-1, -1); Move(-1, 0); Move(-1, 0);              // pick the fill under the cursor (5,1)
        Alt("<Gamepad>/rightStickPress");
        Assert.Equal(1, Get<int>(LvlEditorScript.instance, "tileTypeToPlace"));
    }

    [Fact]
    public void StartOpensTheEditorsSettingsMenuAndAFreshStartOrCancelClosesIt()
    {
        Boot();
        OpenEditor();
        GameObject menu = GlobalSettingsMenuScript.instance.transform.Find("Menu").gameObject;
        Press("<Gamepad>/start");
        Assert.True(menu.activeSelf);
        Press("<Gamepad>/start", 10);                       // the editor's controls wait 10 frames after the menu
        Assert.False(menu.activeSelf);
        Press("<Keyboard>/tab");
        Assert.True(menu.activeSelf);
        Press("<Keyboard>/escape");
        Assert.False(menu.activeSelf);
    }

    [Fact]
    public void TestPlayFromTheEditorStartsAtTheStartPieceAndReturnsToTheEditedGrid()
    {
        Boot();
        OpenEditor();
        Move(1, 0); Move(1, 0); Move(0, 1);
        Press("<Gamepad>/buttonSouth");                     // an unsaved edit
        string[,] edited = (string[,])Lvl.Clone();

        Press("<Gamepad>/select");
        Assert.False(LvlEditorScript.editMode);
        Assert.Equal(4f, PlayerScript.instance.transform.position.x);      // the start piece's cell 2,1 is at 4,2
        Assert.InRange(PlayerScript.instance.transform.position.y, 1f, 2f);
        Assert.NotNull(GameObject.Find("GameAssets/Player"));
        Assert.Null(GameObject.Find("LvlEditor/LvlEditorAssets"));
        Steps(30);

        Press("<Gamepad>/select");
        Assert.True(LvlEditorScript.editMode);
        Assert.NotNull(GameObject.Find("LvlEditor/LvlEditorAssets"));
        Assert.Null(GameObject.Find("GameAssets"));
        Assert.Equal(edited, Lvl);
    }

    /// <summary>Walks right (D held) into the level's exit and waits for the rating screen.</summary>
    static void ReachExit()
    {
        InputAction.StandInSet("<Keyboard>/d", true);
        for (int i = 0; i < 300 && !RatingScreenScript.instance.gameObject.activeSelf; i++) Steps(1);
        InputAction.StandInSet("<Keyboard>/d", false);
        Assert.True(RatingScreenScript.instance.gameObject.activeSelf);
        Steps(90);                                          // the badges and buttons come in
    }

    static string Rating(string item) => RatingScreenScript.instance.transform.Find(item).GetComponent<TMPro.TextMeshProUGUI>().text;

    [Fact]
    public void FinishingLevelsRecordsTheChallengesUnlocksTheNextAndEndsInTheCredits()
    {
        string dir = Boot();
        MainMenuScript.instance.OpenWorldMap();
        Steps(2);
        Press("<Keyboard>/enter", 30);                      // play the first level
        Assert.Equal(ModeSelectorScript.ActiveMode.Game, ModeSelectorScript.instance.activeMode);
        Assert.Equal("Level1", LvlBuilderScript.lvlName);

        ReachExit();
        Assert.Equal("0-1", Rating("Title"));
        Assert.Equal("0  /  0", Rating("KillAll/Stats"));
        Assert.EndsWith("/  00:44.00", Rating("Speedrun/Stats"));   // the level's settings set no time: 22 s, doubled
        Assert.Equal("mHitsTaken  0", Rating("NoDamage/Stats"));
        Assert.Equal("Level2", SaveHandler.GetString("Main/GameProgress"));
        Assert.Equal(1, SaveHandler.GetInt("Main/Level2/LevelUnlocked"));
        Assert.All(new[] { "KillAll", "DontDie", "BeatTime", "AllInOne" }, c => Assert.Equal(1, SaveHandler.GetInt("Main/Level1/" + c)));
        Assert.InRange(SaveHandler.GetFloat("Main/Level1/BestTime"), 0.1f, 5f);
        string[] achievements = File.ReadAllLines(Path.Combine(dir, "SteamWorkshopStandIn", "achievements.txt"));
        Assert.Subset(achievements.ToHashSet(), new[] { "Ach_0", "Ach_1", "Ach_2" }.ToHashSet());

        Press("<Keyboard>/e", 10);                          // continue: the next level in the playlist
        Assert.False(RatingScreenScript.instance.gameObject.activeSelf);
        Assert.Equal("Level2", LvlBuilderScript.lvlName);
        Assert.Equal(ModeSelectorScript.ActiveMode.Game, ModeSelectorScript.instance.activeMode);

        ReachExit();                                        // the last level of the main campaign
        Press("<Keyboard>/e", 10);
        Assert.Equal(ModeSelectorScript.ActiveMode.Credits, ModeSelectorScript.instance.activeMode);
    }

    /// <summary>A level file two rows high: the cells row by row from the bottom, comma-separated.</summary>
    static string Level(string cells, int style = 1, bool hide = false)
    {
        string[] data = cells.Split(',');
        return "{\"visualStyle\":" + style + ",\"width\":" + data.Length / 2 + ",\"height\":2,\"lvlData\":[" + string.Join(",", data.Select(c => "\"" + c + "\"")) +
            "],\"cursorPos\":{\"x\":1.0,\"y\":1.0},\"disableChallenges\":false,\"hideOnMap\":" + (hide ? "true" : "false") + "}";
    }

    [Fact]
    public void FinishingTheLastLevelOfACustomCampaignGoesBackToItsWorldMap()
    {
        Boot();
        var campaign = CampaignHandler.CreateNewCampaign("Solo", out _);
        string level = campaign.GetRawPlaylist().Split('\n')[0];
        campaign.SaveLevel(level, Level("1,1,1,1,0,12,0,13"));
        campaign.PlayCampaign();
        Steps(2);
        Press("<Keyboard>/enter", 30);
        ReachExit();
        Press("<Keyboard>/e", 5);
        Assert.Equal(ModeSelectorScript.ActiveMode.WorldMap, ModeSelectorScript.instance.activeMode);
        Assert.Equal(1, SaveHandler.GetInt("Solo/" + level + "/AllInOne"));
    }

    [Fact]
    public void WorldMapBuildsIslandsFromThePlaylistKeepsLockedLevelsShutAndEntersAnUnlockedOne()
    {
        Boot();
        var campaign = CampaignHandler.CreateNewCampaign("Isles", out _);
        campaign.DeleteLevel(campaign.GetRawPlaylist().Split('\n')[0]);
        foreach (var (name, style, hidden) in new[] { ("A", 1, false), ("B", 1, false), ("Hidden", 1, true), ("C", 0, false), ("D", 0, false) })
        {
            campaign.SaveLevel(name, Level("1,1,1,0,12,0", style, hidden));
            campaign.AddLevelToPlaylist(name);
        }
        LvlBuilderScript.instance.SetLevelUnlockState("Isles", "B", true);
        LvlBuilderScript.instance.SetLevelUnlockState("Isles", "D", true);     // behind locked C: stays locked
        InputAction.StandInSet("<Gamepad>/leftStick", Vector2.zero);
        campaign.PlayCampaign();
        Steps(3);

        WorldMapScript map = WorldMapScript.instance;
        var islands = Get<IList>(map, "islandInfos").Cast<WorldMapScript.IslandInfo>().ToList();
        Assert.Equal(new[] { 1, 0 }, islands.Select(i => i.lvlStyle));
        Assert.Equal(new[] { "A", "B", "C", "D" }, islands.SelectMany(i => i.markers).Select(m => m.levelName));
        Assert.Equal(new[] { true, true, false, false }, islands.SelectMany(i => i.markers).Select(m => Get<bool>(m, "levelUnlocked")));
        Assert.Equal(islands[0].markers[0].transform.position, WorldMapPlayerScript.instance.transform.position);

        Move(1, 0);                                         // to B: the map player walks there
        Steps(60);
        Assert.Equal("B", Get<WorldMapMarkerScript>(map, "activeMarker").levelName);
        Assert.True(Vector3.Distance(islands[0].markers[1].transform.position, WorldMapPlayerScript.instance.transform.position) < 0.1f);

        Move(1, 0);                                         // to C on the next island: locked, no hop, no play
        Press("<Gamepad>/buttonSouth", 40);
        Assert.Equal("C", Get<WorldMapMarkerScript>(map, "activeMarker").levelName);
        Assert.Equal(ModeSelectorScript.ActiveMode.WorldMap, ModeSelectorScript.instance.activeMode);
        Assert.True(Vector3.Distance(islands[0].markers[1].transform.position, WorldMapPlayerScript.instance.transform.position) < 0.1f);

        Move(-1, 0);
        Press("<Gamepad>/buttonSouth", 30);                 // back to B and play it
        Assert.Equal(ModeSelectorScript.ActiveMode.Game, ModeSelectorScript.instance.activeMode);
        Assert.Equal("B", LvlBuilderScript.lvlName);
    }

    [Fact]
    public void ADeathBringsBackTheCheckpointStateOfTheRegisteredComponents()
    {
        Boot();
        OpenEditor();
        Press("<Gamepad>/select");                          // test-play: its first frame saves a checkpoint
        PlayerScript player = PlayerScript.instance;
        Assert.True(Get<bool>(CheckpointHandlerScript.instance, "allowCheckpointLoad"));
        player.Teleport(new Vector2(7, 2), true);           // away from the checkpoint
        Steps(5);
        Assert.Equal(7f, player.transform.position.x);

        player.HurtPlayer(3, 0);                            // as a hazard does: all 3 health
        Assert.True(Get<bool>(player, "dead"));
        Assert.Equal(0f, Get<float>(player, "health"));
        GameObject restartPrompt = GameObject.Find("GameAssets/Canvas/DeadScreen").transform.Find("RestartPrompt").gameObject;
        Steps(1);                                           // the dead screen hides its prompt, then shows it after the death scene
        Assert.False(restartPrompt.activeSelf);
        for (int i = 0; i < 600 && !restartPrompt.activeSelf; i++) Steps(1);
        Press("<Keyboard>/e");                              // restart from the checkpoint

        Assert.False(Get<bool>(player, "dead"));
        Assert.Equal(3f, Get<float>(player, "health"));
        Assert.Equal(4f, player.transform.position.x);
        Assert.InRange(player.transform.position.y, 1f, 2f);
    }

    /// <summary>A timer's text ("mm:ss.ff" or "hh:mm:ss.ff") in seconds.</summary>
    static double Shown(string timer)
    {
        string text = GameObject.Find("GameAssets/Canvas/InGameTimer/" + timer).GetComponent<TMPro.TextMeshProUGUI>().text;
        return text.Split(':').Aggregate(0.0, (sum, part) => sum * 60 + double.Parse(part, System.Globalization.CultureInfo.InvariantCulture));
    }

    static void Near(double expected, double actual) => Assert.InRange(actual, expected - 0.05, expected + 0.05);

    [Fact]
    public void InGameTimerShowsTheLevelTimeTheRunTimeAndTheBestTimeOnTheRatingScreen()
    {
        Boot();
        GameOption.SetOptionValue("GameShowTimer", 1);      // game settings: show timer, applied
        GameOptionsHandler.instance.ApplyGameSettings();
        MainMenuScript.instance.OpenWorldMap();
        Steps(2);
        Press("<Keyboard>/enter", 30);
        double level = Shown("CurrentTimer");
        Near(level, Shown("TotalTimer"));                   // the first level: both count from its build
        Steps(60);
        Near(level + 1, Shown("CurrentTimer"));
        Near(level + 1, Shown("TotalTimer"));

        ReachExit();                                        // the rating screen: the level's recorded time, held
        double best = SaveHandler.GetFloat("Main/Level1/BestTime");
        Near(best, Shown("CurrentTimer"));
        Steps(30);
        Near(best, Shown("CurrentTimer"));
        double run = Shown("TotalTimer");

        Press("<Keyboard>/e", 10);                          // the next level: the level time restarts, the run time goes on
        Assert.InRange(Shown("CurrentTimer"), 0, 0.3);
        Assert.True(Shown("TotalTimer") > run);
    }

    [Fact]
    public void EditorRefusesASecondOneOfAKindPieceUndoStopsAtTheOpenedLevelAndANewEditEndsRedo()
    {
        Boot();
        OpenEditor();
        string[,] opened = (string[,])Lvl.Clone();
        Alt("<Gamepad>/rightStickPress");                   // pick the level settings piece under the cursor
        Move(1, 0);
        Press("<Gamepad>/buttonSouth");                     // a second one is refused, with the warning
        Assert.Single(Lvl.Cast<string>(), v => v != null && v.StartsWith("12"));
        Assert.NotNull(GameObject.Find("LvlEditor/LvlEditorAssets/Canvas/OnlyOnePieceText"));

        Move(0, -1);
        Alt("<Gamepad>/rightStickPress");                   // pick the floor's fill
        Move(0, 1);
        Press("<Gamepad>/buttonSouth");                     // fill at 3,1 and 4,1
        Move(1, 0);
        Press("<Gamepad>/buttonSouth");
        for (int i = 0; i < 4; i++) Alt("<Gamepad>/leftShoulder");     // 3 steps back, a 4th does nothing
        Assert.Equal(opened, Lvl);

        Press("<Gamepad>/buttonSouth");                     // a new edit (fill at 4,1) ends the redo branch
        Alt("<Gamepad>/rightShoulder");
        Assert.Equal("1", Lvl[4, 1]);
        Assert.NotEqual("1", Lvl[3, 1]);
    }

    [Fact]
    public void FinishingATestPlayRecordsNoProgressAndGoesBackToTheEditor()
    {
        Boot();
        InputAction.StandInSet("<Gamepad>/leftStick", Vector2.zero);
        CampaignHandler.Campaign campaign = CampaignHandler.activeCampaign = CampaignHandler.CreateNewCampaign("Camp", out _);
        string level = campaign.GetRawPlaylist().Split('\n')[0];
        campaign.SaveLevel(level, Level("1,1,1,1,0,12,0,13"));
        ModeSelectorScript.instance.ActivateLevelEditor(level);
        Steps(2);
        Press("<Gamepad>/select");

        ReachExit();
        Press("<Keyboard>/e", 5);

        Assert.True(LvlEditorScript.editMode);
        Assert.Equal(ModeSelectorScript.ActiveMode.EditMode, ModeSelectorScript.instance.activeMode);
        Assert.False(SaveHandler.HasKey("Camp/" + level + "/BestTime"));
        Assert.False(SaveHandler.HasKey("Camp/GameProgress"));
    }
}
