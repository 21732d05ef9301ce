/*
 * Switches the program between its top-level modes by turning the same set of screen GameObjects
 * on or off, fading AudioMixer snapshots and tracking activeMode and prevActiveMode. Each Activate
 * method first calls OnModeChange, which clears the pending achievement list and resets rumble. It
 * then moves activeMode into prevActiveMode, shows one screen, hides the others and starts that
 * mode's work, such as loading a level, generating the map or starting the credits. Start
 * re-enters the mode chosen in the Inspector so the scene begins in a consistent state. Start has
 * no branch for Credits or UGCRating.
 */
using UnityEngine;
using UnityEngine.Audio;

public class ModeSelectorScript : MonoBehaviour
{
    /// <summary>
    /// EditMode is set both by ActivateLevelEditor and by ActivateGameInEditMode, so activeMode
    /// alone doesn't tell the editor apart from play-testing.
    /// </summary>
    public enum ActiveMode
	{
        MainMenu,
        EditMode,
        Game,
        WorldMap,
        CustomCampaign,
        CampaignEdit,
        Credits,
        UGCRating
    }
    public static ModeSelectorScript instance;
    public ActiveMode activeMode;
    /// <summary>
    /// Read only by ActivateMainMenu and ActivateWorldMap, to pick a snapshot fade time. Both read
    /// it before overwriting it, so they compare against the mode that was active before the
    /// current one.
    /// </summary>
    public ActiveMode prevActiveMode;

    public AudioMixer theAudioMixer;

	/// <summary>
	/// Runnable from the component's context menu in the Inspector. It hides the main menu and
	/// builds the options menu, but leaves activeMode unchanged.
	/// </summary>
	[ContextMenu("Show settings")]
	public void ShowSettings()
	{
        MainMenuScript.instance.gameObject.SetActive(false);
        GameOptionsHandler.instance.BuildGeneralOptionsMenu();
    }
    /// <summary>
    /// Only shows the demo screen; the mode and the other screens stay as they are.
    /// </summary>
    public void ShowDemoScreen()
	{
        DemoScreenScript.instance.gameObject.SetActive(true);
    }

