/*
 * Builds a scrollable list of the active campaign's levels, plus a per-level submenu to play,
 * edit, reorder, rename or delete. BuildPlaylist destroys the old items and clones the hidden
 * template refMenuItem once per playlist entry, stacking them downward; in the main campaign it
 * also appends resource levels missing from the playlist. Selection lives in two statics on
 * LevelPlaylistMenuItemScript: activeItem is the highlighted item and editItem is the one the
 * submenu acts on. Every change goes through CampaignHandler.activeCampaign, then the list is
 * rebuilt and re-highlighted by name, because the rebuild replaces every item object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using I2.Loc;



public class LevelPlaylistMenuScript : MonoBehaviour
{

    public RectTransform refMenuItem;
    public Button newLevelButton;
    public RectTransform levelMenu;
    public RectTransform levelMenuBlackout;
    public Button levelMenuDefaultSelect;

    /// <summary>
    /// When set, newly created levels are handed to the settings menu; when null, this script
    /// selects the new level itself.
    /// </summary>
    public GlobalSettingsMenuScript globalSettingsMenuScript;

    /// <summary>
    /// Used only by Update, to tell whether the current selection is still inside the list.
    /// </summary>
    public Transform listHolder;

    private ScrollbarScript scrollbar;
    /// <summary>
    /// Target scroll offset; Update keeps it at or below 0, and the list holder moves toward a y of
    /// -scrollPos.
    /// </summary>
    private float scrollPos;
    /// <summary>
    /// Selection from the previous frame, used to notice the frame when the selection first lands
    /// on the new-level button.
    /// </summary>
    private GameObject prevEventSystemSelectedGameObject;

    private List<LevelPlaylistMenuItemScript> allMenuItems = new List<LevelPlaylistMenuItemScript>();

    private PlayerInput playerInput;

    public void OpenLevelMenu()
    {
        // The submenu opens only over an active item. Copying it into editItem fixes which level
        // the submenu acts on, even if the highlight changes later.
        if (LevelPlaylistMenuItemScript.activeItem != null)
        {
            SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
            LevelPlaylistMenuItemScript.editItem = LevelPlaylistMenuItemScript.activeItem;
            levelMenuBlackout.gameObject.SetActive(true);
            levelMenu.gameObject.SetActive(true);
            EventSystem.current.SetSelectedGameObject(levelMenuDefaultSelect.gameObject);
        }
    }

    public void LevelMenuPlay()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        ModeSelectorScript.instance.ActivateGameInEditMode(LevelPlaylistMenuItemScript.editItem.lvlName);
    }

    public void LevelMenuEdit()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        ModeSelectorScript.instance.ActivateLevelEditor(LevelPlaylistMenuItemScript.editItem.lvlName);
    }

    public void LevelMenuUp()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        MoveSelectedLevelInPlaylist(true);
    }

    public void LevelMenuDown()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        MoveSelectedLevelInPlaylist(false);
    }

    public void LevelMenuRename()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccRenameLevel"), LocalizationManager.GetTranslation("mccRenameLevelInfo"), true, LevelPlaylistMenuItemScript.editItem.lvlName);
        MenuPromptsScript.instance.OkAction.AddListener(ConfirmRenameLevel);
    }

    public void LevelMenuDelete()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        // Deletion is refused when the playlist holds one level or none.
        if (LvlBuilderScript.lvlPlaylist.Count <= 1)
        {
            MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccTooFewLevels"), LocalizationManager.GetTranslation("mccTooFewLevelsInfo"), false);
            return;
        }
        MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccAreYouSure"), LocalizationManager.GetTranslation("mccAreYouSureInfo"), false);
        MenuPromptsScript.instance.OkAction.AddListener(ConfirmRemoveLevel);
    }

    public void LevelMenuBack()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        CloseLevelMenu();
    }

    public void CloseLevelMenu()
    {
        // In menus without a submenu, closing does nothing. Otherwise focus returns to the item
        // that was being edited, and editItem is then cleared.
        if (levelMenuBlackout != null)
        {
            levelMenuBlackout.gameObject.SetActive(false);
            levelMenu.gameObject.SetActive(false);

            if (LevelPlaylistMenuItemScript.editItem != null)
            {
                EventSystem.current.SetSelectedGameObject(LevelPlaylistMenuItemScript.editItem.gameObject);
                LevelPlaylistMenuItemScript.editItem = null;
            }
        }
    }

    private void ConfirmRemoveLevel()
    {
        // After the rebuild the first item is selected, so focus does not stay on a destroyed
        // object.
        CampaignHandler.activeCampaign.DeleteLevel(LevelPlaylistMenuItemScript.editItem.lvlName);
        BuildPlaylist();
        CloseLevelMenu();
        EventSystem.current.SetSelectedGameObject(allMenuItems[0].gameObject);
    }

    private void ConfirmRenameLevel()
    {
        string newName = MenuPromptsScript.instance.inputField.text;
        // Same checks as adding a level: an invalid name shows the shared error, and an existing
        // name shows an error prompt and renames nothing.
        if (CampaignHandler.ValidName(newName))
        {
            if (CampaignHandler.activeCampaign.DoesLevelExist(newName))
            {
                MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccError"), LocalizationManager.GetTranslation("mccLvlExists") + " " + newName, false);
                return;
            }
            CampaignHandler.activeCampaign.RenameLevel(LevelPlaylistMenuItemScript.editItem.lvlName, newName);
            BuildPlaylist();
            HighlightSelectLevelInPlaylist(newName);
        }
        else
        {
            CampaignHandler.InvalidNameErrorMessage();
        }
    }

    public void HighlightSelectLevelInPlaylist(string name)
    {
        // Sets both statics to the first item with that name, or to null if none matches;
        // EventSystem focus is not changed.
        LevelPlaylistMenuItemScript.editItem = LevelPlaylistMenuItemScript.activeItem = GetPlaylistItemWithName(name);
    }

    public void MoveSelectedLevelInPlaylist(bool moveUp)
    {
        CampaignHandler.activeCampaign.MoveLevelInPlaylist(LevelPlaylistMenuItemScript.editItem.lvlName, moveUp);
        // The name is read before BuildPlaylist, because the rebuild destroys the object editItem
        // refers to.
        string tempName = LevelPlaylistMenuItemScript.editItem.lvlName;
        BuildPlaylist();
        HighlightSelectLevelInPlaylist(tempName);
    }

    public LevelPlaylistMenuItemScript GetPlaylistItemWithName(string name)
    {
        foreach (var item in allMenuItems)
        {
            if (item.lvlName == name)
                return item;
        }
        return null;
    }

    public void ClearPlaylist()
    {
        for (int i = 0; i < allMenuItems.Count; i++)
        {
            // DestroyImmediate removes the old items at once rather than at frame end, so they are
            // gone before the new clones are made in the same frame.
            DestroyImmediate(allMenuItems[i].gameObject);
        }
        allMenuItems = new List<LevelPlaylistMenuItemScript>();
    }


    public void BuildPlaylist()
    {
        ClearPlaylist();

        // The template is active only while cloning, so the clones start active; it is hidden
        // again after the loop so the template itself never shows.
        refMenuItem.gameObject.SetActive(true);

        // Reloads LvlBuilderScript.lvlPlaylist before it is read.
        LvlBuilderScript.RefreshPlaylist();
        int c = 0;
        for (; c < LvlBuilderScript.lvlPlaylist.Count; c++)
        {
            AddLevelToMenuList(c, LvlBuilderScript.lvlPlaylist[c]);
        }

        if (CampaignHandler.IsMainCampaignActive())
        {
            // Extra items continue the column below the playlist: with 3 playlist levels, the
            // first extra resource level gets yOffset 3.
            int d = LvlBuilderScript.lvlPlaylist.Count;
            TextAsset[] resourceLvlData = Resources.LoadAll<TextAsset>("Lvls/");
            foreach (TextAsset d1 in resourceLvlData)
            {
                bool exists = false;
                // A resource level is added only if no playlist entry has exactly the same name.
                foreach (var item in LvlBuilderScript.lvlPlaylist)
                {
                    if (d1.name == item)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    AddLevelToMenuList(d, d1.name);
                    // These extra items get right-aligned names, the only difference from playlist
                    // items set here.
                    allMenuItems[allMenuItems.Count - 1].transform.Find("Name").GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineRight;
                    d++;
                }
            }
        }

        
        refMenuItem.gameObject.SetActive(false);

        // Counts only playlist levels, not the extra resource items. Example: template at y -10,
        // height 40 and 4 levels gives |-10 - 45 * 4| = 190.
        float maxScrollAmount = Mathf.Abs(refMenuItem.anchoredPosition.y - (refMenuItem.sizeDelta.y + 5) * LvlBuilderScript.lvlPlaylist.Count);
        scrollbar.SetupScrollbar(maxScrollAmount);
    }

    private void AddLevelToMenuList(int yOffset, string levelName)
    {
        GameObject c1 = Instantiate(refMenuItem, refMenuItem.parent).gameObject;
        RectTransform c2 = c1.GetComponent<RectTransform>();
        // Items are spaced by their height plus 5. Example: template at y -10, height 40 and
        // yOffset 2 gives -10 - 90 = -100.
        c2.anchoredPosition = refMenuItem.anchoredPosition + Vector2.down * (refMenuItem.sizeDelta.y + 5f) * yOffset;
        LevelPlaylistMenuItemScript toAdd = c1.GetComponent<LevelPlaylistMenuItemScript>();
        toAdd.SetupItem(levelName);
        allMenuItems.Add(toAdd);

    }

    public void AddNewLevel()
    {
        SFX.Play(SFX.instance.clickExecuteAudio, this.transform.position, 0.8f, 1.2f, 0.8f, 1f);
        // The suggested name starts with the localized "new level" text and a space; the prompt
        // shows it pre-filled.
        string newName = CampaignHandler.activeCampaign.GetAvailableNewLevelName(false, LocalizationManager.GetTranslation("mccNewLevel") + " ");
        MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccNewLevel"), LocalizationManager.GetTranslation("mccEnterNewLevelName"), true, newName);
        MenuPromptsScript.instance.OkAction.AddListener(ConfirmAddNewLevel);
    }

    private void ConfirmAddNewLevel()
    {
        string newName = MenuPromptsScript.instance.inputField.text;
        if (CampaignHandler.ValidName(newName))
        {
            if (CampaignHandler.activeCampaign.DoesLevelExist(newName))
            {
                MenuPromptsScript.instance.DoPrompt(LocalizationManager.GetTranslation("mccError"), LocalizationManager.GetTranslation("mccLvlExists") + " " + newName, false);
                return;
            }

            string lvlToSelect = newName;
            // In the main campaign the level is created by setting the builder's name, loading it
            // and saving it. Other campaigns call CreateNewDefaultLevel, and the name it returns
            // is the one selected afterwards.
            if (CampaignHandler.IsMainCampaignActive())
            {
                LvlBuilderScript.lvlName = newName;
                LvlBuilderScript.instance.LoadLevel();
                LvlBuilderScript.instance.SaveLevel();
            }
            else
            {
                lvlToSelect = CampaignHandler.activeCampaign.CreateNewDefaultLevel(newName);
            }
            
            BuildPlaylist();

            if (globalSettingsMenuScript == null)
            {
                CloseLevelMenu();
                SelectLevelInList(lvlToSelect);
            }
            else
            {
                globalSettingsMenuScript.AddNewLevelExtension(lvlToSelect);
            }
        }
        else
        {
            CampaignHandler.InvalidNameErrorMessage();
        }
    }

    public void SelectLevelInList(string levelName)
    {
        // Moves EventSystem focus and activeItem to the named item but leaves editItem alone; if
        // no item matches, nothing happens.
        foreach (var item in allMenuItems)
        {
            if (item.lvlName == levelName)
            {
                EventSystem.current.SetSelectedGameObject(item.gameObject);
                LevelPlaylistMenuItemScript.activeItem = item;
                return;
            }
        }
    }

    private void Awake()
    {
        scrollbar = transform.Find("Scrollbar").GetComponent<ScrollbarScript>();

        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

        // The submenu and its blackout are optional and are hidden at start only when assigned.
        if(levelMenu)
        {
            levelMenu.gameObject.SetActive(false);
        }

        if(levelMenuBlackout)
        {
            levelMenuBlackout.gameObject.SetActive(false);
        }
    }

    private void Update()
    {

        if (!MenuPromptsScript.IsPromptActive())
        {
            // Cancel closes the submenu on any frame when no prompt is active.
            if (playerInput.actions["Cancel"].triggered)
            {
                CloseLevelMenu();
            }
            if (levelMenu != null && levelMenu.gameObject.activeSelf)
            {
                // While the submenu is open, a selection that is null or outside both the submenu
                // and the list is reset to the submenu's first child.
                if (EventSystem.current.currentSelectedGameObject == null
                    || (EventSystem.current.currentSelectedGameObject.transform.parent != levelMenu
                    && EventSystem.current.currentSelectedGameObject.transform.parent != listHolder))
                {
                    EventSystem.current.SetSelectedGameObject(levelMenu.transform.GetChild(0).gameObject);
                }
            }
        }

        if (scrollbar.isShowing)
        {
            if (LevelPlaylistMenuItemScript.activeItem != null)
            {
                // Follows the active item 10 units a frame. Example: mask height 300, scrollPos 0
                // and an item at y -400 with height 40 give -460 < -300, so scrollPos drops each
                // frame until it reaches -160. An item near the top pushes scrollPos up, and the
                // clamp below then holds it at 0.
                if (LevelPlaylistMenuItemScript.activeItem.theRectTransform.anchoredPosition.y - LevelPlaylistMenuItemScript.activeItem.theRectTransform.sizeDelta.y - 20 < scrollPos - scrollbar.mask.rect.size.y)
                {
                    scrollPos -= 10f;
                }
                else if (LevelPlaylistMenuItemScript.activeItem.theRectTransform.anchoredPosition.y + LevelPlaylistMenuItemScript.activeItem.theRectTransform.sizeDelta.y + 20 > scrollPos)
                {
                    scrollPos += 10f;
                }
            }
            
            // Jumps back to the top on the frame the selection first moves onto the new-level
            // button.
            if (EventSystem.current.currentSelectedGameObject != prevEventSystemSelectedGameObject &&
                EventSystem.current.currentSelectedGameObject == newLevelButton.gameObject)
            {
                scrollPos = 0;
            }

            float amt = playerInput.actions["ScrollWheel"].ReadValue<Vector2>().y;
            if (Mathf.Abs(amt) > 0.1f)
            {
                // Wheel input clears activeItem so the follow logic above stops pulling against
                // the wheel.
                LevelPlaylistMenuItemScript.activeItem = null;
                scrollPos += amt;
            }
            if (allMenuItems != null && allMenuItems.Count > 0 && allMenuItems[allMenuItems.Count - 1] != null && allMenuItems[allMenuItems.Count - 1].theRectTransform != null)
            {
                // The lower bound puts the last item's bottom, plus a 10 margin, at the mask's
                // bottom. Example: last item at y -500, height 40, mask 300 gives -500 - 40 - 10 +
                // 300 = -250; the upper bound is 0.
                scrollPos = Mathf.Clamp(scrollPos, allMenuItems[allMenuItems.Count - 1].theRectTransform.anchoredPosition.y - allMenuItems[allMenuItems.Count - 1].theRectTransform.sizeDelta.y - 10 + scrollbar.mask.rect.size.y, 0f);
            }

            // Eases the holder toward the target each frame instead of snapping to it.
            scrollbar.holder.anchoredPosition = Dampen.Damp(new Vector2(0f, -scrollPos), scrollbar.holder.anchoredPosition, 0.3f);
        }
        else
        {
            // When the scrollbar is hidden, the list sits at its unscrolled position.
            scrollbar.holder.anchoredPosition = Vector2.zero;
        }

        // Stored last, so next frame compares against this frame's final selection.
        prevEventSystemSelectedGameObject = EventSystem.current.currentSelectedGameObject;
    }
}
