/*
 * Holds a level-builder piece's editor metadata: the extra tiles it covers, its rotation and flip
 * rules, its exclusion zones, and numbered option settings whose live values LvlBuilderScript
 * stores by tile position and id. In edit mode, Update compares
 * LvlBuilderScript.instance.tileValueJustChanged with this piece's pos on every frame. On a match
 * it raises optionsHaveBeenUpdated and, if enabled, pushes its option values to every connected
 * tile of the same type. It then resets the shared marker so the change is handled once.
 * DefaultExecutionOrder(100) makes these Updates run after scripts with lower order in each frame.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

[DefaultExecutionOrder(100)]
public class ObjSettingsScript : MonoBehaviour
{
    /// <summary>
    /// These are tile offsets relative to the piece before any rotation or flip.
    /// GetAdjustedOccupyExtraTiles turns them for a placed piece, and the gizmos draw them two
    /// world units apart.
    /// </summary>
    public Vector2[] occupyExtraTiles;
    public bool allowRotation;
    public bool allowFlip;
    public FlipModes specialFlipMode;
    public bool updateNeighboursOnSettingsChange;
    public bool onlyAllowOneOfTileTypeInLevel;
    public Vector2 noDecorationZoneSize;
    public Vector2 noDecorationZoneOffset;
    public Vector2 noBackWallsZoneSize;
    public Vector2 noBackWallsZoneOffset;

    /// <summary>
    /// True during the frames in which this piece's settings are to be treated as changed. Update
    /// clears it every frame unless a neighbour raised it earlier in that same frame.
    /// </summary>
    internal bool optionsHaveBeenUpdated = true;
    /// <summary>
    /// This is the tile coordinate that keys this piece's option values in LvlBuilderScript. It is
    /// cast to int for grid lookups.
    /// </summary>
    internal Vector2 pos;
    internal int tileType;

    /// <summary>
    /// This raises optionsHaveBeenUpdated once on the first edit-mode frame. It is cleared whenever
    /// edit mode is off, so each later entry raises the flag again.
    /// </summary>
    private bool editModeDoOnce;
    /// <summary>
    /// This records the frame in which a neighbour pushed settings here; -1 means never.
    /// </summary>
    private int neighbourFlagFrame = -1;

    [System.Serializable]
    public class ObjSetting
    {
        public enum OptionType
        {
            Slider,
            Toggle,
            Number,
            EnemyPreview,
            Time,
            LogicChannel,
            TimeLong
        }

        public string displayName;
        public Sprite displayImage;
        public Sprite optionIcon;
        public OptionType optionType;

        /// <summary>
        /// This is the default value. IsPieceUsingDefaultSettingsValues compares stored values
        /// against it.
        /// </summary>
        [Range(0, 99)]
        public int value;

        /// <summary>
        /// Together with a tile position, the id selects one stored value in LvlBuilderScript.
        /// </summary>
        [Range(1, 20)]
        public int id = 1;

        public int maxValue = 100;
    }

    public enum FlipModes
    {
        None,
        FlipWhenUpIsUpOrDown,
        FlipWhenUpIsRightOrLeft,
        SpecialPipeFlip
    }

    /// <summary>
    /// A piece's settings as the editor reads them when it flips or rotates a placed piece; settings
    /// is null for a piece without ObjSettingsScript. The gamepad flag does not change them.
    /// </summary>
    public class AdjustedItemInfo
    {
        public ObjSettingsScript settings;

        public AdjustedItemInfo(ObjSettingsScript settings, bool gamepad)
        {
            this.settings = settings;
        }
    }

    public ObjSetting[] objSettings;

    /// <summary>
    /// The method copies the offsets so the serialized array is never changed. It mirrors x when
    /// flipped, then applies rotValue quarter turns with x,y mapped to -y,x per turn. Offset (1,0)
    /// becomes (0,1) for rotValue 1, (-1,0) for 2 and (0,-1) for 3. Flipped with rotValue 1, it
    /// becomes (-1,0) and then (0,-1). A rotValue of 0, a negative value or a value above 3 leaves
    /// the offsets unrotated.
    /// </summary>
    public Vector2[]
        GetAdjustedOccupyExtraTiles(
            int rotValue,
            bool flipped
        )
    {
        Vector2[] val = new Vector2[occupyExtraTiles.Length];

        for (int i = 0; i < val.Length; i++)
        {
            val[i] = occupyExtraTiles[i];
        }

        if (flipped)
        {
            for (int i = 0; i < val.Length; i++)
            {
                val[i] = new Vector2(
                    -val[i].x,
                    val[i].y
                );
            }
        }

        if (rotValue > 0)
        {
            if (rotValue == 1)
            {
                for (int i = 0; i < val.Length; i++)
                {
                    val[i] = new Vector2(
                        -val[i].y,
                        val[i].x
                    );
                }
            }
            else if (rotValue == 2)
            {
                for (int i = 0; i < val.Length; i++)
                {
                    val[i] = new Vector2(
                        -val[i].x,
                        -val[i].y
                    );
                }
            }
            else if (rotValue == 3)
            {
                for (
                    int i = 0;
                    i < val.Length;
                    i++
                )
                {
                    val[i] = new Vector2(
                        val[i].y,
                        -val[i].x
                    );
                }
            }
        }

        return val;
    }

    public int GetOptionValue(int id)
    {
        return LvlBuilderScript
            .instance
            .GetOptionValue(pos, id);
    }

    private void Update()
    {
        // A neighbour's Update may set the flag and this frame number earlier in the same frame.
        // Recomputing from neighbourFlagFrame keeps the flag true through this pass, while a plain
        // false would drop it. If this piece already ran this frame, the flag stays set until its
        // next Update, when the frame numbers differ.
        optionsHaveBeenUpdated = neighbourFlagFrame == Time.frameCount;

        if (LvlEditorScript.editMode)
        {
            if (!editModeDoOnce)
            {
                optionsHaveBeenUpdated = true;
                editModeDoOnce = true;
            }

            // After handling the change, the marker is set to (-999,-999), so the same change
            // triggers this block only once.
            if (
                LvlBuilderScript
                    .instance
                    .tileValueJustChanged ==
                pos
            )
            {
                if (updateNeighboursOnSettingsChange)
                {
                    UpdateNeighbours();
                }

                optionsHaveBeenUpdated = true;
                LvlBuilderScript
                    .instance
                    .tileValueJustChanged =
                    Vector2.one * -999;
            }
        }
        else
        {
            editModeDoOnce = false;
        }
    }

    /// <summary>
    /// The method collects every tile connected to this one that has the same type. It can copy
    /// settings in, and then it pushes this piece's values out to each connected tile.
    /// </summary>
    private void UpdateNeighbours()
    {
        List<Vector2>
            neighbours =
                GetNeighbours(
                    LvlBuilderScript.instance.GetTileTypeAsInt(
                        (int)pos.x,
                        (int)pos.y
                    ),
                    pos
                );

        // This only runs within three frames of the level being built, and only while this piece
        // still holds its defaults. The piece then adopts the values of the first neighbour
        // holding non-default values. GetDirectNeighbours probes up, right, down and left, and
        // that order decides which neighbour is first.
        if (
            LvlBuilderScript.instance.framesSinceLvlBuilt <
            3 &&
            IsPieceUsingDefaultSettingsValues(pos)
        )
        {
            foreach (
                Vector2 neighbour in neighbours
            )
            {
                if (
                    !IsPieceUsingDefaultSettingsValues(
                        neighbour
                    )
                )
                {
                    CopySettings(
                        neighbour,
                        pos
                    );
                    break;
                }
            }
        }

        foreach (
            Vector2 neighbour in neighbours
        )
        {
            // Each neighbour gets this piece's values. It is also flagged with the current frame,
            // so its own Update keeps optionsHaveBeenUpdated true even if it runs later in this
            // frame.
            CopySettings(pos, neighbour);
            ObjSettingsScript neighbourScript = LvlBuilderScript
                .instance
                .lvlGameObjectRef[
                    (int)neighbour.x,
                    (int)neighbour.y
                ]
                .GetComponent<
                    ObjSettingsScript
                >();
            neighbourScript.optionsHaveBeenUpdated =
                true;
            neighbourScript.neighbourFlagFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// This flood-fills over four-connected tiles of tileType, starting at pos, and returns them
    /// without pos. With same-type tiles at (0,0), (1,0) and (2,0) and pos (0,0), the first pass
    /// finds (1,0). Expanding (1,0) adds (2,0), and expanding (2,0) finds nothing new, so the
    /// result is [(1,0), (2,0)]. If no direct neighbour matches, the loop never runs and an empty
    /// list is returned.
    /// </summary>
    public static List<Vector2>
        GetNeighbours(
            int tileType,
            Vector2 pos
        )
    {
        List<Vector2> checkedNeighbours = new List<Vector2>();
        List<Vector2>
            directNeighbours =
                GetDirectNeighbours(
                    tileType,
                    pos,
                    checkedNeighbours
                );

        bool searchDone = directNeighbours.Count > 0;

        // Marking pos as checked only after the first probe keeps later probes from adding the
        // start tile back.
        checkedNeighbours.Add(pos);

        while (searchDone)
        {
            bool foundNewNeighbours = false;
            List<Vector2>
                foundNeighbours =
                    new List<Vector2>();

            foreach (
                Vector2 curNeighbour in directNeighbours
            )
            {
                bool
                    qualifiesForSearching =
                        true;

                foreach (
                    Vector2 keepGoing in checkedNeighbours
                )
                {
                    if (
                        curNeighbour ==
                        keepGoing
                    )
                    {
                        qualifiesForSearching =
                            false;
                        break;
                    }
                }

                if (!qualifiesForSearching)
                    continue;

                List<Vector2>
                    foundNewList2 =
                        GetDirectNeighbours(
                            tileType,
                            curNeighbour,
                            checkedNeighbours
                        );

                if (foundNewList2.Count > 0)
                {
                    foundNewNeighbours = true;
                    foreach (
                        Vector2 foundNew2 in foundNewList2
                    )
                    {
                        foundNeighbours.Add(
                            foundNew2
                        );
                    }
                }

                checkedNeighbours.Add(
                    curNeighbour
                );
            }

            // Two tiles expanded in one pass can both find the same new tile, so duplicates are
            // filtered out before adding.
            foreach (
                Vector2 foundNew in foundNeighbours
            )
            {
                bool alreadyExists = false;

                foreach (
                    Vector2 already in directNeighbours
                )
                {
                    if (foundNew == already)
                    {
                        alreadyExists = true;
                        break;
                    }
                }

                if (!alreadyExists)
                {
                    directNeighbours.Add(
                        foundNew
                    );
                }
            }

            // The search ends on the first pass in which no unchecked tile yields a new tile.
            if (!foundNewNeighbours)
                searchDone = false;
        }

        return directNeighbours;
    }

    private static List<Vector2>
        GetDirectNeighbours(
            int tileType,
            Vector2 pos,
            List<Vector2> checkedNeighbours
        )
    {
        List<Vector2> returnAmount =
            new List<Vector2>();

        if (
            IsValidNeighbour(
                tileType,
                pos + Vector2.up,
                checkedNeighbours
            )
        )
        {
            returnAmount.Add(
                pos + Vector2.up
            );
        }

        if (
            IsValidNeighbour(
                tileType,
                pos + Vector2.right,
                checkedNeighbours
            )
        )
        {
            returnAmount.Add(
                pos + Vector2.right
            );
        }

        if (
            IsValidNeighbour(
                tileType,
                pos + Vector2.down,
                checkedNeighbours
            )
        )
        {
            returnAmount.Add(
                pos + Vector2.down
            );
        }

        if (
            IsValidNeighbour(
                tileType,
                pos + Vector2.left,
                checkedNeighbours
            )
        )
        {
            returnAmount.Add(
                pos + Vector2.left
            );
        }

        return returnAmount;
    }

    /// <summary>
    /// A position is valid only when its type equals tileType and it is not already in the checked
    /// list; both are found by linear scans.
    /// </summary>
    private static bool
        IsValidNeighbour(
            int tileType,
            Vector2 pos,
            List<Vector2> checkedNeighbours
        )
    {
        if (
            tileType ==
            LvlBuilderScript.instance.GetTileTypeAsInt(
                (int)pos.x,
                (int)pos.y
            )
        )
        {
            foreach (
                Vector2 alreadyChecked in checkedNeighbours
            )
            {
                if (pos == alreadyChecked)
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Stored values at pos are compared against this piece's own defaults, even when pos is a
    /// neighbour. The first mismatch returns false, and an empty objSettings returns true.
    /// </summary>
    private bool
        IsPieceUsingDefaultSettingsValues(
            Vector2 pos
        )
    {
        foreach (var thisSetting in objSettings)
        {
            if (
                thisSetting.value !=
                LvlBuilderScript.instance.GetOptionValue(
                    pos,
                    thisSetting.id
                )
            )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The method copies only the ids listed in this piece's objSettings. Other ids stored at toPos
    /// stay untouched.
    /// </summary>
    private void CopySettings(
        Vector2 fromPos,
        Vector2 toPos
    )
    {
        foreach (var thisSetting in objSettings)
        {
            LvlBuilderScript.instance.SetOptionValue(
                toPos,
                thisSetting.id,
                LvlBuilderScript.instance.GetOptionValue(
                    fromPos,
                    thisSetting.id
                )
            );
        }
    }

    /// <summary>
    /// Extra tiles are drawn as green 2-unit cubes at twice their offset. The yellow decoration
    /// zone and the red back-wall zone are drawn only when their size is non-zero, and their
    /// offsets are not doubled.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (occupyExtraTiles != null)
        {
            foreach (
                Vector2 pos in occupyExtraTiles
            )
            {
                Gizmos.color =
                    Color.green;
                Gizmos.DrawWireCube(
                    transform.position +
                    (Vector3)pos * 2,
                    Vector3.one * 2
                );
            }
        }

        if (
            noDecorationZoneSize !=
            Vector2.zero
        )
        {
            Gizmos.color =
                Color.yellow;
            Gizmos.DrawWireCube(
                transform.position +
                (Vector3)
                    noDecorationZoneOffset,
                new Vector3(
                    noDecorationZoneSize.x,
                    noDecorationZoneSize.y,
                    0
                )
            );
        }

        if (
            noBackWallsZoneSize !=
            Vector2.zero
        )
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(
                transform.position +
                (Vector3)
                    noBackWallsZoneOffset,
                new Vector3(
                    noBackWallsZoneSize.x,
                    noBackWallsZoneSize.y,
                    0
                )
            );
        }
    }
}