    public void ActivateMainMenu()
    {
		OnModeChange();

        // At startup Start copies MainMenu into prevActiveMode, so this branch gives an instant 0
        // s fade; later returns fade over 1 s unless the check still finds MainMenu.
        if (prevActiveMode==ActiveMode.MainMenu)
        {
            theAudioMixer.FindSnapshot("MenuLow").TransitionTo(0f);
        }
        else
        {
            theAudioMixer.FindSnapshot("MenuLow").TransitionTo(1f);
        }

        prevActiveMode = activeMode;
        activeMode = ActiveMode.MainMenu;

        // ActivateMainMenu null-checks LvlBuilderScript and LvlEditorScript; every other switch
        // dereferences them directly and needs them to exist.
        if (LvlBuilderScript.instance!=null)
        {
            LvlBuilderScript.instance.firstLvlBuiltAtTime = 0f;
        }

        // mainMenuHolder stays on for MainMenu, CustomCampaign, CampaignEdit, Credits and
        // UGCRating, and is turned off for WorldMap, the editor and both game modes.
        MainMenuScript.mainMenuHolder.SetActive(true);
        MainMenuScript.instance.gameObject.SetActive(true);
        CustomCampaignMenuScript.instance.gameObject.SetActive(false);
        EditCampaignMenuScript.instance.gameObject.SetActive(false);
        WorldMapScript.instance.gameObject.SetActive(false);
        if (LvlEditorScript.instance != null)
        {
            LvlEditorScript.instance.lvlEditorAssets.SetActive(false);
            LvlEditorScript.instance.gameAssets.SetActive(false);
        }
        CreditsScript.instance.gameObject.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(false);
        if (LvlBuilderScript.instance != null)
        {
            LvlBuilderScript.instance.ClearLevel();
        }
    }
    public void ActivateCustomCampaignMenu(bool showBonusCampaigns = false)
    {
		OnModeChange();
        theAudioMixer.FindSnapshot("MenuLow").TransitionTo(0.4f);
        prevActiveMode = activeMode;
        activeMode = ActiveMode.CustomCampaign;

        LvlBuilderScript.instance.firstLvlBuiltAtTime = 0f;

        if (showBonusCampaigns)
        {
            //switch label to Bonus instead
            CustomCampaignMenuScript.instance.headerText.text = I2.Loc.LocalizationManager.GetTranslation("mBonusCamp");
        }
        else
        {
            CustomCampaignMenuScript.instance.headerText.text = I2.Loc.LocalizationManager.GetTranslation("mCustomCamp");
        }
        // CustomCampaignMenuScript's view is switched only when the requested list differs from
        // CampaignHandler.showBonusLevels. For example, asking for bonus campaigns while that flag
        // is false calls ShowBonusCampaigns. In every case BuildList then rebuilds the list.
        if (showBonusCampaigns&& !CampaignHandler.showBonusLevels)
        {
            CustomCampaignMenuScript.instance.ShowBonusCampaigns();
        }
        else if (!showBonusCampaigns && CampaignHandler.showBonusLevels)
        {
            CustomCampaignMenuScript.instance.ShowMyCampaigns();
        }
        CustomCampaignMenuScript.instance.BuildList();


        MainMenuScript.mainMenuHolder.SetActive(true);
        MainMenuScript.instance.gameObject.SetActive(false);
        CustomCampaignMenuScript.instance.gameObject.SetActive(true);
        EditCampaignMenuScript.instance.gameObject.SetActive(false);
        WorldMapScript.instance.gameObject.SetActive(false);
        LvlEditorScript.instance.lvlEditorAssets.SetActive(false);
        LvlEditorScript.instance.gameAssets.SetActive(false);
        CreditsScript.instance.gameObject.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(false);
    }
    public void ActivateCampaignEditMenu()
    {
		OnModeChange();
        theAudioMixer.FindSnapshot("MenuLow").TransitionTo(0.4f);
        prevActiveMode = activeMode;
        activeMode = ActiveMode.CampaignEdit;

        LvlBuilderScript.instance.firstLvlBuiltAtTime = 0f;

        MainMenuScript.mainMenuHolder.SetActive(true);
        MainMenuScript.instance.gameObject.SetActive(false);
        CustomCampaignMenuScript.instance.gameObject.SetActive(false);
        EditCampaignMenuScript.instance.gameObject.SetActive(true);
        WorldMapScript.instance.gameObject.SetActive(false);
        LvlEditorScript.instance.lvlEditorAssets.SetActive(false);
        LvlEditorScript.instance.gameAssets.SetActive(false);
        CreditsScript.instance.gameObject.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(false);

        // Refreshed after the menu object is activated, unlike BuildList in the custom-campaign
        // switch, which runs before activation.
        EditCampaignMenuScript.instance.RefreshMenu();
    }


    public void ActivateWorldMap()
    {
        OnModeChange();

		// A 2 s fade when the check finds MainMenu, and 0.4 s otherwise.
		if (prevActiveMode==ActiveMode.MainMenu)
		{
			theAudioMixer.FindSnapshot("Menu").TransitionTo(2f);
		}
		else
		{
			theAudioMixer.FindSnapshot("Menu").TransitionTo(0.4f);
		}

		prevActiveMode = activeMode;
        activeMode = ActiveMode.WorldMap;

        MainMenuScript.mainMenuHolder.SetActive(false);
        MainMenuScript.instance.gameObject.SetActive(false);
        CustomCampaignMenuScript.instance.gameObject.SetActive(false);
        EditCampaignMenuScript.instance.gameObject.SetActive(false);
        WorldMapScript.instance.gameObject.SetActive(true);
        LvlEditorScript.instance.lvlEditorAssets.SetActive(false);
        LvlEditorScript.instance.gameAssets.SetActive(false);
        CreditsScript.instance.gameObject.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(false);

        //make sure you have the right gun when reselecting level on map
        PlayerScript.instance.SetPrimaryWeapon(PlayerScript.PrimaryWeapon.Pistol, false);

		// The level is cleared before GenerateMap builds the map.
		LvlBuilderScript.instance.ClearLevel();

        WorldMapScript.instance.GenerateMap();
    }

