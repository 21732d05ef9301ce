/*
 * Builds and runs the level editor's piece picker. Start lays out one header per category and a
 * grid of preview tiles for every LvlBuilderScript piece in that category, sets up the scrollbar
 * for the total height, then deactivates itself until something enables it. While open, Update
 * reads gamepad and mouse input, moves selectedItem by stepping from tile to tile with key repeat
 * that speeds up, shows a delayed name hint, draws control prompts, and scrolls to keep the
 * highlighted tile in view. Choosing or closing sets the object inactive; OnEnable resets the
 * X-button latch each time it opens.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class PieceMenuScript : MonoBehaviour
{

    public static PieceMenuScript instance;

    private PlayerInput playerInput;

    private RectTransform pieceMenu;
    /// <summary>
    /// Starting y of the content rect; it is the upper bound for scrollOffset.
    /// </summary>
    private float pieceMenuStartY;
    /// <summary>
    /// How far the content has scrolled; the content rect is eased toward a y of -scrollOffset each
    /// frame.
    /// </summary>
    private float scrollOffset = 0;
    [HideInInspector]
    internal RectTransform mousePosMeasurer;
    /// <summary>
    /// Element 0 is the template header found in the scene; every category header is a clone of it.
    /// </summary>
    private List<TextMeshProUGUI> header = new List<TextMeshProUGUI>();

    /// <summary>
    /// Layout cursor used while building: xPos is the next tile column and yPos the next row, both
    /// in content units, stepping by tileSize.
    /// </summary>
    private float xPos = -65;
    private float yPos = 0;
    private const float tileSize = 65;

    [HideInInspector]
    public PieceMenuItemScript selectedItem;
    /// <summary>
    /// Last frame's selection, compared in Update to tell when the hint text must be rebuilt.
    /// </summary>
    private PieceMenuItemScript prevSelectedItem;

    private RectTransform itemHighlighter;

    private Vector2 lStick;
    private bool lStickInUse;
    /// <summary>
    /// Each DoOnce flag latches its input so an action fires once per press and rearms only after
    /// release.
    /// </summary>
    private bool lStickDoOnce;
    private Vector2 rStick;
    private bool aButton;
    private bool aButtonDoOnce;
    private bool bButton;
    private bool bButtonDoOnce;
    private bool xButton;
    private bool xButtonDoOnce;
    private bool yButton;
    private bool yButtonDoOnce;
    private float rTrigger;
    private float tickRate;
    /// <summary>
    /// tickRate and tickTimer give stick key repeat: a move fires when the timer reaches the rate,
    /// and the rate then shrinks.
    /// </summary>
    private float tickTimer;

    private ScrollbarScript scrollbar;

    private RectTransform hint;
    private TextMeshProUGUI hintText;
    /// <summary>
    /// Counts up in timescale units after the selection changes; the hint shows once it passes 15.
    /// </summary>
    private float hintTimer;

    private void AddHeader(string text)
    {
        // -58 is the first column after a header, a little right of the -65 used on wrapped rows,
        // so the first row of a category sits at -58, 7, 72 and later rows at -65, 0, 65.
        xPos = -58.0f;
        yPos -= tileSize;

        // Cloned under the content rect so the header scrolls with the tiles; this relies on
        // header[0] still being active, since Start only hides it after all clones exist.
        header.Add(Object.Instantiate(header[0].gameObject, pieceMenu.transform, false).GetComponent<TextMeshProUGUI>());
        int index = header.Count - 1;

        header[index].text = I2.Loc.LocalizationManager.GetTranslation(text);

        header[index].GetComponent<RectTransform>().anchoredPosition = new Vector3(7, yPos);
        // Attaching a Localize component with the "epm" term lets the header re-translate when the
        // language changes, not only at build time.
        header[index].gameObject.AddComponent<I2.Loc.Localize>().Term = "epm" + text;

        // Half a tile more, so the first tile row begins 97.5 units below the previous row; with
        // the start y of -30 the first header lands at -95 and its tiles at -127.5.
        yPos -= tileSize * 0.5f;
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        this.pieceMenu = this.transform.Find("PieceMenu").GetComponent<RectTransform>();
        this.pieceMenuStartY = this.pieceMenu.anchoredPosition.y;
        this.itemHighlighter = this.pieceMenu.Find("ItemHighlighter").GetComponent<RectTransform>();

        header.Add(pieceMenu.Find("CategoryHeader").GetComponent<TextMeshProUGUI>());

        this.mousePosMeasurer = pieceMenu.Find("MousePosMeasurer").GetComponent<RectTransform>();

        this.scrollbar = this.transform.Find("Scrollbar").GetComponent<ScrollbarScript>();

        this.hint = this.transform.Find("Hint").GetComponent<RectTransform>();
        this.hintText = this.hint.Find("Text").GetComponent<TextMeshProUGUI>();

        this.playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

        this.yPos = -30.0f;
        int amountOfCats = System.Enum.GetValues(typeof(LvlBuilderScript.LvlPieceInfo.Category)).Length;

        for (int catI = 0; catI < amountOfCats; catI++)
        {

            // Category index 3 is skipped unless dev options are shown; all other categories get a
            // header even if they have no pieces.
            if (!(LvlEditorScript.instance.showDevOptions == false && catI == 3)) //skip debug cat if they are not visible
            {

                List<LvlBuilderScript.LvlPieceInfo> pieces = new List<LvlBuilderScript.LvlPieceInfo>();

                AddHeader(System.Enum.GetName(typeof(LvlBuilderScript.LvlPieceInfo.Category), catI));

                foreach (LvlBuilderScript.LvlPieceInfo lvlPiece in LvlBuilderScript.instance.lvlPieces) //find all items of this category
                {
                    if ((int)lvlPiece.category == catI)
                    {
                        pieces.Add(lvlPiece);
                    }
                }

                // Negating the key in a descending sort gives ascending sortOrder: values 1, 3, 2
                // become keys -1, -3, -2, which descend as -1, -2, -3, giving 1, 2, 3.
                pieces = pieces.OrderByDescending(p => -p.sortOrder).ToList(); //sort items

                for (int i = 0; i < pieces.Count; i++)
                {
                    GameObject obj = ObjPreviewGeneratorScript.CreateNewPreview(pieces[i].refObj, 1.0f, pieceMenu.transform, new Vector3(xPos, yPos, -30));
                    PieceMenuItemScript item = obj.AddComponent<PieceMenuItemScript>();
                    item.itemIdNr = pieces[i].id;

                    // The first tile created becomes the initial selection, and the highlighter is
                    // placed on it at the end of Start.
                    if (selectedItem == null)
                    {
                        selectedItem = item;
                    }

                    // The cursor only advances between tiles, so after a category's last tile it
                    // stays on that row and the next header's step down starts from there. Wrap
                    // example: -65, 0, 65, then 130 is past 77, so it returns to -65 one row
                    // lower.
                    if (i < pieces.Count - 1)
                    {
                        xPos += tileSize;
                        if (xPos > 77.0f)
                        {
                            xPos = -65;
                            yPos -= tileSize;
                        }
                    }

                }

            }

        }

        // yPos is now the lowest row, so its absolute value is the total content height.
        scrollbar.SetupScrollbar(Mathf.Abs(yPos));



        this.itemHighlighter.position = this.selectedItem.transform.position;

        this.header[0].gameObject.SetActive(false);

        // Building happens once here; the menu then stays hidden until other code activates it.
        this.gameObject.SetActive(false);

    }

    private void OnEnable()
    {
        // Arms the X latch so an X press still held from opening the menu does not close it at
        // once; releasing X clears it.
        this.xButtonDoOnce = true; //ignore close presses
    }

    private void Update()
    {

        //Get gamepad controls
        lStick = playerInput.actions["L-Stick"].ReadValue<Vector2>();
        lStickInUse = lStick.magnitude > 0.2f;
        rStick = playerInput.actions["R-Stick"].ReadValue<Vector2>();
        aButton = playerInput.actions["A-Button"].ReadValue<float>() > 0.5f;
        bButton = playerInput.actions["B-Button"].ReadValue<float>() > 0.5f;
        xButton = playerInput.actions["X-Button"].ReadValue<float>() > 0.5f;
        yButton = playerInput.actions["Y-Button"].ReadValue<float>() > 0.5f;
        rTrigger = playerInput.actions["R-Trigger"].ReadValue<float>();


        Vector2 mousePos = LvlEditorScript.instance.editorCanvasCamera.ScreenToWorldPoint(Input.mousePosition);
        // Set to 10 on every frame the menu is active, keeping
        // LvlEditorScript.disableControlsTimer topped up while the picker is open.
        LvlEditorScript.disableControlsTimer = 10.0f;

        //navigate item menu
        if (lStickInUse)
        {

            if (lStickDoOnce == false)
            {
                // Timer equals rate on a new press, so the first step happens on the first frame
                // the stick is held.
                this.tickRate = 20.0f;
                this.tickTimer = 20.0f;
                this.lStickDoOnce = true;
            }

            this.tickTimer += RootScript.timescale;

            // Holding the trigger keeps the timer within 1 of the rate, so a step comes about
            // every timescale unit instead of waiting out the full rate.
            if (rTrigger > 0.5f && tickTimer < tickRate - 1)
            {
                tickTimer = tickRate - 1;
            }

            if (this.tickTimer >= this.tickRate)
            {
                this.tickTimer = 0;
                // The repeat rate shrinks per step, 20 then 10 then 5 and no lower: the first move
                // is immediate, the second after 10 units, then one every 5 units.
                this.tickRate = Mathf.Max(this.tickRate - 10.0f, 5.0f);
                this.selectedItem = this.selectedItem.navigateToOtherMenuItem(lStick, tileSize);
            }

        }
        else
        {
            if (lStickDoOnce == true)
            {
                lStickDoOnce = false;
            }
        }

        this.itemHighlighter.position = this.selectedItem.transform.position; //move item highlighter


        //hint
        if (this.selectedItem != this.prevSelectedItem)
        {
            hintText.text = I2.Loc.LocalizationManager.GetTranslation(LvlBuilderScript.instance.GetLvlPieceInfo(this.selectedItem.itemIdNr).name);
            // The box is sized to the translated text plus 4 units of padding, and it stays hidden
            // until the timer below passes 15.
            this.hint.sizeDelta = new Vector2(hintText.preferredWidth + 4.0f, hintText.preferredHeight + 4.0f);

            this.hintTimer = 0.0f;
            this.hint.gameObject.SetActive(false);
        }
        if (hintTimer < 15.0f)
        {
            this.hintTimer += RootScript.timescale;
            if (hintTimer > 15.0f)
            {
                this.hint.gameObject.SetActive(true);
            }
        }

        this.hint.position = itemHighlighter.position + Vector3.back * 2;
        // Moves the hint left by half its text width so it sits centred on the tile, but never
        // left of x 10.
        this.hint.anchoredPosition = new Vector2(Mathf.Max(hint.anchoredPosition.x - hintText.preferredWidth / 2.0f, 10), hint.anchoredPosition.y);



        if (LvlEditorScript.instance.gamepad)
        {
            LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("LStick") + "  " + I2.Loc.LocalizationManager.GetTranslation("epBrowse"));
            LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("A", true) + "  " + I2.Loc.LocalizationManager.GetTranslation("epSelect"));
            LvlEditorControlHintsScript.instance.AddSpace();
            LvlEditorControlHintsScript.instance.DisplayPrompt("<b>" + I2.Loc.LocalizationManager.GetTranslation("epHold") + " " + HUDInputPrompt.GetSprite("RT", true) + "  </b>" + I2.Loc.LocalizationManager.GetTranslation("epIncBrowseSpeed"));
            LvlEditorControlHintsScript.instance.AddSpace();
            LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("B", true) + "  " + I2.Loc.LocalizationManager.GetTranslation("epClose"));
        }
        else
        {
            LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("W", true) + HUDInputPrompt.GetSprite("A", true) + HUDInputPrompt.GetSprite("S", true) + HUDInputPrompt.GetSprite("D", true) + "<b> / </b>" + HUDInputPrompt.GetSprite("Mouse", true) + "  " + I2.Loc.LocalizationManager.GetTranslation("epBrowse"));
            LvlEditorControlHintsScript.instance.DisplayPrompt("<b>" + HUDInputPrompt.GetSprite("Enter", true) + " / " + HUDInputPrompt.GetSprite("MouseLeft", true) + "  </b>" + I2.Loc.LocalizationManager.GetTranslation("epSelect"));
            LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("MouseScrollUpDown", true) + "  " + I2.Loc.LocalizationManager.GetTranslation("epScroll"));
            LvlEditorControlHintsScript.instance.AddSpace();
            LvlEditorControlHintsScript.instance.DisplayPrompt("<b>" + I2.Loc.LocalizationManager.GetTranslation("epHold") + " " + HUDInputPrompt.GetSprite("Ctrl", true) + "  </b>" + I2.Loc.LocalizationManager.GetTranslation("epIncBrowseSpeed"));
            LvlEditorControlHintsScript.instance.AddSpace();
            LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Esc", true) + "<b> / " + HUDInputPrompt.GetSprite("Tab", true) + "  </b>" + I2.Loc.LocalizationManager.GetTranslation("epClose"));
        }

        //choose item
        if (aButton)
        {
            if (aButtonDoOnce == false)
            {

                // On mouse and keyboard the piece is only placed if the mouse is over the menu;
                // either way the menu closes below.
                if (LvlEditorScript.instance.gamepad || (!LvlEditorScript.instance.gamepad && LvlEditorScript.instance.editorCanvasCamera.ScreenToWorldPoint(Input.mousePosition).x < this.mousePosMeasurer.position.x))
                {
                    LvlEditorScript.instance.tileTypeToPlace = this.selectedItem.itemIdNr;
                    LvlEditorScript.instance.UpdateTileToPlaceInfo();
                }

                // Deactivating the object stops Update, so nothing later in this frame's Update
                // acts on a menu that is already closing.
                this.gameObject.SetActive(false);

                aButtonDoOnce = true;
            }
        }
        else
        {
            aButtonDoOnce = false;
        }

        //close item menu
        if (bButton)
        {
            if (bButtonDoOnce == false)
            {
                this.gameObject.SetActive(false);

                bButtonDoOnce = true;
            }
        }
        else
        {
            bButtonDoOnce = false;
        }

        if (xButton)
        {
            if (xButtonDoOnce == false)
            {
                this.gameObject.SetActive(false);

                xButtonDoOnce = true;
            }
        }
        else
        {
            xButtonDoOnce = false;
        }

        if (yButton)
        {
            if (yButtonDoOnce == false)
            {
                this.gameObject.SetActive(false);

                yButtonDoOnce = true;
            }
        }
        else
        {
            yButtonDoOnce = false;
        }

        //scroll item menu
        if (LvlEditorScript.instance.gamepad == false && mousePos.x < this.mousePosMeasurer.position.x)
        {
            if (Mathf.Abs(rStick.y) > 0.2f)
            {
                this.scrollOffset += rStick.y * 80.0f;
            }
        }
        else
        {
            // The highlighter counts as visible between 20% and 80% of the view height below
            // scrollOffset; outside that band scrollOffset jumps to put it in the middle.
            if (this.itemHighlighter.anchoredPosition.y < this.scrollOffset - this.pieceMenu.sizeDelta.y * 0.8f || this.itemHighlighter.anchoredPosition.y > this.scrollOffset - this.pieceMenu.sizeDelta.y * 0.2f)
            {
                this.scrollOffset = this.itemHighlighter.anchoredPosition.y + this.pieceMenu.sizeDelta.y / 2;
            }
        }

        // Bounds the scroll between the lowest row plus one view height and the starting y, so the
        // view never passes either end of the content.
        this.scrollOffset = Mathf.Clamp(this.scrollOffset, this.yPos + this.pieceMenu.sizeDelta.y, this.pieceMenuStartY);



        // Eases the content toward its target instead of snapping to it.
        this.pieceMenu.anchoredPosition = Dampen.Damp(Vector2.down * this.scrollOffset, this.pieceMenu.anchoredPosition, 0.3f);


        // Stored after all uses this frame, so the next frame can spot a new selection.
        prevSelectedItem = this.selectedItem;

    }
}
