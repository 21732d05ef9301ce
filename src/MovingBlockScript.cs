/*
 * Drives a level block that slides between its start position and an offset along an animation
 * curve. It either cycles on a timer or extends and retracts on input or when shot. Start tells
 * the real block, a child of the level holder, apart from preview copies; it builds a preview, can
 * pull neighbouring tiles under itself and rebuilds the colliders as merged boxes. Update rereads
 * options when flagged, rebuilds the curve, sets the activation state and advances the timer, then
 * places the block or, in edit mode, its animated preview. Mode events reset the position and
 * toggle the previews.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class MovingBlockScript : MonoBehaviour
{
    /// <summary>
    /// Registry of every enabled instance, kept by OnEnable and OnDisable; a shot block scans it to
    /// give every block in its group the same activation state.
    /// </summary>
    public static List<MovingBlockScript> allMovingBlockScripts = new List<MovingBlockScript>();
    private ObjSettingsScript objSettings;
    /// <summary>
    /// Must hold at least five keys: Update rewrites the times of keys 0 to 4 but keeps their
    /// values, and GetPos scales moveOffset by the value the curve returns.
    /// </summary>
    public AnimationCurve animCurve = new AnimationCurve();
    public bool connectToNeighbours = true;
    public IOScript ioScript;
    private HitScript hitScript;
    /// <summary>
    /// True only for the block placed under the level holder; preview copies leave it false and
    /// only mirror their parent's static flag.
    /// </summary>
    private bool isController;
    private Vector2 moveOffset;
    private float moveTimeOffset;
    private float startPause;
    private float moveTime;
    private float returnTime;
    private float endPause;
    private bool extendOnInput;
    private Vector2 startPos;
    private Transform previewObj;
    private Transform previewObjAnimated;
    /// <summary>
    /// Time fed to animCurve; in cyclic mode it grows without limit, while in input-driven mode it
    /// is clamped between 0 and moveTime.
    /// </summary>
    private float timer;
    public bool isShootable;
    private bool activated;
    private int shootableGroup;
    private AudioSource movementSound;

    private void OnEnable()
    {
        allMovingBlockScripts.Add(this);
    }
    private void OnDisable()
    {
        allMovingBlockScripts.Remove(this);
    }
    private void OnDestroy()
    {
        // Only controllers add these listeners in Start, so removing them here stops the static
        // events from calling a destroyed block.
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }

    private void enterEditMode()
    {
        // In edit mode the block itself always sits at its start position, and the animated
        // preview shows the motion instead.
        transform.position = startPos;
        if (previewObj != null)
            previewObj.gameObject.SetActive(true);
        if (previewObjAnimated != null)
            previewObjAnimated.gameObject.SetActive(true);
    }
    private void enterPlayMode()
    {
        if (previewObj != null)
            previewObj.gameObject.SetActive(false);
        if (previewObjAnimated != null)
            previewObjAnimated.gameObject.SetActive(false);
    }

    private void Start()
    {
        if (transform.parent == LvlBuilderScript.instance.lvlHolder.transform) //If this script is located under lvl object holder || is not a preview object
        {
            objSettings = GetComponent<ObjSettingsScript>();

            //IOScript
            if (!isShootable)
            {
                if (ioScript == null)
                    ioScript = GetComponent<IOScript>();
            }
            else
            {
                hitScript = GetComponent<HitScript>();
                // A kinematic body is not pushed by physics, so the block still goes only where
                // Update places it.
                gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
            }

            //Preview
            previewObj = new GameObject("MovingBlockPreview").transform;
            previewObj.parent = transform;
            previewObj.localPosition = Vector3.zero;


            isController = true;
            startPos = transform.position;
            movementSound = GetComponent<AudioSource>();
            // Starts silent; Update sets the volume from the block's current speed on each
            // play-mode frame.
            movementSound.volume = 0f;


            if (!LvlEditorScript.editMode) movementSound.Play();


            if (connectToNeighbours)
            {
                List<Vector2> neighbours = ObjSettingsScript.GetNeighbours(objSettings.tileType, objSettings.pos);

                // The block's own cell is added so that the preview, the reparenting and the
                // collider grid below cover the whole connected shape.
                neighbours.Add(objSettings.pos);

                foreach (Vector2 curNeighbour in neighbours)
                {
                    GameObject tempPrev = LvlEditorScript.CreatePreviewFromGameObject(LvlBuilderScript.instance.GetLvlPieceInfo(objSettings.tileType).refObj, previewObj, (curNeighbour - objSettings.pos) * LvlBuilderScript.tileSize);

                    Transform[] children = tempPrev.transform.GetComponentsInChildren<Transform>();
                    // Only the root of each preview copy is kept. The null check matters because
                    // destroying a child also destroys its own children, which come later in the
                    // array.
                    for (int i = 0; i < children.Length; i++)
                    {
                        if (children[i] != null && children[i] != tempPrev.transform)
                        {
                            DestroyImmediate(children[i].gameObject);
                        }
                    }

                    // Puts the level object at this cell under this block so that it moves with
                    // it.
                    LvlBuilderScript.instance.lvlGameObjectRef[(int)curNeighbour.x, (int)curNeighbour.y].transform.parent = transform;
                }




                Bounds blockBounds = new Bounds(neighbours[0], Vector3.zero);

                foreach (Vector2 curNeighbour in neighbours)
                {
                    blockBounds.Encapsulate(curNeighbour);
                }

                // Occupancy grid over the bounding box in cell units; for example, cells spanning
                // x 3..5 and y 1..2 give a 3 by 2 grid.
                bool[,] blocksLeftover = new bool[(int)blockBounds.size.x + 1, (int)blockBounds.size.y + 1];
                foreach (Vector2 curNeighbour in neighbours)
                {
                    blocksLeftover[(int)(curNeighbour.x - blockBounds.min.x), (int)(curNeighbour.y - blockBounds.min.y)] = true;
                }


                List<Vector4> boxes = new List<Vector4>();

                for (int curX = 0; curX < blocksLeftover.GetLength(0); curX++)
                {
                    for (int curY = 0; curY < blocksLeftover.GetLength(1); curY++)
                    {
                        // Greedy rectangle cover: from each occupied cell, the scan extends right
                        // while the start row is filled and lowers maxY to just below the first
                        // gap in any scanned column. The box is therefore as wide as the run and
                        // as tall as its shortest column. For example, filled cells (0,0), (1,0)
                        // and (0,1) give box (0,0)-(1,0) first, then box (0,1)-(0,1).
                        if (blocksLeftover[curX, curY])
                        {
                            int minX = curX;
                            int minY = curY;
                            int maxX = curX;
                            int maxY = blocksLeftover.GetLength(1) - 1;
                            for (int curScanX = curX; curScanX < blocksLeftover.GetLength(0); curScanX++)
                            {
                                if (!blocksLeftover[curScanX, curY]) break;
                                maxX = curScanX;
                                for (int curScanY = curY; curScanY <= maxY; curScanY++)
                                {
                                    if (!blocksLeftover[curScanX, curScanY])
                                    {
                                        maxY = curScanY - 1;
                                        break;
                                    }

                                    DebugScript.DrawWireCube(transform.position + new Vector3(curScanX * 2f, curScanY * 2f), Vector3.one * 0.75f, Color.red, 4f);
                                }
                            }

                            // Clearing the covered cells gives each tile exactly one box.
                            for (int xClearer = minX; xClearer <= maxX; xClearer++)
                            {
                                for (int yClearer = minY; yClearer <= maxY; yClearer++)
                                {
                                    blocksLeftover[xClearer, yClearer] = false;
                                }
                            }

                            boxes.Add(new Vector4(minX, minY, maxX, maxY));
                            DebugScript.DrawWireCube(transform.position + new Vector3(curX * 2f, curY * 2f), Vector3.one, Color.magenta, 4f);
                        }
                    }
                }

                // The single original collider is replaced by one BoxCollider2D per box.
                Destroy(GetComponent<Collider2D>());
                // Converts the grid's bottom row into this object's local y, treating one tile as
                // 2 units.
                float infiniteCursor = blockBounds.min.y * 2f - transform.position.y;

                foreach (Vector4 curBox in boxes)
                {
                    BoxCollider2D newBox = gameObject.AddComponent<BoxCollider2D>();
                    // Tiles are 2 units apart and each box is 0.05 narrower than its tile span.
                    // For example, columns 0..2 give width 2*2+1.95 = 5.95 and centre x =
                    // 0+2.975-1+0.025 = 2, the middle of the columns at 0, 2 and 4.
                    newBox.size = new Vector2((curBox.z - curBox.x) * 2f + 1.95f, (curBox.w - curBox.y) * 2f + 1.95f);
                    newBox.offset = new Vector2(curBox.x * 2f + newBox.size.x / 2f - 1f + 0.025f, infiniteCursor + curBox.y * 2f + newBox.size.y / 2f - 1f + 0.025f);

                    Debug.DrawLine(transform.position + new Vector3(curBox.x * 2f, curBox.y * 2f), transform.position + new Vector3(curBox.z * 2f, curBox.w * 2f), Color.magenta, 4f);
                }
            }
            else
            {
                LvlEditorScript.CreatePreviewFromGameObject(LvlBuilderScript.instance.GetLvlPieceInfo(objSettings.tileType).refObj, previewObj, Vector2.zero);
            }

            // A copy of the end-position preview, flattened in z, which Update moves along the
            // curve in edit mode so the editor shows both the end point and the live motion.
            previewObjAnimated = GameObject.Instantiate(previewObj.gameObject, transform).transform;
            previewObjAnimated.localScale = new Vector3(1f, 1f, 0.05f);

            LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
            LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);

            CheckpointHandlerScript.componentsToHandle.Add(this);
        }
        else //This is a preview object
        {
            // Preview copies are kept inert: no input handling, sound or collisions.
            if (GetComponent<IOScript>())
                GetComponent<IOScript>().enabled = false;

            Destroy(GetComponent<AudioSource>());
            Destroy(GetComponent<Collider2D>());
        }
    }

    private void Update()
    {
        if (isController) //isController is only false when it's a preview object
        {
            //Options
            if (objSettings.optionsHaveBeenUpdated)
            {
                // Options 1 and 2 store the offset in tiles around a midpoint of 50; for example,
                // values 53 and 48 give (3, -2) tiles times tileSize.
                moveOffset = new Vector2(objSettings.GetOptionValue(1) - 50f, objSettings.GetOptionValue(2) - 50f) * LvlBuilderScript.tileSize;

                if (!isShootable)
                {
                    // Times are stored in tenths of a second, so 15 means 1.5 s; shootable blocks
                    // read their times from different option slots.
                    moveTimeOffset = objSettings.GetOptionValue(3) / 10f;
                    startPause = objSettings.GetOptionValue(4) / 10f;
                    endPause = objSettings.GetOptionValue(6) / 10f;
                    extendOnInput = objSettings.GetOptionValue(10) > 50;
                    moveTime = objSettings.GetOptionValue(5) / 10f;
                    returnTime = objSettings.GetOptionValue(7) / 10f;
                }
                else
                {
                    moveTime = objSettings.GetOptionValue(3) / 10f;
                    returnTime = objSettings.GetOptionValue(4) / 10f;
                    shootableGroup = objSettings.GetOptionValue(5);
                }

                // Zero times are raised to 0.01 because moveTime/returnTime is used as a rate
                // below, and the keys would otherwise share times.
                if (moveTime == 0f) moveTime = 0.01f;
                if (returnTime == 0f) returnTime = 0.01f;

                // Input-driven blocks run the timer directly between 0 and moveTime, so the pauses
                // and the phase offset are dropped; with inverted input the timer starts at
                // moveTime, the extended end.
                if (isShootable || (extendOnInput && ioScript.inputChannel > 0))
                {
                    if (!isShootable && ioScript.invertInput)
                        timer = moveTime;
                    moveTimeOffset = 0f;
                    startPause = 0f;
                    endPause = 0f;
                }

                Keyframe[] curKeys = animCurve.keys;
                // Keys mark the start, end of start pause, end of move, end of end pause and end
                // of return. For example, pauses 1 and 0.5, move 2 and return 1 give times 0, 1,
                // 3, 3.5 and 4.5. PingPong wrapping keeps a cyclic timer defined past the last
                // key.
                curKeys[0].time = 0f;
                curKeys[1].time = startPause;
                curKeys[2].time = startPause + moveTime;
                curKeys[3].time = startPause + moveTime + endPause;
                curKeys[4].time = startPause + moveTime + endPause + returnTime;
                animCurve = new AnimationCurve(curKeys);
                animCurve.postWrapMode = WrapMode.PingPong;
                animCurve.preWrapMode = WrapMode.PingPong;

                // The static preview marks the far end of the movement.
                previewObj.position = transform.position + (Vector3)moveOffset;
            }

            //Activation
            if (isShootable)
            {
                if (hitScript.hit)
                {
                    // A hit toggles this block and copies the new state to every registered block
                    // with the same group, including this one; clearing the flag makes each hit
                    // count once.
                    activated = !activated;
                    foreach (MovingBlockScript curScript in allMovingBlockScripts)
                    {
                        if (curScript.shootableGroup == shootableGroup)
                        {
                            curScript.activated = activated;
                        }
                    }
                    hitScript.hit = false;
                }
            }
            else
            {
                activated = ioScript.IsInputActive();
            }

            //Movement
            bool moving = true;
            if (isShootable || (extendOnInput && ioScript.inputChannel > 0))
            {
                if (activated)
                {
                    timer += RootScript.deltaTime;
                }
                else
                {
                    // Retracting runs at moveTime/returnTime times real speed, so a full return
                    // takes returnTime; for example, moveTime 2 and returnTime 0.5 give a rate of
                    // 4.
                    timer -= (moveTime / returnTime) * RootScript.deltaTime;
                }
                timer = Mathf.Clamp(timer, 0f, moveTime);
                // Resting at either end counts as not moving, which silences the sound.
                if (timer == 0f || timer == moveTime)
                    moving = false;
            }
            else
            {
                if (activated)
                {
                    timer += RootScript.deltaTime;
                }
                else
                {
                    // An inactive cyclic block freezes its timer and holds its position.
                    moving = false;
                }
            }

            if (!LvlEditorScript.editMode)
            {
                transform.position = GetPos();
                float velocity = 0f;
                // Speed is the change in curve value over the last 0.1 s, divided by 0.4 and
                // clamped to 0..1. For example, a change of 0.2 gives 0.5, then pitch 0.75 and
                // volume 0.1+0.2 = 0.3.
                if (moving)
                    velocity = Mathf.Clamp01(Mathf.Abs(animCurve.Evaluate(timer + moveTimeOffset) - animCurve.Evaluate(timer - 0.1f + moveTimeOffset)) / 0.4f);
                // The block is flagged static while still and unflagged while moving.
                if (velocity <= 0f && !gameObject.isStatic)
                    gameObject.isStatic = true;
                else if (velocity > 0f && gameObject.isStatic)
                    gameObject.isStatic = false;

                movementSound.pitch = 0.5f + 0.5f * velocity;
                movementSound.volume = (velocity > 0f ? 0.1f : 0f) + velocity * 0.4f;
            }
            else
            {
                previewObjAnimated.position = GetPos();
            }
        }
        else
        {
            gameObject.isStatic = transform.parent.gameObject.isStatic;
        }
    }

    private Vector3 GetPos()
    {
        // A curve value of 0 gives the start position and 1 the full offset; moveTimeOffset shifts
        // where on the curve this block reads.
        return startPos + moveOffset * animCurve.Evaluate(timer + moveTimeOffset);
    }
}
