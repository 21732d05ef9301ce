/*
 * Drives the in-editor settings menu for the level piece under the cursor. When the editor reports
 * options are available, an indicator is shown, and pressing X builds one row per setting of that
 * piece's ObjSettingsScript from a prefab; the menu opens only if the piece has that component.
 * While the menu is open, Update runs each frame: it holds off editor controls, shows input hints,
 * picks the selected row by mouse hover or stick ticks, changes values, fades unselected rows and
 * eases the row holder toward a scroll target. Closing with B, X or Y records a single undo if any
 * value changed since the menu opened.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class OptionsMenuScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to this component, giving other scripts a global handle.
    /// </summary>
    public static OptionsMenuScript instance;

    /// <summary>
    /// Rows in build order; a row's index is both the curSelectedOption value that selects it and
    /// its slot in the vertical layout.
    /// </summary>
    [SerializeField]
    private List<ObjUISettingScript> options = new List<ObjUISettingScript>();
    public GameObject optionPrefab;
    public ScrollbarScript scrollbarScript;

    private PlayerInput playerInput;
    private Vector2 lStick;
    private bool lStickInUse;
    /// <summary>
    /// Marks whether the current stick hold has already reset the repeat timer, so the first step
    /// fires at once and later ones speed up.
    /// </summary>
    private bool lStickInUseDoOnce;
    private RectTransform optionsMenu;
    private RectTransform optionsAvailableIndicator;
    private RectTransform minRefForMouse;
    private RectTransform maskArea;
    private RectTransform optionsHolder;
    private Vector2 optionsHolderStartPos;
    private Vector2 optionsHolderTargetPosOffset;
    /// <summary>
    /// Ensures the indicator is switched on or off once per change in availability, not every
    /// frame.
    /// </summary>
    private bool optionsAvailableDoOnce;
    private int curSelectedOption;
    /// <summary>
    /// Set by every value change and cleared on close, so an undo is only created when something
    /// actually changed.
    /// </summary>
    private bool optionValueHasChangedSinceMenuOpened;
    /// <summary>
    /// Frames, scaled by RootScript.timescale, between repeated stick steps; tickTimer below counts
    /// toward it.
    /// </summary>
    private float tickRate;
    private float tickTimer;
    /// <summary>
    /// Vertical distance between rows in canvas units, also used for the scroll maths.
    /// </summary>
    private const float optionSpacing = 60f;
    /// <summary>
    /// Total list height, given to the scrollbar and used to clamp scrolling.
    /// </summary>
    private float menuMaxHeight;

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        optionValueHasChangedSinceMenuOpened = false;
    }

    /// <summary>
    /// Opens the menu whether or not options are available and ignores BuildOptionsMenu's result,
    /// so it opens even for a piece with no settings.
    /// </summary>
    public void DebugForceShowMenu()
    {
        optionsAvailableIndicator.gameObject.SetActive(false);
        BuildOptionsMenu();
        optionsMenu.gameObject.SetActive(true);
    }

    public void DebugForceCloseMenu()
    {
        optionsMenu.gameObject.SetActive(false);
    }

    public bool IsOptionsMenuActive()
    {
        return optionsMenu.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Resets the selection to the first row, destroys every row object found under the holder and
    /// empties the list, so a rebuild starts from nothing.
    /// </summary>
    private void ClearOptionsMenu()
    {
        curSelectedOption = 0;
        ObjUISettingScript[] tempObjUISettingScripts = optionsHolder.GetComponentsInChildren<ObjUISettingScript>() as ObjUISettingScript[];
        for (int i = 0; i < tempObjUISettingScripts.Length; i++)
        {
            Destroy(tempObjUISettingScripts[i].gameObject);
        }
        options.Clear();
    }

    /// <summary>
    /// Returns false when the piece under the cursor has no ObjSettingsScript, and the caller opens
    /// the menu only on true; the clear and scroll reset run before that check, so a false result
    /// still leaves an empty, reset list.
    /// </summary>
    bool BuildOptionsMenu()
    {
        ClearOptionsMenu();
        optionsHolder.anchoredPosition = optionsHolderStartPos;
        optionsHolderTargetPosOffset = Vector2.zero;

        // Reads the tile id at the cursor cell, then the reference prefab registered for that id,
        // whose settings component describes the rows.
        int idUnderCursor = LvlBuilderScript.instance.GetTileTypeAsInt((int)LvlEditorScript.instance.cursorPos.x, (int)LvlEditorScript.instance.cursorPos.y);
        ObjSettingsScript objSettingScript = LvlBuilderScript.instance.GetLvlPieceInfo(idUnderCursor).refObj.GetComponent<ObjSettingsScript>();

        if (objSettingScript == null) {return false;}
        foreach (ObjSettingsScript.ObjSetting setting in objSettingScript.objSettings)
        {
            // An empty display name stays empty instead of going to the localisation lookup; every
            // row gets the same cursorPosAdjusted as its position reference.
            AddOptionToMenu(setting.optionType, setting.id, LvlEditorScript.instance.cursorPosAdjusted, (setting.displayName != "" ?  LocalizationManager.GetTranslation(setting.displayName) : ""), setting.displayImage, setting.maxValue, setting.optionIcon);
        }

        // For 3 options: (3 + 1) * 60 - 30 = 210.
        menuMaxHeight = ((options.Count + 1) * optionSpacing) - 30f;
        scrollbarScript.SetupScrollbar(menuMaxHeight);
        return true;
    }

    /// <summary>
    /// Fills the new row's ObjUISettingScript from the setting data before calling SetUpOption,
    /// then appends it to the list.
    /// </summary>
    private void AddOptionToMenu(ObjSettingsScript.ObjSetting.OptionType optionType, int optionId, Vector2 refObjPos, string displayName, Sprite displayImage, int maxValue, Sprite optionIcon)
    {
        RectTransform newMenuOption = Instantiate(optionPrefab, optionsHolder).GetComponent<RectTransform>();
        ObjUISettingScript tempObjUISettingScript = newMenuOption.GetComponent<ObjUISettingScript>();
        tempObjUISettingScript.idRef = optionId;
        tempObjUISettingScript.posRef = refObjPos;
        tempObjUISettingScript.optionType = optionType;
        tempObjUISettingScript.displayImage = displayImage;
        tempObjUISettingScript.maxValue = maxValue;
        TextMeshProUGUI text = newMenuOption.GetComponent<TextMeshProUGUI>();
        text.text = displayName;

        if (optionIcon != null) {
            // With an icon, the text is pushed 40 units right to clear the "Icon" child, which is
            // then given the sprite and shown.
            text.margin = new Vector4(40f, 0f, 0f, 0f);
            Image optionIconImg = newMenuOption.transform.Find("Icon").GetComponent<Image>();
                optionIconImg.sprite = optionIcon;
                optionIconImg.enabled = true;
        }

        // Placed using the count before the row is added, so the first row sits at y 0, the second
        // at -60, and so on.
        newMenuOption.anchoredPosition = Vector2.down * options.Count * optionSpacing;
        tempObjUISettingScript.SetUpOption();
        options.Add(tempObjUISettingScript);
    }

    /// <summary>
    /// Steps the selected row by 10 while R-Trigger is past half, otherwise by 1.
    /// </summary>
    public void IncreaseValue()
    {
        int x = playerInput.actions["R-Trigger"].ReadValue<float>() > 0.5f ? 10 : 1; //hold rt to inc faster
        options[curSelectedOption].UpdateValue(x, true);
        optionValueHasChangedSinceMenuOpened = true;
    }

    public void DecreaseValue()
    {
        int x = playerInput.actions["R-Trigger"].ReadValue<float>() > 0.5f ? 10 : 1; //hold rt to inc faster
        options[curSelectedOption].UpdateValue(-1 * x, true);
        optionValueHasChangedSinceMenuOpened = true;
    }

    public void ToggleValue()
    {
        options[curSelectedOption].ToggleValue();
        optionValueHasChangedSinceMenuOpened = true;
    }

    private void Start()
    {
        // Children are found by path name; the holder's starting anchored position becomes the
        // zero point that scroll offsets are added to.
        optionsMenu = transform.Find("OptionsMenu").GetComponent<RectTransform>();
        optionsAvailableIndicator = transform.Find("OptionsAvailableIndicator").GetComponent<RectTransform>();
        optionsAvailableIndicator.gameObject.SetActive(false);
        minRefForMouse = optionsMenu.Find("MinRef").GetComponent<RectTransform>();
        maskArea = optionsMenu.Find("Mask").GetComponent<RectTransform>();
        optionsHolder = transform.Find("OptionsMenu/Mask/OptionsHolder").GetComponent<RectTransform>();
        optionsHolderStartPos = optionsHolder.anchoredPosition;

        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();
        optionsMenu.gameObject.SetActive(false);
    }

    void Update()
    {
        // Three states: menu open, options available with the menu closed (indicator shown, X
        // opens), or neither (indicator hidden).
        if (optionsMenu.gameObject.activeSelf)
        {
            LvlEditorScript.disableControlsTimer = 5; //keep disabling so for menus that stay open longer
            lStick = playerInput.actions["L-Stick"].ReadValue<Vector2>();
            // Stick input under 0.2 magnitude is ignored as dead zone.
            lStickInUse = lStick.magnitude > 0.2f;
            Vector2 rStick = playerInput.actions["R-Stick"].ReadValue<Vector2>();
            bool aButtonHeld = playerInput.actions["A-Button"].ReadValue<float>() > 0.5f;
            bool aButtonDown = playerInput.actions["A-Button"].triggered;
            bool bButtonDown = playerInput.actions["B-Button"].triggered;
            // Converted to world space through the editor canvas camera so it can be compared with
            // RectTransform world positions.
            Vector3 mousePos = LvlEditorScript.instance.editorCanvasCamera.ScreenToWorldPoint(Input.mousePosition);

            // Hints depend on the device; Toggle rows show a toggle prompt, other rows a
            // change-value prompt.
            if (LvlEditorScript.instance.gamepad)
            {
                LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("LStickUpDown", false, true) + "  " + LocalizationManager.GetTranslation("epChooseOption"));
                LvlEditorControlHintsScript.instance.AddSpace();
                if (options[curSelectedOption].optionType == ObjSettingsScript.ObjSetting.OptionType.Toggle)
                {
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("A", true, true) + "  " + LocalizationManager.GetTranslation("epToggleVal"));
                }
                else
                {
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("LStickLeftRight", false, true) + "  " + LocalizationManager.GetTranslation("epChangeVal"));
                }
                LvlEditorControlHintsScript.instance.DisplayPrompt("<b>"+LocalizationManager.GetTranslation("epHold") + " " + HUDInputPrompt.GetSprite("RT", true, true) + "  </b>" + LocalizationManager.GetTranslation("epIncValChange"));
                LvlEditorControlHintsScript.instance.AddSpace();
                LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("B", true, true) + "  " + LocalizationManager.GetTranslation("epCloseMenu"));
            }
            else
            {
                LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("W", true, true) + "<b>/" + HUDInputPrompt.GetSprite("S", true, true) + "  </b>" + LocalizationManager.GetTranslation("epChooseOption"));
                LvlEditorControlHintsScript.instance.AddSpace();
                if (options[curSelectedOption].optionType == ObjSettingsScript.ObjSetting.OptionType.Toggle)
                {
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Enter", true, true) + "  " + LocalizationManager.GetTranslation("epToggleVal"));
                }
                else
                {
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("A", true, true) + "<b>/" + HUDInputPrompt.GetSprite("D", true, true) + "  </b>" + LocalizationManager.GetTranslation("epChangeVal"));
                }
                LvlEditorControlHintsScript.instance.DisplayPrompt("<b>"+LocalizationManager.GetTranslation("epHold") + " " + HUDInputPrompt.GetSprite("Ctrl", true, true) + "  </b>" + LocalizationManager.GetTranslation("epIncValChange"));
                LvlEditorControlHintsScript.instance.AddSpace();
                LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Esc", true, true) + "  " + LocalizationManager.GetTranslation("epCloseMenu"));
            }

            if (!LvlEditorScript.instance.gamepad)
            {
                // The mouse counts as inside the menu only right of MinRef; a row is hovered
                // within 5 units below its pivot y, and if several match, the last one wins.
                if (mousePos.x >= minRefForMouse.position.x)
                {
                    for (int i = 0; i < options.Count; i++)
                    {
                        if (mousePos.y > options[i].theRectTransform.position.y - 5f && mousePos.y < options[i].theRectTransform.position.y)
                        {
                            curSelectedOption = i;
                        }
                    }

                    if (options[curSelectedOption].optionType == ObjSettingsScript.ObjSetting.OptionType.Slider)
                    {
                        if (aButtonHeld)
                        {
                            // Maps mouse x between the slider's min and max refs to 0-100, e.g.
                            // min 10, max 30, mouse 15 gives (5 / 20) * 100 = 25; values past the
                            // refs go below 0 or above 100 and are not clamped here.
                            int x = (int)(((mousePos.x - options[curSelectedOption].sliderIndicatorMinRef.position.x) / (options[curSelectedOption].sliderIndicatorMaxRef.position.x - options[curSelectedOption].sliderIndicatorMinRef.position.x) *100)); //map mouse pos to 0-100
                            options[curSelectedOption].UpdateValue(x, false);
                            optionValueHasChangedSinceMenuOpened = true;
                        }
                    }
                    else if (options[curSelectedOption].optionType != ObjSettingsScript.ObjSetting.OptionType.Toggle)
                    {
                        // On other non-toggle rows a click fakes a stick push, left of the row's x
                        // minus 3 stepping down and otherwise up, so it reuses the stick step
                        // logic below.
                        if (aButtonDown)
                        {
                            lStickInUse = true;
                            lStick.x = mousePos.x < options[curSelectedOption].theRectTransform.position.x - 3f ? -1 : 1; //select > or < based on mouse position
                        }
                    }
                }
                else
                {
                    // A click left of MinRef, outside the menu, is treated as B so the menu
                    // closes.
                    if (aButtonDown)
                    {
                        bButtonDown = true;
                    }
                }
            }

            // On the first frame of a hold, tickRate and tickTimer are both 20, so a step fires at
            // once; the interval then drops by 10 to a floor of 5, giving steps after 10 units,
            // then every 5.
            if (lStickInUse)
            {
                if (!lStickInUseDoOnce)
                {
                    tickRate = tickTimer = 20f;
                    lStickInUseDoOnce = true;
                }

                tickTimer += RootScript.timescale;
                if (tickTimer >= tickRate)
                {
                    tickTimer = 0;
                    tickRate = Mathf.Max(tickRate -10f, 5f);

                    // The larger stick axis decides: vertical moves the selection (up goes to the
                    // previous row, clamped to the list), horizontal changes the value.
                    if (Mathf.Abs(lStick.y) > Mathf.Abs(lStick.x))
                    {
                        if (lStick.y > 0)
                        {
                            curSelectedOption = Mathf.Clamp(curSelectedOption - 1, 0, options.Count - 1);
                        }
                        else
                        {
                            curSelectedOption = Mathf.Clamp(curSelectedOption + 1, 0, options.Count - 1);
                        }
                    }
                    else
                    {
                        int x = playerInput.actions["R-Trigger"].ReadValue<float>() > 0.5f ? 10 : 1; //hold rt to inc faster
                        // EnemyPreview rows always step by 1, even with R-Trigger held.
                        if (options[curSelectedOption].optionType == ObjSettingsScript.ObjSetting.OptionType.EnemyPreview) //enemy preview - only inc by 1
                        {
                            x = 1;
                        }

                        if (options[curSelectedOption].optionType != ObjSettingsScript.ObjSetting.OptionType.Toggle)
                        {
                            options[curSelectedOption].UpdateValue(lStick.x > 0 ? x : -1 * x, true);
                            optionValueHasChangedSinceMenuOpened = true;
                        }
                    }
                }
            }
            else
            {
                lStickInUseDoOnce = false;
            }

            // Toggle rows flip on an A press or Return.
            if (aButtonDown || Input.GetKeyDown(KeyCode.Return))
            {
                if (options[curSelectedOption].optionType == ObjSettingsScript.ObjSetting.OptionType.Toggle)
                {
                    options[curSelectedOption].ToggleValue();
                    optionValueHasChangedSinceMenuOpened = true;
                }
            }

            //more transparency on unselected options
            for (int i = 0; i < options.Count; i++)
            {
                options[i].canvasGroup.alpha = i == curSelectedOption ? 1f : 0.4f;
            }

            //scroll through options with mouse wheel
            if (scrollbarScript.isShowing)
            {
                // With mouse and keyboard over the menu, R-Stick y scrolls the target 80 units per
                // full deflection; otherwise the target follows the selection one row per frame.
                if (!LvlEditorScript.instance.gamepad && mousePos.x > minRefForMouse.position.x)
                {
                    if (Mathf.Abs(rStick.y) > 0.2f)
                    {
                        optionsHolderTargetPosOffset.y -= rStick.y * 80f;
                    }
                }
                else
                {
                    // E.g. with a mask 240 tall and offset 0, row 4 gives 240 > 0 + 240 - 60, so
                    // the offset moves to 60.
                    if (curSelectedOption * optionSpacing > optionsHolderTargetPosOffset.y + maskArea.rect.size.y - optionSpacing)
                    {
                        optionsHolderTargetPosOffset.y += optionSpacing;
                    }
                    else if (curSelectedOption * optionSpacing < optionsHolderTargetPosOffset.y)
                    {
                        optionsHolderTargetPosOffset.y -= optionSpacing;
                    }
                }

                // The upper bound works out to (count + 1) * 60 minus the mask height, so the last
                // row can scroll fully into view.
                optionsHolderTargetPosOffset.y = Mathf.Clamp(optionsHolderTargetPosOffset.y, 0, menuMaxHeight - maskArea.rect.size.y + 30f);
            }
            else
            {
                // Without a scrollbar, the list targets the top.
                optionsHolderTargetPosOffset.y = 0f;
            }

            // Moves the holder each frame through Dampen.Damp toward the start position plus the
            // offset, rather than setting it directly.
            optionsHolder.anchoredPosition = Dampen.Damp(optionsHolderStartPos + optionsHolderTargetPosOffset, optionsHolder.anchoredPosition, 0.3f);

            // B (including a click outside), X or Y closes; all changes made since the menu opened
            // share one undo.
            if (bButtonDown || playerInput.actions["Y-Button"].triggered || playerInput.actions["X-Button"].triggered)
            {
                if (optionValueHasChangedSinceMenuOpened)
                {
                    LvlEditorScript.instance.CreateUndo();
                    optionValueHasChangedSinceMenuOpened = false;
                }
                optionsMenu.gameObject.SetActive(false);
            }
        }
        else if (LvlEditorScript.instance.optionsAvailable)
        {       
            if (!optionsAvailableDoOnce)
            {
                optionsAvailableIndicator.gameObject.SetActive(true);
                optionsAvailableDoOnce = true;
            }

            if (playerInput.actions["X-Button"].triggered)
            {
                optionsAvailableIndicator.gameObject.SetActive(false);
                // The menu is shown only if BuildOptionsMenu found a settings component.
                optionsMenu.gameObject.SetActive(BuildOptionsMenu());
            }
        }
        else
        {
            if (optionsAvailableDoOnce)
            {
                optionsAvailableIndicator.gameObject.SetActive(false);
                optionsAvailableDoOnce = false;
            }
        }
    }
}
