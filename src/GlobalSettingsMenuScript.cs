/*
 * Runs the level editor's pause menu. ShowMenu switches input to the "UI" action map, rebuilds and
 * highlights the playlist, and shows the menu and its blackout. CloseMenu switches back to the
 * "Editor" map and hides both. Actions that need a name or could drop unsaved changes open a
 * MenuPromptsScript prompt and register a confirm method on its OkAction, so the work runs only if
 * the prompt is accepted. Start calls CloseMenu, so the menu begins hidden with the editor map
 * active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using I2.Loc;

public class GlobalSettingsMenuScript : MonoBehaviour
{
    public static GlobalSettingsMenuScript instance;

    public GameObject initialSelectedMenuItem;
    public LevelPlaylistMenuScript levelPlaylist;

    private GameObject menuHolder;
    private GameObject blackout;


    private UnityEngine.InputSystem.PlayerInput playerInput;

    void Awake()
    {
        instance = this;
        menuHolder = transform.Find("Menu").gameObject;
        blackout = transform.Find("Blackout").gameObject;

        // The PlayerInput is found by GameObject name, so the scene must contain an object called
        // "PlayerInput" or Awake throws.
        playerInput = GameObject.Find("PlayerInput").GetComponent<UnityEngine.InputSystem.PlayerInput>();
    }

    private void Start()
    {
        CloseMenu();
    }

    public void PlayLevel()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        CloseMenu();
        LvlEditorScript.instance.enterPlayMode(true);
    }

    public void Resume()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        CloseMenu();
    }
    public void SaveLevel()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        // Records the builder's current level name as the editor's loaded level before the builder
        // writes the level out.
        LvlEditorScript.instance.nameOfLevelLoadedInEditMode = LvlBuilderScript.lvlName;
        LvlBuilderScript.instance.SaveLevel();
        CloseMenu();
    }
    public void SaveLevelAs()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        // The prompt is pre-filled with a free name derived from the current level name;
        // SaveLevelAsConfirm runs only when OK is pressed.
        MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("eSaveLvlAs"), LocalizationManager.GetTranslation("mccEnterNameLvl"), true, CampaignHandler.activeCampaign.GetAvailableNewLevelName(false, LvlBuilderScript.lvlName));
        MenuPromptsScript.instance.OkAction.AddListener(SaveLevelAsConfirm);
    }

    void SaveLevelAsConfirm()
    {
        string enteredName = MenuPromptsScript.instance.inputField.text;
        // A name that already exists shows an error prompt and saves nothing, and an invalid name
        // shows the shared error message. On success the name is changed before SaveLevel, so the
        // level is written under the new name and then appended to the campaign playlist.
        if(CampaignHandler.ValidName(enteredName))
        {
            if (CampaignHandler.activeCampaign.DoesLevelExist(enteredName))
            {
                MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccError"), LocalizationManager.GetTranslation("mccLvlExists") + " " + enteredName, false);
                return;
            }
            LvlBuilderScript.lvlName = enteredName;
            SaveLevel();
            CampaignHandler.activeCampaign.AddLevelToPlaylist(LvlBuilderScript.lvlName);
            return;
        }
        CampaignHandler.InvalidNameErrorMessage();
        
    }


    public void LoadLevel()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        // Unsaved changes turn loading into a confirmation prompt; otherwise the level loads at
        // once.
        if (LvlEditorScript.instance.unsavedChanges)
        {
            MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccUnsavedChanges"), LocalizationManager.GetTranslation("mccUnsavedChangesInfo"), false);
            MenuPromptsScript.instance.OkAction.AddListener(LoadLevelConfirm);
        } else
        {
            LoadLevelConfirm();
        }
        
    }


    void LoadLevelConfirm()
    {
        // With no active playlist item, nothing is loaded and no names change.
        if (LevelPlaylistMenuItemScript.activeItem != null)
        {
            LvlBuilderScript.lvlName = LevelPlaylistMenuItemScript.activeItem.lvlName;
            LvlEditorScript.instance.nameOfLevelLoadedInEditMode = LvlBuilderScript.lvlName;
            levelPlaylist.HighlightSelectLevelInPlaylist(LvlBuilderScript.lvlName);
            LvlBuilderScript.instance.LoadLevel();
        }
    }


    public void AddNewLevelExtension(string lvlName)
    {
        // Highlighting first makes the new item the active item, which is what LoadLevelConfirm
        // reads to pick the level to load.
        levelPlaylist.HighlightSelectLevelInPlaylist(lvlName);
        LoadLevelConfirm();
        CloseMenu();
    }


    public void Exit()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        if (LvlEditorScript.instance.unsavedChanges)
        {
            MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccUnsavedChanges"), LocalizationManager.GetTranslation("mccUnsavedChangesInfo"), false);
            MenuPromptsScript.instance.OkAction.AddListener(ExitConfirm);
        } else
        {
            ExitConfirm();
        }
    }


    void ExitConfirm()
    {
        CloseMenu();
        // Exit returns to the main menu for the main campaign and to the campaign edit menu for
        // any other.
        if(CampaignHandler.IsMainCampaignActive())
        {
            ModeSelectorScript.instance.ActivateMainMenu();
        }
        else
        {
            ModeSelectorScript.instance.ActivateCampaignEditMenu();
        }
    }

    public void ShowMenu()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        // Gives gamepad and keyboard navigation a starting point as soon as the menu opens.
        EventSystem.current.SetSelectedGameObject(initialSelectedMenuItem);
        playerInput.SwitchCurrentActionMap("UI");

        // The playlist is rebuilt on every open and the level currently in the builder is
        // highlighted.
        levelPlaylist.BuildPlaylist();
        levelPlaylist.HighlightSelectLevelInPlaylist(LvlBuilderScript.lvlName);

        menuHolder.SetActive(true);
        blackout.SetActive(true);
    }

    public void CloseMenu()
    {
        playerInput.SwitchCurrentActionMap("Editor");
        menuHolder.SetActive(false);
        blackout.SetActive(false);
    }

    void Update()
    {
        if (menuHolder.activeSelf)
        {
            if(playerInput.currentControlScheme == "Gamepad")
            {
                // Under a gamepad, a lost or hidden selection is reset to the initial item so
                // navigation never stalls.
                if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
                {
                    EventSystem.current.SetSelectedGameObject(initialSelectedMenuItem);
                }
            }

            // Held at 10 on every frame the menu is open.
            LvlEditorScript.disableControlsTimer = 10;

            // Shortcuts are ignored while a prompt is up, so keys don't act on the menu behind it.
            if (!MenuPromptsScript.IsPromptActive())
            {
                if (playerInput.actions["Save"].triggered)
                    SaveLevel();

                if (playerInput.actions["Cancel"].triggered || playerInput.actions["Start"].triggered)
                {
                    CloseMenu();
                }
            }

        }
    }
}