    public void ActivateLevelEditor(string levelToLoad = "")
    {
		OnModeChange();
		theAudioMixer.FindSnapshot("Editor").TransitionTo(3f);
        prevActiveMode = activeMode;
        activeMode = ActiveMode.EditMode;

        // The Editor achievement is unlocked only when the platform allows achievements.
        if (PlatformManager.instance.AllowAchievements())
        {
            PlatformManager.instance.UnlockAchievement((int)PlatformManager.AchievementsList.Editor);
        }
        // Tells the pause menu where to return: EditMode from the editor, WorldMap from a normal
        // game and CampaignEdit from a play-test.
        if (PauseMenuScript.instance!=null)
        {
            PauseMenuScript.instance.activateModeOnExit = ActiveMode.EditMode;
        }

        MainMenuScript.mainMenuHolder.SetActive(false);
        MainMenuScript.instance.gameObject.SetActive(false);
        CustomCampaignMenuScript.instance.gameObject.SetActive(false);
        EditCampaignMenuScript.instance.gameObject.SetActive(false);
        WorldMapScript.instance.gameObject.SetActive(false);
        CreditsScript.instance.gameObject.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(false);

        LvlEditorScript.instance.lvlEditorAssets.SetActive(true);
        LvlEditorScript.instance.gameAssets.SetActive(false);

        // An empty name falls back to the saved "lastLoadedLevel" value, which is itself "" when
        // nothing is stored.
        if (levelToLoad == "")
        {
            levelToLoad = SaveHandler.GetString("lastLoadedLevel", "");
        }

        LvlEditorScript.instance.InitializeLevelEditor(levelToLoad);
    }

    /// <summary>
    /// Unlike the other switches, this one sets no audio snapshot and doesn't touch lvlEditorAssets
    /// or gameAssets.
    /// </summary>
    public void ActivateGame(string levelToLoad = "")
    {
		OnModeChange();
		prevActiveMode = activeMode;
        activeMode = ActiveMode.Game;

        if (PauseMenuScript.instance != null)
        {
            PauseMenuScript.instance.activateModeOnExit = ActiveMode.WorldMap;
        }

        MainMenuScript.mainMenuHolder.SetActive(false);
        MainMenuScript.instance.gameObject.SetActive(false);
        CustomCampaignMenuScript.instance.gameObject.SetActive(false);
        EditCampaignMenuScript.instance.gameObject.SetActive(false);
        WorldMapScript.instance.gameObject.SetActive(false);
        CreditsScript.instance.gameObject.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(false);
        // An empty name keeps whatever LvlBuilderScript.lvlName already holds.
        if (levelToLoad !="")
        {
            LvlBuilderScript.lvlName = levelToLoad;
        }

        // editMode is cleared before LoadLevel and enterPlayMode, and the level name is set before
        // both.
        LvlEditorScript.editMode = false;
        LvlBuilderScript.instance.LoadLevel();
        LvlEditorScript.instance.enterPlayMode(false);
    }
    public void ActivateGameInEditMode(string levelToLoad = "")
    {
		OnModeChange();
		theAudioMixer.FindSnapshot("Default").TransitionTo(0.4f);
        prevActiveMode = activeMode;
        activeMode = ActiveMode.EditMode;

        if (PauseMenuScript.instance != null)
        {
            PauseMenuScript.instance.activateModeOnExit = ActiveMode.CampaignEdit;
        }

        MainMenuScript.mainMenuHolder.SetActive(false);
        MainMenuScript.instance.gameObject.SetActive(false);
        CustomCampaignMenuScript.instance.gameObject.SetActive(false);
        EditCampaignMenuScript.instance.gameObject.SetActive(false);
        WorldMapScript.instance.gameObject.SetActive(false);
        CreditsScript.instance.gameObject.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(false);
        if (levelToLoad != "")
        {
            LvlBuilderScript.lvlName = levelToLoad;
        }
        // Stored even when empty, so a call with no name records "".
        LvlEditorScript.instance.nameOfLevelLoadedInEditMode = levelToLoad;

        LvlEditorScript.editMode = false;
        LvlBuilderScript.instance.LoadLevel();
        LvlEditorScript.instance.enterPlayMode(false);
    }

