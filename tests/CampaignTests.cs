/*
 * Drives the whole game through its menus, editor and workshop screens from xunit tests and checks
 * the files each action leaves on disk. Every test starts from Boot, which gives it a fresh data
 * folder and builds the scene in the main menu. The helpers then play the part of the user:
 * NewCampaign opens the custom-campaign menu and answers the name prompt, Prompt types into
 * whichever prompt is open, and Playlist reads the active campaign's level order. Many UI actions
 * only take effect once StandInPlayerLoop.Step() runs, so the tests step after them and, for
 * longer transitions such as loading a level, step several times.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Custom campaigns, level playlists, level files, building a level, the preview image and the workshop.</summary>
public class CampaignTests
{
    /// <summary>The booted game in the main menu, with the main campaign active; returns the data folder.</summary>
    static string Boot()
    {
        // Each test gets its own data folder, so campaigns created by one test never show up in
        // another.
        string dir = TestSupport.NewDataDir();
        // These CampaignHandler fields are static and keep their values between tests in the same
        // process, so they are reset before the scene is built.
        CampaignHandler.activeCampaign = CampaignHandler.mainCampaign;
        CampaignHandler.isUGC = false;
        CampaignHandler.showBonusLevels = false;
        Scene.Build();
        StandInPlayerLoop.Step();
        return dir;
    }

    /// <summary>Types the text into the open prompt and presses OK.</summary>
    static void Prompt(string text, bool step = true)
    {
        MenuPromptsScript.instance.inputField.text = text;
        MenuPromptsScript.instance.OkButton();
        // Callers pass false when they check the result straight after OK, without letting the
        // loop run.
        if (step) StandInPlayerLoop.Step();
    }

    /// <summary>Creates a campaign through the custom-campaign menu; the edit menu opens on it.</summary>
    static string NewCampaign(string name)
    {
        ModeSelectorScript.instance.ActivateCustomCampaignMenu();
        StandInPlayerLoop.Step();
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        Prompt(name);
        // CreateNewCampaign makes the new campaign active, so its data path is the folder just
        // written, for example dataPath + "/Campaigns/My Campaign".
        return CampaignHandler.activeCampaign.GetCampaignDataPath();
    }

    /// <summary>
    /// RemoveEmptyEntries drops the blank entry a trailing newline would give, so the array holds
    /// exactly one name per level in playlist order.
    /// </summary>
    static string[] Playlist() => CampaignHandler.activeCampaign.GetRawPlaylist().Split('\n', System.StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// The scene's piece table (1 fill, 12 the level's settings piece, ...) and, beside it, 20: a block covering the
    /// tile to its right. Its prefab lives under an inactive holder, out of play as prefab assets are.
    /// </summary>
    static void Pieces()
    {
        // The holder is inactive, so the Block child under it never takes part in the scene and
        // serves only as the template the builder copies.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var block = new GameObject("Block");
        block.transform.SetParent(prefabs.transform, false);
        // The offset (1,0) is the extra tile the block covers; the building test shows it turning
        // with the block's rotation.
        block.AddComponent<ObjSettingsScript>().occupyExtraTiles = new[] { new Vector2(1, 0) };
        // Appends id 20 to whatever table the scene already has, keeping its existing pieces such
        // as 1 and 12.
        LvlBuilderScript.instance.lvlPieces = LvlBuilderScript.instance.lvlPieces.Append(
            new LvlBuilderScript.LvlPieceInfo { name = "Block", refObj = block, id = 20, terrainDefinition = LvlBuilderScript.LvlPieceInfo.TerrainDefinition.Full }).ToArray();
    }

    /// <summary>
    /// Follows one campaign through its life: creation opens the edit menu with a single starter
    /// level, a rename moves the folder, and deleting it returns to the main campaign.
    /// </summary>
    [Fact]
    public void CustomCampaignIsCreatedListedRenamedDescribedAndDeletedFromTheMenus()
    {
        Boot();
        string folder = NewCampaign("My Campaign");
        Assert.Equal(ModeSelectorScript.ActiveMode.CampaignEdit, ModeSelectorScript.instance.activeMode);
        Assert.Equal(LvlBuilderScript.dataPath + "/Campaigns/My Campaign", folder);
        // A new campaign starts with exactly one level, and each playlist entry has a matching
        // file under Lvls.
        string level = Assert.Single(Playlist());
        Assert.True(File.Exists(folder + "/Lvls/" + level + ".txt"));
        Assert.True(File.Exists(folder + "/info.json") && File.Exists(folder + "/preview.png"));

        EditCampaignMenuScript.instance.EditName();
        Prompt("Renamed");
        EditCampaignMenuScript.instance.EditDescription();
        Prompt("About it");
        folder = LvlBuilderScript.dataPath + "/Campaigns/Renamed";
        // The rename moves the whole folder; the old path no longer exists afterwards.
        Assert.False(Directory.Exists(LvlBuilderScript.dataPath + "/Campaigns/My Campaign"));
        Assert.Contains("About it", File.ReadAllText(folder + "/info.json"));
        Assert.Equal("Renamed", EditCampaignMenuScript.instance.campaignName.text);

        EditCampaignMenuScript.instance.BackButton();
        StandInPlayerLoop.Step();
        // BackButton plus a step rebuilds the card list from the folders, so the card shows the
        // new name and description read from disk.
        CustomCampaignMenuItemScript card = CustomCampaignMenuScript.instance.GetComponentsInChildren<CustomCampaignMenuItemScript>().Single();
        Assert.Equal("Renamed", card.transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Equal("About it", card.transform.Find("Description").GetComponent<TMPro.TextMeshProUGUI>().text);

        card.EditCampaign();
        EditCampaignMenuScript.instance.DeleteCampaign();
        // DeleteCampaign only asks first; the OK here confirms, and the step lets the menu switch
        // back to the custom-campaign list.
        MenuPromptsScript.instance.OkButton();
        StandInPlayerLoop.Step();
        Assert.False(Directory.Exists(folder));
        Assert.Empty(CampaignHandler.campaignList);
        Assert.True(CampaignHandler.IsMainCampaignActive());
        Assert.Equal(ModeSelectorScript.ActiveMode.CustomCampaign, ModeSelectorScript.instance.activeMode);

        // Covers an empty name, a path separator, a leading space and a trailing dot; each one
        // leaves the prompt open with the mccInvalidName message instead of creating anything.
        foreach (string bad in new[] { "", "a/b", " lead", "end." })
        {
            CustomCampaignMenuScript.instance.CreateNewCampaign();
            Prompt(bad);
            Assert.True(MenuPromptsScript.IsPromptActive(), bad);
            Assert.Equal("mccInvalidName", MenuPromptsScript.instance.bodyText.text);
            MenuPromptsScript.instance.OkButton();
        }
        // None of the refused names left a folder behind.
        Assert.Empty(Directory.GetDirectories(LvlBuilderScript.dataPath + "/Campaigns"));
    }

    /// <summary>
    /// Names already in use are refused by prompt, and the refused action leaves folders and the
    /// playlist as they were.
    /// </summary>
    [Fact]
    public void TakenCampaignAndLevelNamesAreRefusedAndNothingChanges()
    {
        Boot();
        NewCampaign("Taken");
        ModeSelectorScript.instance.ActivateCustomCampaignMenu();
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        Prompt("Taken");
        Assert.Equal("mccCampaignExists Taken", MenuPromptsScript.instance.bodyText.text);
        MenuPromptsScript.instance.OkButton();
        CustomCampaignMenuScript.instance.CreateNewCampaign();
        // Only the text "Main" is typed here, and the prompt reports it as taken.
        Prompt("Main");                                     // the main campaign's name is taken too
        Assert.Equal("mccCampaignExists Main", MenuPromptsScript.instance.bodyText.text);
        MenuPromptsScript.instance.OkButton();

        string folder = NewCampaign("Other");
        EditCampaignMenuScript.instance.EditName();
        Prompt("Taken");
        Assert.Equal("mccCampaignExists Taken", MenuPromptsScript.instance.bodyText.text);
        MenuPromptsScript.instance.OkButton();
        Assert.True(Directory.Exists(folder));
        // The refused rename kept "Other" in place: still exactly two campaign folders.
        Assert.Equal(2, Directory.GetDirectories(LvlBuilderScript.dataPath + "/Campaigns").Length);

        // Renaming a level onto another's name, or moving the first level further up, changes nothing.
        LevelPlaylistMenuScript playlist = EditCampaignMenuScript.instance.levelPlaylist;
        playlist.AddNewLevel();
        Prompt("Second");
        string first = Playlist()[0];
        playlist.SelectLevelInList(first);
        playlist.OpenLevelMenu();
        playlist.LevelMenuRename();
        Prompt("Second");
        Assert.Equal("mccLvlExists Second", MenuPromptsScript.instance.bodyText.text);
        MenuPromptsScript.instance.OkButton();
        // The selected level is already first, so moving it up leaves the order unchanged.
        playlist.LevelMenuUp();
        Assert.Equal(new[] { first, "Second" }, Playlist());
        // Asking for a level that has no file gives an empty string.
        Assert.Equal("", CampaignHandler.activeCampaign.LoadLevel("Missing"));
    }

    /// <summary>
    /// The bonus view leaves the user's campaign out of the list, and switching back to the normal
    /// view lists it again and keeps showBonusLevels off.
    /// </summary>
    [Fact]
    public void BonusViewListsOnlyTheShippedCampaignsAndMyCampaignsComeBack()
    {
        Boot();
        NewCampaign("Mine");
        ModeSelectorScript.instance.ActivateCustomCampaignMenu(true);
        StandInPlayerLoop.Step();
        Assert.Empty(CampaignHandler.campaignList);
        CustomCampaignMenuScript.instance.ShowMyCampaigns();
        Assert.Equal("Mine", CampaignHandler.campaignList.Single().name);
        // Leaving the bonus view by its back button must also turn showBonusLevels off, as the
        // last assertion checks.
        ModeSelectorScript.instance.ActivateCustomCampaignMenu(true);
        CustomCampaignMenuScript.instance.BackButton();
        ModeSelectorScript.instance.ActivateCustomCampaignMenu(false);
        Assert.Equal("Mine", CampaignHandler.campaignList.Single().name);
        Assert.False(CampaignHandler.showBonusLevels);
    }

    /// <summary>
    /// Runs every entry of a playlist level's menu in turn and finishes by saving the edited level
    /// under a new name.
    /// </summary>
    [Fact]
    public void PlaylistLevelsAreAddedRenamedMovedDeletedPlayedAndEditedAndSaveAsAddsOne()
    {
        Boot();
        string folder = NewCampaign("C");
        Pieces();
        string first = Playlist()[0];
        LevelPlaylistMenuScript playlist = EditCampaignMenuScript.instance.levelPlaylist;
        playlist.AddNewLevel();
        Prompt("Second");
        playlist.AddNewLevel();
        Prompt("Third");
        Assert.Equal(new[] { first, "Second", "Third" }, Playlist());

        // Rename works on the selected level, so Second is selected before the menu opens.
        playlist.SelectLevelInList("Second");
        playlist.OpenLevelMenu();
        playlist.LevelMenuRename();
        Prompt("Two");
        Assert.True(File.Exists(folder + "/Lvls/Two.txt") && !File.Exists(folder + "/Lvls/Second.txt"));
        Assert.Equal(new[] { first, "Two", "Third" }, Playlist());
        playlist.OpenLevelMenu();
        // With the level menu open and nothing selected, one step puts the selection back on the
        // menu's first item.
        EventSystem.current.SetSelectedGameObject(null);   // a click on empty space
        StandInPlayerLoop.Step();
        Assert.Equal(playlist.levelMenu.GetChild(0).gameObject, EventSystem.current.currentSelectedGameObject);
        // The renamed level is still selected: Up moves Two above the first level; two Downs then
        // carry it to the bottom, behind Third.
        playlist.LevelMenuUp();
        Assert.Equal(new[] { "Two", first, "Third" }, Playlist());
        playlist.LevelMenuDown();
        playlist.LevelMenuDown();
        Assert.Equal(new[] { first, "Third", "Two" }, Playlist());

        // Deletion waits for the confirming OK; afterwards both the playlist entry and the Lvls
        // file for Two are gone.
        playlist.LevelMenuDelete();
        MenuPromptsScript.instance.OkButton();
        StandInPlayerLoop.Step();
        Assert.Equal(new[] { first, "Third" }, Playlist());
        Assert.False(File.Exists(folder + "/Lvls/Two.txt"));
        playlist.SelectLevelInList("Third");
        playlist.OpenLevelMenu();
        playlist.LevelMenuDelete();
        MenuPromptsScript.instance.OkButton();
        playlist.SelectLevelInList(first);
        playlist.OpenLevelMenu();
        // Only the first level is left, so this delete is refused with the mccTooFewLevels header
        // and the playlist still holds one level.
        playlist.LevelMenuDelete();
        Assert.Equal("mccTooFewLevels", MenuPromptsScript.instance.headerText.text);
        MenuPromptsScript.instance.OkButton();
        Assert.Equal(new[] { first }, Playlist());

        playlist.LevelMenuPlay();
        // Playing a level takes several loop steps before the game assets are active and the level
        // is built.
        for (int i = 0; i < 5; i++) StandInPlayerLoop.Step();
        Assert.False(LvlEditorScript.editMode);
        Assert.True(LvlEditorScript.instance.gameAssets.activeSelf);
        Assert.Equal(first, LvlBuilderScript.lvlName);
        // The starter level built here is 10 tiles wide.
        Assert.Equal(10, LvlBuilderScript.instance.lvl.GetLength(0));

        ModeSelectorScript.instance.ActivateCampaignEditMenu();
        StandInPlayerLoop.Step();
        playlist.SelectLevelInList(first);
        playlist.OpenLevelMenu();
        playlist.LevelMenuEdit();
        Assert.Equal(ModeSelectorScript.ActiveMode.EditMode, ModeSelectorScript.instance.activeMode);
        Assert.True(LvlEditorScript.editMode);
        Assert.Equal(first, LvlBuilderScript.lvlName);

        GlobalSettingsMenuScript.instance.ShowMenu();
        GlobalSettingsMenuScript.instance.SaveLevelAs();
        // No step after OK: the new playlist entry and file already exist when Prompt returns.
        Prompt("Copy", false);
        Assert.Equal(new[] { first, "Copy" }, Playlist());
        // Save As copies the current level's grid into Copy.txt unchanged.
        Assert.Equal(JsonUtility.FromJson<Lvl>(File.ReadAllText(folder + "/Lvls/" + first + ".txt")).lvlData, JsonUtility.FromJson<Lvl>(File.ReadAllText(folder + "/Lvls/Copy.txt")).lvlData);
    }

    /// <summary>
    /// Saves edited cells to the campaign's level file as JSON, loads them back, and checks that
    /// saving a main-campaign level leaves its resource file and the campaigns folder untouched.
    /// </summary>
    [Fact]
    public void EditorSavesLevelJsonIntoTheCampaignAndLoadsItBackWhileTheMainCampaignIsNeverWritten()
    {
        Boot();
        string folder = NewCampaign("C");
        Pieces();
        string level = Playlist()[0];
        LevelPlaylistMenuScript playlist = EditCampaignMenuScript.instance.levelPlaylist;
        playlist.SelectLevelInList(level);
        playlist.OpenLevelMenu();
        playlist.LevelMenuEdit();
        LvlBuilderScript builder = LvlBuilderScript.instance;
        // Cell (5,2) gets the settings piece 12 with option 1 set to 7; cell (7,3) gets a fill
        // tile.
        builder.lvl[5, 2] = "12";
        builder.SetOptionValue(new Vector2(5, 2), 1, 7);
        builder.lvl[7, 3] = "1";
        GlobalSettingsMenuScript.instance.SaveLevel();

        Lvl saved = JsonUtility.FromJson<Lvl>(File.ReadAllText(folder + "/Lvls/" + level + ".txt"));
        Assert.Equal(10, saved.width);
        // lvlData is stored row after row, so cell (x, y) is at index y * width + x: (5,2) is 2 *
        // 10 + 5 = 25, and it holds the piece id with the option appended as "12.0007".
        Assert.Equal("12.0007", saved.lvlData[2 * saved.width + 5]);
        Assert.Equal("1", saved.lvlData[3 * saved.width + 7]);
        string[] cells = builder.lvl.Cast<string>().ToArray();

        // Replacing the grid with a 1x1 array means the sizes and cells checked next can only come
        // from the file LoadLevel reads.
        builder.lvl = new string[1, 1];
        GlobalSettingsMenuScript.instance.ShowMenu();
        GlobalSettingsMenuScript.instance.LoadLevel();
        Assert.Equal(cells, builder.lvl.Cast<string>().ToArray());
        Assert.Equal(saved.height, builder.lvl.GetLength(1));

        // The main campaign reads its levels from Resources; saving it writes no file.
        string resource = Path.Combine(AppContext.BaseDirectory, "Resources/Lvls/Level1.txt");
        string original = File.ReadAllText(resource);
        GlobalSettingsMenuScript.instance.Exit();
        CampaignHandler.activeCampaign = CampaignHandler.mainCampaign;
        ModeSelectorScript.instance.ActivateLevelEditor("Level1");
        Lvl level1 = JsonUtility.FromJson<Lvl>(original);
        // Index i maps back to the grid as x = i % width, y = i / width, the same layout used when
        // saving.
        Assert.Equal(level1.lvlData, Enumerable.Range(0, level1.lvlData.Length).Select(i => builder.lvl[i % level1.width, i / level1.width]));
        builder.lvl[3, 3] = "1";
        GlobalSettingsMenuScript.instance.SaveLevel();
        Assert.Equal(original, File.ReadAllText(resource));
        // The campaigns folder still holds only C's folder, so saving the main-campaign level
        // created no campaign folder.
        Assert.Equal(new[] { folder }, Directory.GetDirectories(LvlBuilderScript.dataPath + "/Campaigns"));
        // Opening Level1 records it under lastLoadedLevel.
        Assert.Equal("Level1", SaveHandler.GetString("lastLoadedLevel", ""));
    }

    [Fact]
    public void BuildingALevelMergesFillRunsSpawnsKnownPiecesAndWritesFootprints()
    {
        Boot();
        CampaignHandler.activeCampaign = CampaignHandler.CreateNewCampaign("C", out _);
        Pieces();
        // Rows from the top: a 6x4 room with a lone fill tile, a block turned a quarter (option 0 = 1), an unknown id 99.
        string[] rows = { "1 1 0 0 12 1", "1 99 0 0 0 1", "1 0 0 20.01 0 1", "1 1 1 1 1 1" };
        // Reversing puts the bottom row first, so y counts up from the bottom: y=0 is the full
        // bottom row, the block "20.01" lands at (3,1), the unknown 99 at (1,2), and the settings
        // piece 12 at (4,3).
        var lvl = new Lvl { width = 6, height = 4, lvlData = rows.Reverse().SelectMany(r => r.Split(' ')).ToArray() };
        File.WriteAllText(CampaignHandler.activeCampaign.GetCampaignDataPath() + "/Lvls/Room.txt", JsonUtility.ToJson(lvl, false));
        int built = 0;
        LvlBuilderScript.levelJustBuilt.AddListener(() => built++);

        ModeSelectorScript.instance.ActivateLevelEditor("Room");
        LvlBuilderScript builder = LvlBuilderScript.instance;
        // The levelJustBuilt event fired once for this single build.
        Assert.Equal(1, built);
        Transform[] fills = builder.lvlHolder.transform.Cast<Transform>().Where(t => t.name.StartsWith("BlackFill")).ToArray();
        // Three runs are merged: the bottom row of 6 tiles and the left and right columns of 3
        // tiles each. The numbers fit tiles two units wide whose lower-left corner is at 2x - 1,
        // so the bottom run is 12 by 2 from (-1,-1) and the right column 2 by 6 from (9,1).
        Assert.Equal(new[] { new Vector3(12, 2, 1), new Vector3(2, 6, 1), new Vector3(2, 6, 1) }, fills.Select(t => t.localScale));
        Assert.Equal(new[] { new Vector3(-1, -1, 0), new Vector3(-1, 1, 0), new Vector3(9, 1, 0) }, fills.Select(t => t.position));
        // Every cell of a merged run points at the same GameObject, here the left column from
        // (0,3) and the bottom row from (5,0).
        Assert.Same(builder.lvlGameObjectRef[0, 3], fills[1].gameObject);
        Assert.Same(builder.lvlGameObjectRef[5, 0], fills[0].gameObject);

        // Tile (1,3) has no fill next to it left or right outside a run, so it is built alone as
        // "1x3"; under the two-unit layout its top edge is at y = 7, where the downward ray hits.
        Assert.Equal("1x3", builder.lvlGameObjectRef[1, 3].name);     // the lone fill tile, solid over its whole cell
        Assert.Equal(7f, Physics2D.Raycast(new Vector2(1.5f, 8), Vector2.down, 10, (int)LayerMasks.solid).point.y, 3);
        GameObject block = builder.lvlGameObjectRef[3, 1];
        Assert.Equal(new Vector2(3, 1), block.GetComponent<ObjSettingsScript>().pos);
        // The quarter turn set by option 0 = 1 rotates the block 90 degrees, and its extra offset
        // (1,0) turns into (0,1), so the covered cell is (3,2), marked "3x1" and full terrain.
        Assert.Equal(90f, block.transform.rotation.eulerAngles.z, 3);
        Assert.Equal("3x1", builder.lvl[3, 2]);
        Assert.Equal(LvlBuilderScript.LvlPieceInfo.TerrainDefinition.Full, builder.lvlTerrain[3, 2]);
        // Id 99 has no entry in the piece table, so no object is made for it.
        Assert.Null(builder.lvlGameObjectRef[1, 2]);
        // VisualsHolder, three fills, the lone fill tile, the settings piece and the block.
        Assert.Equal(7, builder.lvlHolder.transform.childCount);
    }

    [Fact]
    public void ImageEditorPaintsErasesUndoesAndSavesThePreview()
    {
        // Paints on the campaign preview with the mouse, erases and undoes, then saves the image
        // to preview.png and reads it back through the campaign list.
        Boot();
        string folder = NewCampaign("C");
        EditCampaignMenuScript.instance.ChangeImage();
        StandInPlayerLoop.Step();
        var picture = (Texture2D)ImageEditorScript.instance.displayImage.texture;

        // Holding the left button and moving from (20,30) to (60,30) paints the whole stroke,
        // including the midpoint (40,30), while (20,60) off the stroke stays transparent.
        InputAction.StandInSet("<Mouse>/position", new Vector2(20, 30));
        InputAction.StandInSet("<Mouse>/leftButton", true);
        StandInPlayerLoop.Step();
        InputAction.StandInSet("<Mouse>/position", new Vector2(60, 30));
        StandInPlayerLoop.Step();
        InputAction.StandInSet("<Mouse>/leftButton", false);
        StandInPlayerLoop.Step();
        Assert.True(picture.GetPixel(20, 30).a > 0.5f && picture.GetPixel(40, 30).a > 0.5f && picture.GetPixel(60, 30).a > 0.5f);
        Assert.Equal(0f, picture.GetPixel(20, 60).a);

        InputAction.StandInSet("<Mouse>/position", new Vector2(40, 30));
        // The right button erases only around (40,30); (20,30) keeps its paint, and Undo brings
        // the erased pixels back.
        InputAction.StandInSet("<Mouse>/rightButton", true);
        StandInPlayerLoop.Step();
        InputAction.StandInSet("<Mouse>/rightButton", false);
        StandInPlayerLoop.Step();
        Assert.True(picture.GetPixel(40, 30).a < 0.5f && picture.GetPixel(20, 30).a > 0.5f);
        ImageEditorScript.instance.Undo();
        Assert.True(picture.GetPixel(40, 30).a > 0.5f);

        // Save writes preview.png and closes the editor once the loop steps; the file decodes to
        // the same pixels as the texture.
        ImageEditorScript.instance.Save();
        StandInPlayerLoop.Step();
        Assert.False(ImageEditorScript.instance.gameObject.activeSelf);
        var file = new Texture2D(1, 1);
        Assert.True(file.LoadImage(File.ReadAllBytes(folder + "/preview.png")));
        Assert.Equal(picture.GetPixels(), file.GetPixels());

        // The list built afresh from the folders shows the drawing.
        EditCampaignMenuScript.instance.BackButton();
        StandInPlayerLoop.Step();
        Assert.Equal(picture.GetPixels(), CampaignHandler.campaignList.Single().GetImage().GetPixels());
    }

    [Fact]
    public void WorkshopUploadsUpdatesListsPlaysAndRatesACampaign()
    {
        // Runs the workshop round trip: upload, update, a failing update, listing, playing and
        // rating a campaign.
        string dir = Boot();
        NewCampaign("Shared");
        EditCampaignMenuScript.instance.EditDescription();
        Prompt("Shared text");
        EditCampaignMenuScript.instance.UploadToSteamWorkshop();
        Assert.Equal("mccUploadSuccess", MenuPromptsScript.instance.bodyText.text);
        // The first upload stores a nonzero file id in the campaign info; the second upload reuses
        // it and reports an update.
        ulong id = CampaignHandler.activeCampaign.info.steamworksFileId;
        Assert.NotEqual(0ul, id);
        MenuPromptsScript.instance.OkButton();
        EditCampaignMenuScript.instance.UploadToSteamWorkshop();
        Assert.Equal("mccUpdateSuccess", MenuPromptsScript.instance.bodyText.text);
        MenuPromptsScript.instance.OkButton();
        string folder = dir + "/SteamWorkshopStandIn/" + id;        // the item gone from the workshop: the update fails, and says so
        Directory.Move(folder, folder + "Gone");
        EditCampaignMenuScript.instance.UploadToSteamWorkshop();
        Assert.Equal("mccUpdateFail", MenuPromptsScript.instance.bodyText.text);
        MenuPromptsScript.instance.OkButton();
        Directory.Move(folder + "Gone", folder);
        // The failed update leaves the stored id as it was, and only one workshop item exists, in
        // a folder named after that id.
        Assert.Equal(id, CampaignHandler.activeCampaign.info.steamworksFileId);
        string item = Assert.Single(Directory.GetDirectories(dir + "/SteamWorkshopStandIn"));
        Assert.Equal(id.ToString(), Path.GetFileName(item));
        Assert.True(File.Exists(item + "/_playlist.txt") && File.Exists(item + "/preview.png"));

        EditCampaignMenuScript.instance.BackButton();
        StandInPlayerLoop.Step();
        // The workshop list reads the item back with its name, description and the item folder as
        // its data path, and the card's Author line ends with the author name.
        CustomCampaignMenuScript.instance.ShowUGCCampaigns();
        StandInPlayerLoop.Step();
        CampaignHandler.Campaign shared = Assert.Single(CampaignHandler.campaignList);
        Assert.Equal(("Shared", "Shared text", item), (shared.name, shared.GetDescription(), shared.GetCampaignDataPath()));
        CustomCampaignMenuItemScript card = CustomCampaignMenuScript.instance.GetComponentsInChildren<CustomCampaignMenuItemScript>().Single();
        Assert.EndsWith(shared.ugcAuthor, card.transform.Find("Author").GetComponent<TMPro.TextMeshProUGUI>().text);

        Pieces();
        // Playing goes through the world map first (ten steps) and then into the game; the level
        // loaded is the first line of the item's _playlist.txt.
        card.PlayCampaign();
        for (int i = 0; i < 10; i++) StandInPlayerLoop.Step();
        Assert.Same(shared, CampaignHandler.activeCampaign);
        Assert.Equal(ModeSelectorScript.ActiveMode.WorldMap, ModeSelectorScript.instance.activeMode);
        WorldMapScript.instance.PlayLevel();
        for (int i = 0; i < 40; i++) StandInPlayerLoop.Step();
        Assert.Equal(ModeSelectorScript.ActiveMode.Game, ModeSelectorScript.instance.activeMode);
        Assert.Equal(File.ReadAllLines(item + "/_playlist.txt")[0], LvlBuilderScript.lvlName);
        Assert.Equal(10, LvlBuilderScript.instance.lvl.GetLength(0));

        ModeSelectorScript.instance.ActivateUGCRatingScreen();
        StandInPlayerLoop.Step();
        // Voting up is written into the item's workshop_item.json.
        UGCRatingScreenScript.instance.VoteUp();
        Assert.Contains("\"Vote\": \"up\"", File.ReadAllText(item + "/workshop_item.json"));
    }
}
