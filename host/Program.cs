// The start: does Unity's part of booting the game headless. Scene.Build() creates the objects that the
// boot code finds by name or through its fields, with the game's own components on them, and registers
// the prefabs it loads by name; Main then runs the stand-in player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds the whole playable hierarchy in code. Root objects are made inactive and collected in
/// roots. Prefabs are built by Asset and registered by path. Everything is wired, either by hand or
/// by Fill. Nothing wakes until the last line of Build, so every reference exists before any Awake
/// runs.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Every object made by Root, in creation order. Only these are filled and woken at the end of
    /// Build; prefabs from Prefab and Asset never enter this list.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>Builds the main scene inactive, then wakes its root objects in order, as a scene load does.</summary>
    public static void Build()
    {
        // Cleared so that a second Build fills and wakes only the roots it makes itself.
        roots.Clear();
        // The control scheme is read from Controls.inputactions beside the executable;
        // File.ReadAllText throws if it is absent. This one asset instance is shared by
        // PlayerInput, RebindSaveLoad and every rebind row built further down.
        var actions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));
        // Assigned while the object is still inactive, so PlayerInput already holds the actions
        // when it first enables.
        Root("PlayerInput", typeof(PlayerInput)).GetComponent<PlayerInput>().actions = actions;
        Root("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));

        // Root adds the components in the order listed. None of them runs Awake yet, because the
        // object stays inactive until the final loop of Build.
        GameObject root = Root("Root", typeof(PlatformManager), typeof(SaveHandler), typeof(RootScript), typeof(RebindSaveLoad),
            typeof(SFX), typeof(EffectsScript), typeof(CheckpointHandlerScript), typeof(AchievementsStats), typeof(AutoSplitterData),
            typeof(AudioEffectsHandlerScript), typeof(ControllerRumbleScript));
        root.GetComponent<RebindSaveLoad>().actions = actions;
        // In a Kids spec, each string starts a child path and each Type after it is added to that
        // child. For example, "FireLight", typeof(Light) makes a FireLight child with a Light, and
        // "MuzzleFlash", typeof(ParticleSystem) makes the next one.
        Kids(root.transform, "FireLight", typeof(Light), "MuzzleFlash", typeof(ParticleSystem), "MuzzleFlashBig", typeof(ParticleSystem),
            "Smoke", typeof(ParticleSystem), "Sparks", typeof(ParticleSystem), "FootSplash", typeof(ParticleSystem), "Blood", typeof(ParticleSystem),
            "BloodMist", typeof(ParticleSystem), "BloodMistGrey", typeof(ParticleSystem), "Explosion", typeof(ParticleSystem),
            "ExplosionSmall", typeof(ParticleSystem), "BloodExplosionSmall", typeof(ParticleSystem), "WhiteFlash", typeof(ParticleSystem),
            "WhiteFlashBig", typeof(ParticleSystem));
        // The two tracks come from the Resources paths Music/Track1 and Music/Track2.
        Root("Music", typeof(AudioSource), typeof(MusicHandlerScript)).GetComponent<MusicHandlerScript>().musicTracks =
            new[] { Resources.Load<AudioClip>("Music/Track1"), Resources.Load<AudioClip>("Music/Track2") };
        var musicLibrary = new MusicMixerLibrary();
        // GetFields with no flags returns the public fields. Each one is given a one-element list
        // holding the clip at Music/<field name>. SetValue throws if a field's type cannot hold a
        // List<AudioClip>.
        foreach (FieldInfo f in typeof(MusicMixerLibrary).GetFields()) f.SetValue(musicLibrary, new List<AudioClip> { Resources.Load<AudioClip>("Music/" + f.Name) });
        Root("MusicMixer", typeof(MusicMixerScript)).GetComponent<MusicMixerScript>().activeLibrary = musicLibrary;
        Root("FPSCounter", typeof(Fps));
        // Camera and URP data come first so CameraScript finds both when it wakes.
        GameObject camera = Root("Main Camera", typeof(Camera), typeof(UnityEngine.Rendering.Universal.UniversalAdditionalCameraData), typeof(CameraScript));
        // The MainCamera tag is what Camera.main looks for.
        camera.tag = "MainCamera";
        Root("Global Volume", typeof(UnityEngine.Rendering.Volume));

        // GameAssets itself is a plain Transform; only its Canvas below is a RectTransform.
        GameObject gameAssets = Root("GameAssets");
        // Because Canvas is a RectTransform, Child gives every object later created beneath it a
        // RectTransform too.
        Transform canvas = Child(gameAssets.transform, "Canvas", typeof(RectTransform));
        // Strings with no Type after them, such as SkipPrompt, become empty children. A nested
        // path like DeadScreen/TextBubble/Text also creates the missing TextBubble in between.
        Kids(canvas, "Blackfade", typeof(Image), "SkipPrompt", "DebugText", typeof(TextMeshProUGUI), "HeartInfo", "ThrowPrompt",
            "BlackBars", "HurtScreen", typeof(Image), "DeadScreen", typeof(AudioSource), "DeadScreen/TextBubble/Text", typeof(TextMeshProUGUI),
            "DeadScreen/RestartPrompt", "DeadScreen/DeadSkipPrompt", "MouseCursor", "JumpGuide", "Ammo", typeof(CanvasGroup), "Ammo/Weapon", typeof(Image),
            "Ammo/Weapon/Icon", typeof(Image));
        // PickupIndicator sits beside Canvas, not in it, so it gets a plain Transform.
        Kids(gameAssets.transform, "PickupIndicator");
        // Child finds the existing Ammo by name and adds Primary and Secondary beneath it, instead
        // of making a second Ammo.
        Kids(canvas, "Ammo/Primary/Bullet", "Ammo/Secondary/Bullet");
        // The Player's component list puts PlayerScript last, after its collider, HitScript and
        // FakePhysics.
        Transform player = Child(gameAssets.transform, "Player", typeof(CircleCollider2D), typeof(HitScript), typeof(FakePhysics), typeof(PlayerScript));
        // The player goes on layer 3; the fill piece and BlackFill go on layer 6 further down.
        player.gameObject.layer = 3;
        // PlayerScript moves the player and resolves its collisions itself; its FakePhysics only takes pushes.
        player.GetComponent<FakePhysics>().handleLogicExternally = true;
        // Order inside this spec matters. Shotgun/FirePos is listed first, so Shotgun is created
        // empty; the next entry then finds that Shotgun and only adds its MeshRenderer.
        Kids(player, "PlayerVisuals", typeof(Animator), "PlayerVisuals/Player", typeof(SkinnedMeshRenderer),
            "PlayerVisuals/PlayerInside", typeof(SkinnedMeshRenderer), "LaserSight", "LaserSight2", "LaserSight3", "Flame", typeof(ParticleSystem),
            "PlayerVisuals/Armature/Center/Head/Hat", "PlayerVisuals/Armature/Center/CarryPos",
            "PlayerVisuals/Armature/Center/ArmUpper.L/ArmLower.L/FirePos",
            "PlayerVisuals/Armature/Center/ArmUpper.R/ArmLower.R/Shotgun/FirePos", "PlayerVisuals/Armature/Center/ArmUpper.R/ArmLower.R/Shotgun", typeof(MeshRenderer),
            "PlayerVisuals/Armature/Center/LegUpper.L/LegLower.L/Foot", "PlayerVisuals/Armature/Center/LegUpper.R/LegLower.R/Foot");
        // One mesh under the left forearm for each gun name in this list.
        foreach (string gun in new[] { "Pistol", "BurstPistol", "MachineGun", "Bouncer", "Penetrator", "Flamethrower", "Minigun", "SpreadPistol",
            "Exploder", "LaserGun", "SplinterGun", "SplitAutoAimer", "DoubleShooter", "CloudGun", "SplitLaser", "HomingBouncer", "ZigZagZapper" })
        {
            // Each call reuses the arm chain already built above and adds only the gun's own node.
            Child(player, "PlayerVisuals/Armature/Center/ArmUpper.L/ArmLower.L/" + gun, typeof(MeshRenderer));
        }
        foreach (string sound in new[] { "Pistol", "LowAmmo", "Shotgun", "NoAmmo", "Reload", "MovementWind", "MovementSlide", "Footstep", "Pipe" })
        {
            // The first sound creates the Audio parent; the other eight reuse it.
            Child(player, "Audio/" + sound, typeof(AudioSource));
        }
        var playerScript = player.GetComponent<PlayerScript>();
        // One sprite per enum name, taken from WeaponIcons/<name>. The order is the one
        // Enum.GetNames gives, which is sorted by underlying value.
        playerScript.weaponIcons = Enum.GetNames(typeof(PlayerScript.PrimaryWeapon)).Select(n => Resources.Load<Sprite>("WeaponIcons/" + n)).ToList();
        // The weapon pickup prefabs held by the player's <weapon>Ref fields (enemy drops).
        foreach (string gun in Enum.GetNames(typeof(PlayerScript.PrimaryWeapon)).Skip(1))
        {
            // Skip(1) leaves out the first enum name, so it gets neither a pickup prefab nor a Ref
            // field. The rest each get a prefab registered at WeaponPickups/<name>, with Particles
            // and PickupIndicator children.
            GameObject pickup = Prefab("WeaponPickups/" + gun, typeof(SpriteRenderer), typeof(ObjSettingsScript), typeof(IOScript), typeof(WeaponPickupScript),
                "Particles", typeof(ParticleSystem), "PickupIndicator");
            // Each pickup carries the enum value parsed back from its own name.
            pickup.GetComponent<WeaponPickupScript>().weapon = Enum.Parse<PlayerScript.PrimaryWeapon>(gun);
            // The field name is the enum name with a lower-case first letter plus "Ref"; for
            // example, MachineGun becomes machineGunRef. GetField returns null for a missing
            // public field, and SetValue then throws.
            typeof(PlayerScript).GetField(char.ToLower(gun[0]) + gun.Substring(1) + "Ref").SetValue(playerScript, pickup);
        }
        // After the player: HeartScript.Start reads the player's body parts, which PlayerScript.Start looks up.
        Kids(gameAssets.transform, "Heart", typeof(AudioSource), typeof(FakePhysics), typeof(HeartScript), "Heart/Square", "Heart/BallL",
            "Heart/BallR", "Heart/SquareOL", "Heart/BallLOL", "Heart/BallROL", "Heart/SquareOL2", "Heart/BallLOL2", "Heart/BallROL2", "Heart/Beam");
        // Cinematic hangs under GameAssets with its coordinator on it.
        Transform cinematic = Child(gameAssets.transform, "Cinematic", typeof(CinematicCoordinatorScript));
        // The Satan line objects are made here first. The loop below then finds HighResSatan
        // already present and only adds its components and children.
        Kids(cinematic, "CinematicPlayerCamera", typeof(Camera), typeof(UnityEngine.Rendering.Universal.UniversalAdditionalCameraData),
            "Audio/O", typeof(AudioSource), "Audio/E", typeof(AudioSource), "Audio/A", typeof(AudioSource), "Audio/M", typeof(AudioSource), "Audio/Start", typeof(AudioSource),
            "HighResSatan/Armature/Body/HighResSatan_Line_L", "HighResSatan/Armature/Body/HighResSatan_Line_R");
        foreach (string who in new[] { "HighResPlayer", "HighResSatan" })
        {
            // Each character gets an Animator, a CinematicCharacterScript, a Head with a
            // SkinnedMeshRenderer and a head bone at Armature/Body/Head.
            Kids(cinematic, who, typeof(Animator), typeof(CinematicCharacterScript), who + "/Head", typeof(SkinnedMeshRenderer), who + "/Armature/Body/Head");
        }
        // Set while everything is inactive, so the flag is in place before this character's script
        // first runs.
        cinematic.Find("HighResSatan").GetComponent<CinematicCharacterScript>().isSatan = true;
        // BloodMagic gets its script and two empty blood children.
        Kids(gameAssets.transform, "BloodMagic", typeof(BloodMagicScript), "BloodMagic/Blood1", "BloodMagic/Blood2");
        // Every entry lands under Canvas, so all of them are RectTransforms. The types listed
        // after a path go on that path's object only.
        Kids(canvas, "InGameTimer", typeof(InGameTimerScript), "InGameTimer/TotalTimer", typeof(TextMeshProUGUI),
            "InGameTimer/CurrentTimer", typeof(TextMeshProUGUI), "InGameTimer/AccessibilityIndicator",
            "BossHealthBar", typeof(Image), typeof(BossHealthBarScript), "BossHealthBar/Name/Text", typeof(TextMeshProUGUI), "BossHealthBar/HealthBar", typeof(Image),
            "Speech", typeof(SpeechScript), "Speech/Background/Mask/Text", typeof(TextMeshProUGUI), "Speech/Background/Button",
            "PauseMenu", typeof(CanvasGroup), typeof(PauseMenuScript), "PauseMenu/NextLevel", "PauseMenu/PrevLevel",
            "RatingScreen", typeof(CanvasGroup), typeof(RatingScreenScript), "RatingScreen/Title", typeof(TextMeshProUGUI),
            "RatingScreen/Continue", "RatingScreen/Restart", "RatingScreen/Framing", "RatingScreen/LineTop", "RatingScreen/LineBottom");
        foreach (string item in new[] { "KillAll", "Speedrun", "NoDamage", "AllInOne" })
        {
            // One rating row per challenge name, each with its Stats text and Image child.
            Kids(canvas, "RatingScreen/" + item, typeof(Image), typeof(CanvasGroup), typeof(RatingScreenItemScript),
                "RatingScreen/" + item + "/Stats", typeof(TextMeshProUGUI), "RatingScreen/" + item + "/Image", typeof(Image));
        }

        // Builder and editor scripts share one root object.
        GameObject editor = Root("LvlEditor", typeof(LvlBuilderScript), typeof(LvlEditorScript));
        var builder = editor.GetComponent<LvlBuilderScript>();
        // Two default-constructed styles, with no fields set here.
        builder.lvlStyles = new[] { new LvlBuilderScript.LvlStyle(), new LvlBuilderScript.LvlStyle() };
        // The piece table has ids 1, 12 and 13. Piece builds each one's reference object as a
        // prefab registered at LvlPieces/<name>.
        builder.lvlPieces = new[] {
            Piece(1, "Fill", LvlBuilderScript.LvlPieceInfo.TerrainDefinition.Full, typeof(BoxCollider2D)),
            Piece(12, "StartPoint", LvlBuilderScript.LvlPieceInfo.TerrainDefinition.Empty, typeof(AudioSource), typeof(ObjSettingsScript), typeof(StartPointScript),
                "Icon", "StartEndPointVisuals"),
            Piece(13, "EndPoint", LvlBuilderScript.LvlPieceInfo.TerrainDefinition.Empty, typeof(AudioSource), typeof(EndPointScript), "Icon", "StartEndPointVisuals") };
        // A lone fill tile (the builder merges runs into BlackFill) is solid over its whole tile, centred on its cell.
        builder.lvlPieces[0].refObj.layer = 6;
        // For example, if tileSize is 1, the collider is a 1 by 1 box.
        builder.lvlPieces[0].refObj.GetComponent<BoxCollider2D>().size = Vector2.one * LvlBuilderScript.tileSize;
        // Only the start point is limited to one per level here.
        builder.lvlPieces[1].refObj.GetComponent<ObjSettingsScript>().onlyAllowOneOfTileTypeInLevel = true;
        // LvlEditorAssets is made as a plain Transform, and Canvas as the last path part with
        // RectTransform. This happens before the Kids calls below so their children under Canvas
        // become RectTransforms.
        Child(editor.transform, "LvlEditorAssets/Canvas", typeof(RectTransform));
        Kids(editor.transform, "LvlEditorAssets/TileSelector", "LvlEditorAssets/EditorCamera", typeof(Camera),
            "LvlEditorAssets/EditorCanvasCamera", typeof(Camera), "LvlEditorAssets/Canvas/LoadedLevelText", typeof(TextMeshProUGUI),
            "LvlEditorAssets/Canvas/OnlyOnePieceText", typeof(TextMeshProUGUI));
        // The box selector gets one empty child per side: N, E, S and W.
        Kids(editor.transform, "LvlEditorAssets/BoxSelector", typeof(BoxSelectorScript), "LvlEditorAssets/BoxSelector/N", "LvlEditorAssets/BoxSelector/E",
            "LvlEditorAssets/BoxSelector/S", "LvlEditorAssets/BoxSelector/W");
        // Child returns ControlHints' Transform, and Kids adds a Line child under it.
        Kids(Child(editor.transform, "LvlEditorAssets/Canvas/ControlHints", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(LvlEditorControlHintsScript)), "Line");
        // The piece menu's scrollbar is built, but its component is not stored in any field here.
        Transform pieceMenu = Child(editor.transform, "LvlEditorAssets/Canvas/PieceMenu", typeof(RectTransform), typeof(PieceMenuScript));
        Kids(pieceMenu, "PieceMenu/ItemHighlighter", "PieceMenu/CategoryHeader", typeof(TextMeshProUGUI), "PieceMenu/MousePosMeasurer", "Hint/Text", typeof(TextMeshProUGUI));
        Scrollbar(pieceMenu);
        Transform optionsMenu = Child(editor.transform, "LvlEditorAssets/Canvas/Options", typeof(RectTransform), typeof(OptionsMenuScript));
        Kids(optionsMenu, "OptionsAvailableIndicator", "OptionsMenu/MinRef", "OptionsMenu/Mask/OptionsHolder");
        // Scrollbar returns the ScrollbarScript it builds, so the options menu can hold it
        // directly.
        optionsMenu.GetComponent<OptionsMenuScript>().scrollbarScript = Scrollbar(optionsMenu);
        // The leading RectTransform in the spec makes the prefab's own object a RectTransform.
        // Because of that, every child listed after it becomes one too.
        optionsMenu.GetComponent<OptionsMenuScript>().optionPrefab = Prefab("lvlEditor/Option", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(CanvasGroup),
            typeof(ObjUISettingScript), "Slider/Indicator", "Slider/Min", "Slider/Max", "Toggle/Tick", "Number", typeof(TextMeshProUGUI),
            "Preview", typeof(ObjPreviewGeneratorScript), "DisplayImage", typeof(Image), "Icon", typeof(Image));
        // The editor's assets wake when the editor opens (ModeSelectorScript turns them on): the piece menu then
        // builds itself from the scene's piece table.
        editor.transform.Find("LvlEditorAssets").gameObject.SetActive(false);
        // The true argument includes cameras under the still-inactive LvlEditorAssets.
        foreach (Camera c in editor.GetComponentsInChildren<Camera>(true)) c.orthographic = true;

        // A RectTransform root, so every menu built beneath it is a UI object.
        GameObject menus = Root("Menus", typeof(RectTransform));
        Transform mainMenu = Child(menus.transform, "MainMenu", typeof(MainMenuScript));
        // The main menu gets its logo, fade layers and press-to-start text. The custom campaign
        // entry gets a Button plus a localized Text child.
        Kids(mainMenu, "LogoHolder", typeof(Animator), "Menu/Logo", "WhiteFlash", typeof(Image), "BlackFade", typeof(Image),
            "PressToStart", typeof(TextMeshProUGUI), "Menu/UnlockAll", "Menu/GodMode", "Menu/BonusCampaign", "Menu/BuyGame",
            "Menu/CustomCampaign", typeof(Button), "Menu/CustomCampaign/Text", typeof(TextMeshProUGUI), typeof(I2.Loc.Localize));
        // Children of an inactive object stay asleep when the scene wakes, so nothing under Menu
        // runs until something activates it.
        mainMenu.Find("Menu").gameObject.SetActive(false);
        // The options panel is a root of its own: it opens from the main menu and from the pause menu in play.
        Transform options = Root("Options", typeof(RectTransform), typeof(CanvasGroup), typeof(GameOptionsHandler)).transform;
        // The options frame gets its header text, apply button and controls container.
        Kids(options, "Frame/Header", typeof(TextMeshProUGUI), "Frame/ApplyButton", "Frame/ControlsSetup");
        // The controls screen's rebind rows: one for each action of the Player map, on its first (keyboard and mouse) binding.
        foreach (InputAction action in actions.FindActionMap("Player"))
        {
            // Each row is named after its action, so an action map with N actions gives N rows.
            var row = Child(options, "Frame/ControlsSetup/" + action.name, typeof(RebindActionUI)).GetComponent<RebindActionUI>();
            row.actionReference = InputActionReference.Create(action);
            // bindings[0] throws for an action with no bindings. The id is stored as the Guid's
            // string form.
            row.bindingId = action.bindings[0].id.ToString();
        }
        // The "" entry puts ControlsHelperScript on options itself, before the RebindScreen child
        // is made.
        Kids(options, "", typeof(ControlsHelperScript), "RebindScreen");
        // The reference is taken before the screen is switched off, because Find still reaches
        // inactive children.
        options.GetComponent<ControlsHelperScript>().rebindScreen = options.Find("RebindScreen").gameObject;
        // RebindScreen starts hidden.
        options.Find("RebindScreen").gameObject.SetActive(false);
        var optionsHandler = options.GetComponent<GameOptionsHandler>();
        // All four option templates are registered prefabs. Their children become RectTransforms
        // because each spec starts with RectTransform.
        optionsHandler.optionSingle = Prefab("Options/OptionSingle", typeof(RectTransform), typeof(GameOption), "Header", typeof(TextMeshProUGUI), "Tick/Fill", typeof(Image));
        optionsHandler.optionMulti = Prefab("Options/OptionMulti", typeof(RectTransform), typeof(GameOption), "Header", typeof(TextMeshProUGUI), "OptionText", typeof(TextMeshProUGUI));
        optionsHandler.optionSlider = Prefab("Options/OptionSlider", typeof(RectTransform), typeof(GameOption), "Header", typeof(TextMeshProUGUI),
            "OptionText", typeof(TextMeshProUGUI), "Slider/Inside", "Slider/MeasurePoint");
        optionsHandler.optionButton = Prefab("Options/OptionButton", typeof(RectTransform), typeof(OptionButton), "Text", typeof(TextMeshProUGUI));
        // The prompt dialog is another UI root.
        Transform prompts = Root("Prompts", typeof(RectTransform), typeof(MenuPromptsScript)).transform;
        // Ok and Cancel each get a Button and a UISelectOnEnterScript.
        Kids(prompts, "Holder/Frame", "Holder/Frame/Ok", typeof(Button), typeof(UISelectOnEnterScript), "Holder/Frame/Cancel", typeof(Button), typeof(UISelectOnEnterScript));
        var promptScript = prompts.GetComponent<MenuPromptsScript>();
        promptScript.okButton = prompts.Find("Holder/Frame/Ok").GetComponent<Button>();
        // The Cancel button is the prompt's default selection.
        promptScript.defaultButton = prompts.Find("Holder/Frame/Cancel").GetComponent<Button>();
        promptScript.okUISelectOnEnterScript = prompts.Find("Holder/Frame/Ok").GetComponent<UISelectOnEnterScript>();
        promptScript.cancelUISelectOnEnterScript = prompts.Find("Holder/Frame/Cancel").GetComponent<UISelectOnEnterScript>();
        // The text input field and on-screen keyboard are built under the prompt.
        Kids(prompts, "Holder/Frame/Input/Field", typeof(TMP_InputField), "OnScreenKeyboard", typeof(OnScreenKeyboardScript),
            "OnScreenKeyboard/Key", typeof(Button), typeof(OnScreenKeyboardKeyScript), "OnScreenKeyboard/Key/Text", typeof(TextMeshProUGUI));
        promptScript.inputField = prompts.Find("Holder/Frame/Input/Field").GetComponent<TMP_InputField>();
        // This cast holds because Input was created under the RectTransform root Prompts.
        promptScript.inputHolder = (RectTransform)prompts.Find("Holder/Frame/Input");

        // CustomCampaignMenu sits under Menus, so its whole subtree is UI.
        Transform custom = Child(menus.transform, "CustomCampaignMenu", typeof(CanvasGroup), typeof(CustomCampaignMenuScript));
        Kids(custom, "Background/Box/MyCampaigns/Activated", "Background/Box/MyCampaigns/Text", typeof(TextMeshProUGUI),
            "NewCampaign/Text", typeof(TextMeshProUGUI), "SteamWorkshop", typeof(Button), "SteamWorkshop/Activated", "SteamWorkshop/Text", typeof(TextMeshProUGUI),
            "CampaignItem", typeof(Button), typeof(CustomCampaignMenuItemScript), "CampaignItem/Name", typeof(TextMeshProUGUI),
            "CampaignItem/Description", typeof(TextMeshProUGUI), "CampaignItem/Author", typeof(TextMeshProUGUI), "CampaignItem/Preview/Image", typeof(RawImage),
            "CampaignItem/ButtonPrompts/Play", "CampaignItem/ButtonPrompts/Edit/Text", typeof(TextMeshProUGUI), typeof(HUDInputPrompt));
        var customScript = custom.GetComponent<CustomCampaignMenuScript>();
        // The cast is valid because NewCampaign lies under Menus.
        customScript.newCampaignButton = (RectTransform)custom.Find("NewCampaign");
        customScript.steamWorkshopButton = custom.Find("SteamWorkshop").GetComponent<Button>();
        customScript.campaignMenuRef = (RectTransform)custom.Find("CampaignItem");
        // The scrollbar is built under CustomCampaignMenu and its script stored in the menu.
        customScript.scrollbar = Scrollbar(custom);

        Transform editCampaign = Child(menus.transform, "EditCampaignMenu", typeof(CanvasGroup), typeof(EditCampaignMenuScript));
        // The upload button and its text.
        Kids(editCampaign, "Upload", typeof(Button), "Upload/Text", typeof(TextMeshProUGUI));
        var editScript = editCampaign.GetComponent<EditCampaignMenuScript>();
        editScript.uploadButton = editCampaign.Find("Upload").GetComponent<Button>();
        // Playlist builds a full playlist under EditCampaignMenu and returns its script.
        editScript.levelPlaylist = Playlist(editCampaign);
        Transform imageEditor = Child(editCampaign, "ImageEditor", typeof(ImageEditorScript));
        Kids(imageEditor, "Frame", typeof(Button), typeof(Image));
        // Three new square textures of 4, 8 and 16 pixels per side; nothing is drawn into them
        // here.
        imageEditor.GetComponent<ImageEditorScript>().brushShapes = new[] { new Texture2D(4, 4), new Texture2D(8, 8), new Texture2D(16, 16) };

        // The upload progress panel with its loading icon.
        Kids(menus.transform, "UploadProgress", typeof(UploadProgressScript), "UploadProgress/LoadingIcon");
        Transform credits = Child(menus.transform, "Credits", typeof(CreditsScript));
        // Credits gets an EndOfText marker under Canvas/Text.
        Kids(credits, "Canvas/Text/EndOfText");
        Transform rating = Child(menus.transform, "UGCRating", typeof(UGCRatingScreenScript));
        // The rating screen gets its fade, title, author, image and vote-up/vote-down images.
        Kids(rating, "Fade", typeof(Image), "Title", typeof(TextMeshProUGUI), "Author", typeof(TextMeshProUGUI), "ImageHolder/Image", typeof(RawImage),
            "VoteUp", typeof(Image), "VoteDown", typeof(Image));

        // The demo screen root gets a shop button and an image.
        Kids(Root("DemoScreen", typeof(RectTransform), typeof(DemoScreenScript)).transform, "Frame/ShopButton", "Frame/Image");
        // WorldMap is a plain root, so its Canvas child is not made a RectTransform by Child.
        GameObject worldMap = Root("WorldMap", typeof(WorldMapScript));
        // The world map's camera, markers, player, effects and canvas parts.
        Kids(worldMap.transform, "WorldMapCamera", typeof(Camera), "WorldMapBase", "LevelMarker", typeof(MeshRenderer), typeof(WorldMapMarkerScript),
            "LevelMarker/LevelMarker_Inside", "WorldMapPlayer", typeof(AudioSource), typeof(WorldMapPlayerScript), "WorldMapPlayer/Visuals", typeof(Animator),
            "WayLine", "ArchPoint", "LevelMarkerHighlight",
            "Explosion", typeof(ParticleSystem), "Canvas/Fade", typeof(Image), "Canvas/BlackBars", "Canvas/Next", "Canvas/Previous",
            "Canvas/NextLevel", "Canvas/PreviousLevel", "Canvas/Play", "Canvas/BlackLower");
        // The world map camera is set orthographic explicitly, the same way the editor cameras
        // are.
        worldMap.transform.Find("WorldMapCamera").GetComponent<Camera>().orthographic = true;
        // The first call creates Canvas/Black; the other two texts reuse it.
        foreach (string text in new[] { "LevelText", "CampaignName", "BestTime" }) Child(worldMap.transform, "Canvas/Black/" + text, typeof(TextMeshProUGUI));
        // With i running from 1 to 4, this makes ChallengeIcon1 through ChallengeIcon4, each with
        // an Icon image child.
        for (int i = 1; i <= 4; i++) Kids(worldMap.transform, "Canvas/Black/ChallengeIcon" + i, typeof(Image), "Canvas/Black/ChallengeIcon" + i + "/Icon", typeof(Image));

        // The editor's settings menu (save, save as, load, exit) with its own playlist.
        Transform settings = Child(editor.transform, "LvlEditorAssets/Canvas/GlobalSettingsMenu", typeof(GlobalSettingsMenuScript));
        // Blackout is an empty child of the settings menu.
        Kids(settings, "Blackout");
        var settingsScript = settings.GetComponent<GlobalSettingsMenuScript>();
        // The settings playlist sits in a Menu RectTransform, so its children are UI objects.
        settingsScript.levelPlaylist = Playlist(Child(settings, "Menu", typeof(RectTransform)));
        // A back-reference from the playlist to the menu that owns it.
        settingsScript.levelPlaylist.globalSettingsMenuScript = settingsScript;

        // The splatter prefab carries only a URP DecalProjector on itself.
        root.GetComponent<EffectsScript>().bloodSplatterRef = Prefab("BloodSplatter", typeof(UnityEngine.Rendering.Universal.DecalProjector));

        // Bullet prefabs are registered by name; only SlowBullet sets isSlowBullet.
        Prefab("Bullet", typeof(BulletScript));
        Prefab("SlowBullet", typeof(BulletScript)).GetComponent<BulletScript>().isSlowBullet = true;
        // Input key prefabs exist in two forms: a world-space one with TextMeshPro and a UI one
        // with TextMeshProUGUI.
        Prefab("InputKey", typeof(SpriteRenderer), "Text", typeof(TextMeshPro));
        Prefab("InputKeyUI", typeof(RectTransform), "Text", typeof(TextMeshProUGUI));
        // The merged fill prefab sits on the same layer 6 as the single Fill piece.
        GameObject blackFill = Prefab("SpecialLvlPieces/BlackFill", typeof(BoxCollider2D), "Outline");
        blackFill.layer = 6;
        // Unlike the lone fill piece, whose collider is centred, this collider is shifted half a
        // unit on each axis from the object's origin.
        blackFill.GetComponent<BoxCollider2D>().offset = new Vector2(0.5f, 0.5f);
        // These prefabs are registered with no components at all.
        Prefab("BackgroundAssets");
        Prefab("lvlEditor/TileSelectorMarked");
        Prefab("lvlEditor/Node");
        Prefab("lvlEditor/NodeLine");

        // ModeSelectorScript goes onto Root after the rest of the scene exists, while Root is
        // still inactive.
        root.AddComponent<ModeSelectorScript>();
        // Filling every root before waking any of them means no Awake can meet an empty serialized
        // field.
        foreach (GameObject go in roots) Fill(go);
        // Roots wake in the order Root made them: PlayerInput, EventSystem, Root, Music and so on.
        foreach (GameObject go in roots) go.SetActive(true);
    }

    /// <summary>A level piece of the builder's list, its object a blank prefab with the components and children given.</summary>
    static LvlBuilderScript.LvlPieceInfo Piece(int id, string name, LvlBuilderScript.LvlPieceInfo.TerrainDefinition terrain, params object[] spec) =>
        new LvlBuilderScript.LvlPieceInfo { id = id, name = name, terrainDefinition = terrain, category = LvlBuilderScript.LvlPieceInfo.Category.LevelPiece,
            refObj = Prefab("LvlPieces/" + name, spec) };
    /// <summary>A level playlist: its row template in a list holder, its level menu and its scrollbar.</summary>
    static LevelPlaylistMenuScript Playlist(Transform parent)
    {
        // The playlist object carries LevelPlaylistMenuScript.
        Transform playlist = Child(parent, "LevelPlaylist", typeof(LevelPlaylistMenuScript));
        // The row template, LevelItem, lives under List, and LevelMenu/Play holds a Button.
        Kids(playlist, "List/LevelItem", typeof(LevelPlaylistMenuItemScript), "List/LevelItem/Name", typeof(TextMeshProUGUI), typeof(CopyColorFromParentScript),
            "List/LevelItem/Highlight", "LevelMenu/Play", typeof(Button));
        var script = playlist.GetComponent<LevelPlaylistMenuScript>();
        script.listHolder = playlist.Find("List");
        // The cast holds because Playlist is only called with UI parents here.
        script.refMenuItem = (RectTransform)playlist.Find("List/LevelItem");
        script.levelMenu = (RectTransform)playlist.Find("LevelMenu");
        script.levelMenuDefaultSelect = playlist.Find("LevelMenu/Play").GetComponent<Button>();
        // The playlist's scrollbar is built but not stored in a field here.
        Scrollbar(playlist);
        return script;
    }

    /// <summary>A ScrollbarScript with the parts it looks up.</summary>
    static ScrollbarScript Scrollbar(Transform parent)
    {
        // The Scrollbar object itself gets an Image and the script. Its Scroll part is empty; the
        // two fillers and DarkInside get Images.
        Kids(parent, "Scrollbar", typeof(Image), typeof(ScrollbarScript), "Scrollbar/Scroll", "Scrollbar/TopFiller", typeof(Image),
            "Scrollbar/BottomFiller", typeof(Image), "Scrollbar/DarkInside", typeof(Image));
        // The script just added to the Scrollbar child is returned.
        return parent.Find("Scrollbar").GetComponent<ScrollbarScript>();
    }

    /// <summary>A prefab (one the code loads by name, or one a field of the game's scripts holds): a blank asset with just the components and children given.</summary>
    static GameObject Prefab(string path, params object[] spec)
    {
        // The object is named after the last path part; for example, WeaponPickups/Pistol becomes
        // Pistol.
        GameObject go = Asset(Path.GetFileName(path), spec);
        // Registered under the full path, which is the name the game's code loads.
        Resources.StandInRegister(path, go);
        // Prefab objects are not roots, so they are activated here, right after being built and
        // filled.
        go.SetActive(true);
        return go;
    }

    /// <summary>A prefab held in a field, built as Prefab builds one (left inactive until the caller wakes it).</summary>
    static GameObject Asset(string name, params object[] spec)
    {
        // "as Type" gives null when spec[0] is a string, so only a leading RectTransform type
        // counts.
        bool rect = spec.Length > 0 && (spec[0] as Type) == typeof(RectTransform);
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Inactive while components are added, so nothing on it runs before it is filled.
        go.SetActive(false);
        // The prepended "" makes the leading types apply to the object itself. For example,
        // ("BloodSplatter", DecalProjector) becomes ["", DecalProjector].
        Kids(go.transform, spec.Skip(rect ? 1 : 0).Prepend("").ToArray());
        // Each prefab is filled on its own here, because the final Fill in Build only walks the
        // roots.
        Fill(go);
        return go;
    }

    /// <summary>Children by path ("" is the object itself), each followed by the components it holds.</summary>
    static void Kids(Transform parent, params object[] spec)
    {
        // A spec that starts with a Type would dereference this null, so every spec must begin
        // with a path.
        Transform last = null;
        foreach (object o in spec)
        {
            // Adding only missing components lets a repeated path or type be listed again without
            // duplicating anything.
            if (o is string path) last = path == "" ? parent : Child(parent, path);
            else if (last.GetComponent((Type)o) == null) last.gameObject.AddComponent((Type)o);
        }
    }

    /// <summary>A root object, inactive until the whole scene is built.</summary>
    static GameObject Root(string name, params Type[] components)
    {
        // Root turns its object into a RectTransform when the list contains RectTransform, and
        // otherwise adds every listed type.
        var go = components.Contains(typeof(RectTransform)) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.SetActive(false);
        foreach (Type t in components) if (t != typeof(RectTransform)) go.AddComponent(t);
        // Only objects recorded here get the final Fill and wake-up.
        roots.Add(go);
        return go;
    }

    /// <summary>The child at a path ("a/b"), made blank where missing; UI parents get RectTransform children.</summary>
    static Transform Child(Transform parent, string path, params Type[] components)
    {
        Transform t = parent;
        // Each path part is looked up or created in turn, so "a/b" reuses an existing a.
        string[] parts = path.Split('/');
        foreach (string part in parts)
        {
            // Find with a name that has no slash searches only direct children. If two children
            // share a name, the first one found is reused.
            Transform next = t.Find(part);
            if (next == null)
            {
                // An intermediate object gets a RectTransform only under a UI parent. For example,
                // in "LvlEditorAssets/Canvas" with RectTransform, LvlEditorAssets stays a plain
                // Transform and Canvas becomes a RectTransform.
                bool rect = t is RectTransform || (part == parts[parts.Length - 1] && components.Contains(typeof(RectTransform)));
                next = (rect ? new GameObject(part, typeof(RectTransform)) : new GameObject(part)).transform;
                // Passing false keeps the child's local position, rotation and scale at their
                // defaults rather than preserving its world placement.
                next.SetParent(t, false);
            }
            t = next;
        }
        foreach (Type c in components)
        {
            // RectTransform was handled when the object was created and cannot be added
            // afterwards, so it is skipped here.
            if (c == typeof(RectTransform)) continue;
            if (t.GetComponent(c) == null) t.gameObject.AddComponent(c);
        }
        return t;
    }

    /// <summary>
    /// Serialized references the scene would hold: an empty field that holds an engine object gets a blank
    /// child named after the field (with the component when it is one), an asset field a placeholder asset.
    /// Fields of the game's own scripts are wired by hand.
    /// </summary>
    public static void Fill(GameObject go)
    {
        // The true argument also reaches behaviours on inactive children, such as the editor
        // assets.
        foreach (MonoBehaviour m in go.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // Behaviours whose class sits in the engine assembly that holds GameObject are
            // skipped.
            if (m.GetType().Assembly == typeof(GameObject).Assembly) continue;
            // DeclaredOnly together with walking the base types up to MonoBehaviour visits each
            // field once, including private serialized fields of base classes.
            for (Type type = m.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields Unity would serialize are considered: public fields, or fields
                    // marked [SerializeField].
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    {
                        object value = f.GetValue(m);
                        // Unity's == also treats a destroyed object as null. Fields wired earlier
                        // are non-null and kept, which is why hand wiring must happen before Fill.
                        // Blank may return null, leaving the field empty.
                        if (value == null || (value is UnityEngine.Object o && o == null)) f.SetValue(m, Blank(m.transform, f.Name, f.FieldType));
                        else if (value is Array a && a.Length == 0 && IsAsset(f.FieldType.GetElementType()))
                        {
                            Array one = Array.CreateInstance(f.FieldType.GetElementType(), 1);
                            one.SetValue(Blank(m.transform, f.Name, f.FieldType.GetElementType()), 0);
                            f.SetValue(m, one);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True for engine asset types such as AudioClip or Material. False for components, GameObject,
    /// InputActionAsset and types outside the core engine assembly.
    /// </summary>
    static bool IsAsset(Type t) => typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject)
        && t != typeof(InputActionAsset) && t.Assembly == typeof(GameObject).Assembly;

    /// <summary>
    /// Maps an abstract field type to a type that can be added. For example, a Collider2D field
    /// gets a BoxCollider2D child, which GetComponent(typeof(Collider2D)) then returns.
    /// </summary>
    static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
    {
        { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
        { typeof(Renderer), typeof(MeshRenderer) },
        { typeof(Collider2D), typeof(BoxCollider2D) },
        { typeof(UnityEngine.UI.Graphic), typeof(UnityEngine.UI.Image) },
        { typeof(UnityEngine.UI.MaskableGraphic), typeof(UnityEngine.UI.Image) },
        { typeof(UnityEngine.UI.Selectable), typeof(UnityEngine.UI.Button) },
    };

    /// <summary>
    /// Blank makes a child named after the field for object fields, loads an asset for asset
    /// fields, and returns null for anything else.
    /// </summary>
    static object Blank(Transform owner, string name, Type type)
    {
        // GameObject and Transform fields get a plain named child.
        if (type == typeof(GameObject)) return Child(owner, name).gameObject;
        if (type == typeof(Transform)) return Child(owner, name);
        // Passing the type makes the new last path part a RectTransform.
        if (type == typeof(RectTransform)) return Child(owner, name, type);
        if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly)
        {
            // The child gets the concrete type, but is queried by the field's own type, so the
            // result fits the field.
            return Child(owner, name, concrete.TryGetValue(type, out Type c) ? c : type).GetComponent(type);
        }
        // Game script types, plain C# types and collections get null, so such fields stay empty.
        if (!IsAsset(type)) return null;
        // One mixer for the whole game, so every mixer field sees the same snapshots and volumes.
        string path = type.Namespace == "UnityEngine.Audio" ? "AudioMixer" : name;
        // Resources.Load<T>(path) is found by reflection and invoked statically, with T set to the
        // field's type. For example, a Material field named hitMaterial loads "hitMaterial" as a
        // Material.
        return typeof(Resources).GetMethod("Load", 1, new[] { typeof(string) }).MakeGenericMethod(type).Invoke(null, new object[] { path });
    }
}

/// <summary>
/// Program parses --frames, builds the scene and steps the player loop until the frame limit or
/// until the loop stops by itself.
/// </summary>
public static class Program
{
    /// <summary>Runs the game until Application.Quit() or --frames N (default 600) frames, then quits.</summary>
    public static int Main(string[] args)
    {
        int frames = 600;
        int i = Array.IndexOf(args, "--frames");
        // A trailing "--frames" with no number leaves 600; a non-numeric value makes int.Parse
        // throw.
        if (i >= 0 && i + 1 < args.Length) frames = int.Parse(args[i + 1]);
        // Checked before Build, because booting writes the options file. The search looks for
        // SaveData.scm anywhere under persistentDataPath.
        bool firstBoot = !Directory.Exists(Application.persistentDataPath) || Directory.GetFiles(Application.persistentDataPath, "SaveData.scm", SearchOption.AllDirectories).Length == 0;
        Scene.Build();
        Debug.Log("Save file: " + PCSaveHandler.saveDataPath + (firstBoot ? " (first boot: default options written)" : " (options read back)"));
        // f counts frames, starting at 1.
        int f = 1;
        while (f < frames && StandInPlayerLoop.Step()) f++;
        // This holds only when the loop ran to the limit. For frames = 600, the loop makes 599
        // steps, then Quit and one more Step make 600. If Step returned false earlier, no extra
        // step runs. With frames of 0 or less, no frame runs at all.
        if (f == frames)
        {
            Application.Quit();     // the last frame ends as quitting does: OnApplicationQuit, then the scene unloads
            StandInPlayerLoop.Step();
        }
        // The mode read here is the active mode of ModeSelectorScript.instance when the run ends.
        Debug.Log("Mode: " + ModeSelectorScript.instance.activeMode);
        // The exit code is always 0, however the run ended.
        return 0;
    }
}
