/*
 * Runs the pause menu: opening and closing it, the exit and restart confirmation prompts, and
 * debug level skipping. EnablePauseMenu and DisablePauseMenu toggle the GameObject and set the
 * cursor and audio snapshot. Update runs only while the menu is active, so its per-frame pause,
 * focus and cursor handling last only as long as the menu is open. Exit and restart go through
 * MenuPromptsScript: the menu's CanvasGroup is made non-interactable while a prompt is open, and
 * the cancel handlers make it interactable again. Both toggles record the frame number so that
 * Update ignores close input for the next frame.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseMenuScript : MonoBehaviour
{
    public static PauseMenuScript instance;
    /// <summary>
    /// Chooses where ExitToMainMenuConfirm goes. EditMode, WorldMap and CampaignEdit each have
    /// their own branch; any other value goes to the main menu.
    /// </summary>
    internal ModeSelectorScript.ActiveMode activateModeOnExit = ModeSelectorScript.ActiveMode.EditMode;
    public GameObject intialOption;
    /// <summary>
    /// Frame number of the last enable or disable. Update reads close input only once the current
    /// frame is at least 2 past it.
    /// </summary>
    internal int disableOrEnableFrameStamp;
    internal CanvasGroup theCanvasGroup;

    public void ExitToMainMenu()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f);

        // Registers this menu's handlers on the shared prompt. The prompt then calls them on OK or
        // Cancel.
        MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mExit"), LocalizationManager.GetTranslation("mExitConfirm"));
        MenuPromptsScript.instance.OkAction.AddListener(ExitToMainMenuConfirm);
        MenuPromptsScript.instance.CancelAction.AddListener(ExitToMainMenuCancel);

        // Blocks menu clicks, and also Update's Pause/Cancel close, until the prompt's cancel
        // handler makes the group interactable again.
        theCanvasGroup.interactable = false;
    }

    private void ExitToMainMenuConfirm()
    {
        if (activateModeOnExit == ModeSelectorScript.ActiveMode.EditMode)
        {
            //enter edit mode no playtest
            LvlEditorScript.instance.enterEditMode();
        }
        else if (activateModeOnExit == ModeSelectorScript.ActiveMode.WorldMap)
        {
            //enter worldmap from edit mode
            ModeSelectorScript.instance.ActivateWorldMap();
        }
        else if (activateModeOnExit == ModeSelectorScript.ActiveMode.CampaignEdit)
        {
            //enter campaign edit menu
            ModeSelectorScript.instance.ActivateCampaignEditMenu();
        }
        else
        {
            //go back to main menu
            ModeSelectorScript.instance.ActivateMainMenu();
        }
    }

    private void ExitToMainMenuCancel()
    {
        theCanvasGroup.interactable = true;
    }

    public bool IsPauseMenuEnabled()
    {
        return gameObject.activeSelf;
    }

    public void EnablePauseMenu()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f);

        // A transition time of 0 switches the mixer to the pause snapshot at once.
        SFX.instance.theAudioMixer.FindSnapshot("PauseMenu").TransitionTo(0);

        gameObject.SetActive(true);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        theCanvasGroup.interactable = true;
        // Gives UI navigation a starting selection so gamepad input has something to move from.
        EventSystem.current.SetSelectedGameObject(intialOption);

        disableOrEnableFrameStamp = Time.frameCount;
    }

    /// <summary>
    /// Parameterless overload that always plays the click sound. Calls with no arguments bind here,
    /// because C# prefers it over the overload with a defaulted parameter.
    /// </summary>
    public void DisablePauseMenu()
    {
        DisablePauseMenu(true);
    }

    public void DisablePauseMenu(bool playAudio = true)
    {
        if (playAudio)
        {
            SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.5f, 0.7f);
        }

        // The gameplay snapshot is restored only in Game or EditMode. In other modes the pause
        // snapshot set by EnablePauseMenu is left as it is.
        if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game || ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.EditMode)
        {
            SFX.instance.ReturnToCorrectGameplaySnapshot();
        }

        disableOrEnableFrameStamp = Time.frameCount;

        Cursor.visible = false;
        // While paused the cursor is free. On close it is locked to the window only if aim
        // confinement is on.
        if (RootScript.confineAimCursor)
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }

        gameObject.SetActive(false);
    }

    public void RestartLevel()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f);

        MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mRestart"), LocalizationManager.GetTranslation("mRestartConfirm"));
        MenuPromptsScript.instance.OkAction.AddListener(RestartLevelConfirm);
        MenuPromptsScript.instance.CancelAction.AddListener(RestartLevelCancel);

        theCanvasGroup.interactable = false;
    }

    private void RestartLevelConfirm()
    {
        //restart this level
        LvlBuilderScript.instance.LoadLevel();
        // Closes the menu without the click sound, since the confirm already follows a click.
        DisablePauseMenu(false);
    }

    private void RestartLevelCancel()
    {
        theCanvasGroup.interactable = true;
    }

    public void ShowOptions()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f);

        ModeSelectorScript.instance.ShowSettings();
    }

    public void DebugNextLevel()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f);

        //play the next level on this playlist
        LvlBuilderScript.IncrementLevelInPlaylist();
        // The level name has to be refreshed from the playlist after the index moves, because
        // LoadLevel is called with no argument. The same holds in DebugPreviousLevel.
        LvlBuilderScript.lvlName = LvlBuilderScript.GetLevelNameFromPlaylist();
        LvlBuilderScript.instance.LoadLevel();
    }

    public void DebugPreviousLevel()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, transform.position, 0.8f, 1.2f);

        // play the previous level on this playlist
        LvlBuilderScript.DeincrementLevelInPlaylist();
        LvlBuilderScript.lvlName = LvlBuilderScript.GetLevelNameFromPlaylist();
        LvlBuilderScript.instance.LoadLevel();
    }

    private void Awake()
    {
        instance = this;
        // Fetched in Awake rather than Start, so EnablePauseMenu can use it even if it is called
        // before this object's Start has run.
        theCanvasGroup = GetComponent<CanvasGroup>();
    }

    // Use this for initialization
    private void Start()
    {
        // Outside debug mode, the child objects named NextLevel and PrevLevel are hidden, so the
        // debug level-skip buttons cannot be reached.
        if (!RootScript.rootInstance.debugMode)
        {
            transform.Find("NextLevel").gameObject.SetActive(false);
            transform.Find("PrevLevel").gameObject.SetActive(false);
        }

        // Starts hidden and silent: the menu appears only after an explicit EnablePauseMenu.
        DisablePauseMenu(false);
    }

    private void Update()
    {
        // Called every frame the menu is active, so the game stays paused for as long as the menu
        // is shown.
        RootScript.rootInstance.Pause();

        //prevent loosing focus
        if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
        {
            // Reselects the first option whenever the selection is lost or its object is inactive,
            // for example after the settings panel closes.
            EventSystem.current.SetSelectedGameObject(intialOption);
        }

        //CURSOR CODE:
        if (PlayerScript.instance.playerInput.currentControlScheme == "Gamepad")
        {
            //confined mouse should be on gamepad, and free mouse when using mouse and keys, for cursor based ease of use
            //turn off cursor when using gamepad
            if (Cursor.visible)
            {
                // Guarded by Cursor.visible, so the cursor properties are written only when the
                // scheme changes and not every frame.
                Cursor.visible = false; //relatively costly
                                        //turn on cursor lock if in gameplay, also costly
                Cursor.lockState = CursorLockMode.Locked; //relatively costly
            }
        }
        else if (!Cursor.visible)
        {
            //turn on cursor when using keyboard and mouse
            Cursor.visible = true; //relatively costly
            //turn off cursor lock/collide so we don't lock the cursor to the window, also costly
            Cursor.lockState = CursorLockMode.None;
        }
        //END CURSOR CODE***

        if (Time.frameCount - disableOrEnableFrameStamp >= 2)
        {
            // Closing by Pause or Cancel needs all three: two frames since the last toggle, no
            // prompt open (the group is interactable), and the options panel closed. The frame gap
            // stops the press that opened the menu from also closing it.
            if (theCanvasGroup.interactable)
            {
                if (!GameOptionsHandler.instance.gameObject.activeSelf)
                {
                    if (PlayerScript.instance.playerInput.actions["Pause"].WasPressedThisFrame() || PlayerScript.instance.playerInput.actions["Cancel"].WasPressedThisFrame())
                    {
                        DisablePauseMenu();
                    }
                }
            }
        }
    }
}
