/*
 * Runs a grid level editor on LvlBuilderScript's string grid, lvl. Each cell string holds one of
 * three things: a piece type with option digits after a ".", an empty value or "0", or an "AxB"
 * reference to the main cell of a piece that covers several cells. Each frame Update reads the
 * "Editor" action map and moves the cursor: a gamepad steps it one cell at a time, while the mouse
 * maps the screen point to a cell. Paired DoOnce flags turn button states into single actions,
 * which Update routes to placement, box fill, selection, move/copy and undo methods. Edits that
 * can reach past the grid go through ExpandFieldIfNeeded and ShrinkFieldIfNeeded; these return how
 * far the grid origin moved, so callers shift the cursor (gamepad) or the camera (mouse) by the
 * same number of cells. Finished edits push a cloned grid onto lvlUndo, and enterPlayMode and
 * enterEditMode swap asset sets and action maps, keeping the grid from before play in
 * prePlayModeLvl.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.Audio;
using TMPro;
using Steamworks;
using I2.Loc;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Scene singleton holding the editor's cursor, preview, selection, clipboard and undo state. The
/// grid itself lives on LvlBuilderScript, and this class replaces it with a new array whenever it
/// is resized, restored or undone.
/// </summary>
public class LvlEditorScript : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so other scripts can reach the editor early; fields set up in Start are
    /// not ready until Start has run.
    /// </summary>
    public static LvlEditorScript instance;
    /// <summary>
    /// True while editing and false during play-testing. Update flips it when the Select action
    /// fires, and InitializeLevelEditor, enterEditMode and enterPlayMode also set it.
    /// </summary>
    public static bool editMode = false;
    /// <summary>
    /// While this is above zero, Update feeds zeroed input each frame instead of reading the
    /// devices, and counts the timer down by RootScript.timescale.
    /// </summary>
    public static float disableControlsTimer;
    [HideInInspector] public bool showDevOptions;
    /// <summary>
    /// Index passed to LvlBuilderScript.GetLvlPieceInfo for the piece to place. The pick action
    /// changes it, and UpdateTileToPlaceInfo shows it as the cursor preview.
    /// </summary>
    internal int tileTypeToPlace = 1;
    /// <summary>
    /// Grid taken when play mode starts and put back by enterEditMode, so changes made to lvl
    /// during play do not carry into the editor.
    /// </summary>
    private string[,] prePlayModeLvl = new string[1,1];
    /// <summary>
    /// Snapshots of the whole grid, newest at index 0. Entry 0 matches the grid right after the
    /// latest CreateUndo, and the list never holds more than 100 entries. undoNr counts how many
    /// entries back from index 0 the shown grid is, with 0 meaning there is nothing to redo.
    /// </summary>
    private List<string[,]> lvlUndo = new List<string[,]>();
    /// <summary>
    /// Source of every action read in Update. Mode changes switch its current action map between
    /// "Editor" and "Player".
    /// </summary>
    private PlayerInput playerInput;
    
    //Triggers/Axes/Sticks
    private Vector2 lStick;
    /// <summary>
    /// True while the left stick is past the 0.2 dead zone. lStickInUseDoOnce marks the first frame
    /// of a push so that the step-repeat timer starts fresh.
    /// </summary>
    private bool lStickInUse;
    private bool lStickInUseDoOnce;
    private Vector2 rStick;
    /// <summary>
    /// rStickInUseDoOnce lets a horizontal push rotate only once, until the stick returns inside
    /// the dead zone.
    /// </summary>
    private bool rStickInUse;
    private bool rStickInUseDoOnce;
    private float rTrigger;
    /// <summary>
    /// Last frame's trigger values, kept so that a rise in value can be detected.
    /// </summary>
    private float prevRTrigger;
    private bool rTriggerPressed = false;   //Should only be set to true on same frame as press and false on all other frames
    private float lTrigger;
    private float prevLTrigger;
    private bool lTriggerPressed = false;   //Should only be set to true on same frame as press and false on all other frames
    /// <summary>
    /// Each button bool holds this frame's held state (a value above 0.5), and its DoOnce partner
    /// records that the press was seen. A and Y act on the frame they read released while DoOnce is
    /// still set; B, LB, RB and R3 act on the press frame.
    /// </summary>
    private bool aButton;
    private bool aButtonDoOnce;
    private bool bButton;
    private bool bButtonDoOnce;
    private bool yButton;
    private bool yButtonDoOnce;
    private bool xButtonDown;
    private bool xButton;        //Not to be confused with xButtonDown
    private bool xButtonDoOnce;  //Only for when holding controller, to bypass the yButtonDoOnce bug that occurs when you open the menu with Y while hovering over a piece that has more details (as the tile Selector turns into the PieceMenu Selector in the same frame that you release Y, which causes the menu to close again)
    private bool lbButton;
    private bool lbButtonDoOnce;
    private bool rbButton;
    private bool rbButtonDoOnce;
    private bool r3Button;
    private bool r3ButtonDoOnce;
    private bool l3Button;
    private bool l3ButtonDoOnce;
    private bool scrollButton;  //Not to be confused with scrollDirection and scrollButtonDoOnce
    private bool scrollButtonDoOnce;
    /// <summary>
    /// These come from each action's triggered flag, which is true only on the frame the action
    /// fires.
    /// </summary>
    private bool startButtonDown;
    private bool saveButtonDown;
    private bool copyButtonDown;
    private bool pasteButtonDown;

    //Parameters for things like camera movement or mouse drag behavior
    private Vector3 scrollGrabPoint;        //Only for mouse, for drag-moving the camera when scrolling with mouse button
    private Vector3 scrollGrabScreenPoint;  //Only for mouse, for drag-moving the camera when scrolling with mouse button
    private Vector3 scrollGrabScreenCamOffset;  //Only for mouse, for drag-moving the camera when scrolling with mouse button
    /// <summary>
    /// True while R-Trigger reads above 0.5. It switches A, Y, LB, RB and R3 to their selection,
    /// undo and pick roles, and on a gamepad X to clipboard use.
    /// </summary>
    private bool altMode;
    /// <summary>
    /// Set on the first frame of altMode. The frame altMode drops while this is still set is the
    /// frame the selection gets committed.
    /// </summary>
    private bool altModeDoOnce;
    /// <summary>
    /// Ticks to wait between cursor steps while the left stick is held; tickTimer counts up to it.
    /// The first step is immediate, the second comes 10 ticks later, and after that steps come
    /// every 3/zoomAmount ticks (3 at zoom 1, 0.5 at zoom 6).
    /// </summary>
    private float tickRate;
    private float tickTimer;
    /// <summary>
    /// Kept between 1 and 6 by the zoom input; the camera's orthographicSize is 20 times this
    /// value.
    /// </summary>
    private float zoomAmount = 1;

    //Positions
    private Transform cursor;
    /// <summary>
    /// Grid cell under the cursor, held as whole numbers. It may lie outside the grid, and placing
    /// there grows the grid to meet it.
    /// </summary>
    internal Vector2 cursorPos;
    internal Vector2 cursorPosAdjusted;   //If we are pointing at a tile that occupies multiple spaces, then this will be pointing at the very first tile, otherwise it will be identical to cursorPos
    private Vector2 mousePos;

    //Tile behavior
    private Transform tilePreview;
    /// <summary>
    /// LvlBuilderScript.instance, taken in Start. Its lvl array is the grid that all editing reads
    /// and writes.
    /// </summary>
    private LvlBuilderScript lvlBuilder;
    internal GameObject gameAssets;
    internal GameObject lvlEditorAssets;
    /// <summary>
    /// Set by CheckIfOptionsAreAvailable. While it is true, the X-Button press is left out of the
    /// piece-menu handling in Update, and the hints offer piece options instead.
    /// </summary>
    internal bool optionsAvailable;
    /// <summary>
    /// Copied from the chosen piece's ObjSettingsScript by UpdateTileToPlaceInfo(true). They decide
    /// whether the rotate and mirror inputs act on the piece about to be placed.
    /// </summary>
    private bool tileTypeToPlaceAllowRotation;
    private bool tileTypeToPlaceAllowFlip;
    private ObjSettingsScript.FlipModes tileTypeToPlaceSpecialFlipMode;
    /// <summary>
    /// Quarter turns of the piece to place, from 0 to 3, shown counter-clockwise through
    /// Quaternion.Euler(0, 0, rot * 90); tileToPlaceFlip mirrors it on x. Both are stored into
    /// option 0 as the rotation, plus 5 when flipped.
    /// </summary>
    private int tileToPlaceRot;
    private bool tileToPlaceFlip;
    
    //Level Handling
    internal bool unsavedChanges;
    internal Camera editorCamera;
    internal Camera editorCanvasCamera;
    private TextMeshProUGUI editingLevelText;
    private TextMeshProUGUI onePieceWarningText;
    /// <summary>
    /// Ticks of display left for the one-per-level warning. It is set to 300 and counted down with
    /// RootScript.unscaledTimescale, and the text hides when it reaches zero.
    /// </summary>
    private float onePieceWarningTextTimer;
    public AudioMixer theAudioMixer;

    //Undo
    private int undoNr = 0;
    
    //Input
    internal bool gamepad;

    //Selection
    private List<Vector2> selectedTiles = new List<Vector2>();
    /// <summary>
    /// Parent of the marker objects for the cells in selectedTiles. That list holds the picked
    /// cells, storing a multi-cell piece as its main cell plus each extra cell. The holder is made
    /// on first use and destroyed to remove every marker at once.
    /// </summary>
    private Transform tileMarkersHolder;
    /// <summary>
    /// Rectangular copy of the selection's bounding box, indexed from its bottom-left; cells in the
    /// box that were not picked stay null. It becomes a 0x0 array when a move ends.
    /// </summary>
    private string[,] selectedTilesCommited;
    /// <summary>
    /// The selection's bottom-left minus the cursor cell at commit time. The carried block is drawn
    /// and placed at cursorPos plus this offset.
    /// </summary>
    private Vector2 selectionCursorOffset;
    /// <summary>
    /// Grid that CancelMove returns to. It is taken when a move or paste starts and refreshed after
    /// each stamp.
    /// </summary>
    private string[,] preMoveLvl;
    /// <summary>
    /// True while a committed or pasted block follows the cursor; most buttons switch to move
    /// actions while it is set.
    /// </summary>
    private bool isMovingTiles;
    /// <summary>
    /// A drag starts when the cursor changes cell with A or Y held and no block carried.
    /// dragSelectStart is the cell the cursor left.
    /// </summary>
    private bool isDragSelecting;
    private Vector2 dragSelectStart;
    /// <summary>
    /// Clone of a carried block and its cursor offset, filled by copy and read by paste. Both
    /// directions clone, so rotating or flipping the carried block leaves the clipboard as it was
    /// copied.
    /// </summary>
    private string[,] selectionClipboard;
    private Vector2 selectionCursorOffsetClipboard;

    //Poorly patched enemy-testing system
    internal string nameOfLevelLoadedInEditMode;

    //Gizmos
    private Transform gizmosHolder;
    /// <summary>
    /// Request flag that edits set; the end of Update rebuilds the gizmos once and clears it. The
    /// gizmo holder made by BuildGizmos parents every node and line, so destroying it removes them
    /// all.
    /// </summary>
    internal bool doBuildGizmos;

    #region SpecialFlipModes

    /// <summary>
    /// Maps a rotation value to its mirror for pieces that mirror by turning rather than by scale.
    /// FlipWhenUpIsUpOrDown swaps 0 and 2, FlipWhenUpIsRightOrLeft swaps 1 and 3, and
    /// SpecialPipeFlip swaps 0 with 3 and 1 with 2. Any other mode or value comes back unchanged,
    /// so 1 with FlipWhenUpIsUpOrDown stays 1.
    /// </summary>
    private int ProcessSpecialFlipMode(int curRotValue, ObjSettingsScript.FlipModes flipMode)
    {
        if(flipMode == ObjSettingsScript.FlipModes.FlipWhenUpIsUpOrDown)
        {
            if(curRotValue == 0)
            {
                curRotValue = 2;
            }
            else if(curRotValue == 2)
            {
                curRotValue = 0;
            }
        }
        else if(flipMode == ObjSettingsScript.FlipModes.FlipWhenUpIsRightOrLeft)
        {
            if (curRotValue == 1)
            {
                curRotValue = 3;
            }
            else if (curRotValue == 3)
            {
                curRotValue = 1;
            }
        }
        else if(flipMode == ObjSettingsScript.FlipModes.SpecialPipeFlip)
        {
            if (curRotValue == 0)
            {
                curRotValue = 3;
            }
            else if (curRotValue == 3)
            {
                curRotValue = 0;
            }
            else if (curRotValue == 2)
            {
                curRotValue = 1;
            }
            else if (curRotValue == 1)
            {
                curRotValue = 2;
            }
        }
        return curRotValue;
    }
    #endregion

    #region Undo/Redo
    /// <summary>
    /// Empties the history; callers follow it with CreateUndo so the newly loaded grid becomes the
    /// base entry.
    /// </summary>
    void ResetUndo()
    {
        undoNr = 0;
        lvlUndo.Clear();
    }

    /// <summary>
    /// Records the grid after an edit. Entries before undoNr are states that were undone, so they
    /// are dropped first. With [S3, S2, S1] and undoNr 1 (showing S2), a new edit S4 gives [S4, S2,
    /// S1], and redo to S3 is gone. The clone keeps later edits to lvl out of the stored snapshot.
    /// </summary>
    public void CreateUndo()
    {
        lvlUndo.RemoveRange(0, undoNr);     //If we had done some undo's before, this would ignore those
        undoNr = 0;
        lvlUndo.Insert(0, ((string[,])(lvlBuilder.lvl.Clone())));
        // Inserting at 0 makes index 100 the oldest entry, so a 101st entry is trimmed straight
        // back off.
        if(lvlUndo.Count > 100)
        {
            lvlUndo.RemoveAt(100);
        }

        unsavedChanges = true;
        UpdateEditingLevelUIText();
    }

    /// <summary>
    /// Steps one entry older. The bound keeps undoNr on a real entry, so with three entries undoNr
    /// reaches 2 at most. The loaded entry is cloned again so that edits made after an undo leave
    /// the history untouched.
    /// </summary>
    void Undo()
    {
        if(undoNr < lvlUndo.Count - 1)
        {
            undoNr += 1;
            lvlBuilder.lvl = lvlUndo[undoNr].Clone() as string[,];
            lvlBuilder.BuildLevel();

            unsavedChanges = true;
            UpdateEditingLevelUIText();
        }
    }

    /// <summary>
    /// Steps one entry newer, down to lvlUndo[0], the latest recorded state.
    /// </summary>
    void Redo()
    {
        if(undoNr > 0)
        {
            undoNr -= 1;
            lvlBuilder.lvl = lvlUndo[undoNr].Clone() as string[,];
            lvlBuilder.BuildLevel();

            unsavedChanges = true;
            UpdateEditingLevelUIText();
        }
    }
    #endregion

    #region TileSelection
    /// <summary>
    /// Adds or removes the piece covering tilePos. The position is first resolved to the piece's
    /// main cell. The membership test stops double adds and stops removals of cells that are not
    /// listed, and empty cells (type 0) are ignored.
    /// </summary>
    void AddToOrRemoveFromTileSelection(Vector2 tilePos, bool add)
    {
        Vector2 adjustedPos = GetAdjustedTilePos(tilePos);
        if ((add && !selectedTiles.Contains(adjustedPos)) || (!add && selectedTiles.Contains(adjustedPos)))
        {
            // Type at the main cell; 0 means there is nothing to select.
            int curTileType = lvlBuilder.GetTileTypeAsInt((int)adjustedPos.x, (int)adjustedPos.y);
            if(curTileType != 0)
            {
                //Create holder if needed
                if (tileMarkersHolder == null)
                {
                    // The holder is parented under the level holder; ClearTileSelectionMarkers
                    // destroys it along with every marker.
                    tileMarkersHolder = new GameObject("TileMarkersHolder").transform;
                    tileMarkersHolder.parent = lvlBuilder.lvlHolder.transform;
                }

                //Track of all selected tiles
                if (add)
                {
                    selectedTiles.Add(adjustedPos);
                }
                else
                {
                    selectedTiles.Remove(adjustedPos);
                }

                //Do extra stuff for multi-tile objects
                var lvlPieceInfo = lvlBuilder.GetLvlPieceInfo(curTileType);
                if (lvlPieceInfo != null)
                {
                    ObjSettingsScript objSettingsScript = lvlPieceInfo.refObj.GetComponent<ObjSettingsScript>();
                    if(!(objSettingsScript == null))
                    {
                        if(objSettingsScript.occupyExtraTiles.Length >= 1)
                        {
                            // Option 0 carries orientation only for pieces that may rotate or
                            // flip; other pieces use 0, meaning no turn and no mirror.
                            bool hasOrientation = objSettingsScript.allowFlip || objSettingsScript.allowRotation;
                            int curOptionValue = hasOrientation ? lvlBuilder.GetOptionValue(adjustedPos, 0) : 0;
                            // Option 0 packs rotation and mirror together: 0 to 3 is the rotation,
                            // and 5 to 8 is the same rotation mirrored. For example, 7 gives flipY
                            // true and rotValue 2.
                            bool flipY = curOptionValue >= 5;
                            int rotValue = (curOptionValue >= 5 ? curOptionValue - 5 : curOptionValue);

                            // Extra cells are offsets from the main cell, already turned for
                            // this rotation and flip. A piece that cannot rotate or flip uses
                            // the unturned offsets.
                            Vector2[] adjustedPosAlt = objSettingsScript.GetAdjustedOccupyExtraTiles(rotValue, flipY);
                            // Extra cells are listed and marked here; the main cell's marker is
                            // handled after this block.
                            foreach (Vector2 altTilePos in adjustedPosAlt)
                            {
                                if (add)
                                {
                                    selectedTiles.Add(adjustedPos + altTilePos);
                                    VisuallyMarkTileSelection(adjustedPos + altTilePos);
                                }
                                else
                                {
                                    selectedTiles.Remove(adjustedPos + altTilePos);
                                    RemoveVisualMarkTileSelection(adjustedPos + altTilePos);
                                }
                            }
                        }
                    }
                }

                //Do visuals
                if (add)
                {
                    VisuallyMarkTileSelection(adjustedPos);
                }
                else
                {
                    RemoveVisualMarkTileSelection(adjustedPos);
                }

            }
        }
    }

    void VisuallyMarkTileSelection(Vector2 tilePos)
    {
        // Loads the marker prefab from Resources on each call and places it at the cell's world
        // position. tileMarkersHolder must already exist, which the caller ensures.
        Transform tileMarker = Instantiate(Resources.Load("lvlEditor/TileSelectorMarked") as GameObject).transform;
        tileMarker.parent = tileMarkersHolder;
        tileMarker.position = tilePos * LvlBuilderScript.tileSize;
    }

    void RemoveVisualMarkTileSelection(Vector2 tilePos)
    {
        // GetComponentsInChildren also returns the holder's own Transform, so the holder is
        // skipped below. Only the first marker within 0.1 units of the cell is destroyed, matching
        // one marker per add.
        Transform[] children = tileMarkersHolder.GetComponentsInChildren<Transform>();
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i] != tileMarkersHolder && Vector2.Distance(children[i].position, tilePos * LvlBuilderScript.tileSize) < 0.1f)
            {
                Destroy(children[i].gameObject);
                break;
            }
        }
    }

    /// <summary>
    /// Ends a selection: the holder goes with all its markers, and the list is emptied. Update
    /// calls this once a selection has been committed into selectedTilesCommited.
    /// </summary>
    void ClearTileSelectionMarkers()
    {
        if (tileMarkersHolder != null)
        {
            Destroy(tileMarkersHolder.gameObject);
        }
        selectedTiles.Clear();
    }

    /// <summary>
    /// Lifts the selected cells off the grid into selectedTilesCommited so that they follow the
    /// cursor. It returns false and changes nothing when nothing is selected. The grid is cloned
    /// first so CancelMove can put everything back.
    /// </summary>
    bool CommitToSelection()
    {
        if(selectedTiles.Count > 0)
        {
            //For undo
            preMoveLvl = lvlBuilder.lvl.Clone() as string[,];

            //Get total span
            Vector2 startPos = new Vector2(float.MaxValue, float.MaxValue);
            // Bounding box over every selected cell. For example, (2,3), (4,3) and (3,5) give
            // start (2,3), end (4,5) and span (2,2).
            Vector2 endPos = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2 selectedTilePos in selectedTiles)
            {
                if(selectedTilePos.x < startPos.x)
                {
                    startPos.x = selectedTilePos.x;
                }
                if (selectedTilePos.y < startPos.y)
                {
                    startPos.y = selectedTilePos.y;
                }
                if (selectedTilePos.x > endPos.x)
                {
                    endPos.x = selectedTilePos.x;
                }
                if (selectedTilePos.y > endPos.y)
                {
                    endPos.y = selectedTilePos.y;
                }
            }
            Vector2 selectionSpan = endPos - startPos;

            //Remember where cursor for the selection is compared to the start pos of the selection
            selectionCursorOffset = startPos - cursorPos;

            //Copy over lvl tiles into committed selection
            selectedTilesCommited = new string[(int)selectionSpan.x+1, (int)selectionSpan.y+1];
            foreach (Vector2 selectedTilePos in selectedTiles)
            {
                Vector2 selectedTilePosWithStartOffset = selectedTilePos - startPos;
                // Selected cells outside the grid are skipped so they never index past it.
                if (IsPosWithinBoundsOfLevel(selectedTilePos))
                {
                    // Reference cells ("AxB") are stored as "-1" rather than copied; only the main
                    // cell carries the piece's type and options into the block.
                    if(!lvlBuilder.lvl[(int)selectedTilePos.x, (int)selectedTilePos.y].Contains("x"))
                    {
                        selectedTilesCommited[(int)selectedTilePosWithStartOffset.x, (int)selectedTilePosWithStartOffset.y] = lvlBuilder.lvl[(int)selectedTilePos.x, (int)selectedTilePos.y];
                    }
                    else
                    {
                        selectedTilesCommited[(int)selectedTilePosWithStartOffset.x, (int)selectedTilePosWithStartOffset.y] = "-1";
                    }
                }
            }

            //Generate clone visuals
            GeneratePreviewForComittedSelection();

            //Clear out stuff in the original section
            foreach (Vector2 selectedTilePos in selectedTiles)
            {
                // The originals are cleared only after the copy and preview are built, so the
                // block keeps what was lifted.
                if (IsPosWithinBoundsOfLevel(selectedTilePos))
                {
                    lvlBuilder.lvl[(int)selectedTilePos.x, (int)selectedTilePos.y] = "0";
                }
            }
            // Emptying cells can let the grid shrink. With a gamepad, the cells cut from the
            // bottom-left are subtracted from cursorPos. With the mouse, cursorPos is recomputed
            // from the pointer every frame, so the camera moves instead to keep the same tiles
            // under it.
            Vector2 shrunkFieldAmount = ShrinkFieldIfNeeded();
            if (gamepad)
            {
                cursorPos -= shrunkFieldAmount;
            }
            else
            {
                editorCamera.transform.position -= new Vector3(shrunkFieldAmount.x, shrunkFieldAmount.y, 0) * LvlBuilderScript.tileSize;
            }
            // Rebuilds so the level shows the gap left by the lifted cells.
            lvlBuilder.BuildLevel();

            isMovingTiles = true;

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Copies the carried block to the clipboard, but only while a block is being moved and it
    /// holds at least one cell.
    /// </summary>
    void CopyCommittedSelectionToClipboard()
    {
        if (isMovingTiles && selectedTilesCommited != null && selectedTilesCommited.Length > 0)
        {
            selectionClipboard = selectedTilesCommited.Clone() as string[,];
            selectionCursorOffsetClipboard = selectionCursorOffset;
        }
    }

    /// <summary>
    /// Pastes the clipboard as a new carried block. Unlike CommitToSelection, nothing is cleared
    /// from the grid, so placing it adds a copy. preMoveLvl is taken so that cancelling simply
    /// drops the paste.
    /// </summary>
    void LoadCommittedSelectionFromClipboard()
    {
        if(!isMovingTiles && selectionClipboard != null && selectionClipboard.Length > 0)
        {
            preMoveLvl = lvlBuilder.lvl.Clone() as string[,];
            selectedTilesCommited = selectionClipboard.Clone() as string[,];
            selectionCursorOffset = selectionCursorOffsetClipboard;

            //Generate clone visuals
            GeneratePreviewForComittedSelection();
            isMovingTiles = true;
        }
    }

    /// <summary>
    /// Rebuilds the cursor preview for the carried block. ClearPreview replaces the holder, then
    /// one preview is made per cell at (i, j) plus selectionCursorOffset in tile units, using the
    /// selection material variant. Cells whose type is not positive draw nothing, because
    /// CreatePreview skips them.
    /// </summary>
    void GeneratePreviewForComittedSelection()
    {
        ClearPreview();
        for (int i = 0; i < selectedTilesCommited.GetLength(0); i++)
        {
            for(int j = 0; j < selectedTilesCommited.GetLength(1); j++)
            {
                int optionValue = lvlBuilder.GetOptionValueFromString(selectedTilesCommited[i, j], 0);
                bool flipY = optionValue >= 5;
                int rotValue = 0;
                // -999 marks a cell without an option 0; such cells are drawn unturned.
                if (optionValue != -999)
                {
                    rotValue = (optionValue >= 5 ? optionValue - 5 : optionValue);
                }
                CreatePreview(lvlBuilder.GetTileTypeAsIntFromString(selectedTilesCommited[i,j]), (new Vector2(i, j) + selectionCursorOffset) * LvlBuilderScript.tileSize, flipY, rotValue, true);
            }
        }
    }

    /// <summary>
    /// Mirrors the carried block left to right. Column i takes column width-1-i, so in a 3-wide
    /// block columns 0 and 2 swap and column 1 stays. Each piece's orientation is then mirrored as
    /// well.
    /// </summary>
    void FlipCommittedSelection()
    {
        int originalWidth = selectedTilesCommited.GetLength(0);
        int originalHeight = selectedTilesCommited.GetLength(1);
        string[,] newArray = new string[originalWidth, originalHeight];

        for (int i = 0; i < originalWidth; i++)
        {
            for (int j = 0; j < originalHeight; j++)
            {
                newArray[i, j] = selectedTilesCommited[originalWidth - 1 - i, j];

                //Mirror the option value / flip
                int optionValue = lvlBuilder.GetOptionValueFromString(newArray[i, j], 0);
                // Only cells with an option 0 can carry an orientation.
                if (optionValue != -999)
                {
                    var lvlPieceInfo = lvlBuilder.GetLvlPieceInfo(lvlBuilder.GetTileTypeAsIntFromString(newArray[i, j]));
                    ObjSettingsScript.AdjustedItemInfo itemInfo = new ObjSettingsScript.AdjustedItemInfo(lvlPieceInfo.refObj.GetComponent<ObjSettingsScript>(), gamepad);
                    ObjSettingsScript objSettingsScript = itemInfo.settings;
                    // Pieces that can neither scale-mirror nor use a special flip mode keep their
                    // option value.
                    if (objSettingsScript != null && (objSettingsScript.allowFlip || objSettingsScript.specialFlipMode != ObjSettingsScript.FlipModes.None))
                    {
                        //Normal flip mode
                        if (objSettingsScript.allowFlip)
                        {
                            //Adjust option value
                            if (optionValue >= 5)
                            {
                                // Mirroring a flipped piece unflips it. Rotations 1 and 3 trade
                                // places because a horizontal mirror reverses quarter turns, while
                                // 0 and 2 stay; for example, 6 becomes 3.
                                optionValue -= 5;
                                if (optionValue == 1)
                                {
                                    optionValue = 3;
                                }
                                else if (optionValue == 3)
                                {
                                    optionValue = 1;
                                }
                            }
                            else
                            {
                                // Unflipped pieces get the same 1/3 swap and then gain the flip,
                                // so 1 becomes 8 and 0 becomes 5.
                                if (optionValue == 1)
                                {
                                    optionValue = 3;
                                }
                                else if (optionValue == 3)
                                {
                                    optionValue = 1;
                                }
                                optionValue += 5;
                            }

                            //Apply changes to grid
                            char[] c = newArray[i, j].ToCharArray();
                            // Writes the new value as a single character two places after the
                            // first "." in the cell string. Scale-mirror values stay between 0 and
                            // 8, so one digit is enough.
                            c[newArray[i, j].IndexOf(".") + 2] = optionValue.ToString()[0];
                            newArray[i, j] = new string(c);
                        }
                        //Special flip mode (let the Rot value handle it)
                        else
                        {
                            // Special flip mode pieces store no mirror bit; their rotation is
                            // remapped instead.
                            optionValue = ProcessSpecialFlipMode(optionValue, objSettingsScript.specialFlipMode);

                            //Apply changes to grid
                            char[] c = newArray[i, j].ToCharArray();
                            c[newArray[i, j].IndexOf(".") + 2] = optionValue.ToString()[0];
                            newArray[i, j] = new string(c);
                        }
                    }
                }
            }
        }
        // newArray replaces the block only after every cell has been read from the old one,
        // because the reads and writes use mirrored indexes.
        selectedTilesCommited = newArray;

        //Generate clone visuals
        GeneratePreviewForComittedSelection();
    }

    /// <summary>
    /// Turns the carried block a quarter turn, and the new array swaps width and height. Turning
    /// right (clockwise) moves old cell (x, y) to (y, width-1-x); turning left moves it to
    /// (height-1-y, x). In a 3 by 2 block, old (0,0) goes to (0,2) on a right turn and to (1,0) on
    /// a left turn.
    /// </summary>
    void RotateCommittedSelection(bool rotateRight)
    {
        int originalWidth = selectedTilesCommited.GetLength(0);
        int originalHeight = selectedTilesCommited.GetLength(1);
        string[,] newArray = new string[originalHeight, originalWidth];

        for (int i=0;i< originalWidth;i++)
        {
            for (int j = 0; j < originalHeight; j++)
            {
                if (rotateRight)
                {
                    newArray[j, i] = selectedTilesCommited[originalWidth - 1 - i, j];
                }
                else
                {
                    newArray[j, i] = selectedTilesCommited[i, originalHeight - 1 - j];
                }

                //Rotate the option value
                int optionValue = lvlBuilder.GetOptionValueFromString(newArray[j, i], 0);
                if (optionValue != -999)
                {
                    var lvlPieceInfo = lvlBuilder.GetLvlPieceInfo(lvlBuilder.GetTileTypeAsIntFromString(newArray[j, i]));
                    ObjSettingsScript.AdjustedItemInfo itemInfo = new ObjSettingsScript.AdjustedItemInfo(lvlPieceInfo.refObj.GetComponent<ObjSettingsScript>(), gamepad);
                    ObjSettingsScript objSettingsScript = itemInfo.settings;
                    // Only rotatable pieces change option 0; others keep theirs and are moved with
                    // the block but not turned.
                    if (objSettingsScript != null && objSettingsScript.allowRotation)
                    {
                        // Left turns add a quarter and right turns take one away, wrapping within
                        // 0 to 3, or within 5 to 8 for mirrored pieces. So 3 turned left becomes
                        // 0, 8 left becomes 5, 0 right becomes 3, and 5 right becomes 8.
                        if (!rotateRight)
                        {
                            optionValue += 1;
                            if (optionValue == 4)
                            {
                                optionValue = 0;
                            }
                            else if (optionValue == 9)
                            {
                                optionValue = 5;
                            }
                        }
                        else
                        {
                            optionValue -= 1;
                            if (optionValue == -1)
                            {
                                optionValue = 3;
                            }
                            else if (optionValue == 4)
                            {
                                optionValue = 8;
                            }
                        }

                        //Apply changes to grid
                        char[] c = newArray[j, i].ToCharArray();
                        c[newArray[j, i].IndexOf(".") + 2] = optionValue.ToString()[0];
                        newArray[j, i] = new string(c);
                    }
                }
            }
        }
        // selectionCursorOffset is left unchanged, so the turned block keeps its bottom-left at
        // the same place relative to the cursor.
        selectedTilesCommited = newArray;

        //Generate clone visuals
        GeneratePreviewForComittedSelection();
    }

    /// <summary>
    /// Writes the carried block into the grid at cursorPos plus selectionCursorOffset. With
    /// clearAfterPlonk false, the block stays on the cursor for more stamps. Each stamp grows the
    /// grid first, trims it afterwards and records an undo entry.
    /// </summary>
    void PlonkDownCommittedSelection(bool clearAfterPlonk)
    {
        Vector2 placementCursorPos = cursorPos + selectionCursorOffset;
        Vector2 botLeftRelToCursor = placementCursorPos;
        Vector2 topRightRelToCursor = new Vector2(selectedTilesCommited.GetLength(0), selectedTilesCommited.GetLength(1)) + placementCursorPos;  //Does not have -1 because it's an extreme which will be outside the grid instead of a cell in it
        // Expansion adds cells on the bottom-left side, which shifts every coordinate. The
        // returned amount is added to the placement point and to cursorPos or the camera, so the
        // block lands on the intended tiles.
        Vector2 fieldResizedBy = ExpandFieldIfNeeded(botLeftRelToCursor, topRightRelToCursor);
        placementCursorPos += fieldResizedBy;
        if (gamepad)
        {
            cursorPos += fieldResizedBy;
        }
        else
        {
            editorCamera.transform.position += new Vector3(fieldResizedBy.x, fieldResizedBy.y, 0) * LvlBuilderScript.tileSize;
        }

        for (int i = 0; i < selectedTilesCommited.GetLength(0); i++)
        {
            for (int j = 0; j < selectedTilesCommited.GetLength(1); j++)
            {
                // Null and "0" cells are gaps in the box and leave the grid cell below them
                // unchanged; every other cell overwrites.
                if (selectedTilesCommited[i, j] != "0" && !string.IsNullOrEmpty(selectedTilesCommited[i, j]))
                {
                    int curTileType = lvlBuilder.GetTileTypeAsIntFromString(selectedTilesCommited[i, j]);
                    if (lvlBuilder.GetLvlPieceInfo(curTileType) != null)
                    {
                        ObjSettingsScript objSettings = lvlBuilder.GetLvlPieceInfo(curTileType).refObj.GetComponent<ObjSettingsScript>();
                        // A one-per-level piece is skipped if the grid already holds one, for
                        // example a second copy stamped from the clipboard.
                        if (!(objSettings != null && objSettings.onlyAllowOneOfTileTypeInLevel && CountNrOfTilesOfTypeInLevel(curTileType) >= 1))
                        {
                            lvlBuilder.lvl[(int)placementCursorPos.x + i, (int)placementCursorPos.y + j] = selectedTilesCommited[i, j];
                        }
                    }
                }
            }
        }
        if (clearAfterPlonk)
        {
            ClearCommittedSelection();
        }

        //Update visuals and such
        Vector2 shrunkFieldAmount = ShrinkFieldIfNeeded();
        if (gamepad)
        {
            cursorPos -= shrunkFieldAmount;
        }
        else
        {
            editorCamera.transform.position -= new Vector3(shrunkFieldAmount.x, shrunkFieldAmount.y, 0) * LvlBuilderScript.tileSize;
        }
        // The undo entry records the stamped grid. preMoveLvl is then refreshed, so a later cancel
        // while the block is still carried keeps this stamp.
        CreateUndo();
        preMoveLvl = lvlBuilder.lvl.Clone() as string[,];
        lvlBuilder.BuildLevel();
    }

    /// <summary>
    /// Puts back the grid taken when the move or paste began, or at the last stamp. This restores
    /// the cells CommitToSelection cleared and then ends the move.
    /// </summary>
    void CancelMove()
    {
        lvlBuilder.lvl = preMoveLvl.Clone() as string[,];
        lvlBuilder.BuildLevel();
        ClearCommittedSelection();
    }

    /// <summary>
    /// Ends a move without touching the grid. The 0x0 array, rather than null, keeps Length checks
    /// valid, and the cursor preview returns to the single piece with rotation and flip reset.
    /// </summary>
    void ClearCommittedSelection()
    {
        selectedTilesCommited = new string[0, 0];
        UpdateTileToPlaceInfo(true);
        isMovingTiles = false;
    }

    /// <summary>
    /// Applies a finished drag box, or else the single cursor cell, to the selection. Box bounds
    /// are inclusive: a start of (5,2) and cursor (3,4) give bottom-left (3,2), span (2,2) and nine
    /// cells.
    /// </summary>
    void SelectionLogic(bool addToSelection)
    {
        if (isDragSelecting)
        {
            BoxSelectorScript.instance.Hide();
            Vector2 span = new Vector2(Mathf.Abs(cursorPos.x - dragSelectStart.x), Mathf.Abs(cursorPos.y - dragSelectStart.y));
            Vector2 botLeft = new Vector2(Mathf.Min(dragSelectStart.x, cursorPos.x), Mathf.Min(dragSelectStart.y, cursorPos.y));
            for (int i = 0; i <= span.x; i++)
            {
                for (int j = 0; j <= span.y; j++)
                {
                    AddToOrRemoveFromTileSelection(botLeft + new Vector2(i, j), addToSelection);
                }
            }
            isDragSelecting = false;
        }
        else
        {
            AddToOrRemoveFromTileSelection(cursorPos, addToSelection);
        }
    }

    /// <summary>
    /// Fills or clears the dragged box with typeId through SetCurrentTileToValue. That method works
    /// on cursorPos, so the cursor is walked over each cell and restored afterwards. The grid grows
    /// once for the whole box, and the level is built once at the end rather than per cell.
    /// </summary>
    void FillBoxSelect(int typeId)
    {
        BoxSelectorScript.instance.Hide();
        Vector2 span = new Vector2(Mathf.Abs(cursorPos.x - dragSelectStart.x), Mathf.Abs(cursorPos.y - dragSelectStart.y));
        Vector2 botLeft = new Vector2(Mathf.Min(dragSelectStart.x, cursorPos.x), Mathf.Min(dragSelectStart.y, cursorPos.y));
        Vector2 topRight = new Vector2(Mathf.Max(dragSelectStart.x, cursorPos.x), Mathf.Max(dragSelectStart.y, cursorPos.y));

        Vector2 fieldResizedBy = Vector2.zero;
        if (typeId != 0)    //Only if we are placing, otherwise it doesn't matter how small the boundaries are (makes sense with graph paper mindset)
        {
            fieldResizedBy = ExpandFieldIfNeeded(botLeft, topRight);
        }
        botLeft += fieldResizedBy;
        // Where the cursor cell ends up after the grid grows at the bottom-left; cursorPos is set
        // back to this after the loop.
        Vector2 realCursorPos = cursorPos + fieldResizedBy;

        // With a gamepad the camera follows the cursor, so only the mouse case moves the camera
        // here.
        if (!gamepad)
        {
            editorCamera.transform.position += new Vector3(fieldResizedBy.x, fieldResizedBy.y, 0) * LvlBuilderScript.tileSize;
        }

        for (int i = 0; i <= span.x; i++)
        {
            for (int j = 0; j <= span.y; j++)
            {
                cursorPos = botLeft + new Vector2(i, j);
                cursorPosAdjusted = GetAdjustedCursorPos();
                // Building and resizing are off for each cell: the box was grown above, and
                // shrinking happens once after the loop.
                SetCurrentTileToValue(typeId, false, true);
            }
        }
        cursorPos = realCursorPos;
        Vector2 shrunkFieldAmount = ShrinkFieldIfNeeded();
        if (gamepad)
        {
            cursorPos -= shrunkFieldAmount;
        }
        else
        {
            editorCamera.transform.position -= new Vector3(shrunkFieldAmount.x, shrunkFieldAmount.y, 0) * LvlBuilderScript.tileSize;
        }
        cursorPosAdjusted = GetAdjustedCursorPos();
        CheckIfOptionsAreAvailable();
        lvlBuilder.BuildLevel();
        doBuildGizmos = true;
        isDragSelecting = false;
    }
    #endregion

    #region PositionAndResizeLogic
    /// <summary>
    /// Scans every cell; this count enforces pieces marked onlyAllowOneOfTileTypeInLevel.
    /// </summary>
    public int CountNrOfTilesOfTypeInLevel(int tileTypeNr)
    {
        int count = 0;
        for (int i = 0; i < lvlBuilder.lvl.GetLength(0); i++)
        {
            for (int j = 0; j < lvlBuilder.lvl.GetLength(1); j++)
            {
                if(lvlBuilder.GetTileTypeAsInt(i, j) == tileTypeNr)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Sets every cell of the given type to "0" except the one at pos, which is kept even if it
    /// matches.
    /// </summary>
    public void ClearAllTilesOfTypeExceptAtPos(Vector2 pos, int tileTypeToClear)
    {
        for (int i = 0; i < lvlBuilder.lvl.GetLength(0); i++)
        {
            for (int j = 0; j < lvlBuilder.lvl.GetLength(1); j++)
            {
                if(((int)pos.x != i || (int)pos.y != j) && lvlBuilder.GetTileTypeAsInt(i, j) == tileTypeToClear)
                {
                    lvlBuilder.lvl[i, j] = "0";
                }
            }
        }
    }

    /// <summary>
    /// True for cells outside the grid and for cells holding null or ""; a cell holding "0" counts
    /// as not empty here.
    /// </summary>
    public bool IsTileNullOrZero(Vector2 pos)
    {
        return (IsPosWithinBoundsOfLevel(pos) && LvlBuilderScript.instance.lvl[(int)pos.x, (int)pos.y] != null && LvlBuilderScript.instance.lvl[(int)pos.x, (int)pos.y] != "") ? false : true;
    }

    /// <summary>
    /// Follows a reference cell to its piece's main cell, so "12x7" gives (12,7). Any other cell,
    /// including one outside the grid, returns pos unchanged.
    /// </summary>
    public Vector2 GetAdjustedTilePos(Vector2 pos)
    {
        if(!IsTileNullOrZero(pos) && LvlBuilderScript.instance.lvl[(int)pos.x, (int)pos.y].Contains("x"))
        {
            string[] splitCoords = LvlBuilderScript.instance.lvl[(int)pos.x, (int)pos.y].Split("x");
            return new Vector2(float.Parse(splitCoords[0]), float.Parse(splitCoords[1]));
        }
        return pos;
    }

    public Vector2 GetAdjustedCursorPos()
    {
        return GetAdjustedTilePos(cursorPos);
    }

    /// <summary>
    /// Returns the raw cell string at cursorPosAdjusted; callers must check bounds first.
    /// </summary>
    public string GetAdjustedLvlTilePosBasedOnCursor()
    {
        Vector2 adjustedPos = cursorPosAdjusted;
        return LvlBuilderScript.instance.lvl[(int)adjustedPos.x, (int)adjustedPos.y];
    }

    /// <summary>
    /// Marks options as available when the part of the adjusted cursor cell between its first and
    /// second "." is longer than two characters. For example, "4.abc" counts, while "4.ab" and "4"
    /// do not.
    /// </summary>
    void CheckIfOptionsAreAvailable()
    {
        optionsAvailable = false;
        if (IsPosWithinBoundsOfLevel(cursorPosAdjusted))
        {
            string curPos = GetAdjustedLvlTilePosBasedOnCursor();
            if (curPos != null)
            {
                string[] curSplit = curPos.Split(".");
                if (curSplit.Length > 1)
                {
                    if (curSplit[1].Length > 2)
                    {
                        optionsAvailable = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bounds are half-open, from 0 up to but not including the array length on each axis.
    /// Positions are compared as floats, so callers pass whole-number cells.
    /// </summary>
    bool IsPosWithinBoundsOfLevel(Vector2 pos)
    {
        //Avoid errors on applying values
        if (pos.x >= 0 && pos.x < lvlBuilder.lvl.GetLength(0) && pos.y >= 0 && pos.y < lvlBuilder.lvl.GetLength(1))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Trims empty rows and columns from all four sides and returns how many were cut from the
    /// bottom-left, so callers can shift cursorPos or the camera by that amount. A grid with no
    /// filled cell becomes 0 by 0 and returns zero.
    /// </summary>
    Vector2 ShrinkFieldIfNeeded()
    {
        //First check if shrinking is needed, and how big of a shrink needs to happen
        Vector2 curBoundariesTopRight = new Vector2(lvlBuilder.lvl.GetLength(0), lvlBuilder.lvl.GetLength(1));
        // This ends up as the exclusive top-right of the filled area, while shrinkForCurBotLeft
        // gets the lowest filled column and row. A 10 by 8 grid filled in columns 2 to 5 and rows
        // 1 to 3 gives (6,4) and (2,1).
        Vector2 curBoundariesBotLeft = Vector2.zero;
        Vector2 shrinkForCurBotLeft = Vector2.one * float.MaxValue;
        bool atleastOneNonEmpty = false;
        for (int i = 0; i < curBoundariesTopRight.x; i++)
        {
            for (int j = 0; j < curBoundariesTopRight.y; j++)
            {
                if (!lvlBuilder.IsTileEmpty(i,j))
                {
                    curBoundariesBotLeft = new Vector2(Mathf.Max(i + 1, curBoundariesBotLeft.x), Mathf.Max(j + 1, curBoundariesBotLeft.y));
                    shrinkForCurBotLeft = new Vector2(Mathf.Min(i, shrinkForCurBotLeft.x), Mathf.Min(j, shrinkForCurBotLeft.y));
                    atleastOneNonEmpty = true;
                }
            }
        }       
        // With nothing filled the minimum would stay at float.MaxValue, so it is set to zero.
        if (!atleastOneNonEmpty)
        {
            shrinkForCurBotLeft = Vector2.zero;
        }

        // Trimming happens when either side has spare space. In the example above, (2,1) is cut
        // from the bottom-left and (4,4) from the top-right, giving a 4 by 3 grid and returning
        // (2,1).
        if (curBoundariesBotLeft != curBoundariesTopRight || shrinkForCurBotLeft != Vector2.zero)
        {
            Vector2 shrinkFieldFromBotLeftBy = shrinkForCurBotLeft;
            Vector2 shrinkFieldFromUpperRightBy = curBoundariesTopRight - curBoundariesBotLeft;

            //Create new array with the shrunk dimensions
            string[,] tempArray = new string[(int)(curBoundariesTopRight.x - shrinkFieldFromBotLeftBy.x - shrinkFieldFromUpperRightBy.x), (int)(curBoundariesTopRight.y - shrinkFieldFromBotLeftBy.y - shrinkFieldFromUpperRightBy.y)];
            for (int i = 0; i < curBoundariesTopRight.x; i++)
            {
                for (int j = 0; j < curBoundariesTopRight.y; j++)
                {
                    if (lvlBuilder.GetTileTypeAsInt(i, j) != 0)     //Just to make sure we aren't copying down unneeded "-1" elements
                    {
                        // Copies shift down and left by the bottom-left cut; cells of type 0 stay
                        // null in the new array.
                        tempArray[i - (int)shrinkFieldFromBotLeftBy.x, j - (int)shrinkFieldFromBotLeftBy.y] = lvlBuilder.lvl[i, j];
                    }
                }
            }

            //Apply shrunk array
            lvlBuilder.lvl = tempArray;
            return shrinkFieldFromBotLeftBy;
        }
        else
        {
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Grows the grid so both minPos and maxPos are inside it, and returns how far the old cells
    /// moved up and right. It does nothing and returns zero when both are already inside.
    /// </summary>
    Vector2 ExpandFieldIfNeeded(Vector2 minPos, Vector2 maxPos)
    {
        if (!IsPosWithinBoundsOfLevel(minPos) || !IsPosWithinBoundsOfLevel(maxPos) )
        {
            // Growth at the bottom-left is how far minPos lies below zero; growth at the top-right
            // is how far maxPos sits past the last index on each axis. A 10 by 8 grid with minPos
            // (-2,3) and maxPos (4,9) grows by (2,0) and (0,2), ending 12 by 10.
            Vector2 curBoundariesTopRight = new Vector2(lvlBuilder.lvl.GetLength(0), lvlBuilder.lvl.GetLength(1));
            string[,] tempArray = lvlBuilder.lvl;

            //Expand towards negative space
            Vector2 expandFieldBotLeftBy = new Vector2(Mathf.Abs(Mathf.Min(minPos.x,0)), Mathf.Abs(Mathf.Min(minPos.y,0)));
            Vector2 expandFieldUpperRightBy = new Vector2(Mathf.Abs(Mathf.Max(maxPos.x - curBoundariesTopRight.x + 1, 0)), Mathf.Abs(Mathf.Max(maxPos.y - curBoundariesTopRight.y + 1, 0)));
            tempArray = new string[(int)(curBoundariesTopRight.x + expandFieldBotLeftBy.x + expandFieldUpperRightBy.x), (int)(curBoundariesTopRight.y + expandFieldBotLeftBy.y + expandFieldUpperRightBy.y)];

            for (int i = 0; i < curBoundariesTopRight.x; i++)
            {
                for (int j = 0; j < curBoundariesTopRight.y; j++)
                {
                    if (!lvlBuilder.IsTileEmpty(i,j))
                    {
                        // Reference cells are rewritten with the shift so they still name their
                        // main cell: with a (2,0) shift, "3x4" becomes "5x4". Other filled cells
                        // move unchanged.
                        if (lvlBuilder.lvl[i, j].Contains("x"))
                        {
                            string[] splitCoords = lvlBuilder.lvl[i, j].Split("x");
                            tempArray[i + (int)expandFieldBotLeftBy.x, j + (int)expandFieldBotLeftBy.y] = (int.Parse(splitCoords[0]) + (int)expandFieldBotLeftBy.x) + "x" + (int.Parse(splitCoords[1]) + (int)expandFieldBotLeftBy.y);
                        }
                        else
                        {
                            tempArray[i + (int)expandFieldBotLeftBy.x, j + (int)expandFieldBotLeftBy.y] = lvlBuilder.lvl[i, j];
                        }
                    }
                }
            }

            lvlBuilder.lvl = tempArray;


            return expandFieldBotLeftBy;
        }
        else
        {
            return Vector2.zero;
        }
    }
    #endregion

    #region SetTileToValue
    /// <summary>
    /// Sets the cursor cell to piece v, where 0 erases, and writes its options and the reference
    /// cells of a multi-cell piece. resizeFieldIfNeeded grows the grid before writing and trims it
    /// after; buildLevel rebuilds the level and refreshes the option state.
    /// </summary>
    void SetCurrentTileToValue(int v, bool buildLevel, bool resizeFieldIfNeeded)   //The value is the index of the objects/prefabs array
    {
        int oldTileType = lvlBuilder.GetTileTypeAsInt((int)cursorPos.x, (int)cursorPos.y);
        if(v == oldTileType)       //Just to make sure we don't rebuild level if the new value is the same as the old one
        {
            return;
        }

        Vector2 curBoundariesTopRight = new Vector2(lvlBuilder.lvl.GetLength(0), lvlBuilder.lvl.GetLength(1));
        // Draws the grid's outline in the scene view for one second; this has no effect on the
        // grid.
        Debug.DrawLine(Vector3.zero, Vector3.right * curBoundariesTopRight.x * LvlBuilderScript.tileSize, Color.green, 1);
        Debug.DrawLine(Vector3.zero, Vector3.up * curBoundariesTopRight.y * LvlBuilderScript.tileSize, Color.green , 1);
        Debug.DrawLine(curBoundariesTopRight * LvlBuilderScript.tileSize, Vector3.right * curBoundariesTopRight.x * LvlBuilderScript.tileSize, Color.green, 1);
        Debug.DrawLine(curBoundariesTopRight * LvlBuilderScript.tileSize, Vector3.up * curBoundariesTopRight.y * LvlBuilderScript.tileSize, Color.green, 1);

        //Get some general info about the tile we are about to change
        bool posInBounds = IsPosWithinBoundsOfLevel(cursorPos);

        //A. If final result is nothing / an empty space
        //A.1. If cursor pos is occupied by a tile that occupies multiple spaces, use that tile as the one to delete
        if (posInBounds && (lvlBuilder.lvl[(int)cursorPos.x, (int)cursorPos.y] != null && lvlBuilder.lvl[(int)cursorPos.x, (int)cursorPos.y].Contains("x")))
        {
            // When the cursor is on a reference cell, the main cell of the piece it names is
            // cleared.
            string[] splitCoords = lvlBuilder.lvl[(int)cursorPos.x, (int)cursorPos.y].Split("x");
            lvlBuilder.lvl[int.Parse(splitCoords[0]), int.Parse(splitCoords[1])] = "0";
        }
        //A.2. Just remove normally
        if (v == 0)
        {
            if (posInBounds)
            {
                lvlBuilder.lvl[(int)cursorPos.x, (int)cursorPos.y] = "0";
            }
        }
        //B. If final result is something
        else
        {
            // A non-zero v must name a piece that GetLvlPieceInfo knows, since its refObj is read
            // without a check.
            var lvlPieceInfo = lvlBuilder.GetLvlPieceInfo(v);
            ObjSettingsScript objSettings = lvlPieceInfo.refObj.GetComponent<ObjSettingsScript>();

            //Check for invalid placement
            if (objSettings != null && objSettings.onlyAllowOneOfTileTypeInLevel && CountNrOfTilesOfTypeInLevel(v) >= 1)
            {
                onePieceWarningText.gameObject.SetActive(true);
                onePieceWarningText.text = "<b>" + LocalizationManager.GetTranslation(lvlPieceInfo.name) + "</b>" + (LocalizationManager.CurrentLanguage == "French France" ? " " : "") + ": " + LocalizationManager.GetTranslation("eLvlNoDuplicate");   //French has space by default
                onePieceWarningTextTimer = 300;
            }
            else
            {
                //Get occupyspace values for this object
                Vector2 botLeftOccupyRelativeToCursor = Vector2.zero;
                // Extent of the piece's cells relative to the cursor for the current rotation and
                // flip. Both corners start at zero, so the main cell is included; for example,
                // extra offsets (1,0) and (1,1) give (0,0) to (1,1).
                Vector2 topRightOccupyRelativeToCursor = Vector2.zero;
                if(objSettings != null)
                {
                    Vector2[] occupyTilesAdjustedForRotation = objSettings.GetAdjustedOccupyExtraTiles(tileToPlaceRot, tileToPlaceFlip);
                    foreach(Vector2 pos in occupyTilesAdjustedForRotation)
                    {
                        topRightOccupyRelativeToCursor.x = Mathf.Max(topRightOccupyRelativeToCursor.x, pos.x);
                        topRightOccupyRelativeToCursor.y = Mathf.Max(topRightOccupyRelativeToCursor.y, pos.y);
                        botLeftOccupyRelativeToCursor.x = Mathf.Min(botLeftOccupyRelativeToCursor.x, pos.x);
                        botLeftOccupyRelativeToCursor.y = Mathf.Min(botLeftOccupyRelativeToCursor.y, pos.y);
                    }
                }

                //Expand if needed
                if (resizeFieldIfNeeded)
                {
                    // The grid grows to cover that extent. cursorPos moves by the same amount in
                    // both modes because the writes below use it, and with the mouse the camera
                    // moves as well.
                    Vector2 fieldResizedBy = ExpandFieldIfNeeded(cursorPos + botLeftOccupyRelativeToCursor, cursorPos + topRightOccupyRelativeToCursor);
                    cursorPos += fieldResizedBy;
                    if (!gamepad)
                    {
                        editorCamera.transform.position += new Vector3(fieldResizedBy.x, fieldResizedBy.y, 0) * LvlBuilderScript.tileSize;
                    }
                    cursorPosAdjusted = GetAdjustedCursorPos();
                }

                //Add new item type to current cursor position
                lvlBuilder.lvl[(int)cursorPos.x, (int)cursorPos.y] = v.ToString();
                //Add default settings (since most settings aren't actually default)
                if (tileTypeToPlaceAllowRotation)  //No longer triggers on: allowFlip||; for backwards compatability of regular sawblades, just initiate optionValue with value 5, a sort of default value for flip
                {
                    // The cell string was just replaced by the bare type, so options left from the
                    // previous piece are gone before these are set; rotation 2 mirrored, for
                    // example, stores 7.
                    lvlBuilder.SetOptionValue(cursorPos, 0, tileToPlaceRot + (tileToPlaceFlip ? 5 : 0));
                }
                else if (tileToPlaceFlip)
                {
                    lvlBuilder.SetOptionValue(cursorPos, 0, 5);    //Set to default value for flip if flipping is even allowed
                }

                //Add normal adjustable settings with default values
                if (objSettings != null)
                {
                    // Each ObjSetting starts at its configured value, stored under its id on the
                    // main cell.
                    foreach (ObjSettingsScript.ObjSetting objSetting in objSettings.objSettings)
                    {
                        // Default settings go to cursorPos, like rotation and flip above.
                        lvlBuilder.SetOptionValue(cursorPos, objSetting.id, objSetting.value);
                    }

                    //Add extra tiles if it occupies multiple spaces
                    foreach (Vector2 pos in objSettings.GetAdjustedOccupyExtraTiles(tileToPlaceRot, tileToPlaceFlip))
                    {
                        // Offsets use the same rotation and flip as the extent computed above.
                        // When an offset lands on another piece's reference cell, that piece's
                        // main cell is cleared before the cell is taken over.
                        int tileX = (int)(cursorPos.x + pos.x);
                        int tileY = (int)(cursorPos.y + pos.y);
                        if (!IsTileNullOrZero(new Vector2(tileX, tileY)) && lvlBuilder.lvl[tileX, tileY].Contains("x"))  //If the extra tile is already occupied by another object with it's own main x-coordinate
                        {
                            Vector2 correctedAdjustedPos = GetAdjustedTilePos(new Vector2(tileX, tileY));
                            lvlBuilder.lvl[(int)correctedAdjustedPos.x, (int)correctedAdjustedPos.y] = "0";
                        }
                        // A reference is the main cell's coordinates joined by "x", such as "3x4".
                        // Whole-number floats print without decimals, so GetAdjustedTilePos can
                        // parse them back.
                        lvlBuilder.lvl[tileX, tileY] = cursorPos.x + "x" + cursorPos.y;
                    }
                }
            }            
        }

        //Always build level since we don't know where player will place something (and we could erase something that affects the level)
        if (buildLevel)
        {
            //Shrink if needed
            if (resizeFieldIfNeeded)
            {
                // Shrinking happens only here, after the write, and only with resizing on.
                Vector2 shrunkFieldAmount = ShrinkFieldIfNeeded();
                if (gamepad)
                {
                    cursorPos -= shrunkFieldAmount;
                }
                else
                {
                    editorCamera.transform.position -= new Vector3(shrunkFieldAmount.x, shrunkFieldAmount.y, 0) * LvlBuilderScript.tileSize;
                }
            }
            // Option availability and the gizmos depend on the new grid contents.
            CheckIfOptionsAreAvailable();
            lvlBuilder.BuildLevel();
            doBuildGizmos = true;
        }
    }
    #endregion

    #region ModeSwitching

    /// <summary>
    /// Listener on LvlBuilderScript.levelJustSaved, added in Start.
    /// </summary>
    void LevelJustSaved()
    {
        unsavedChanges = false;
        UpdateEditingLevelUIText();
    }

    /// <summary>
    /// Listener on levelJustLoaded that acts only in edit mode. It recentres the view on cursorPos
    /// and starts a fresh history from the loaded grid.
    /// </summary>
    void LevelJustLoaded()
    {
        if (editMode)
        {
            //Debug times into console
            if (RootScript.rootInstance.debugMode)
            {
                float bestTime = LvlBuilderScript.instance.GetLevelChallengeState(CampaignHandler.activeCampaign.name, LvlBuilderScript.lvlName).bestTime;
                // Debug output: the best time, plus 1.5 times it as a suggested time.
                print(":::: Level " + LvlBuilderScript.lvlName + " - Best Time: " + RootScript.ConvertFloatToTime(bestTime) + ".        Suggested Time: " + RootScript.ConvertFloatToTime(bestTime * 1.5f));
            }

            BuildGizmos();

            cursor.position = cursorPos * LvlBuilderScript.tileSize;
            // The camera sits 40 units behind the cursor, the same depth that the gamepad follow
            // and the scroll drag use.
            editorCamera.transform.position = cursor.position + Vector3.back * 40f;

            ResetUndo();
            // CreateUndo marks the level as changed, so the flag is cleared right after it.
            CreateUndo();

            unsavedChanges = false;
            UpdateEditingLevelUIText();
        }
    }

    /// <summary>
    /// Shows the translated editing label with the level name. unsavedChanges, set by CreateUndo,
    /// Undo and Redo and cleared after saving or loading, adds the trailing "*".
    /// </summary>
    public void UpdateEditingLevelUIText()
    {
        editingLevelText.text = LocalizationManager.GetTranslation("eLvlEditIndicator") + " " + LvlBuilderScript.lvlName;
        if (unsavedChanges) { editingLevelText.text += "*"; }
    }

    /// <summary>
    /// Switches to play-testing: editor assets off, game assets on, the player action map active,
    /// and the current grid kept in prePlayModeLvl. Update calls it with rebuildLevel true. With
    /// false, visuals are built only when missing or stale, and the enterPlayMode event is raised
    /// directly.
    /// </summary>
    public void enterPlayMode(bool rebuildLevel = false)
    {
        editMode = false;
        // Blends the mixer to its "Default" snapshot over 3 seconds; enterEditMode blends back to
        // "Editor".
        theAudioMixer.FindSnapshot("Default").TransitionTo(3);  //Set audio to Normal

        //Set playlist to this level
        LvlBuilderScript.RefreshPlaylist(false);
        // Points the playlist at this level so that play continues from it.
        LvlBuilderScript.curPlaylistLvlNr = LvlBuilderScript.FindLvlPosInPlaylist(LvlBuilderScript.lvlName);

        gameAssets.SetActive(true);
        // In alt mode, or when the level has no start point, the player spawns at the cursor;
        // otherwise the screen fades in.
        if (altMode || StartPointScript.allStartPoints.Count == 0)
        {
            PlayerScript.instance.ResetPlayer(cursor.position);
        }
        else
        {
            RootScript.rootInstance.FadeInFromBlack(1);
        }
        PlayerScript.instance.SetPrimaryWeapon(PlayerScript.PrimaryWeapon.Pistol);
        // Tells the builder whether the cursor spawn is in use.
        lvlBuilder.usingDebugSpawnPoint = altMode;

        //Build visuals (if not built already for that level OR build with different random seed)
        if(!rebuildLevel)
        {
            // Visuals are rebuilt only when missing or when style or seed changed; otherwise the
            // existing ones are just shown again.
            if (!lvlBuilder.haveBuiltVisuals || lvlBuilder.visualStyleUsedAtBuilding != lvlBuilder.visualStyle || lvlBuilder.visualsRandomSeedUsedAtBuilding != lvlBuilder.visualsRandomSeed)
            {
                lvlBuilder.BuildVisuals();
            }
            else if (lvlBuilder.visualsHolder != null)
            {
                lvlBuilder.visualsHolder.SetActive(true);
            }
        }

        playerInput.SwitchCurrentActionMap("Player");
        // Taken before the build below, so it holds the grid exactly as edited.
        prePlayModeLvl = lvlBuilder.lvl;

        if (rebuildLevel) //This method will also rebuild normal level, but if we want to start debug, we sometimes don't need to rebuild normal since the logic below will trigger rebuilding with debug settings (rather than needing to do both a rebuild that isn't in use and another for debug)
        {
            lvlBuilder.triggerEnterPlayModeInLateUpdate = true;
            lvlBuilder.BuildLevel();
        }
        else
        {
            LvlBuilderScript.enterPlayMode.Invoke();    //Seemed wrong that I had to do this manually here rather than trigger BuildLevel, but I guess this way it can be used separately... for levels that are not yet build... but then it gets built later (bad fix)
        }
        CheckpointHandlerScript.instance.ClearCheckpoint();
        PauseMenuScript.instance.DisablePauseMenu(false);
        lvlEditorAssets.SetActive(false);
    }

    /// <summary>
    /// Returns from play-testing. It hides play visuals and game assets, restores the level name
    /// and the grid from before play, switches to the editor action map, rebuilds the level and
    /// raises the enterEditMode event.
    /// </summary>
    public void enterEditMode()
    {
        editMode = true;
        RatingScreenScript.instance.CloseRatingScreen();
        RatingScreenScript.instance.beenTriggered = false;
        theAudioMixer.FindSnapshot("Editor").TransitionTo(3);  //Set audio to Editor

        lvlEditorAssets.SetActive(true);
        gameAssets.SetActive(false);
        if(lvlBuilder.visualsHolder != null)
        {
            lvlBuilder.visualsHolder.SetActive(false);
        }
        // Restores the name InitializeLevelEditor stored in nameOfLevelLoadedInEditMode, whatever
        // lvlName became during play.
        LvlBuilderScript.lvlName = nameOfLevelLoadedInEditMode;
        UpdateEditingLevelUIText();
        if (PauseMenuScript.instance != null)
        {
            PauseMenuScript.instance.activateModeOnExit = ModeSelectorScript.ActiveMode.EditMode;
        }
        playerInput.SwitchCurrentActionMap("Editor");

        RootScript.rootInstance.fadeToBlack = false;    //Needed since we restart visual build by fading screen in
        // This compares array references; when the grid was replaced during play, the saved one is
        // put back.
        if (lvlBuilder.lvl != prePlayModeLvl)   //Check if new moved objects or if Rebuild Visuals button was pressed
        {
            lvlBuilder.lvl = prePlayModeLvl;
        }
        lvlBuilder.BuildLevel();

        LvlBuilderScript.enterEditMode.Invoke();
    }

    #endregion

    #region Start&Update
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Opens a level for editing: sets the mode and level names, shows editor assets, loads the
    /// grid, resets the preview and seeds the history with the loaded grid. It relies on Start
    /// having set lvlBuilder, the asset objects and playerInput.
    /// </summary>
    public void InitializeLevelEditor(string levelToLoad)
    {
        editMode = true;
        LvlBuilderScript.lvlName = levelToLoad;
        lvlBuilder.lastLoadedLevel = levelToLoad;
        nameOfLevelLoadedInEditMode = LvlBuilderScript.lvlName;

        //Visuals
        lvlEditorAssets.SetActive(true);
        gameAssets.SetActive(false);
        if (lvlBuilder.visualsHolder != null)
        {
            lvlBuilder.visualsHolder.SetActive(false);
        }
        playerInput.SwitchCurrentActionMap("Editor");

        //Update UI
        lvlBuilder.LoadLevel();

        UpdateTileToPlaceInfo(true);
        CreateUndo();

        // CreateUndo marks changes, so unsavedChanges is reset after it.
        unsavedChanges = false;
        UpdateEditingLevelUIText();
    }

    /// <summary>
    /// Finds the editor objects by name and path, hides the game assets and subscribes to the save
    /// and load events. In edit mode it then opens the last loaded level stored by SaveHandler,
    /// with "" as the fallback.
    /// </summary>
    void Start()
    {
        editMode = ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.EditMode;
        gameAssets = GameObject.Find("GameAssets");
        gameAssets.SetActive(false);

        lvlEditorAssets = transform.Find("LvlEditorAssets").gameObject;
        cursor = lvlEditorAssets.transform.Find("TileSelector");

        lvlBuilder = LvlBuilderScript.instance;
        unsavedChanges = false;

        editorCamera = lvlEditorAssets.transform.Find("EditorCamera").GetComponent<Camera>();
        editorCanvasCamera = lvlEditorAssets.transform.Find("EditorCanvasCamera").GetComponent<Camera>();
        editingLevelText = transform.Find("LvlEditorAssets/Canvas/LoadedLevelText").GetComponent<TextMeshProUGUI>();
        onePieceWarningText = transform.Find("LvlEditorAssets/Canvas/OnlyOnePieceText").GetComponent<TextMeshProUGUI>();
        onePieceWarningText.gameObject.SetActive(false);
        playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

        playerInput.SwitchCurrentActionMap("Editor");

        LvlBuilderScript.levelJustSaved.AddListener(LevelJustSaved);
        LvlBuilderScript.levelJustLoaded.AddListener(LevelJustLoaded);

        if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.EditMode)
        {
            InitializeLevelEditor(SaveHandler.GetString("lastLoadedLevel", ""));
        }
    }

    /// <summary>
    /// Per-frame driver that runs only while the mode selector is in edit mode. Select toggles
    /// play-testing, and the rest runs only while editMode is true, in this order: input, debug
    /// keys, cursor and drag, scroll, hints, menus, clipboard, rotate and zoom, mirror and pick,
    /// alt commit, place, cancel and erase, undo and redo, save, and end-of-frame work.
    /// </summary>
    void Update()
    {
        if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.EditMode)
        {
            if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.EditMode && playerInput.actions["Select"].triggered)
            {
                editMode = !editMode;
                if (editMode)
                {
                    enterEditMode();
                }
                else
                {
                    // Starting play-testing from the editor always rebuilds the level.
                    enterPlayMode(true);
                }
            }

            if (editMode)
            {
                #region InputsCheck
                // Checked every frame, so switching between pad and mouse mid-edit takes effect at
                // once.
                gamepad = playerInput.currentControlScheme == "Gamepad";

                // The system pointer is hidden and locked while a gamepad is used, and restored
                // for the mouse.
                if (gamepad && Cursor.visible)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                else if (!gamepad && !Cursor.visible)
                {
                        Cursor.lockState = CursorLockMode.None;
                        Cursor.visible = true;
                    }

                // Inputs are read only while controls are enabled; otherwise every input reads as
                // idle.
                if (disableControlsTimer <= 0)
                {
                    lStick = playerInput.actions["L-Stick"].ReadValue<Vector2>();               //Note that mouse movement also triggers some of the L-Stick logic, so make sure to check if gamepad or not before moving around stuff based on mouse
                    rStick = playerInput.actions["R-Stick"].ReadValue<Vector2>();
                    prevRTrigger = rTrigger;
                    prevLTrigger = lTrigger;
                    rTrigger = playerInput.actions["R-Trigger"].ReadValue<float>();
                    lTrigger = playerInput.actions["L-Trigger"].ReadValue<float>();
                    rTriggerPressed = rTrigger <= prevRTrigger ? false : true;
                    lTriggerPressed = lTrigger <= prevLTrigger ? false : true;
                    aButton = playerInput.actions["A-Button"].ReadValue<float>() > 0.5f ? true : false;
                    bButton = playerInput.actions["B-Button"].ReadValue<float>() > 0.5f ? true : false;
                    xButtonDown = playerInput.actions["X-Button"].triggered;
                    xButton = playerInput.actions["X-Button"].ReadValue<float>() > 0.5f ? true : false;
                    yButton = playerInput.actions["Y-Button"].ReadValue<float>() > 0.5f ? true : false;
                    lbButton = playerInput.actions["L-Button"].ReadValue<float>() > 0.5f ? true : false;
                    rbButton = playerInput.actions["R-Button"].ReadValue<float>() > 0.5f ? true : false;
                    r3Button = playerInput.actions["R3-Button"].ReadValue<float>() > 0.5f ? true : false;
                    l3Button = playerInput.actions["L3-Button"].ReadValue<float>() > 0.5f ? true : false;
                    scrollButton = playerInput.actions["ScrollPress"].ReadValue<float>() > 0.5f ? true : false;
                    startButtonDown = playerInput.actions["Start"].triggered;
                    saveButtonDown = playerInput.actions["Save"].triggered;
                    copyButtonDown = playerInput.actions["Copy"].triggered;
                    pasteButtonDown = playerInput.actions["Paste"].triggered;
                    // altMode follows the trigger directly, so releasing it ends alt mode in the
                    // same frame and leads to the commit further down.
                    altMode = rTrigger > 0.5f ? true : false;
                }
                else
                {
                    disableControlsTimer -= RootScript.timescale;
                    lStick = Vector2.zero;
                    rStick = Vector2.zero;
                    prevRTrigger = 0;
                    prevLTrigger = 0;
                    rTrigger = 0;
                    lTrigger = 0;
                    rTriggerPressed = false;
                    lTriggerPressed = false;
                    aButton = false;
                    // aButtonDoOnce and yButtonDoOnce are set false so that a press begun before
                    // controls were disabled cannot reach the place or erase branches that run on
                    // release.
                    aButtonDoOnce = false;
                    bButton = false;
                    bButtonDoOnce = true;   //Just to make sure we don't start the level with Undoing something
                    xButtonDown = false;
                    xButton = false;
                    xButtonDoOnce = true;   //Just to make sure we don't start the level with something
                    yButton = false;
                    yButtonDoOnce = false;
                    lbButton = false;
                    lbButtonDoOnce = true;  //Just to make sure we don't start the level with Undoing something
                    rbButton = false; 
                    rbButtonDoOnce = true;  //Just to make sure we don't start the level with something
                    r3Button = false;
                    r3ButtonDoOnce = true;  //Just to make sure we don't start the level with something
                    l3Button = false;
                    l3ButtonDoOnce = true;  //Just to make sure we don't start the level with something
                    scrollButton = false;
                    startButtonDown = false;
                    saveButtonDown = false;
                    altMode = false;
                }

                // Sticks count as in use past a 0.2 magnitude dead zone.
                lStickInUse = lStick.magnitude > 0.2f;
                rStickInUse = rStick.magnitude > 0.2f;
                #endregion
                #region DebugModeInputs
                if (RootScript.rootInstance.debugMode)
                {
                    //Switch playlist level
                    if (Input.GetKeyDown(KeyCode.F1))
                    {
                        LvlBuilderScript.curPlaylistLvlNr = LvlBuilderScript.lvlPlaylist.IndexOf(LvlBuilderScript.lvlName);  //Fix in case player beat level and we select a new one and hit this
                        LvlBuilderScript.DeincrementLevelInPlaylist();
                        LvlBuilderScript.lvlName = LvlBuilderScript.GetLevelNameFromPlaylist();
                        lvlBuilder.LoadLevel();
                    }
                    if (Input.GetKeyDown(KeyCode.F2))
                    {
                        LvlBuilderScript.curPlaylistLvlNr = LvlBuilderScript.lvlPlaylist.IndexOf(LvlBuilderScript.lvlName);  //Fix in case player beat level and we select a new one and hit this
                        LvlBuilderScript.IncrementLevelInPlaylist();
                        LvlBuilderScript.lvlName = LvlBuilderScript.GetLevelNameFromPlaylist();
                        lvlBuilder.LoadLevel();
                    }

                    //Test menus
                    if (Input.GetKeyDown(KeyCode.F3))
                    {
                        if (OptionsMenuScript.instance.IsOptionsMenuActive())
                        {
                            OptionsMenuScript.instance.DebugForceCloseMenu();
                        }
                        else
                        {
                            // F3 finds the first cell whose type matches the check below, scanning
                            // column by column from the bottom-left, moves the cursor there and
                            // forces the options menu open.
                            for (int i = 0; i < lvlBuilder.lvl.GetLength(0); i++)
                            {
                                bool breakOut = false;
                                for (int j = 0; j < lvlBuilder.lvl.GetLength(1); j++)
                                {
                                    if (lvlBuilder.GetTileTypeAsInt(i, j) == 12)//ObjSettings
                                    {
                                        cursorPos = new Vector2(i, j);
                                        cursorPosAdjusted = GetAdjustedCursorPos();
                                        CheckIfOptionsAreAvailable();
                                        OptionsMenuScript.instance.DebugForceShowMenu();
                                        breakOut = true;
                                        break;
                                    }
                                }
                                if (breakOut) { break; }
                            }
                        }
                    }

                    //Saves
                    if (Input.GetKeyDown(KeyCode.F4))
                    {
                        OptionsMenuScript.instance.DebugForceCloseMenu();
                        lvlBuilder.SaveLevel();
                    }
                }
                #endregion

                if (!gamepad && altMode)
                {
                    lStickInUse = false;    //To avoid using Z or C to advance 1 by 1 when pressed together with another key while using the mouse
                }

                Vector2 cursorPosBeforeChanges = cursorPos;                 //Needed for drag-select

                #region SelectInput
                if (lStickInUse)
                {
                    if (!lStickInUseDoOnce)
                    {
                        // On the first push the timer starts full, so the first step happens at
                        // once.
                        tickRate = tickTimer = 20;
                        lStickInUseDoOnce = true;
                    }

                    tickTimer += RootScript.timescale;
                    if (tickTimer >= tickRate)
                    {
                        tickTimer = 0;
                        // Each step shortens the wait by 10, down to 3/zoomAmount: 20, then 10,
                        // then 3 at zoom 1 or 0.5 at zoom 6.
                        tickRate = Mathf.Max(tickRate - 10, 3f / zoomAmount); //Higher zoom means higher horizontal/vertical speed needed (otherwise we will skip many steps/Y-levels at once)
                        // A gamepad steps the cursor one cell per axis; otherwise the same input
                        // pans the camera by one tile.
                        if (gamepad)
                        {
                            if (Mathf.Abs(lStick.x) > 0.2f)
                            {
                                cursorPos.x += (lStick.x > 0) ? 1 : -1;
                            }
                            if (Mathf.Abs(lStick.y) > 0.2f)
                            {
                                cursorPos.y += (lStick.y > 0) ? 1 : -1;
                            }
                        }
                        else
                        {
                            if (Mathf.Abs(lStick.x) > 0.2f)
                            {
                                editorCamera.transform.position += Vector3.right * (lStick.x > 0 ? 1 : -1) * LvlBuilderScript.tileSize;
                            }
                            if (Mathf.Abs(lStick.y) > 0.2f)
                            {
                                editorCamera.transform.position += Vector3.up * (lStick.y > 0 ? 1 : -1) * LvlBuilderScript.tileSize;
                            }
                        }
                    }
                }
                else
                {
                    lStickInUseDoOnce = false;
                }

                if (!gamepad && disableControlsTimer <= 0)  //If gamepad, we can still use the mouse to select a piece in a menu when using the gamepad
                {
                    //If using mouse instead
                    cursorPos = editorCamera.ScreenToWorldPoint(Input.mousePosition) / LvlBuilderScript.tileSize;
                    // Rounded to the nearest cell, so a point 3.6 tiles right of the origin lands
                    // in column 4.
                    cursorPos.x = Mathf.Round(cursorPos.x);
                    cursorPos.y = Mathf.Round(cursorPos.y);
                }

                // Runs only when the cursor changed cell this frame.
                if (cursorPosBeforeChanges != cursorPos)
                {
                    //Update adjusted cursor pos to correct the tile we are on for multi-space objects
                    cursorPosAdjusted = GetAdjustedCursorPos();
                    if (!isMovingTiles)
                    {
                        if (aButton || yButton)
                        {
                            if (!isDragSelecting)
                            {
                                dragSelectStart = cursorPosBeforeChanges;       //Player just started drag-selecting
                                isDragSelecting = true;
                            }
                            // The box selector is drawn from the start cell to the cursor for as
                            // long as the drag lasts.
                            BoxSelectorScript.instance.Encapsule(dragSelectStart, cursorPos);
                        }
                    }
                    // Option availability follows the adjusted cell, so hovering any part of a
                    // multi-cell piece finds its options.
                    CheckIfOptionsAreAvailable();
                }
                #endregion

                #region PositionAndResizeLogic
                //Scroll
                if (scrollButton)
                {
                    if (!scrollButtonDoOnce)
                    {
                        //Save some various variables for the mouse-scroll/drag (this is extra needed since camera is zoomed based on level size... otherwise that would be easy-mode)
                        scrollGrabPoint = editorCamera.ScreenToWorldPoint(Input.mousePosition);
                        scrollGrabScreenPoint = Input.mousePosition;
                        scrollGrabScreenCamOffset = editorCamera.transform.position - scrollGrabPoint;
                        scrollButtonDoOnce = true;
                    }

                    // Both points are converted with the current camera, so their difference is
                    // the pointer's travel in world units at the current zoom. The camera moves
                    // the opposite way from where it started, keeping the grabbed point under the
                    // pointer.
                    Vector3 scrollToPos = scrollGrabPoint + scrollGrabScreenCamOffset - (editorCamera.ScreenToWorldPoint(Input.mousePosition) - editorCamera.ScreenToWorldPoint(scrollGrabScreenPoint));
                    scrollToPos.z = -40f;
                    editorCamera.transform.position = scrollToPos;
                }
                else
                {
                    scrollButtonDoOnce = false;
                }
                #endregion

                    ControlHints();

                #region MenuAndOptions
                if (startButtonDown)    //As this also handles functions with shared buttons... it might behave strange for keyboard users
                {
                    // Gamepad Start both cancels a move and opens the settings menu; otherwise
                    // Start does one or the other.
                    if (gamepad)
                    {
                        if (isMovingTiles)
                        {
                            CancelMove();
                        }
                        GlobalSettingsMenuScript.instance.ShowMenu();
                    }
                    else
                    {
                        if (isMovingTiles)
                        {
                            CancelMove();
                        }
                        else
                        {
                            GlobalSettingsMenuScript.instance.ShowMenu();
                        }
                    }
                }

                if (xButtonDown && !optionsAvailable)   //Check if button was pressed in this exact frame, otherwise it will trigger the same frame that the player releases Y after using it to place/remove a tile
                {
                    if (isMovingTiles)
                    {
                        // With alt held on a gamepad, X copies the carried block; otherwise it
                        // cancels the move and opens the piece menu.
                        if (altMode && gamepad)
                        {
                            CopyCommittedSelectionToClipboard();
                        }
                        else
                        {
                            CancelMove();
                            PieceMenuScript.instance.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (altMode && gamepad)
                        {
                            // With alt held on a gamepad, X pastes the clipboard as a carried
                            // block.
                            LoadCommittedSelectionFromClipboard();
                        }
                        else
                        {
                            PieceMenuScript.instance.gameObject.SetActive(true);
                        }
                    }
                }
                #endregion


                #region Buttons
                if (!gamepad && altMode)    //On gamepad we use X-button instead
                {
                    //Copy
                    if (isMovingTiles)
                    {
                        if (copyButtonDown)
                        {
                            CopyCommittedSelectionToClipboard();
                        }
                    }

                    //Paste
                    else if (pasteButtonDown)
                    {
                        LoadCommittedSelectionFromClipboard();
                    }
                }

                // The stronger stick axis decides between rotating (horizontal, once per push) and
                // zooming (vertical, continuous).
                bool horInput = Mathf.Abs(rStick.x) > Mathf.Abs(rStick.y);
                #region RotNZoom
                if (rStickInUse)
                {
                    if (!rStickInUseDoOnce)
                    {
                        //Rotation
                        if (horInput)
                        {
                            if (!isMovingTiles)
                            {
                                if (tileTypeToPlaceAllowRotation && !altMode)
                                {
                                    // Left pushes turn counter-clockwise, so rotation 3 pushed
                                    // left wraps to 0. Placement rotation is ignored while alt is
                                    // held.
                                    tileToPlaceRot = (int)Mathf.Repeat(tileToPlaceRot + (rStick.x < 0 ? 1 : -1), 4);
                                    tilePreview.localRotation = Quaternion.Euler(0, 0, tileToPlaceRot * 90);
                                }
                            }
                            else
                            {
                                // A right push turns the carried block clockwise, and a left push
                                // counter-clockwise.
                                RotateCommittedSelection(rStick.x > 0);
                            }
                        }
                        rStickInUseDoOnce = true;
                    }

                    //Zoom
                    if (!horInput)
                    {
                        // Pushing up lowers zoomAmount for a closer view, by 0.1 times
                        // RootScript.timescale per frame at full tilt, kept within 1 to 6.
                        zoomAmount = Mathf.Clamp(zoomAmount - rStick.y * 0.1f * RootScript.timescale, 1, 6);
                        editorCamera.orthographicSize = zoomAmount * 20;
                    }
                }
                else
                {
                    rStickInUseDoOnce = false;
                }
                #endregion
                #region NormalAndFlip
                //Normal & Flip
                if (r3Button)
                {
                    //Flip
                    if (!r3ButtonDoOnce)
                    {
                        //Select/flip
                        if (altMode)
                        {
                            // Pick takes the piece type under the cursor, where an empty cell
                            // leaves the choice as it was. It also ends any move without restoring
                            // the grid.
                            int tileTypeUnderCursor = lvlBuilder.GetTileTypeAsInt((int)cursorPos.x, (int)cursorPos.y);
                            if (tileTypeUnderCursor != 0)
                            {
                                tileTypeToPlace = tileTypeUnderCursor;
                                UpdateTileToPlaceInfo(true);
                            }

                            ClearCommittedSelection();
                        }
                        //Flip
                        else
                        {
                            if (!isMovingTiles)
                            {
                                if (tileTypeToPlaceAllowFlip)
                                {
                                    // Mirrors the preview; for rotatable pieces, rotations 1 and 3
                                    // also swap, as in FlipCommittedSelection.
                                    tileToPlaceFlip = !tileToPlaceFlip;
                                    tilePreview.localScale = new Vector3(tileToPlaceFlip ? -1 : 1, 1, 1);

                                    if(tileTypeToPlaceAllowRotation)
                                    {
                                        if (tileToPlaceRot == 1)
                                        {
                                            tileToPlaceRot = 3;
                                        }
                                        else if (tileToPlaceRot == 3)
                                        {
                                            tileToPlaceRot = 1;
                                        }
                                        tilePreview.localRotation = Quaternion.Euler(0, 0, tileToPlaceRot * 90);
                                    }
                                }
                                else if (tileTypeToPlaceAllowRotation && tileTypeToPlaceSpecialFlipMode != ObjSettingsScript.FlipModes.None)
                                {
                                    // Pieces without scale mirroring but with a special flip mode
                                    // mirror by remapping their rotation.
                                    tileToPlaceRot = ProcessSpecialFlipMode(tileToPlaceRot, tileTypeToPlaceSpecialFlipMode);
                                    tilePreview.localRotation = Quaternion.Euler(0, 0, tileToPlaceRot * 90);
                                }
                            }
                            else
                            {
                                FlipCommittedSelection();
                            }
                        }

                        r3ButtonDoOnce = true;
                    }
                }
                else
                {
                    r3ButtonDoOnce = false;
                }
                #endregion
                #region DrawAndPlaceSelected
                    cursor.position = cursorPos * LvlBuilderScript.tileSize;  //Done after all position input checks to update position immediately this frame instead of next frame, which would look odd
                //Show start selection preview
                if (altMode)
                {
                    // Entering alt mode hides the single-piece preview, unless a block is being
                    // carried.
                    if (!altModeDoOnce)
                    {
                        if (!isMovingTiles)
                        {
                            ClearPreview();
                        }
                        altModeDoOnce = true;
                    }
                }
                //End prev action
                else if (altModeDoOnce)
                {
                    // Leaving alt mode commits any selection into a carried block, then clears the
                    // markers and list. With nothing selected, the piece preview comes back with
                    // its rotation and flip kept.
                    if (!isMovingTiles)
                    {
                        if (CommitToSelection())
                        {
                            ClearTileSelectionMarkers();
                        }
                        else
                        {
                            //Rebuild visuals for current tile type to place since we cancelled within LMB mode
                            UpdateTileToPlaceInfo(false);
                        }
                    }

                    altModeDoOnce = false;
                }

                //Place normal LMB
                if (aButton)
                {
                    // A is acted on at release; this only records the press.
                    if (!aButtonDoOnce)
                    {
                        aButtonDoOnce = true;
                    }
                }
                else if (aButtonDoOnce)
                {
                    // Normal mode: drop a carried block and end the move, fill the dragged box, or
                    // place one piece. Each of these paths records an undo entry.
                    if (!altMode)
                    {
                        if (isMovingTiles)
                        {
                            PlonkDownCommittedSelection(true);
                        }
                        else
                        {
                            if (isDragSelecting)
                            {
                                FillBoxSelect(tileTypeToPlace);
                                CreateUndo();
                            }
                            else
                            {
                                SetCurrentTileToValue(tileTypeToPlace, true, true);
                                CreateUndo();
                            }
                        }
                    }
                    else
                    {
                        // Alt mode: stamp a copy of the carried block and keep carrying it, or add
                        // the cursor cell or dragged box to the selection.
                        if (isMovingTiles)
                        {
                            PlonkDownCommittedSelection(false);
                        }
                        else
                        {
                            SelectionLogic(true);
                        }
                    }

                    aButtonDoOnce = false;
                }

                #endregion
                #region CancelAndDelete
                //Cancel
                if (bButton)
                {
                    // B cancels a move on the press frame.
                    if (!bButtonDoOnce)
                    {
                        if (isMovingTiles)
                        {
                            CancelMove();
                        }

                        bButtonDoOnce = true;
                    }
                }
                else
                {
                    bButtonDoOnce = false;
                }

                //Remove LMB
                if (yButton)
                {
                    // A Y press in normal mode drops a carried block without restoring its
                    // original cells.
                    if (!yButtonDoOnce)
                    {
                        if (!altMode)
                        {
                            if (isMovingTiles)
                            {
                                ClearCommittedSelection();
                            }
                        }
                        yButtonDoOnce = true;
                    }
                }
                else
                {
                    //End prev action
                    if (yButtonDoOnce)
                    {
                        // On Y release, normal mode erases the dragged box or the cursor cell and
                        // records undo, while alt mode removes from the selection. A press that
                        // dropped a block also reaches this erase.
                        if (!altMode)
                        {
                            if (isDragSelecting)
                            {
                                FillBoxSelect(0);
                            }
                            else
                            {
                                SetCurrentTileToValue(0, true, true);
                            }

                            CreateUndo();
                        }
                        else
                        {
                            SelectionLogic(false);
                        }

                        yButtonDoOnce = false;
                    }
                }
                #endregion
                #region UndoAndRedo
                //Undo & Redo
                if (lbButton)
                {
                    // LB with alt held cancels a move, or undoes when nothing is carried.
                    if (!lbButtonDoOnce)
                    {
                        if (altMode)
                        {
                            if (isMovingTiles)
                            {
                                CancelMove();
                            }
                            else
                            {
                                Undo();
                            }
                        }
                        lbButtonDoOnce = true;
                    }
                }
                else
                {
                    lbButtonDoOnce = false;
                }

                if(rbButton)
                {
                    if(!rbButtonDoOnce)
                    {
                        // RB with alt held redoes.
                        if (altMode)
                        {
                            Redo();
                        }
                        rbButtonDoOnce = true;
                    }
                }
                else
                {
                    rbButtonDoOnce = false;
                }
                #endregion
                #endregion
                #region BottomEnd
                if (altMode)
                {
                    // Saving needs alt held and unsaved changes.
                    if (saveButtonDown && unsavedChanges)
                    {
                        lvlBuilder.SaveLevel();
                    }
                }

                if (gamepad)
                {
                    // With a gamepad, the camera follows the cursor 40 units back.
                    editorCamera.transform.position = cursor.position + Vector3.back * 40;
                }
                #endregion
                #region Other
                if (onePieceWarningTextTimer > 0)
                {
                    // The warning counts down in unscaled ticks and hides when it runs out.
                    onePieceWarningTextTimer -= RootScript.unscaledTimescale;
                    if (onePieceWarningTextTimer <= 0)
                    {
                        onePieceWarningText.gameObject.SetActive(false);
                    }
                }

                if (doBuildGizmos)
                {
                    // Gizmos are rebuilt at most once per frame, however many edits asked.
                    BuildGizmos();
                    doBuildGizmos = false;
                }
                #endregion
            }
        }
    }
    #endregion

    #region Preview
    /// <summary>
    /// Makes a display-only copy of a piece. The copy is instantiated under parent at posOffset,
    /// mirrored and turned like the placed piece, then stripped down to meshes and sprites.
    /// materialNameExtension picks the preview material; CreatePreview passes "3" for carried
    /// blocks.
    /// </summary>
    public static GameObject CreatePreviewFromGameObject(GameObject sourceObj, Transform parent, Vector2 posOffset, bool doFlip = false, int rotValue = 0, string materialNameExtension = "")    //Default material names are EditorPreview or EditorPreview3, based on bool
    {
        GameObject newPreview = Instantiate(sourceObj, parent, false);
        newPreview.transform.localPosition = posOffset;
        if (doFlip)
        {
            newPreview.transform.localScale = new Vector3(-newPreview.transform.localScale.x, newPreview.transform.localScale.y, newPreview.transform.localScale.z);  //Doing localScale.x *= -1; will mess up the scale by triggering the -1 more than once (once per element used)
        }
        if (rotValue > 0)
        {
            // Adds rotValue quarter turns on top of the prefab's own rotation; 0 leaves it as is.
            newPreview.transform.rotation *= Quaternion.Euler(0, 0, rotValue * 90f);
        }

        // The array is taken up front. Destroying a tagged object destroys its descendants'
        // components too, and those later entries then compare equal to null, which the check
        // below skips.
        Component[] componentsToBeCleaned = newPreview.GetComponentsInChildren<Component>(true);
        for (int i = 0; i < componentsToBeCleaned.Length; i++)
        {
            if (componentsToBeCleaned[i] != null)
            {
                if (componentsToBeCleaned[i].gameObject.tag == "DestroyWhenGeneratingPreview")
                {
                    DestroyImmediate(componentsToBeCleaned[i].gameObject);
                }
                else if (!(componentsToBeCleaned[i] is MeshFilter) && !(componentsToBeCleaned[i] is Transform))  //Continue to avoid erasing these
                {
                    if ((componentsToBeCleaned[i]) is MeshRenderer)
                    {
                        // Every material slot gets the same preview material, loaded from
                        // Resources.
                        Material previewMaterial = Resources.Load("Materials/EditorPreview" + materialNameExtension) as Material;
                        Material[] materialArray = new Material[((componentsToBeCleaned[i] as MeshRenderer).materials).Length];
                        for (int j = 0; j < materialArray.Length; j++)
                        {
                            materialArray[j] = previewMaterial;
                        }
                        (componentsToBeCleaned[i] as MeshRenderer).materials = materialArray;   //Done because setting the material property will create clones of the material instead, rather than using the shared material
                    }
                    else if ((componentsToBeCleaned[i]) is SpriteRenderer)  //Needed to make some sprite renderer items show up in preview (like player spawns)
                    {
                        (componentsToBeCleaned[i] as SpriteRenderer).color = new Color(0.2f, 1f, 0.1f, 0.6f);
                    }
                    else
                    {
                        // Every other component, scripts and colliders included, is removed at
                        // once.
                        DestroyImmediate(componentsToBeCleaned[i]);
                    }
                }
            }
        }
        return newPreview;
    }

    /// <summary>
    /// Adds a preview to the shared holder under the cursor; a type of 0 or below adds nothing. The
    /// holder is made on demand at local z -1, and because every preview shares it, ClearPreview
    /// removes them all together.
    /// </summary>
    private void CreatePreview(int tileType, Vector2 posOffset, bool doFlip, int rotValue, bool forSelection = false)
    {
        if (tileType > 0)
        {
            if (tilePreview == null)
            {
                tilePreview = new GameObject("TilePreview").transform;
                tilePreview.parent = cursor;
                tilePreview.localPosition = new Vector3(0, 0, -1);
            }

            CreatePreviewFromGameObject(lvlBuilder.GetLvlPieceInfo(tileType).refObj, tilePreview, posOffset, doFlip, rotValue, forSelection ? "3" : "");    //For multi-select copy preview
        }
    }

    /// <summary>
    /// DestroyImmediate makes tilePreview compare equal to null right away. A CreatePreview later
    /// in the same frame then builds a new holder instead of adding to the one being removed.
    /// </summary>
    private void ClearPreview()
    {
        if (tilePreview != null)
        {
            DestroyImmediate(tilePreview.gameObject);
        }
    }

    /// <summary>
    /// Rebuilds the cursor preview for tileTypeToPlace. With resetRotAndFlip, rotation and flip
    /// return to none and the allowed modes are read from the piece. Without it, the kept rotation
    /// and flip are applied to the new holder, since a new holder starts unturned.
    /// </summary>
    public void UpdateTileToPlaceInfo(bool resetRotAndFlip = true)
    {
        ClearPreview();

        CreatePreview(tileTypeToPlace, Vector2.zero, false, 0);
        ObjSettingsScript objSettingsScript = lvlBuilder.GetLvlPieceInfo(tileTypeToPlace).refObj.GetComponent<ObjSettingsScript>();

        if (resetRotAndFlip)
        {
            tileToPlaceRot = 0;
            tileToPlaceFlip = false;
            if (objSettingsScript)
            {
                tileTypeToPlaceAllowRotation = objSettingsScript.allowRotation;
                tileTypeToPlaceAllowFlip = objSettingsScript.allowFlip;
                // specialFlipMode is read only for pieces without scale mirroring.
                if (!tileTypeToPlaceAllowFlip)
                {
                    tileTypeToPlaceSpecialFlipMode = objSettingsScript.specialFlipMode;
                }
            }
            else
            {
                tileTypeToPlaceAllowRotation = false;
                tileTypeToPlaceAllowFlip = false;
                tileTypeToPlaceSpecialFlipMode = ObjSettingsScript.FlipModes.None;
            }
        }
        else
        {
            tilePreview.localRotation = Quaternion.Euler(0, 0, tileToPlaceRot * 90);
            tilePreview.localScale = new Vector3(tileToPlaceFlip ? -1 : 1, 1, 1);
        }
    }
    #endregion

    /// <summary>
    /// Fills the hint panel each frame while the piece menu is closed and controls are enabled. The
    /// gamepad and keyboard lists cover the same actions with different prompts, and alt mode swaps
    /// the placement hints for selection, clipboard, undo and save hints.
    /// </summary>
    void ControlHints()
    {
        if (!PieceMenuScript.instance.gameObject.activeSelf && disableControlsTimer <= 0)
        {
            HUDInputPrompt.GlobalProcessing();
            if (gamepad)
            {
                LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("LStick", false, true) + "  " + LocalizationManager.GetTranslation("epMove"));

                LvlEditorControlHintsScript.instance.AddSpace();
                if (altMode)
                {
                    //Placement
                    if (isMovingTiles)
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("A") + "  " + LocalizationManager.GetTranslation("epPlaceCopy"));
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Y") + "  " + LocalizationManager.GetTranslation("epRemove"));
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("X") + "  " + LocalizationManager.GetTranslation("epCopy"));
                    }
                    else
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("A") + "  " + LocalizationManager.GetTranslation("epAddToSel"));
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Y") + "  " + LocalizationManager.GetTranslation("epRemoveFromSel"));
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("X") + "  " + LocalizationManager.GetTranslation("epLoadFromClip"));
                    }
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("RStickClick", false, true) + "  " + LocalizationManager.GetTranslation("epPick"));

                    //Active mode function
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("LB") + "  " + LocalizationManager.GetTranslation("epUndo"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("RB") + "  " + LocalizationManager.GetTranslation("epRedo"));

                    //Active mode selection state
                    if (selectedTiles.Count > 0)
                    {
                        LvlEditorControlHintsScript.instance.AddSpace();
                        // The commit hint appears only while cells are selected.
                        LvlEditorControlHintsScript.instance.DisplayPrompt("<b>" + LocalizationManager.GetTranslation("epRelease") + " " + HUDInputPrompt.GetSprite("RT") + "  </b>" + LocalizationManager.GetTranslation("epSelCommit"));
                    }

                    //General
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Select") + "  " + LocalizationManager.GetTranslation("epCursorSpawn"));
                }
                else
                {
                    //Active mode function
                    LvlEditorControlHintsScript.instance.DisplayPrompt("<b>" + LocalizationManager.GetTranslation("epHold") + " " + HUDInputPrompt.GetSprite("RT") + "  </b>" + LocalizationManager.GetTranslation("epAltOptions"));

                    //Placement
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("A") + "  " + LocalizationManager.GetTranslation("epPlace"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Y") + "  " + LocalizationManager.GetTranslation("epRemove"));
                    if (isMovingTiles)
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("B") + "  " + LocalizationManager.GetTranslation("epCancelMove"));
                    }
                    else if (optionsAvailable)
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("X") + "  " + LocalizationManager.GetTranslation("epPieceOptions"));
                    }
                    else
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("X") + "  " + LocalizationManager.GetTranslation("ePieceLibHeader"));
                    }

                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("RStickUpDown", false, true) + "  " + LocalizationManager.GetTranslation("epZoom"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("RStickLeftRight", false, true) + "  " + LocalizationManager.GetTranslation("epRotate"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("RStickClick", false, true) + "  " + LocalizationManager.GetTranslation("epMirror"));

                    //General
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Select") + "  " + LocalizationManager.GetTranslation("epPlayMode"));
                }

                LvlEditorControlHintsScript.instance.AddSpace();
                LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Start") + "  " + LocalizationManager.GetTranslation("epLvlHandling"));
            }

            else
            {
                //Camera movement functions
                if (!scrollButton)
                {
                    //Movement
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("W") + HUDInputPrompt.GetSprite("A") + HUDInputPrompt.GetSprite("S") + HUDInputPrompt.GetSprite("D") + "<b> / " + LocalizationManager.GetTranslation("epHold") + " </b>" + HUDInputPrompt.GetSprite("MouseScroll") + "  " + LocalizationManager.GetTranslation("epMoveCam"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Mouse") + "  " + LocalizationManager.GetTranslation("epMoveCursor"));
                }
                else
                {
                    //Just Camera movement
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Mouse") + "  " + LocalizationManager.GetTranslation("epMoveCam"));
                }

                LvlEditorControlHintsScript.instance.AddSpace();
                if (altMode)
                {
                    //Placement
                    if (isMovingTiles)
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("MouseLeft") + "  " + LocalizationManager.GetTranslation("epPlaceCopy"));
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("MouseRight") + "  " + LocalizationManager.GetTranslation("epRemove"));
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("C") + "  " + LocalizationManager.GetTranslation("epCopy"));
                    }
                    else
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("MouseLeft") + "  " + LocalizationManager.GetTranslation("epAddToSel"));
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("MouseRight") + "  " + LocalizationManager.GetTranslation("epRemoveFromSel"));
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("V") + "  " + LocalizationManager.GetTranslation("epLoadFromClip"));
                    }
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("F") + "  " + LocalizationManager.GetTranslation("epPick"));

                    //Active mode function
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("S") + "  " + LocalizationManager.GetTranslation("epSaveLvl"));

                    //Active mode selection state
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Z") + "  " + LocalizationManager.GetTranslation("epUndo"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Y") + "  " + LocalizationManager.GetTranslation("epRedo"));

                    if (selectedTiles.Count > 0)
                    {
                        LvlEditorControlHintsScript.instance.AddSpace();
                        LvlEditorControlHintsScript.instance.DisplayPrompt("<b>" + LocalizationManager.GetTranslation("epRelease") + " " + HUDInputPrompt.GetSprite("Ctrl") + "  </b>" + LocalizationManager.GetTranslation("epSelCommit"));
                    }

                    //General
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("P") + " / " + HUDInputPrompt.GetSprite("Space") + "  " + LocalizationManager.GetTranslation("epCursorSpawn"));
                }
                else
                {
                    //Active mode function
                    LvlEditorControlHintsScript.instance.DisplayPrompt("<b>" + LocalizationManager.GetTranslation("epHold") + " " + HUDInputPrompt.GetSprite("Ctrl") + "  </b>" + LocalizationManager.GetTranslation("epAltOptions"));

                    //Placement
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("MouseLeft") + "  " + LocalizationManager.GetTranslation("epPlace"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("MouseRight") + "  " + LocalizationManager.GetTranslation("epRemove"));
                    if (isMovingTiles)
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Esc") + "  " + LocalizationManager.GetTranslation("epCancelMove"));
                    }
                    else if (optionsAvailable)
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Tab") + "  " + LocalizationManager.GetTranslation("epPieceOptions"));
                    }
                    else
                    {
                        LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Tab") + "  " + LocalizationManager.GetTranslation("ePieceLibHeader"));
                    }

                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("MouseScrollUpDown") + "  " + LocalizationManager.GetTranslation("epZoom"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt("<b>" + HUDInputPrompt.GetSprite("Q") + " / " + HUDInputPrompt.GetSprite("E") + "  </b>" + LocalizationManager.GetTranslation("epRotate"));
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("F") + "  " + LocalizationManager.GetTranslation("epMirror"));

                    //General
                    LvlEditorControlHintsScript.instance.AddSpace();
                    LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("P") + " / " + HUDInputPrompt.GetSprite("Space") + "  " + LocalizationManager.GetTranslation("epPlayMode"));
                }

                LvlEditorControlHintsScript.instance.AddSpace();
                LvlEditorControlHintsScript.instance.DisplayPrompt(HUDInputPrompt.GetSprite("Esc") + "  " + LocalizationManager.GetTranslation("epLvlHandling"));
            }
            LvlEditorControlHintsScript.instance.AddSpace();
            LvlEditorControlHintsScript.instance.DisplayPrompt(LocalizationManager.GetTranslation("epToolTip"));
        }
    }

    #region Gizmos
    void ClearGizmos()
    {
        // Destroy is deferred to the end of the frame; BuildGizmos makes a new holder straight
        // after, so the old one is never reused.
        if(gizmosHolder != null)
        {
            Destroy(gizmosHolder.gameObject);
        }
    }

    /// <summary>
    /// Draws a link for every ordered pair of distinct enabled IO scripts where the first has an
    /// output channel option and the second an input channel option, with matching channels above
    /// zero. Each link is a node 0.5 right of the source, a node 0.5 left of the target, and a line
    /// between them. Every pair is checked, so the work grows with the square of the script count.
    /// </summary>
    public void BuildGizmos()
    {
        ClearGizmos();
        gizmosHolder = new GameObject("GizmosHolder").transform;
        gizmosHolder.parent = lvlEditorAssets.transform;
        gizmosHolder.localPosition = Vector3.zero;

        foreach (IOScript script in IOScript.allIoScripts)
        {
            //If these are sources
            if (script.outputChannelOptionId != -1)
            {
                foreach (IOScript script2nd in IOScript.allIoScripts)
                {
                    if (script != script2nd)
                    {
                        if (script.enabled && script2nd.enabled)
                        {
                            if (script2nd.inputChannelOptionId != -1)
                            {
                                if (script.outputChannel == script2nd.inputChannel && script.outputChannel > 0)
                                {
                                    Transform startNode = Instantiate((GameObject)Resources.Load("lvlEditor/Node"), gizmosHolder, false).transform;
                                    startNode.position = new Vector3(script.transform.position.x, script.transform.position.y, 0) + new Vector3(0.5f, 0, -1);

                                    Transform endNode = Instantiate((GameObject)Resources.Load("lvlEditor/Node"), gizmosHolder, false).transform;
                                    endNode.position = new Vector3(script2nd.transform.position.x, script2nd.transform.position.y, 0) + new Vector3(-0.5f, 0, -1);

                                    Transform line = (Instantiate(Resources.Load("lvlEditor/NodeLine") as GameObject, gizmosHolder, false).transform);
                                    line.position = startNode.position;
                                    Vector3 dir = endNode.position - startNode.position;
                                    // Points the line's up axis at the end node and stretches its
                                    // y scale to the distance between the nodes.
                                    line.up = dir;
                                    line.localScale = new Vector3(1, dir.magnitude, 1);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion
}
