/*
 * Builds and runs the in-game options screen, and pushes stored option values into the audio,
 * video, language, gameplay, accessibility and control settings. Awake fills the static caches of
 * refresh rates, resolutions and languages, writes defaults on first run, then applies every
 * setting once with the boot flag set so the screen resolution is left alone. Each Build method
 * resets the frame through NewOptionMenuSetup, stacks option or button prefabs downward by
 * yOffset, and registers its matching Apply method on the shared static applyEvent.
 * TriggerApplyButton commits the values of options flagged for the apply button and fires that
 * event, while BackButton returns to the general menu or saves and closes. Update keeps the
 * cursor, the UI selection and Cancel handling in step with the input mode and any open prompt.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class GameOptionsHandler : MonoBehaviour
{
	/// <summary>
	/// Set to true only around the ApplyAllSettings calls in Awake and ConfirmClearAllSavedData;
	/// while it is true, ApplyVideoSettings skips Screen.SetResolution.
	/// </summary>
	bool applyingSettingsOnBoot;
    /// <summary>
    /// Widgets of the menu currently shown, in the order they were added; ClearOptions destroys and
    /// empties both lists whenever a new menu is built.
    /// </summary>
    List<GameOption> gameOptions = new List<GameOption>();
    List<OptionButton> optionButtons = new List<OptionButton>();

    /// <summary>
    /// Static and cleared by NewOptionMenuSetup, so it holds only the Apply method(s) registered by
    /// the submenu built last; TriggerApplyButton invokes it.
    /// </summary>
    internal static UnityEvent applyEvent = new UnityEvent();

    public static GameOptionsHandler instance;

    /// <summary>
    /// Index 0 is the localized unlocked label and the rest are numeric strings; the
    /// VideoTargetFrameRate option stores an index into this list, and ApplyVideoSettings parses
    /// the entry.
    /// </summary>
    public static List<string> supportedRefreshRates;

    /// <summary>
    /// One entry per distinct width and height; the VideoResolution option stores an index into
    /// this list.
    /// </summary>
    public static List<Resolution> supportedResolutions;

    /// <summary>
    /// Index in supportedResolutions that matches the current screen size, passed as the
    /// preselected value of the resolution option.
    /// </summary>
    public static int curResolutionOptionNr;

    /// <summary>
    /// Parallel to supportedLanguagesTranslated: the same index gives a language name and its
    /// display name, and the Language option stores that index.
    /// </summary>
    public static List<string> supportedLanguages;

    public static List<string> supportedLanguagesTranslated;

    public AudioMixer theAudioMixer;

    public GameObject optionSingle, optionMulti, optionButton, optionSlider, uiSelectFallback;

    private RectTransform theFrame;
    private TextMeshProUGUI header;
    private GameObject applyButton, controlsSetup;

    bool isGeneralOptionsMenu;

    /// <summary>
    /// Running vertical position of the next widget; it starts at 0 for each menu and drops by 60
    /// or 90 per widget.
    /// </summary>
    private float yOffset;

    CanvasGroup theCanvasGroup;

    /// <summary>
    /// When true, Update stops forcing the selection back to uiSelectFallback; only the controls
    /// menu sets it.
    /// </summary>
    bool disableButtonHighlightFallback;

	/// <summary>
	/// Writes first-run defaults for every option; triggeredFromClearingData is true only when
	/// called from ConfirmClearAllSavedData.
	/// </summary>
	void SetDefaultSaveOptions(bool triggeredFromClearingData)
    {
        List<string> theList = LocalizationManager.GetAllLanguages(true);

        // Index 0 is the fallback if neither loop below finds a language.
        GameOption.SetOptionValue("Language", 0);

        // On a first boot that is not a data wipe, keeps whatever language the localization
        // manager already uses and records its index; every other call picks a language from the
        // system language instead.
        if (!triggeredFromClearingData && SaveHandler.GetInt("HaveDeterminedStartupLanguage", 0) != 1)
        {
            // Set current Language
            for (int i = 0; i < theList.Count; i++)
            {
                if (LocalizationManager.CurrentLanguage == theList[i])
                {
                    GameOption.SetOptionValue("Language", i);
                    break;
                }
            }
            SaveHandler.SetInt("HaveDeterminedStartupLanguage", 1);
        }
        else
        {
            // Try to find best language (applies on game start and on chosing delete all data)
            for (int i = 0; i < theList.Count; i++)
            {
                // Substring match on the system language enum name: for SystemLanguage.English,
                // the first entry containing "English" wins; with no match, Language stays 0 and
                // CurrentLanguage is left unchanged.
                if (theList[i].Contains(Application.systemLanguage.ToString()))
                {
                    GameOption.SetOptionValue("Language", i);
                    LocalizationManager.CurrentLanguage = theList[i];
                    break;
                }
            }
        }

        // This is the key Awake checks with HasKey to decide whether defaults are needed.
        SaveHandler.SetInt("HaveSetDefaultValues", 1);

        GameOption.SetOptionValue("SFXVolume", 100);
        GameOption.SetOptionValue("MusicVolume", 100);
        GameOption.SetOptionValue("GameBloodAndGore", 1);
        GameOption.SetOptionValue("GameScreenshake", 100);
        GameOption.SetOptionValue("GameRumble", 1);
        GameOption.SetOptionValue("GameShowTimer", 0);
        GameOption.SetOptionValue("VideoVSync", 1);
        // 0 is the index of the unlocked entry in supportedRefreshRates.
        GameOption.SetOptionValue("VideoTargetFrameRate", 0);
        GameOption.SetOptionValue("AccessibilityRepeatFire", 0);
        GameOption.SetOptionValue("AccessibilityAimLock", 0);
        GameOption.SetOptionValue("AccessibilityJumpGuide", 0);
        GameOption.SetOptionValue("AccessibilityAutoPickup", 0);
        // 100 maps to a targetTimescale of exactly 1 in ApplyAccessibilitySettings.
        GameOption.SetOptionValue("AccessibilityTimescale", 100);
        GameOption.SetOptionValue("ConfineCursor", 1);
        GameOption.SetOptionValue("MouseSensitivity", 25);
        SaveHandler.Save();

        // Every rebind UI is reset to its default binding, then the saved bindings are reloaded.
        foreach (RebindActionUI a in RebindActionUI.allRebindActions)
        {
            a.ResetToDefault();
        }
        RebindSaveLoad.instance.LoadBindings();
    }

    /// <summary>
    /// Video can be skipped via the parameter; language is applied with true so that it does not
    /// touch menu widgets, which may not exist yet at boot.
    /// </summary>
    public void ApplyAllSettings(bool applyVideoSettings = true)
    {
        if(applyVideoSettings)
        {
            ApplyVideoSettings();
        }
        ApplyGameSettings();
        ApplyAudioSettings();
        ApplyLanguageSettings(true);
        ApplyAccessibilitySettings();
        ApplyControlsSettings();
    }

    /// <summary>
    /// Removes duplicate sizes that differ only in refresh rate, keeping the first of each. For
    /// example, 1920x1080@60, 1920x1080@144 and 2560x1440@60 give two entries.
    /// </summary>
    void FigureOutResolutions()
    {
        bool foundCurrentResAsSupportedRes = false;
        supportedResolutions = new List<Resolution>();
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            bool foundRes = false;
            foreach (Resolution r in supportedResolutions)
            {
                if (Screen.resolutions[i].width == r.width && Screen.resolutions[i].height == r.height)
                {
                    foundRes = true;
                    break;
                }
            }
            if (!foundRes)
            {
                supportedResolutions.Add(Screen.resolutions[i]);
                // curResolutionOptionNr is only updated on a match, so it keeps its previous value
                // until the fallback below sets it.
                if (!foundCurrentResAsSupportedRes && Screen.resolutions[i].width == Screen.width && Screen.resolutions[i].height == Screen.height)
                {
                    foundCurrentResAsSupportedRes = true;
                    curResolutionOptionNr = supportedResolutions.Count - 1;
                }
            }
        }

        // A window size that is not among the listed modes, such as 1000x700 in windowed mode, is
        // appended as a custom last entry, so curResolutionOptionNr always points at a valid
        // index.
        if (!foundCurrentResAsSupportedRes)
        {
            Resolution res = new Resolution();
            res.height = Screen.height;
            res.width = Screen.width;
            supportedResolutions.Add(res);
            curResolutionOptionNr = supportedResolutions.Count - 1;
        }
    }

    /// <summary>
    /// Switches input to the UI action map and makes a visible pause menu non-interactive while
    /// options are open; BackButton makes it interactive again.
    /// </summary>
    void OnEnable()
    {
        RootScript.rootInstance.playerInput.SwitchCurrentActionMap("UI");
        if (PauseMenuScript.instance.gameObject.activeInHierarchy)
        {
            PauseMenuScript.instance.theCanvasGroup.interactable = false;
        }
    }

    /// <summary>
    /// Rebuilt after a language change so that index 0 holds the unlocked label in the new
    /// language; the numeric entries keep the same positions.
    /// </summary>
    void SetUpSupportedRefreshRates()
    {
        supportedRefreshRates = new List<string>();
        supportedRefreshRates.Add(LocalizationManager.GetTranslation("mFPSUnlocked"));
        supportedRefreshRates.Add("30");
        supportedRefreshRates.Add("60");
        supportedRefreshRates.Add("75");
        supportedRefreshRates.Add("120");
        supportedRefreshRates.Add("144");
        supportedRefreshRates.Add("240");
    }

    /// <summary>
    /// The static caches are only built while they are null, so later instances reuse them; the
    /// resolution and refresh rate lists are rebuilt each time the video menu opens.
    /// </summary>
    void Awake()
    {
        instance = this;

        if (supportedRefreshRates == null)
        {
            SetUpSupportedRefreshRates();
        }

        if (supportedResolutions == null)
        {
            FigureOutResolutions();
        }

        if (supportedLanguages == null)
        {
            supportedLanguages = LocalizationManager.GetAllLanguages(true);

            supportedLanguagesTranslated = new List<string>();
            for (int i = 0; i < supportedLanguages.Count; i++)
            {
                // The last argument is I2's override language, so each name comes from the
                // LangName term in that language itself rather than in the current language.
                supportedLanguagesTranslated.Add(LocalizationManager.GetTranslation("LangName", true, 0, true, false, null, supportedLanguages[i]));
            }
        }

        // The child objects must carry exactly these names, or the lookups below return null.
        theFrame = transform.Find("Frame").GetComponent<RectTransform>();
        
        header = theFrame.Find("Header").GetComponent<TextMeshProUGUI>();
        applyButton = theFrame.Find("ApplyButton").gameObject;
        controlsSetup = theFrame.Find("ControlsSetup").gameObject;

        theCanvasGroup = GetComponent<CanvasGroup>();

        // Defaults are written before the update check and before the settings are applied, so
        // every key read below exists.
        if (!SaveHandler.HasKey("HaveSetDefaultValues"))
        {
            SetDefaultSaveOptions(false);
        }

        NewlyAddedOptionsFromGameUpdateCheck();

        // The flag keeps boot from calling Screen.SetResolution and is cleared right after.
        applyingSettingsOnBoot = true;
        ApplyAllSettings(true);
        applyingSettingsOnBoot = false;
    }

    /// <summary>
    /// Writes defaults only for keys missing from older saves and leaves existing values untouched.
    /// </summary>
    public void NewlyAddedOptionsFromGameUpdateCheck()
    {
        if(!GameOption.HasKey("ConfineCursor"))
        {
            GameOption.SetOptionValue("ConfineCursor", 1);
        }

        if (!GameOption.HasKey("MouseSensitivity"))
        {
            GameOption.SetOptionValue("MouseSensitivity", 25);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Audio is applied again here after Awake already did, and then the handler hides itself
        // until a Build method activates it.
        ApplyAudioSettings();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shared reset for every menu: clearing applyEvent means that only the listener the new Build
    /// method adds will run when Apply is pressed, and the selection is set to the fallback before
    /// the object is shown.
    /// </summary>
    void NewOptionMenuSetup(string title, bool showApplyButton, bool showControlsSetup = false)
    {
        ClearOptions();
        header.text = title;
        yOffset = 0;
        applyButton.SetActive(showApplyButton);
        controlsSetup.SetActive(showControlsSetup);
        applyEvent.RemoveAllListeners();
        isGeneralOptionsMenu = false;
        disableButtonHighlightFallback = false;

        EventSystem.current.SetSelectedGameObject(uiSelectFallback);
        gameObject.SetActive(true);
    }

    public void BuildGeneralOptionsMenu()
    {
        NewOptionMenuSetup(LocalizationManager.GetTranslation("mOptions"), false);
        isGeneralOptionsMenu = true;

        // The controls submenu is offered only when no gamepad is in use.
        if (!RootScript.gamepad)
        {
            AddButton(LocalizationManager.GetTranslation("mControlsSettings"), BuildControlsSettings);
        }
        AddButton(LocalizationManager.GetTranslation("mVideoSettings"), BuildVideoSettings);
        AddButton(LocalizationManager.GetTranslation("mAudioSettings"), BuildAudioSettings);
        AddButton(LocalizationManager.GetTranslation("mGameSettings"), BuildGameSettings);
        AddButton(LocalizationManager.GetTranslation("mLanguage"), BuildLanguageSettings);
        AddButton(LocalizationManager.GetTranslation("mAccessibility"), BuildAccessibilitySettings);
    }

    public void BuildAccessibilitySettings()
    {
        NewOptionMenuSetup(LocalizationManager.GetTranslation("mAccessibility"), false);

        AddOption(LocalizationManager.GetTranslation("mAccRepeatFire"), "AccessibilityRepeatFire");
        AddOption(LocalizePlatformSpecificScript.Localize("mAccAimLock"), "AccessibilityAimLock");
        AddOption(LocalizationManager.GetTranslation("mAccJumpGuide"), "AccessibilityJumpGuide");
        AddOption(LocalizationManager.GetTranslation("mAccAutoPickup"), "AccessibilityAutoPickup");
        AddOption(LocalizationManager.GetTranslation("mAccTimescale"), "AccessibilityTimescale", false, null, -1, true);

        applyEvent.AddListener(ApplyAccessibilitySettings);
    }

    /// <summary>
    /// The timescale maps linearly from 0 to 100 onto 0.1 to 1.0: 0 gives 0.1, 50 gives 0.55 and
    /// 100 gives 1.0.
    /// </summary>
    public void ApplyAccessibilitySettings()
    {
        PlayerScript.accessibilityRepeatFire = GameOption.GetOptionValue("AccessibilityRepeatFire") > 0;
        PlayerScript.accessibilityAimLock = GameOption.GetOptionValue("AccessibilityAimLock") > 0;
        PlayerScript.accessibilityJumpGuide = GameOption.GetOptionValue("AccessibilityJumpGuide") > 0;
        PlayerScript.accessibilityAutoPickup = GameOption.GetOptionValue("AccessibilityAutoPickup") > 0;
        RootScript.targetTimescale = 0.1f + GameOption.GetOptionValue("AccessibilityTimescale") / 100f * 0.9f;

        // this only makes sense to enable in a speedrun context, so let's not show it if casual players
        // are just playing with these accessibility modifiers
        InGameTimerScript.accessibilityOptionsOn = 
            PlayerScript.accessibilityRepeatFire ||
            PlayerScript.accessibilityAimLock ||
            PlayerScript.accessibilityJumpGuide ||
            PlayerScript.accessibilityAutoPickup || 
            RootScript.targetTimescale < 1;
    }

    public void BuildLanguageSettings()
    {
        NewOptionMenuSetup(LocalizationManager.GetTranslation("mLanguage"), false);
        // The list shows translated names, but the stored value is the shared index that
        // ApplyLanguageSettings uses to look up supportedLanguages.
        AddOption(LocalizationManager.GetTranslation("mLanguage"), "Language", false, supportedLanguagesTranslated);
        applyEvent.AddListener(ApplyLanguageSettings);
    }

    /// <summary>
    /// Parameterless overload so the method can be a UnityEvent listener; it passes false so that
    /// the menu texts are refreshed.
    /// </summary>
    void ApplyLanguageSettings()
    {
        ApplyLanguageSettings(false);
    }

    private void ApplyLanguageSettings(bool isApplyingAllSettings = false)
    {
        // The stored index must lie within supportedLanguages.
        LocalizationManager.CurrentLanguage = supportedLanguages[GameOption.GetOptionValue("Language")];

        if (!isApplyingAllSettings)
        {
            header.text = LocalizationManager.GetTranslation("mLanguage");
            // Assumes that the first widget is the language option, which holds only for the menu
            // built by BuildLanguageSettings; that is why ApplyAllSettings passes true to skip
            // this block.
            gameOptions[0].transform.Find("Header").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("mLanguage");
            SetUpSupportedRefreshRates(); // have the frames per second option show the proper Unlimited text
        }
    }

    public void BuildAudioSettings()
    {
        NewOptionMenuSetup(LocalizationManager.GetTranslation("mAudioSettings"), false);

        AddOption(LocalizationManager.GetTranslation("mSFXVol"), "SFXVolume", false, null, -1, true);
        AddOption(LocalizationManager.GetTranslation("mMusicVol"), "MusicVolume", false, null, -1, true);

        applyEvent.AddListener(ApplyAudioSettings);
    }

    /// <summary>
    /// A value of 0 or less mutes at -80 dB. Music maps 1 to 100 linearly onto -40 to 0 dB, while
    /// SFX maps onto -40 to -4 dB; at 50, music gets -20 dB and SFX gets -22 dB.
    /// </summary>
    private void ApplyAudioSettings()
    {
        float musicValue = GameOption.GetOptionValue("MusicVolume");
        if (musicValue <= 0)
        {
            theAudioMixer.SetFloat("MusicVolume", -80);
        }
        else
        {
            theAudioMixer.SetFloat("MusicVolume", -40 + ((musicValue / 100) * 40));
        }

        float sfxValue = GameOption.GetOptionValue("SFXVolume");
        if (sfxValue <= 0)
        {
            theAudioMixer.SetFloat("SFXVolume", -80);
        }
        else
        {
            theAudioMixer.SetFloat("SFXVolume", -40 + ((sfxValue / 100) * 36));
        }
    }

    public void BuildGameSettings()
    {
        NewOptionMenuSetup(LocalizationManager.GetTranslation("mGameSettings"), false);

        AddOption(LocalizationManager.GetTranslation("mBlood"), "GameBloodAndGore");
        AddOption(LocalizationManager.GetTranslation("mScreenshake"), "GameScreenshake", false, null, -1, true);
        AddOption(LocalizePlatformSpecificScript.Localize("mRumble"), "GameRumble");
        AddOption(LocalizationManager.GetTranslation("mShowTimer"), "GameShowTimer");

        // Clearing saved data is offered only from the main menu.
        if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.MainMenu)
        {
            AddButton(LocalizationManager.GetTranslation("mClearSave"), ClearAllSavedData);
        }

        applyEvent.AddListener(ApplyGameSettings);
    }

    void ClearAllSavedData()
    {
        MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mWarning"), LocalizationManager.GetTranslation("mClearMsg"));
        // The wipe runs only if the prompt's OK action fires.
        MenuPromptsScript.instance.OkAction.AddListener(ConfirmClearAllSavedData);
    }

    /// <summary>
    /// Wipes the save, writes defaults with the clearing flag so the language follows the system
    /// language, reapplies everything without changing the resolution, and rebuilds this menu so it
    /// shows the reset values.
    /// </summary>
    void ConfirmClearAllSavedData()
    {
        SaveHandler.DeleteAll();
        SetDefaultSaveOptions(true);
        applyingSettingsOnBoot = true;
        ApplyAllSettings();
        applyingSettingsOnBoot = false;
        BuildGameSettings();
    }

    public void ApplyGameSettings()
    {
        // 100 gives a multiplier of 1.0 and 0 disables screenshake.
        CameraScript.screenshakeMultiplier = GameOption.GetOptionValue("GameScreenshake") / 100f;
        RootScript.bloodAndGore = GameOption.GetOptionValue("GameBloodAndGore") > 0;
        InGameTimerScript.instance.gameObject.SetActive(GameOption.GetOptionValue("GameShowTimer") > 0);
        ControllerRumbleScript.enableRumble = GameOption.GetOptionValue("GameRumble") > 0;
    }

    public void BuildControlsSettings()
    {
        NewOptionMenuSetup(LocalizationManager.GetTranslation("mControlsSettings"), false, true);
        // Keeps Update from pulling the selection back to the fallback while the controls setup
        // elements are in use.
        disableButtonHighlightFallback = true;

        GameOption confineCursorOption = AddOption(LocalizationManager.GetTranslation("mConfineCursor"), "ConfineCursor");

        // The sensitivity slider is given the confine cursor option and the value 0 as its
        // dependency check.
        AddOption(LocalizationManager.GetTranslation("mMouseSensitivity"), "MouseSensitivity", false, null, -1, true, confineCursorOption, 0);

        applyEvent.AddListener(ApplyControlsSettings);
    }

    public void ApplyControlsSettings()
    {
        RootScript.confineAimCursor = GameOption.GetOptionValue("ConfineCursor") > 0;
        // 25 gives a sensitivity of 1.0 and 100 gives 4.0.
        RootScript.mouseSensitivity = GameOption.GetOptionValue("MouseSensitivity") / 100f * 4f;
    }

    public void BuildVideoSettings()
    {
        NewOptionMenuSetup(LocalizationManager.GetTranslation("mVideoSettings"), true);

        // Both lists are rebuilt so that a window resized since boot is listed and preselected.
        FigureOutResolutions();
        SetUpSupportedRefreshRates();


        List<string> screenResOptions = new List<string>();
        foreach(Resolution resolution in supportedResolutions)
        {
            screenResOptions.Add(resolution.width + " x " + resolution.height);
        }

        AddOption(LocalizationManager.GetTranslation("mResolution"), "VideoResolution", true, screenResOptions, curResolutionOptionNr);
        
        // Seeded from the real screen state each time the menu opens, so the toggle reflects the
        // current mode rather than a stale saved value.
        GameOption.SetOptionValue("VideoFullscreen", Screen.fullScreen ? 1 : 0);
        AddOption(LocalizationManager.GetTranslation("mFullscreen"), "VideoFullscreen", true);

        GameOption vSyncOption = AddOption(LocalizationManager.GetTranslation("mVSync"), "VideoVSync", true);
        // Every video option is flagged for the apply button, so its value is stored only when
        // Apply is pressed; the FPS option also receives the vSync option and the value 1 as its
        // dependency check.
        AddOption(LocalizationManager.GetTranslation("mTargetFPS"), "VideoTargetFrameRate", true, supportedRefreshRates, -1, false, vSyncOption, 1);

        applyEvent.AddListener(ApplyVideoSettings);
    }

    /// <summary>
    /// An index of 2 gives "60", which parses to 60 fps; index 0 is the unlocked label, which does
    /// not parse, so the target becomes -1.
    /// </summary>
    public void ApplyVideoSettings()
    {
        int parsedRefreshRate;
        if (int.TryParse(supportedRefreshRates[GameOption.GetOptionValue("VideoTargetFrameRate")], out parsedRefreshRate))
        {
            Application.targetFrameRate = parsedRefreshRate;
        }
        else
        {
            Application.targetFrameRate = -1;
        }

        // The resolution is only changed from the menu, never during boot or after a wipe, because
        // those paths set applyingSettingsOnBoot.
        if (!applyingSettingsOnBoot)
        {
            Resolution selectedRes = supportedResolutions[GameOption.GetOptionValue("VideoResolution")];
            bool fullscreen = GameOption.GetOptionValue("VideoFullscreen") > 0;
            Screen.SetResolution(selectedRes.width, selectedRes.height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        // The stored toggle value of 0 or 1 is used directly as the vSync count.
        QualitySettings.vSyncCount = GameOption.GetOptionValue("VideoVSync");
    }

    /// <summary>
    /// Destroy all option and button game objects and clear their lists
    /// </summary>
    void ClearOptions()
    {
        for (int i = 0; i < gameOptions.Count; i++)
        {
            Destroy(gameOptions[i].gameObject);
        }
        gameOptions.Clear();

        for (int i = 0; i < optionButtons.Count; i++)
        {
            Destroy(optionButtons[i].gameObject);
        }
        optionButtons.Clear();
    }

    /// <summary>
    /// A non-null list makes a multi-choice option, and that takes precedence over slider. Multi
    /// and slider rows take 90 units and single rows take 60, so a single row followed by a slider
    /// sits at -60 and then -150.
    /// </summary>
    GameOption AddOption(string optionName, string saveStringToUse, bool executeWithApplyButton = false, List<string> theOptions = null, int overrideCurOption = -1, bool slider = false, GameOption uninteractiveGameOption = null, int uninteractiveGameOptionValueCheck = -1)
    {
        bool multi = theOptions != null;
        yOffset -= multi || slider ? 90f : 60f;

        GameOption go = Instantiate(multi ? optionMulti : slider ? optionSlider : optionSingle, theFrame, false).GetComponent<GameOption>();

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, yOffset);
        go.DoSetup(optionName, saveStringToUse, executeWithApplyButton, theOptions, overrideCurOption, slider, uninteractiveGameOption, uninteractiveGameOptionValueCheck);

        gameOptions.Add(go);
        return go;
    }

    OptionButton AddButton(string buttonText, System.Action onClick)
    {
        // Buttons take 60 units each, sharing yOffset with the options so that mixed menus stack
        // without overlap.
        yOffset -= 60;

        OptionButton go = Instantiate(optionButton, theFrame, false).GetComponent<OptionButton>();

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, yOffset);
        go.DoSetup(buttonText, onClick);

        optionButtons.Add(go);
        return go;
    }

    /// <summary>
    /// Only options flagged for the apply button are written here, from their current values, and
    /// then the current menu's Apply listener runs.
    /// </summary>
    public void TriggerApplyButton()
    {
        foreach (GameOption go in gameOptions)
		{
			if (go.executeWhenPressingApplyButton)
			{
				GameOption.SetOptionValue(go.saveString, go.curValue);
			}
		}

		SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1f, true, 128);

        applyEvent.Invoke();
    }

    public void BackButton()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f, 0.8f, 1f, true, 128);
        // From a submenu, Back returns to the general menu; from the general menu, it closes the
        // options screen.
        if(!isGeneralOptionsMenu)
        {
            BuildGeneralOptionsMenu();
        }
        else
        {
            // Skips saving if a save happened within the last three seconds.
            if (Time.time - SaveHandler.saveTimeStamp > 3)
            {
                SaveHandler.Save();
            }

            gameObject.SetActive(false);

            if(ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.MainMenu)
            {
                ModeSelectorScript.instance.ActivateMainMenu();
            }

            if (PauseMenuScript.instance.gameObject.activeInHierarchy)
            {
                // Records the closing frame on the pause menu and makes it interactive again.
                PauseMenuScript.instance.disableOrEnableFrameStamp = Time.frameCount;
                PauseMenuScript.instance.theCanvasGroup.interactable = true;
            }
        }
    }

    void Update()
    {
        // The cursor is hidden and locked with a gamepad and shown and freed otherwise; it only
        // changes when the state differs.
        if (RootScript.gamepad)
        {
            if (Cursor.visible)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
        }
        else
        {
            if (!Cursor.visible)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
        }

        // The menu is interactive and responds to Cancel only while no prompt is up and the rebind
        // screen is hidden.
        if (!MenuPromptsScript.IsPromptActive() && !ControlsHelperScript.instance.rebindScreen.activeSelf)
        {
            theCanvasGroup.interactable = true;
            if (!disableButtonHighlightFallback)
            {
                // Reselects the fallback when nothing is selected or the selection is not a direct
                // child of the frame, so a gamepad user never loses focus.
                if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.transform.parent != theFrame)
                {
                    EventSystem.current.SetSelectedGameObject(uiSelectFallback);
                }
            }
            if (RootScript.rootInstance.playerInput.actions["Cancel"].WasPressedThisFrame())
            {
                BackButton();
            }
        }
        else
		{
            theCanvasGroup.interactable = false;
        }
    }
}