    /// <summary>
    /// The flag is passed straight to TriggerCredits, and the level is cleared after the credits
    /// start.
    /// </summary>
    public void ActivateCredits(bool goToWorldScreenOnFinish)
    {
		OnModeChange();
		theAudioMixer.FindSnapshot("Default").TransitionTo(1f);
        prevActiveMode = activeMode;
        activeMode = ActiveMode.Credits;

        LvlBuilderScript.instance.firstLvlBuiltAtTime = 0f;

        MainMenuScript.mainMenuHolder.SetActive(true);
        MainMenuScript.instance.gameObject.SetActive(false);
        CustomCampaignMenuScript.instance.gameObject.SetActive(false);
        EditCampaignMenuScript.instance.gameObject.SetActive(false);
        WorldMapScript.instance.gameObject.SetActive(false);
        LvlEditorScript.instance.lvlEditorAssets.SetActive(false);
        LvlEditorScript.instance.gameAssets.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(false);


        CreditsScript.instance.TriggerCredits(goToWorldScreenOnFinish);
        LvlBuilderScript.instance.ClearLevel();
    }

    public void ActivateUGCRatingScreen()
    {
        OnModeChange();
        theAudioMixer.FindSnapshot("Default").TransitionTo(1f);
        prevActiveMode = activeMode;
        activeMode = ActiveMode.UGCRating;

        LvlBuilderScript.instance.firstLvlBuiltAtTime = 0f;

        MainMenuScript.mainMenuHolder.SetActive(true);
        MainMenuScript.instance.gameObject.SetActive(false);
        CustomCampaignMenuScript.instance.gameObject.SetActive(false);
        EditCampaignMenuScript.instance.gameObject.SetActive(false);
        WorldMapScript.instance.gameObject.SetActive(false);
        LvlEditorScript.instance.lvlEditorAssets.SetActive(false);
        LvlEditorScript.instance.gameAssets.SetActive(false);
        CreditsScript.instance.gameObject.SetActive(false);
        UGCRatingScreenScript.instance.gameObject.SetActive(true);


        LvlBuilderScript.instance.ClearLevel();
    }

    void OnModeChange()
    {
        // The achievement list is cleared only when it exists.
        if (RootScript.rootInstance.triggerAchivementsOnLevelComplete != null)
        {
            RootScript.rootInstance.triggerAchivementsOnLevelComplete.Clear();
        }
        ControllerRumbleScript.ResetRumble();
	}


    void Awake()
    {
        // Assigned in Awake so it is set before any Start runs, including this script's own.
        instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        // Copying the starting mode here means the Activate call below sees that mode as the
        // previous one.
        prevActiveMode = activeMode;
        if (activeMode == ActiveMode.MainMenu)
        {
            ActivateMainMenu();
        }
        else if (activeMode == ActiveMode.EditMode)
        {
            //just to be safe
            ActivateLevelEditor("");

        }
        else if (activeMode == ActiveMode.Game)
        {
            //just to be safe
            ActivateGame("");
        }
        else if (activeMode == ActiveMode.WorldMap)
        {
            //just to be safe
            ActivateWorldMap();
        }
        else if (activeMode == ActiveMode.CustomCampaign)
        {
            //just to be safe
            ActivateCustomCampaignMenu();
        }
        else if (activeMode == ActiveMode.CampaignEdit)
        {
            // For CampaignEdit at startup, the campaign list is refreshed and its first entry
            // becomes active, so the list must not be empty.
            CampaignHandler.RefreshCampaignList();
            CampaignHandler.activeCampaign = CampaignHandler.campaignList[0];
            //just to be safe
            ActivateCampaignEditMenu();
        }
    }

  
   
}
