/*
 * Builds a playable tile level from a 2D grid of tile strings, saves and loads that grid as JSON,
 * and dresses the built level with randomly placed background props. LoadLevel fills lvl from
 * campaign storage or Resources and calls BuildLevel. BuildLevel turns each tile into an
 * instantiated piece, records its terrain class in lvlTerrain and, outside edit mode, calls
 * BuildVisuals. BuildVisuals carves open space into back-wall rectangles, derives floor, ceiling
 * and side-wall strips as Bounds lists kept in fields, then places props and pipes against them
 * with a seeded random sequence. Static events tell other scripts when a level was built, loaded
 * or saved and when play mode starts, and per-campaign progress, unlocks and challenge results are
 * stored through SaveHandler keys.
 */
using UnityEngine;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Events;

/// <summary>
/// Awake stores the component in the static instance field, so with more than one builder in a
/// scene the last one to wake is the one others reach.
/// </summary>
public class LvlBuilderScript : MonoBehaviour
{

    /// <summary>
    /// One entry of the lvlPieces table. BuildLevel looks an entry up by id, instantiates refObj at
    /// the tile, and copies terrainDefinition into lvlTerrain for the tile and for any extra tiles
    /// the piece occupies.
    /// </summary>
    [System.SerializableAttribute]
    public class LvlPieceInfo
    {
        public string name;
        public GameObject refObj;
        /// <summary>
        /// Matched against the leading number of a tile string. GetLvlPieceInfo returns the first
        /// entry with that id, so a duplicate id hides every later entry that shares it.
        /// </summary>
        public int id;
        public float sortOrder;
        /// <summary>
        /// GetEnemyPieceInfo keeps only Enemy entries whose prefab, or whose instantiater's spawn
        /// target, carries an EnemyScript.
        /// </summary>
        public Category category;

        public enum Category
        {
            LevelPiece,
            Enemy,
            Obstacles,
            DevOnly,
            Weapons,
            Logic,
            Transport,
            Spice,
            Other
        }

        /// <summary>
        /// Terrain class per tile, used by the visuals pass. Full cells stop the open-space search
        /// and back floors, ceilings and walls. Surfaces are only found on Empty cells. Partial
        /// cells let the Full-seeking casts pass, but they count as neither Empty nor Full when
        /// surfaces are detected.
        /// </summary>
        public enum TerrainDefinition
        {
            Empty,
            Full,
            Partial
        }

        public TerrainDefinition terrainDefinition;
    }

    /// <summary>
    /// Look of a level. Light and shadow colors and dimmer go to the background material, fogColor
    /// becomes both fog color and camera clear color, fogPushback lengthens the fog end distance,
    /// and the profile replaces the global post-processing profile. SetLvlStyle applies all of
    /// these together.
    /// </summary>
    [System.SerializableAttribute]
    public class LvlStyle
    {
        [ColorUsage(false, true)]
        public Color lightColor;
        [ColorUsage(false, true)]
        public Color shadowColor;
        public Color fogColor;
        public float fogPushback;
        public float dimmer;
        public VolumeProfile postProcessingVolumeProfile;

        public LvlStyle()
        {
        }

        /// <summary>
        /// editor style constructor, only the fog color is used
        /// </summary>
        public LvlStyle(Color materialColor, Color fog, Color camColor, Color ambColor, Color lineColor, Color fillColor, Color materialEmissiveColor)
        {
            fogColor = fog;
        }
    }

    /// <summary>
    /// Snapshot of one level's saved challenge flags and best time, filled by
    /// GetLevelChallengeState.
    /// </summary>
    public class LevelChallengeState
    {
        public bool disableChallenges;
        public bool killAll;
        public bool dontDie;
        public bool beatTime;
        public bool allInOne;
        public float bestTime;
        public float bestTimeUnscaled;
    }
    public static LvlBuilderScript instance;
    /// <summary>
    /// Fallback style used by BuildVisuals when visualStyle is not a valid index into lvlStyles.
    /// Only its fog color is assigned, so the light color, shadow color and dimmer keep their
    /// default values and its profile is null.
    /// </summary>
    private LvlStyle editorStyle = new LvlStyle(Color.black, Color.black, Color.black, Color.white, Color.white, Color.black, Color.black);

    /// <summary>
    /// The events are static and shared by every builder. levelJustBuilt, levelJustLoaded and
    /// levelJustSaved fire at the end of BuildLevel, LoadLevel and SaveLevel. enterPlayMode fires
    /// from LateUpdate after a load outside edit mode.
    /// </summary>
    public static UnityEvent enterPlayMode = new UnityEvent();
    public static UnityEvent enterEditMode = new UnityEvent();
    public static UnityEvent levelJustSaved = new UnityEvent();
    public static UnityEvent levelJustLoaded = new UnityEvent();
    public static UnityEvent levelJustBuilt = new UnityEvent();

    /// <summary>
    /// Root folder chosen in Awake. It is the value that follows -CampaignDir on the command line,
    /// or else the persistent data path, with the platform user id appended when the platform layer
    /// is initialized.
    /// </summary>
    public static string dataPath;
    internal bool usingDebugSpawnPoint = false;

    /// <summary>
    /// World units per tile. Grid cell (x, y) is placed at world (x*tileSize, y*tileSize), so cell
    /// edges lie half a tile either side of those points.
    /// </summary>
    public static float tileSize = 2;
    public static string lvlName = "test1";
    /// <summary>
    /// Index into lvlPlaylist. IncrementLevelInPlaylist and DeincrementLevelInPlaylist keep it
    /// between 0 and Count-1.
    /// </summary>
    public static int curPlaylistLvlNr = 0;

    public VolumeProfile nintendoSwitchPostProcessingVolumeProfile;

    internal string lastLoadedLevel;

    public Material backgroundRefMaterial;

    /// <summary>
    /// Indexed by visualStyle. BuildVisuals uses editorStyle for any index outside this array.
    /// </summary>
    public LvlStyle[] lvlStyles = new LvlStyle[0];

    public Material backgroundAssetsMaterial;
    public Material mainMaterial;

    public LvlPieceInfo[] lvlPieces;

    /// <summary>
    /// Tile strings indexed [x, y]. A tile is empty when it is null, "" or "0". Otherwise it holds
    /// a piece id such as "7", or an id with options such as "7.0105", where each digit pair after
    /// the dot is one option. A value such as "2x3" marks a tile covered by the piece whose origin
    /// is at column 2, row 3.
    /// </summary>
    internal string[,] lvl = new string[1, 1];
    /// <summary>
    /// The object built for each tile. A merged fill writes the same object into every tile it
    /// covers, which is how the fill scan knows that a tile is already taken.
    /// </summary>
    internal GameObject[,] lvlGameObjectRef = new GameObject[1, 1];
    /// <summary>
    /// Terrain class per tile, rebuilt on every BuildLevel. Tiles with no piece stay Empty.
    /// </summary>
    internal LvlPieceInfo.TerrainDefinition[,] lvlTerrain = new LvlPieceInfo.TerrainDefinition[1, 1];

    /// <summary>
    /// Set from options 1 and 2 of a tile of type 12 during BuildLevel. GetOptionValue returns -999
    /// when an option is absent, and BuildVisuals maps -999 and 99 to style 1.
    /// </summary>
    internal int visualStyle = -1;
    /// <summary>
    /// Reset to 0 by BuildLevel and incremented in every LateUpdate, so it counts frames since the
    /// last build.
    /// </summary>
    internal int framesSinceLvlBuilt;
    internal float lvlBuiltAtTime;
    internal float lvlBuiltAtTimeUnscaled;
    /// <summary>
    /// Set only while still 0, so these keep the time of this instance's first build across later
    /// rebuilds.
    /// </summary>
    internal float firstLvlBuiltAtTime;
    internal float firstLvlBuiltAtTimeUnscaled;
    /// <summary>
    /// True after BuildLevel when no tile resolves to type 0. When it is true, BuildVisuals places
    /// no black fills beyond the level edges.
    /// </summary>
    bool allTilesFilled;
    /// <summary>
    /// Cells already claimed by a back-wall rectangle in BuildVisuals. TerrainCast treats them as
    /// blocking when includeCheckedTerrain is set, so rectangles never start inside one another.
    /// </summary>
    bool[,] checkedTerrain;

    internal GameObject lvlHolder;
    internal GameObject visualsHolder;

    /// <summary>
    /// Position of the last tile whose option string SetOptionValue rewrote.
    /// </summary>
    internal Vector2 tileValueJustChanged;

    /// <summary>
    /// Built on the first call to GetEnemyPieceInfo and reused afterwards, so it reflects lvlPieces
    /// as it was at that first call.
    /// </summary>
    List<LvlPieceInfo> filteredEnemyList;

    /// <summary>
    /// Set by LoadLevel outside edit mode and consumed in LateUpdate, which raises enterPlayMode
    /// once and clears the flag.
    /// </summary>
    internal bool triggerEnterPlayModeInLateUpdate;

    /// <summary>
    /// Loaded by RefreshPlaylist, which LoadLevel calls when the list is still null. The other
    /// playlist helpers index it directly.
    /// </summary>
    public static System.Collections.Generic.List<string> lvlPlaylist;

    internal LvlStyle activeLvlStyle;
    internal bool hideOnMap;

    /// <summary>
    /// The style and seed that the last BuildVisuals actually used, after -999 and 99 were
    /// replaced.
    /// </summary>
    internal int visualStyleUsedAtBuilding;
    internal int visualsRandomSeed;
    internal int visualsRandomSeedUsedAtBuilding;

    /// <summary>
    /// Cleared by each BuildLevel and set by BuildVisuals. In edit mode BuildLevel skips the
    /// visuals, so it stays false.
    /// </summary>
    internal bool haveBuiltVisuals;

    /// <summary>
    /// Surface strips found by BuildVisuals, in world units. Floors and ceilings are flat in y and
    /// side walls are flat in x. Each strip starts at z 2 and its far z is pulled in to the front
    /// of any back wall it overlaps.
    /// </summary>
    private List<Bounds> floors = new List<Bounds>();
    private List<Bounds> ceilings = new List<Bounds>();
    private List<Bounds> rightSideWalls = new List<Bounds>();
    private List<Bounds> leftSideWalls = new List<Bounds>();
    private List<Bounds> backWallBounds = new List<Bounds>();
    private List<Transform> visualAssetsPipeStraight = new List<Transform>();
    private List<Transform> visualAssetsPipeTurn = new List<Transform>();
    /// <summary>
    /// Filled in BuildLevel from each piece's ObjSettingsScript. The boxes are centered on z 0 and
    /// are 100 deep, so they span z -50 to 50. Any decoration whose renderer bounds touch one is
    /// destroyed.
    /// </summary>
    private List<Bounds> noDecorationZones = new List<Bounds>();
    /// <summary>
    /// Boxes where back-wall objects are destroyed after placement. They are collected the same way
    /// as noDecorationZones.
    /// </summary>
    private List<Bounds> noBackWallsZones = new List<Bounds>();

    /// <summary>
    /// The grid's world box, set at the start of BuildVisuals and used to stretch search boxes and
    /// fitting boxes to the level's full width or height.
    /// </summary>
    private Bounds lvlBounds;

    /// <summary>
    /// Found by name in Awake. SetLvlStyle replaces its profile.
    /// </summary>
    internal Volume globalPostProcessingVolume;

    /// <summary>
    /// Each flag is stored as an int, with 1 meaning done. Missing keys read as 0, so an unplayed
    /// level reports every flag false and a best time of 0. Example keys: campaign "C" and level
    /// "L" with bonus levels shown give "BonusCampaign/C/L/KillAll".
    /// </summary>
    public LevelChallengeState GetLevelChallengeState(string campaign, string levelName)
    {
        LevelChallengeState challengeState = new LevelChallengeState();

        if (CampaignHandler.showBonusLevels)
        {
            campaign = "BonusCampaign/" + campaign;
        }
        challengeState.disableChallenges = SaveHandler.GetInt(campaign + "/" + levelName + "/DisableChallenges", 0) == 1;
        challengeState.killAll = SaveHandler.GetInt(campaign + "/" + levelName + "/KillAll", 0) == 1;
        challengeState.dontDie = SaveHandler.GetInt(campaign + "/" + levelName + "/DontDie", 0) == 1;
        challengeState.beatTime = SaveHandler.GetInt(campaign + "/" + levelName + "/BeatTime", 0) == 1;
        challengeState.allInOne = SaveHandler.GetInt(campaign + "/" + levelName + "/AllInOne", 0) == 1;
        challengeState.bestTime = SaveHandler.GetFloat(campaign + "/" + levelName + "/BestTime", 0);

        return challengeState;
    }

    public void SetLevelChallengeState(string campaign, string levelName, bool killAll, bool dontDie, bool beatTime, bool allInOne, float bestTime, bool disableChallenges)
    {
        // The current state is read before the bonus prefix is added in this method, because
        // GetLevelChallengeState adds the prefix itself. Reading it afterwards would prefix the
        // key twice.
        LevelChallengeState currentState = GetLevelChallengeState(campaign, levelName);

        if (CampaignHandler.showBonusLevels)
        {
            campaign = "BonusCampaign/" + campaign;
        }
        // Flags are only ever raised to 1. A false argument leaves a stored 1 untouched, so a
        // challenge once completed stays completed.
        if (disableChallenges)
        {
            SaveHandler.SetInt(campaign + "/" + levelName + "/DisableChallenges", 1);
        }
        if (killAll)
        {
            SaveHandler.SetInt(campaign + "/" + levelName + "/KillAll", 1);
        }
        if (dontDie)
        {
            SaveHandler.SetInt(campaign + "/" + levelName + "/DontDie", 1);
        }
        if (beatTime)
        {
            SaveHandler.SetInt(campaign + "/" + levelName + "/BeatTime", 1);
        }
        if (allInOne)
        {
            SaveHandler.SetInt(campaign + "/" + levelName + "/AllInOne", 1);
        }
        // A stored 0 means no time yet, so the first time is always written. After that only a
        // strictly lower time replaces it. Example: with 42.5 stored, 40.1 is saved and 45 is not.
        if (currentState.bestTime == 0 || bestTime < currentState.bestTime)
        {
            SaveHandler.SetFloat(campaign + "/" + levelName + "/BestTime", bestTime);
        }
    }

    /// <summary>
    /// Writes 1 or 0, so unlike the challenge flags an unlock can be cleared again.
    /// GetLevelUnlockState reads a missing key as locked.
    /// </summary>
    public void SetLevelUnlockState(string campaign, string levelName, bool unlockedState)
    {
        if (CampaignHandler.showBonusLevels)
        {
            campaign = "BonusCampaign/" + campaign;
        }
        SaveHandler.SetInt(campaign + "/" + levelName + "/LevelUnlocked", (unlockedState) ? 1 : 0);
    }

    public bool GetLevelUnlockState(string campaign, string levelName)
    {
        if (CampaignHandler.showBonusLevels)
        {
            campaign = "BonusCampaign/" + campaign;
        }
        return SaveHandler.GetInt(campaign + "/" + levelName + "/LevelUnlocked", 0) == 1;
    }

    /// <summary>
    /// Stores the level name as the campaign's progress marker under
    /// "&lt;campaign&gt;/GameProgress". GetGameProgression returns "" when nothing has been stored.
    /// </summary>
    public void SetGameProgression(string campaign, string levelName)
    {
        if (CampaignHandler.showBonusLevels)
        {
            campaign = "BonusCampaign/" + campaign;
        }
        SaveHandler.SetString(campaign + "/GameProgress", levelName);
    }

    public string GetGameProgression(string campaign)
    {
        if (CampaignHandler.showBonusLevels)
        {
            campaign = "BonusCampaign/" + campaign;
        }
        return SaveHandler.GetString(campaign + "/GameProgress", "");
    }

    /// <summary>
    /// Result of TerrainCast. pos is the last cell stepped through before the walk stopped, not the
    /// cell that stopped it.
    /// </summary>
    public class TerrainCastHit
    {
        public bool hit;
        public bool reachedLevelEdge;
        public Vector2 pos;

        public TerrainCastHit(bool _hit, bool _reachedLevelEdge, Vector2 _pos)
        {
            hit = _hit;
            reachedLevelEdge = _reachedLevelEdge;
            pos = _pos;
        }
    }

    /// <summary>
    /// Walks cell by cell from the start along dir. It stops when it leaves the grid, meets a cell
    /// marked in checkedTerrain (when includeCheckedTerrain is set), meets a cell of class
    /// checkFor, or uses up maxLength. Example: going up from (3,0) looking for Full, with y 0..2
    /// Empty and y 3 Full, the result is a hit with pos (3,2). If the start cell is itself Full,
    /// pos is the start.
    /// </summary>
    private TerrainCastHit TerrainCast(int startX, int startY, Vector2 dir, int maxLength, LvlPieceInfo.TerrainDefinition checkFor, bool includeCheckedTerrain, bool checkInitialPos)
    {
        Vector2 checkPos = new Vector2(startX, startY);
        Vector2 lastPos = checkPos;

        // Skipping the start cell spends one unit of maxLength, unless the budget is -1.
        if (!checkInitialPos)
        {
            checkPos += dir;
            if (maxLength > -1)
            {
                maxLength--;
            }
        }

        bool hit = false;
        bool reachedLevelEdge = false;
        while (maxLength >= -1)
        {
            // Leaving the grid counts as a hit and sets reachedLevelEdge. pos stays on the last
            // in-grid cell that was visited.
            if (checkPos.x >= lvlTerrain.GetLength(0) || checkPos.x < 0 || checkPos.y >= lvlTerrain.GetLength(1) || checkPos.y < 0)
            {
                hit = true;
                reachedLevelEdge = true;
                break;
            }
            else if (includeCheckedTerrain && checkedTerrain[(int)checkPos.x, (int)checkPos.y])
            {
                hit = true;
                break;
            }
            else
            {
                if (lvlTerrain[(int)checkPos.x, (int)checkPos.y] == checkFor)
                {
                    hit = true;
                    break;
                }
            }

            lastPos = checkPos;
            checkPos += dir;
            if (maxLength > -1)
            {
                maxLength--;
            }

            // The walk ends once the counted budget reaches 0. A budget of -1 is never
            // decremented, so it only ends on a hit.
            if (maxLength == 0)
            {
                break;
            }
        }

        return new TerrainCastHit(hit, reachedLevelEdge, lastPos);
    }

    /// <summary>
    /// Rounds to the nearest tile multiple on each axis. Example with tileSize 2: (3.2, -1.1)
    /// becomes (round(1.6)*2, round(-0.55)*2) = (4, -2).
    /// </summary>
    public static Vector2 GetGridSnappedPosition(Vector2 pos)
    {
        return new Vector2(Mathf.Round(pos.x / tileSize) * tileSize, Mathf.Round(pos.y / tileSize) * tileSize);
    }

    /// <summary>
    /// Coordinates outside the grid count as empty, so callers can test neighbors at the border
    /// without their own range checks.
    /// </summary>
    public bool IsTileEmpty(int x, int y)
    {
        return (x >= lvl.GetLength(0) || x < 0 || y >= lvl.GetLength(1) || y < 0 || lvl[x, y] == null || lvl[x, y] == "" || lvl[x, y] == "0");
    }

    /// <summary>
    /// Resolves a tile to its piece id. Empty tiles give 0, option digits are ignored, and an
    /// occupied marker is followed to its origin tile. Example: if lvl[4,3] is "2x3" and lvl[2,3]
    /// is "7.0105", both tiles return 7.
    /// </summary>
    public int GetTileTypeAsInt(int x, int y)
    {
        if (IsTileEmpty(x, y))
        {
            return 0;
        }

        //if occupied by something else
        if (lvl[x, y].Contains("x"))
        {
            // A marker that points at its own tile returns 0 instead of recursing into itself
            // forever.
            if (lvl[x, y] == x + "x" + y)
            {
                return 0;
            }

            // The marker text is split on "x" into the origin column and row, and the origin
            // tile's type is returned.
            string[] originPos = lvl[x, y].Split("x", System.StringSplitOptions.None);
            return GetTileTypeAsInt(int.Parse(originPos[0]), int.Parse(originPos[1]));
        }

        if (lvl[x, y].Contains("."))
        {
            return int.Parse(lvl[x, y].Split(".", System.StringSplitOptions.None)[0]);
        }

        return int.Parse(lvl[x, y]);
    }

    /// <summary>
    /// Unlike GetTileTypeAsInt, an occupied marker gives 0 here, because a bare string has no grid
    /// position to follow. "0" also parses to 0.
    /// </summary>
    public int GetTileTypeAsIntFromString(string s)
    {
        if (s == null || s == "" || s.Contains("x"))
        {
            return 0;
        }

        if (s.Contains("."))
        {
            return int.Parse(s.Split(".", System.StringSplitOptions.None)[0]);
        }

        return int.Parse(s);
    }

    /// <summary>
    /// Writes one option as two digits into the tile's option string and fills any missing earlier
    /// options with zeros. Example: for tile "5", option 1 with value 3 gives valueId 2 and text
    /// "03", pads the empty options to "00", and stores "5.0003". Setting option 0 to 7 afterwards
    /// rewrites the first pair, giving "5.0703".
    /// </summary>
    internal void SetOptionValue(Vector2 pos, int valueId, int value)
    {
        string tileString = lvl[(int)pos.x, (int)pos.y];

        //if empty or occupied by something else don't set anything
        if (tileString == null || tileString == "" || tileString.Contains("x"))
        {
            return;
        }

        //every valueId equals two digits, so multiply by 2
        valueId *= 2;

        //the number shouldn't be above 99, for now at least
        string valueToWrite = Mathf.Clamp(value, 0, 99).ToString();

        //make sure we don't have any decimals
        if (valueToWrite.Contains("."))
        {
            valueToWrite = valueToWrite.Split(".", System.StringSplitOptions.None)[0];
        }

        //make sure we have padding (0 placeholders) if the number is below two digits
        if (valueToWrite.Length < 2)
        {
            valueToWrite = "0" + valueToWrite;
        }

        string tileIdString = tileString;
        string tileOptionsString = "";
        if (tileString.Contains("."))
        {
            tileIdString = tileString.Split(".", System.StringSplitOptions.None)[0];
            tileOptionsString = tileString.Split(".", System.StringSplitOptions.None)[1];
        }

        //if the options end right before this value, we append it
        if (tileOptionsString.Length == valueId)
        {
            // Appending is correct only when the existing options end exactly where this pair
            // starts.
            tileOptionsString += valueToWrite;
        }
        //if there are too few options, we add padding before adding the value
        else if (tileOptionsString.Length < valueId)
        {
            tileOptionsString = tileOptionsString.PadRight(valueId, "0"[0]);
            tileOptionsString += valueToWrite;
        }
        //change the value directly if there are enough options already
        else
        {
            // Keeps the pairs before and after this one and swaps in the new two digits.
            tileOptionsString = tileOptionsString.Substring(0, valueId) + valueToWrite + tileOptionsString.Substring(valueId + 2);
        }

        //set the value in the lvl array
        lvl[(int)pos.x, (int)pos.y] = tileIdString + "." + tileOptionsString;

        tileValueJustChanged = pos;
    }

    internal int GetOptionValue(Vector2 pos, int valueId)
    {
        return GetOptionValueFromString(lvl[(int)pos.x, (int)pos.y], valueId);
    }

    /// <summary>
    /// Returns -999 when the tile has no dot, or has fewer than valueId+1 option pairs. BuildLevel
    /// and BuildVisuals treat -999 as not set. Example: from "5.0003", option 1 reads "03" = 3 and
    /// option 2 returns -999.
    /// </summary>
    internal int GetOptionValueFromString(string tileString, int valueId)
    {
        valueId *= 2;
        if (tileString != null && tileString.Contains("."))
        {
            tileString = tileString.Split(".", System.StringSplitOptions.None)[1];

            if (valueId < tileString.Length)
            {
                return int.Parse(tileString[valueId].ToString() + tileString[valueId + 1].ToString());
            }
        }

        return -999;
    }

    /// <summary>
    /// Resets every occupied marker to "0" so that BuildLevel can write fresh markers from the
    /// current pieces. Old markers would otherwise keep tiles skipped after their piece was moved
    /// or removed.
    /// </summary>
    internal void ClearExtraOccupiedTiles()
    {
        for (int i = 0; i < lvl.GetLength(0); i++)
        {
            for (int j = 0; j < lvl.GetLength(1); j++)
            {
                if (lvl[i, j] != null && lvl[i, j].Contains("x"))
                {
                    lvl[i, j] = "0";
                }
            }
        }
    }

    /// <summary>
    /// Enemy numbers index the filtered list in lvlPieces order, so enemy 0 is the first qualifying
    /// entry. A number past the end returns null.
    /// </summary>
    internal LvlPieceInfo GetEnemyPieceInfo(int enemyNr)
    {
        if (filteredEnemyList == null)
        {
            filteredEnemyList = new List<LvlPieceInfo>();

            foreach (LvlPieceInfo lp in lvlPieces)
            {
                if (lp.category == LvlPieceInfo.Category.Enemy)
                {
                    if (lp.refObj.GetComponent<EnemyScript>() != null)
                    {
                        filteredEnemyList.Add(lp);
                    }
                    else
                    {
                        LvlEditorObjInstantiaterScript instantiater = lp.refObj.GetComponent<LvlEditorObjInstantiaterScript>();
                        if (instantiater != null)
                        {
                            if (instantiater.objToSpawn != null && instantiater.objToSpawn.GetComponent<EnemyScript>() != null)
                            {
                                filteredEnemyList.Add(lp);
                            }
                        }
                    }
                }
            }
        }

        if (enemyNr >= filteredEnemyList.Count)
        {
            return null;
        }

        return filteredEnemyList[enemyNr];
    }

    /// <summary>
    /// Linear search that returns the first entry with the id, or null when none matches.
    /// </summary>
    internal LvlPieceInfo GetLvlPieceInfo(int tileId)
    {
        foreach (LvlPieceInfo lp in lvlPieces)
        {
            if (lp.id == tileId)
            {
                return lp;
            }
        }

        return null;
    }

    /// <summary>
    /// DestroyImmediate removes the old holders at once, so the previous build's objects, which
    /// reuse names like "3x4", are gone before the new ones are created in the same frame.
    /// </summary>
    internal void ClearLevel()
    {
        if (lvlHolder)
        {
            DestroyImmediate(lvlHolder);
        }
        if (visualsHolder)
        {
            DestroyImmediate(visualsHolder);
        }
    }

    /// <summary>
    /// Rebuilds everything from lvl. It clears old objects and markers, then scans columns left to
    /// right and rows by increasing y. Runs of plain fill tiles are merged into single black fills,
    /// and every other piece is instantiated with its rotation, flip, extra occupied tiles and
    /// decoration zones. Afterwards it builds the visuals outside edit mode, restarts the build
    /// timers and raises levelJustBuilt.
    /// </summary>
    internal void BuildLevel()
    {
        ClearLevel();

        lvlHolder = new GameObject("lvlHolder");
        visualsHolder = new GameObject("VisualsHolder");
        visualsHolder.transform.parent = lvlHolder.transform;
        hideOnMap = false;

        // Clears EnemyScript.activeGibs along with the zone lists, since both belong to the
        // previous build.
        EnemyScript.activeGibs.Clear();
        noDecorationZones.Clear();
        noBackWallsZones.Clear();
        // This has to run before the scan, so that every marker present afterwards points at a
        // piece placed in this build.
        ClearExtraOccupiedTiles();

        // New arrays sized to lvl. Every tile starts with no object and Empty terrain, and only
        // built pieces change that.
        lvlGameObjectRef = new GameObject[lvl.GetLength(0), lvl.GetLength(1)];
        lvlTerrain = new LvlPieceInfo.TerrainDefinition[lvl.GetLength(0), lvl.GetLength(1)];

        allTilesFilled = true;
        for (int x = 0; x < lvl.GetLength(0); x++)
        {
            for (int y = 0; y < lvl.GetLength(1); y++)
            {
                int tileType = GetTileTypeAsInt(x, y);
                if (tileType == 0)
                {
                    allTilesFilled = false;
                }

                // Occupied markers and tiles already covered by a merged fill are skipped, so each
                // piece is spawned once, at its origin tile.
                if (tileType != 0 && !lvl[x, y].Contains("x") && lvlGameObjectRef[x, y] == null)
                {
                    bool instansiateObj = true;

                    if (tileType == 1) //Fill
                    {
                        //code to autofill areas of one tile type.

                        Vector2 fillMinExtent = new Vector2(x, y);
                        // The top edge starts at the last row and only shrinks as columns are
                        // added.
                        Vector2 fillMaxExtent = new Vector2(x, lvl.GetLength(1) - 1);
                        // Grows a rectangle of tiles whose string is exactly "1", so a fill tile
                        // carrying options is not merged. Each new column must continue the fill
                        // on the starting row, and the height shrinks to the shortest column so
                        // far. Example: "1" in columns 2..4 for rows 5..6, plus columns 2..3 at
                        // row 7, starting from (2,5). Column 2 sets the top to 7, column 3 keeps
                        // 7, column 4 cuts it to 6, and column 5 fails, giving the rectangle
                        // (2,5)-(4,6).
                        for (int ox = x; ox < lvl.GetLength(0); ox++)
                        {
                            if (lvl[ox, y] == "1" && lvlGameObjectRef[ox, y] == null)
                            {
                                fillMaxExtent.x = ox;

                                for (int oy = y; oy <= Mathf.RoundToInt(fillMaxExtent.y); oy++)
                                {
                                    if (lvl[ox, oy] != "1" || lvlGameObjectRef[ox, oy] != null)
                                    {
                                        //--- row not complete, move back to previous extent y and break loop
                                        fillMaxExtent.y = oy - 1;
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                //--- column not complete, break loop
                                break;
                            }
                        }

                        // A lone fill tile leaves both corners equal. It is then spawned below as
                        // the ordinary piece with id 1 instead of a black fill.
                        if (fillMaxExtent != fillMinExtent)
                        {
                            instansiateObj = false;

                            // The fill is parented to lvlHolder rather than visualsHolder, so it
                            // survives when BuildVisuals destroys and rebuilds the visuals holder.
                            GameObject fillObj = CreateBlackFill(fillMinExtent * tileSize, fillMaxExtent * tileSize, false);


                            for (int ox = Mathf.RoundToInt(fillMinExtent.x); ox <= Mathf.RoundToInt(fillMaxExtent.x); ox++)
                            {
                                for (int oy = Mathf.RoundToInt(fillMinExtent.y); oy <= Mathf.RoundToInt(fillMaxExtent.y); oy++)
                                {
                                    // Every covered tile points at the shared fill object and is
                                    // marked Full. This stops later fill scans from reusing the
                                    // tile and gives the visuals pass solid terrain there.
                                    lvlGameObjectRef[ox, oy] = fillObj;
                                    lvlTerrain[ox, oy] = LvlPieceInfo.TerrainDefinition.Full;
                                }
                            }
                        }
                    }

                    if (instansiateObj)
                    {
                        // An id with no table entry gives null, and the tile keeps no object and
                        // Empty terrain.
                        LvlPieceInfo lpiTmp = GetLvlPieceInfo(tileType);

                        if (lpiTmp != null)
                        {
                            GameObject spawnedObj = Instantiate(lpiTmp.refObj, new Vector3(x * tileSize, y * tileSize, 0), Quaternion.Euler(0, 0, 0), lvlHolder.transform);
                            lvlGameObjectRef[x, y] = spawnedObj;
                            lvlTerrain[x, y] = lpiTmp.terrainDefinition;

                            // Option 0 holds rotation. A value below 5 is a number of 90-degree
                            // turns about z. A value of 5 or more mirrors the x scale and then
                            // turns by the value minus 5. Example: 6 gives a mirrored piece turned
                            // 90 degrees. A missing option gives no turn and rot 0.
                            int rot = GetOptionValue(new Vector2(x, y), 0);
                            bool flipped = false;
                            if (rot != -999)
                            {
                                if (rot >= 5)
                                {
                                    flipped = true;
                                    rot -= 5;
                                    spawnedObj.transform.localScale = new Vector3(-spawnedObj.transform.localScale.x, spawnedObj.transform.localScale.y, spawnedObj.transform.localScale.z);
                                }

                                spawnedObj.transform.rotation = Quaternion.Euler(0, 0, rot * 90);

                            }
                            else
                            {
                                rot = 0;
                            }

                            ObjSettingsScript objSettingsScript = spawnedObj.GetComponent<ObjSettingsScript>();
                            if (objSettingsScript)
                            {
                                objSettingsScript.pos = new Vector2(x, y);
                                objSettingsScript.tileType = tileType;

                                // The offsets are added to the origin tile, and offsets that land
                                // outside the grid are dropped.
                                Vector2[] occupyExtraTiles = objSettingsScript.GetAdjustedOccupyExtraTiles(rot, flipped);

                                foreach (Vector2 tilePos in occupyExtraTiles)
                                {
                                    int occTilePosX = (int)(x + tilePos.x);
                                    int occTilePosY = (int)(y + tilePos.y);

                                    if (occTilePosX >= 0 && occTilePosX < lvl.GetLength(0) && occTilePosY >= 0 && occTilePosY < lvl.GetLength(1))
                                    {
                                        // Overwrites the covered tile with the origin's "XxY"
                                        // marker and gives it the piece's terrain class. Tiles
                                        // marked this way are skipped when the scan reaches them.
                                        lvl[occTilePosX, occTilePosY] = x + "x" + y;
                                        lvlTerrain[occTilePosX, occTilePosY] = lpiTmp.terrainDefinition;
                                    }
                                }

                                // The zone box is centered at the piece's world position plus the
                                // configured offset, and is 100 deep around z 0.
                                if (objSettingsScript.noDecorationZoneSize != Vector2.zero)
                                {
                                    noDecorationZones.Add(new Bounds(new Vector3(spawnedObj.transform.position.x + objSettingsScript.noDecorationZoneOffset.x, spawnedObj.transform.position.y + objSettingsScript.noDecorationZoneOffset.y, 0), new Vector3(objSettingsScript.noDecorationZoneSize.x, objSettingsScript.noDecorationZoneSize.y, 100)));
                                }
                                if (objSettingsScript.noBackWallsZoneSize != Vector2.zero)
                                {
                                    noBackWallsZones.Add(new Bounds(new Vector3(spawnedObj.transform.position.x + objSettingsScript.noBackWallsZoneOffset.x, spawnedObj.transform.position.y + objSettingsScript.noBackWallsZoneOffset.y, 0), new Vector3(objSettingsScript.noBackWallsZoneSize.x, objSettingsScript.noBackWallsZoneSize.y, 100)));
                                }
                            }

                            // Names the object after its grid cell, for example "3x4". This
                            // matches the occupied-marker format.
                            spawnedObj.name = x + "x" + y;

                            // A tile of type 12 supplies the visual style from option 1 and the
                            // decoration seed from option 2. If several exist, the last one in
                            // scan order wins.
                            if (tileType == 12)
                            {
                                visualStyle = GetOptionValue(new Vector2(x, y), 1);
                                visualsRandomSeed = GetOptionValue(new Vector2(x, y), 2);
                            }

                        }
                    }

                }
            }
        }

        // Visuals are built only outside edit mode. In edit mode they are left unbuilt until
        // BuildVisuals is called directly.
        haveBuiltVisuals = false;
        if (!LvlEditorScript.editMode)
        {
            BuildVisuals();
        }

        framesSinceLvlBuilt = 0;
        // RootScript's time and the build stamps restart on every build, including a reload of the
        // same level.
        RootScript.rootInstance.time = 0;
        lvlBuiltAtTime = Time.time;
        lvlBuiltAtTimeUnscaled = Time.unscaledTime;
        if (firstLvlBuiltAtTime == 0)
        {
            firstLvlBuiltAtTime = Time.time;
            firstLvlBuiltAtTimeUnscaled = Time.unscaledTime;
        }

        // Steps 2D physics by zero time, so the newly spawned colliders are part of the physics
        // state before the levelJustBuilt listeners run.
        Physics2D.Simulate(0);

        levelJustBuilt.Invoke();
    }

    private void SetLastLoadedLevel()
    {
        lastLoadedLevel = lvlName;
        SaveHandler.SetString("lastLoadedLevel", lastLoadedLevel);
    }

    /// <summary>
    /// Flattens lvl into lvlData at index y*width + x; for example, tile (3,2) in a 10-wide grid
    /// goes to index 23. It then serializes the grid, editor cursor, style and flags to JSON. Only
    /// a campaign other than the main one receives the JSON here. In every case the name is stored
    /// as the last loaded level and levelJustSaved fires.
    /// </summary>
    internal void SaveLevel()
    {
        Lvl lvlToSave = new Lvl();

        lvlToSave.width = lvl.GetLength(0);
        lvlToSave.height = lvl.GetLength(1);
        lvlToSave.lvlData = new string[lvlToSave.width * lvlToSave.height];
        // Reads the cursor from LvlEditorScript.instance, so saving depends on the editor being
        // present.
        lvlToSave.cursorPos = LvlEditorScript.instance.cursorPos;
        lvlToSave.visualStyle = visualStyle;
        lvlToSave.disableChallenges = RootScript.disableChallenges;
        lvlToSave.hideOnMap = hideOnMap;

        // oy walks columns and oz walks rows. The names do not follow the axes.
        for (int oy = 0; oy < lvlToSave.width; oy++)
        {
            for (int oz = 0; oz < lvlToSave.height; oz++)
            {
                lvlToSave.lvlData[oz * lvlToSave.width + oy] = lvl[oy, oz];
            }
        }

        string json = JsonUtility.ToJson(lvlToSave, false);

        if (!CampaignHandler.IsMainCampaignActive())
        {
            CampaignHandler.activeCampaign.SaveLevel(lvlName, json);
        }

        SetLastLoadedLevel();
        levelJustSaved.Invoke();
    }

    /// <summary>
    /// Loads lvlName into lvl and rebuilds the level. The playlist is loaded first if it has not
    /// been loaded yet.
    /// </summary>
    internal void LoadLevel()
    {
        if (lvlPlaylist == null)
        {
            RefreshPlaylist();
        }


        // A level that cannot be found yields a 0 by 0 grid, which BuildLevel builds with no
        // tiles.
        if (CheckIfLevelExists(lvlName))
        {
            string lvlText = "";
            if (CampaignHandler.IsMainCampaignActive())
            {
                // Main-campaign levels come from Resources under "Lvls/". Other campaigns supply
                // the text through the active campaign.
                lvlText = Resources.Load<TextAsset>("Lvls/" + lvlName).text;
            }
            else
            {
                lvlText = CampaignHandler.activeCampaign.LoadLevel(lvlName);
            }

            Lvl newLvl = JsonUtility.FromJson<Lvl>(lvlText);



            // Width and height from the file size the new grid. lvlData is read back with the same
            // y*width + x layout that SaveLevel writes.
            lvl = new string[newLvl.width, newLvl.height];

            if (LvlEditorScript.editMode)
            {
                LvlEditorScript.instance.cursorPos = newLvl.cursorPos;
            }

            for (int oy = 0; oy < newLvl.width; oy++)
            {
                for (int oz = 0; oz < newLvl.height; oz++)
                {
                    lvl[oy, oz] = newLvl.lvlData[oz * newLvl.width + oy];
                }
            }
        }
        else
        {
            lvl = new string[0, 0];
        }

        // In edit mode the name is remembered as the last loaded level. Outside edit mode,
        // enterPlayMode is deferred to LateUpdate, after BuildLevel and the levelJustLoaded
        // listeners below have run.
        if (LvlEditorScript.editMode)
        {
            SetLastLoadedLevel();
        }
        else
        {
            triggerEnterPlayModeInLateUpdate = true;
        }

        BuildLevel();
        levelJustLoaded.Invoke();

    }

    /// <summary>
    /// Reads a level's header fields without building it. A level that is not found reports style
    /// -1, challenges enabled and hideOnMap true. The hideOnMap output parameter is separate from
    /// the field with the same name.
    /// </summary>
    public void GetLevelInfo(string lvlToCheck, out int style, out bool disableChallenges, out bool hideOnMap)
    {
        style = -1;
        disableChallenges = false;
        hideOnMap = true;

        if (CheckIfLevelExists(lvlToCheck))
        {
            string lvlText = "";
            if (CampaignHandler.IsMainCampaignActive())
            {
                lvlText = Resources.Load<TextAsset>("Lvls/" + lvlToCheck).text;
            }
            else
            {
                lvlText = CampaignHandler.activeCampaign.LoadLevel(lvlToCheck);
            }

            Lvl newLvl = JsonUtility.FromJson<Lvl>(lvlText);

            style = newLvl.visualStyle;
            disableChallenges = newLvl.disableChallenges;
            hideOnMap = newLvl.hideOnMap;
        }
    }

    /// <summary>
    /// Reads one level name per line. Blank lines, lines that are only a carriage return, and lines
    /// of two or more characters with '/' as the first or second character are dropped. Carriage
    /// returns are stripped from the lines that remain. forceMainCampaign reads the built-in
    /// "_playlist" resource whatever campaign is active.
    /// </summary>
    public static void RefreshPlaylist(bool forceMainCampaign = false)
    {
        string lvlText = "";
        lvlPlaylist = new List<string>();

        if (forceMainCampaign)
        {
            lvlText = Resources.Load<TextAsset>("_playlist").text;
        }
        else
        {
            if (CampaignHandler.IsMainCampaignActive())
            {
                lvlText = Resources.Load<TextAsset>("_playlist").text;
            }
            else
            {
                lvlText = CampaignHandler.activeCampaign.GetRawPlaylist();
            }
        }

        string[] lines = lvlText.Split("\n", System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string line in lines)
        {
            if (line.Length > 0)
            {
                if (line[0] != '\r')
                {
                    if (line.Length < 2 || (line[0] != '/' && line[1] != '/'))
                    {
                        string newline = line.Replace("\n", "");
                        newline = newline.Replace('\r'.ToString(), "");
                        lvlPlaylist.Add(newline);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first index whose name matches exactly, or -1 when there is none.
    /// </summary>
    public static int FindLvlPosInPlaylist(string lvlToSearchFor)
    {
        for (int i = 0; i < lvlPlaylist.Count; i++)
        {
            if (lvlPlaylist[i] == lvlToSearchFor)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Moves forward only if another entry follows, and reports whether it moved. At the last level
    /// it returns false and leaves the index unchanged.
    /// </summary>
    public static bool IncrementLevelInPlaylist()
    {

        if (curPlaylistLvlNr < lvlPlaylist.Count - 1)
        {
            curPlaylistLvlNr++;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing at index 0, so the index never goes negative.
    /// </summary>
    public static void DeincrementLevelInPlaylist()
    {

        if (curPlaylistLvlNr > 0)
        {
            curPlaylistLvlNr--;
        }
    }

    public static string GetLevelNameFromPlaylist()
    {
        return lvlPlaylist[curPlaylistLvlNr];
    }

    /// <summary>
    /// Checks for a level the same way LoadLevel fetches one. The main campaign tests for a
    /// Resources text asset, and other campaigns treat null or empty text as absent.
    /// </summary>
    internal bool CheckIfLevelExists(string lvlToCheck)
    {
        if (CampaignHandler.IsMainCampaignActive())
        {
            TextAsset lvlText = Resources.Load<TextAsset>("Lvls/" + lvlToCheck);
            return (lvlText != null && lvlText.text != null);
        }
        else
        {
            string lvlText = CampaignHandler.activeCampaign.LoadLevel(lvlToCheck);
            return (lvlText != null && lvlText != "");
        }
    }

    /// <summary>
    /// The fog end distance is 130 plus fogPushback, so a pushback of 20 gives 150. The world map
    /// camera, when present, also gets the fog color as its background.
    /// </summary>
    public void SetLvlStyle(LvlStyle s)
    {
        RenderSettings.fogColor = s.fogColor;
        CameraScript.mainCamera.backgroundColor = s.fogColor;

        if (CameraScript.worldMapCamera != null)
            CameraScript.worldMapCamera.backgroundColor = s.fogColor;

        RenderSettings.fogEndDistance = 130 + s.fogPushback;
        backgroundRefMaterial.SetColor("_MainColor", s.lightColor);
        backgroundRefMaterial.SetColor("_ShadowColor", s.shadowColor);
        backgroundRefMaterial.SetFloat("_Dimmer", s.dimmer);
        globalPostProcessingVolume.profile = s.postProcessingVolumeProfile;

        activeLvlStyle = s;
    }

    /// <summary>
    /// Below 0 or above 1 the time snaps to an end style. In between, colors, pushback and dimmer
    /// blend linearly; for example, 0.25 puts the dimmer a quarter of the way from fromStyle to
    /// toStyle. activeLvlStyle ends as toStyle even partway through the fade.
    /// </summary>
    public void FadeBetweenStyles(LvlStyle fromStyle, LvlStyle toStyle, float normalizedTime)
    {
        if (normalizedTime <= 0)
        {
            SetLvlStyle(fromStyle);
        }
        else if (normalizedTime >= 1)
        {
            SetLvlStyle(toStyle);
        }
        else
        {
            LvlStyle newStyle = new LvlStyle();
            newStyle.lightColor = Color.Lerp(fromStyle.lightColor, toStyle.lightColor, normalizedTime);
            newStyle.shadowColor = Color.Lerp(fromStyle.shadowColor, toStyle.shadowColor, normalizedTime);
            newStyle.fogColor = Color.Lerp(fromStyle.fogColor, toStyle.fogColor, normalizedTime);
            newStyle.fogPushback = Mathf.Lerp(fromStyle.fogPushback, toStyle.fogPushback, normalizedTime);
            newStyle.dimmer = Mathf.Lerp(fromStyle.dimmer, toStyle.dimmer, normalizedTime);

            SetLvlStyle(newStyle);
        }

        activeLvlStyle = toStyle;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the renderer's bounds can still be read for
    /// spacing after this call, as the ceiling-corner loop does.
    /// </summary>
    private void DestroyIfWithinNoDecorationZone(MeshRenderer mr)
    {
        foreach (Bounds bounds in noDecorationZones)
        {
            if (mr.bounds.Intersects(bounds))
            {
                Destroy(mr.gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Takes the wall's computed bounds rather than a renderer. When the object is destroyed, its
    /// bounds stay in backWallBounds, so surfaces and pipes still use that space.
    /// </summary>
    private void DestroyIfWithinNoBackWallsZone(Bounds wallBounds, GameObject wallGameObject)
    {
        foreach (Bounds bounds in noBackWallsZones)
        {
            if (wallBounds.Intersects(bounds))
            {
                Destroy(wallGameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Rebuilds the decoration layer from lvlTerrain in a fixed order: edge fills, open-space
    /// rectangles as back walls, surface strips, then props and pipes. Random is reseeded before
    /// any placement, so the same terrain and seed reproduce the same props. Adding, removing or
    /// reordering any Random call changes everything placed after it.
    /// </summary>
    public void BuildVisuals()
    {
        if (visualsHolder)
        {
            DestroyImmediate(visualsHolder);
        }
        visualsHolder = new GameObject("VisualsHolder");
        visualsHolder.transform.parent = lvlHolder.transform;

        haveBuiltVisuals = true;

        // These are the last valid indices, not counts. The loops below use <= with them.
        int lvlWidth = lvlTerrain.GetLength(0) - 1;
        int lvlHeight = lvlTerrain.GetLength(1) - 1;

        // Spans from half a tile before index 0 to half a tile past the last index, and in z from
        // -tileSize/2 to 100. Example: a 10 by 6 grid at tileSize 2 gives x -1..19 and y -1..11.
        lvlBounds.SetMinMax(Vector3.one * -tileSize / 2f, new Vector3(lvlTerrain.GetLength(0) * tileSize - tileSize / 2f, lvlTerrain.GetLength(1) * tileSize - tileSize / 2f, 100));
        DebugScript.DrawWireCube(lvlBounds.center, lvlBounds.size / 2f, Color.green, 1f);

        // An edge counts as solid when none of its cells is Empty. Top and bottom here refer to
        // row index 0 and the last row.
        bool topBlack = true;
        bool bottomBlack = true;
        bool leftBlack = true;
        bool rightBlack = true;

        // The scan stops early once both rows have shown an Empty cell, since neither flag can
        // change back.
        for (int x = 0; x <= lvlWidth; x++)
        {
            if (topBlack && lvlTerrain[x, 0] == LvlPieceInfo.TerrainDefinition.Empty)
            {
                topBlack = false;
            }

            if (bottomBlack && lvlTerrain[x, lvlHeight] == LvlPieceInfo.TerrainDefinition.Empty)
            {
                bottomBlack = false;
            }

            if (!topBlack && !bottomBlack)
            {
                break;
            }
        }

        for (int i = 0; i <= lvlHeight; i++)
        {
            if (leftBlack && lvlTerrain[0, i] == LvlPieceInfo.TerrainDefinition.Empty)
            {
                leftBlack = false;
            }

            if (rightBlack && lvlTerrain[lvlWidth, i] == LvlPieceInfo.TerrainDefinition.Empty)
            {
                rightBlack = false;
            }

            if (!leftBlack && !rightBlack)
            {
                break;
            }
        }

        // Rectangles of open space in tile indices, stored as (minX, minY, maxX, maxY). Every
        // entry later becomes one back wall.
        List<Vector4> terrainChecks = new List<Vector4>();

        // A solid edge gets a black fill reaching 100 units outward, unless every tile is filled.
        // Otherwise a rectangle 30 tiles deep beyond that edge is queued as back-wall space. For
        // row 0 the fill runs from y -100 to -tileSize in world units.
        if (topBlack && !allTilesFilled)
        {
            CreateBlackFill(new Vector2(0, -100), new Vector2(lvlWidth * tileSize, -tileSize), true);
        }
        else
        {
            terrainChecks.Add(new Vector4(0, -30, lvlWidth, 0));
        }

        if (bottomBlack && !allTilesFilled)
        {
            CreateBlackFill(new Vector2(0, (lvlHeight + 1) * tileSize), new Vector2(lvlWidth * tileSize, (lvlHeight + 1) * tileSize + 100), true);
        }
        else
        {
            terrainChecks.Add(new Vector4(0, lvlHeight, lvlWidth, lvlHeight + 30));
        }

        if (leftBlack && !allTilesFilled)
        {
            CreateBlackFill(new Vector2(-100, -100), new Vector2(-tileSize, lvlHeight * tileSize + 100), true);
        }
        else
        {
            terrainChecks.Add(new Vector4(-30, -30, 0, lvlHeight + 30));
        }

        if (rightBlack && !allTilesFilled)
        {
            CreateBlackFill(new Vector2((lvlWidth + 1) * tileSize, -100), new Vector2((lvlWidth + 1) * tileSize + 100, lvlHeight * tileSize + 100), true);
        }
        else
        {
            terrainChecks.Add(new Vector4(lvlWidth, -30, lvlWidth + 30, lvlHeight + 30));
        }

        // -999 means the style option was absent.
        if (visualStyle == -999 || visualStyle == 99)
        {
            visualStyle = 1;
        }

        if (visualsRandomSeed == -999)
        {
            visualsRandomSeed = 0;
        }

        visualStyleUsedAtBuilding = visualStyle;
        visualsRandomSeedUsedAtBuilding = visualsRandomSeed;

        //set style
        if (visualStyle >= 0 && visualStyle < lvlStyles.Length)
        {
            // Style lookup uses the remapped value, so an unset style shows lvlStyles[1] when that
            // entry exists.
            SetLvlStyle(lvlStyles[visualStyle]);
        }
        else
        {
            SetLvlStyle(editorStyle);
        }

        // Seeds Unity's shared random generator. Every Random call below, including those in
        // SpawnObj and the pipe helpers, draws from this sequence.
        Random.InitState(visualsRandomSeed);

        //set visual pieces
        Object objBackgroundAssets = Resources.Load("BackgroundAssets");
        // Candidates are direct children of the BackgroundAssets resource whose names contain "S"
        // followed by the style number. Each child is added to every list whose keyword appears in
        // its name.
        GameObject backgroundAssetsGameObject = objBackgroundAssets as GameObject;
        int n = visualStyle;

        List<Transform> visualAssetsBackWall = new List<Transform>();
        List<Transform> visualAssetsPillar = new List<Transform>();
        List<Transform> visualAssetsJunk = new List<Transform>();
        List<Transform> visualAssetsCeilingSupport = new List<Transform>();
        List<Transform> visualAssetsCeilingBackCorner = new List<Transform>();
        List<Transform> visualAssetsWallToWall = new List<Transform>();
        List<Transform> visualAssetsSideWall = new List<Transform>();
        List<Transform> visualAssetsTopCorner = new List<Transform>();
        List<Transform> visualAssetsBackWallObject = new List<Transform>();
        List<Transform> visualAssetsFloorObject = new List<Transform>();
        List<Transform> visualAssetsFrontWall = new List<Transform>();
        // The pipe lists are kept in fields because CreatePipeStraight and CreatePipeTurn read
        // them.
        visualAssetsPipeStraight = new List<Transform>();
        visualAssetsPipeTurn = new List<Transform>();

        foreach (Transform t in backgroundAssetsGameObject.GetComponentsInChildren<Transform>())
        {
            if (t.parent == backgroundAssetsGameObject.transform)
            {
                if (t.name.Contains("S" + n))
                {
                    // BackWallObject is tested first because that name also contains BackWall. The
                    // else keeps such objects out of the plain back-wall list.
                    if (t.name.Contains("BackWallObject"))
                    {
                        visualAssetsBackWallObject.Add(t);
                    }
                    else if (t.name.Contains("BackWall"))
                    {
                        visualAssetsBackWall.Add(t);
                    }

                    if (t.name.Contains("PipeStraight"))
                    {
                        visualAssetsPipeStraight.Add(t);
                    }
                    else if (t.name.Contains("PipeTurn"))
                    {
                        visualAssetsPipeTurn.Add(t);
                    }

                    if (t.name.Contains("Junk"))
                    {
                        visualAssetsJunk.Add(t);
                    }

                    if (t.name.Contains("Pillar"))
                    {
                        visualAssetsPillar.Add(t);
                    }

                    if (t.name.Contains("CeilingSupport"))
                    {
                        visualAssetsCeilingSupport.Add(t);
                    }

                    if (t.name.Contains("CeilingBackCorner"))
                    {
                        visualAssetsCeilingBackCorner.Add(t);
                    }

                    if (t.name.Contains("WallToWall"))
                    {
                        visualAssetsWallToWall.Add(t);
                    }

                    if (t.name.Contains("SideWall"))
                    {
                        visualAssetsSideWall.Add(t);
                    }

                    if (t.name.Contains("TopCorner"))
                    {
                        visualAssetsTopCorner.Add(t);
                    }

                    if (t.name.Contains("FloorObject"))
                    {
                        visualAssetsFloorObject.Add(t);
                    }

                    if (t.name.Contains("FrontWall"))
                    {
                        visualAssetsFrontWall.Add(t);
                    }
                }
            }
        }


        // Splits the non-Full space into rectangles, scanning columns and then rows. Each
        // unclaimed, non-Full cell starts one rectangle. It grows up to the first Full or claimed
        // cell, then right, down and up as traced below, and then marks every covered cell as
        // claimed. Example: an all-Empty 5 by 4 grid gives a single rectangle (0,0)-(4,3).
        checkedTerrain = new bool[lvlTerrain.GetLength(0), lvlTerrain.GetLength(1)];

        for (int x = 0; x < lvlTerrain.GetLength(0); x++)
        {
            for (int i = 0; i < lvlTerrain.GetLength(1); i++)
            {
                if (checkedTerrain[x, i])
                {
                    //already checked, don't use
                    continue;
                }

                //check up
                Vector2 outsidePos = TerrainCast(x, i, Vector2.up, 80, LvlPieceInfo.TerrainDefinition.Full, true, true).pos;

                // The upward cast returns the start cell when the start itself is Full. Full cells
                // never start a rectangle.
                if (lvlTerrain[x, (int)outsidePos.y] == LvlPieceInfo.TerrainDefinition.Full)
                {
                    //nothing above us, i.e. ON us, so don't use
                    continue;
                }


                Vector2 minExtent = new Vector2(x, i);
                // Starts with the right side at the grid width and the top at the last free cell
                // above the start. The right side is narrowed next.
                Vector2 maxExtent = new Vector2(lvlTerrain.GetLength(0), outsidePos.y);



                float maxExtentX = 0;
                float maxExtentX2 = lvlTerrain.GetLength(0);
                // For each row of the column span, this casts right for at most 80 cells.
                // maxExtentX keeps the farthest free cell reached. maxExtentX2 keeps the nearest
                // point where the non-Empty cells past a row's free run end. The right edge
                // becomes the smaller of the two.
                for (int ox = (int)minExtent.y; ox <= (int)maxExtent.y; ox++)
                {
                    TerrainCastHit tch = TerrainCast((int)minExtent.x, ox, Vector2.right, (int)Mathf.Min(maxExtent.x - minExtent.x, 80), LvlPieceInfo.TerrainDefinition.Full, true, true);
                    Vector2 edgePos = tch.pos;

                    if (edgePos.x > maxExtentX)
                    {
                        maxExtentX = edgePos.x;
                    }

                    if (edgePos.x < maxExtentX2)
                    {
                        Vector2 outsideEdgePos = TerrainCast((int)edgePos.x + 1, (int)edgePos.y, Vector2.right, (int)(maxExtentX2 - edgePos.x), LvlPieceInfo.TerrainDefinition.Empty, true, true).pos;
                        maxExtentX2 = outsideEdgePos.x;
                    }
                }

                if (maxExtentX2 < maxExtentX)
                {
                    maxExtent.x = maxExtentX2;
                }
                else
                {
                    maxExtent.x = maxExtentX;
                }

                // Casts down by at most 10 cells from the bottom row of each column. The lowest
                // free cell reached competes with the highest end of a solid band below, and the
                // larger of the two becomes the new bottom.
                float maxExtentY = minExtent.y;
                float maxExtentY2 = 0;
                for (int ox = (int)minExtent.x; ox <= (int)maxExtent.x; ox++)
                {
                    Vector2 edgePos = TerrainCast(ox, (int)minExtent.y, Vector2.down, 10, LvlPieceInfo.TerrainDefinition.Full, true, true).pos;

                    if (edgePos.y < maxExtentY)
                    {
                        maxExtentY = edgePos.y;
                    }

                    if (edgePos.y > maxExtentY2)
                    {
                        Vector2 outsideEdgePos = TerrainCast((int)edgePos.x, (int)edgePos.y, Vector2.down, (int)Mathf.Abs(maxExtentY2 - edgePos.y), LvlPieceInfo.TerrainDefinition.Empty, true, false).pos;
                        maxExtentY2 = outsideEdgePos.y;
                    }
                }

                if (maxExtentY2 > maxExtentY)
                {
                    minExtent.y = maxExtentY2;
                }
                else
                {
                    minExtent.y = maxExtentY;
                }

                // Mirrors the downward pass, casting up at most 10 cells from the top row and
                // keeping the lower of the highest free reach and the nearest end of a solid band
                // above.
                maxExtentY = maxExtent.y;
                maxExtentY2 = lvlTerrain.GetLength(1);
                for (int ox = (int)minExtent.x; ox <= (int)maxExtent.x; ox++)
                {
                    Vector2 edgePos = TerrainCast(ox, (int)maxExtent.y, Vector2.up, 10, LvlPieceInfo.TerrainDefinition.Full, true, true).pos;
                    if (edgePos.y > maxExtentY)
                    {
                        maxExtentY = edgePos.y;
                    }

                    if (edgePos.y < maxExtentY2)
                    {
                        Vector2 outsideEdgePos = TerrainCast((int)edgePos.x, (int)edgePos.y, Vector2.up, (int)Mathf.Abs(maxExtentY2 - edgePos.y), LvlPieceInfo.TerrainDefinition.Empty, true, false).pos;
                        maxExtentY2 = outsideEdgePos.y;
                    }
                }

                if (maxExtentY2 < maxExtentY)
                {
                    maxExtent.y = maxExtentY2;
                }
                else
                {
                    maxExtent.y = maxExtentY;
                }

                // Claims every cell of the rectangle, including any solid cells it covers, so
                // later starts and casts skip it.
                for (int ox = (int)minExtent.x; ox <= (int)maxExtent.x; ox++)
                {
                    for (int oy = (int)minExtent.y; oy <= (int)maxExtent.y; oy++)
                    {
                        checkedTerrain[ox, oy] = true;
                    }
                }

                terrainChecks.Add(new Vector4(minExtent.x, minExtent.y, maxExtent.x, maxExtent.y));
            }
        }

        floors = new List<Bounds>();
        ceilings = new List<Bounds>();
        rightSideWalls = new List<Bounds>();
        leftSideWalls = new List<Bounds>();
        backWallBounds = new List<Bounds>();

        //--continue drawing new elements in cached positions
        if (visualAssetsBackWall.Count > 0)
        {
            // Each rectangle becomes a back-wall object scaled to its size in world units, with a
            // random depth of 1 to 5, positioned at the corner half a tile below and left of its
            // first cell. Larger walls sit deeper: z = 3 + 37 * clamp01(area / 3000). Example: 20
            // by 10 tiles at tileSize 2 gives 40 by 20 = 800 and z of about 12.9. Areas of 3000 or
            // more give z 40.
            foreach (Vector4 terrainCheck in terrainChecks)
            {
                Transform backWallParent = SpawnObj(visualAssetsBackWall, Vector3.zero, Vector3.zero, Vector3.one);
                backWallParent.localScale = new Vector3(((terrainCheck.z - terrainCheck.x) + 1) * tileSize, ((terrainCheck.w - terrainCheck.y) + 1) * tileSize, Random.Range(1f, 5f));
                backWallParent.position = new Vector3((terrainCheck.x - 0.5f) * tileSize, (terrainCheck.y - 0.5f) * tileSize, 3 + Mathf.Clamp01(backWallParent.localScale.x * backWallParent.localScale.y / 3000) * 37);

                Bounds bounds = new Bounds();
                // The recorded box starts at the wall's z and runs 100 deep. Surface clipping and
                // pipe routing use this front face.
                bounds.SetMinMax(new Vector3((terrainCheck.x - 0.5f) * tileSize, (terrainCheck.y - 0.5f) * tileSize, backWallParent.position.z), new Vector3((terrainCheck.z + 0.5f) * tileSize, (terrainCheck.w + 0.5f) * tileSize, backWallParent.position.z + 100));
                backWallBounds.Add(bounds);

                DestroyIfWithinNoBackWallsZone(bounds, backWallParent.gameObject);
            }
        }

        // Separate visited grids for horizontal runs (floors and ceilings) and vertical runs (side
        // walls), so one cell can start both kinds.
        bool[,] topRowsChecked = new bool[lvlTerrain.GetLength(0), lvlTerrain.GetLength(1)];
        bool[,] leftRowsChecked = new bool[lvlTerrain.GetLength(0), lvlTerrain.GetLength(1)];

        //find floor & ceilings
        for (int j = 0; j <= lvlHeight; j++)
        {
            for (int i = 0; i <= lvlWidth; i++)
            {
                // Cells inside a run already recorded are marked, so each run is emitted once,
                // from its first cell.
                if (!topRowsChecked[i, j])
                {
                    if (j >= 0 && j <= lvlHeight && (int)lvlTerrain[i, j] == (int)LvlPieceInfo.TerrainDefinition.Empty)
                    {
                        //above has terra
                        if (j > 0 && lvlTerrain[i, j - 1] == LvlPieceInfo.TerrainDefinition.Full)
                        {

                            // An Empty cell with a Full cell at j-1 starts a floor run that
                            // extends right while both conditions hold. The floor is a flat strip
                            // at y (j-0.5)*tileSize, from half a tile left of i to half a tile
                            // right of cell ox-1, running in z from 2 to 100.
                            for (int ox = i; ox <= lvlWidth; ox++)
                            {
                                if ((int)lvlTerrain[ox, j] != (int)LvlPieceInfo.TerrainDefinition.Empty || lvlTerrain[ox, j - 1] != LvlPieceInfo.TerrainDefinition.Full || ox == lvlWidth)
                                {
                                    Debug.DrawLine(new Vector2(i, j) * tileSize, new Vector2(ox - 1, j) * tileSize, Color.white, 5);
                                    Bounds bounds = new Bounds();
                                    bounds.SetMinMax(new Vector3((i - 0.5f) * tileSize, (j - 0.5f) * tileSize, 2), new Vector3((ox - 1 + 0.5f) * tileSize, (j - 0.5f) * tileSize, 100));
                                    floors.Add(bounds);

                                    break;
                                }
                                else
                                {
                                    topRowsChecked[ox, j] = true;
                                }
                            }

                        }

                        //below has terra
                        if (j < lvlHeight && lvlTerrain[i, j + 1] == LvlPieceInfo.TerrainDefinition.Full)
                        {

                            // Same as the floor run, but with the Full cell at j+1. The ceiling
                            // lies on the top edge of the cells, at y (j+0.5)*tileSize.
                            for (int ox = i; ox <= lvlWidth; ox++)
                            {
                                if ((int)lvlTerrain[ox, j] != (int)LvlPieceInfo.TerrainDefinition.Empty || lvlTerrain[ox, j + 1] != LvlPieceInfo.TerrainDefinition.Full || ox == lvlWidth)
                                {
                                    Debug.DrawLine(new Vector2(i, j) * tileSize, new Vector2(ox - 1, j) * tileSize, Color.white, 5);
                                    Bounds bounds = new Bounds();
                                    bounds.SetMinMax(new Vector3((i - 0.5f) * tileSize, (j + 0.5f) * tileSize, 2), new Vector3((ox - 1 + 0.5f) * tileSize, (j + 0.5f) * tileSize, 100));
                                    ceilings.Add(bounds);

                                    break;
                                }
                                else
                                {
                                    topRowsChecked[ox, j] = true;
                                }
                            }

                        }
                    }

                    topRowsChecked[i, j] = true;

                }

                if (!leftRowsChecked[i, j])
                {
                    if (j >= 0 && j <= lvlHeight && (int)lvlTerrain[i, j] == (int)LvlPieceInfo.TerrainDefinition.Empty)
                    {
                        //left has terra
                        if (i > 0 && lvlTerrain[i - 1, j] == LvlPieceInfo.TerrainDefinition.Full)
                        {

                            // An Empty cell with a Full cell at i-1 starts a vertical run going
                            // up. The strip is flat in x at (i-0.5)*tileSize, the left edge of the
                            // cells. These strips go into leftSideWalls.
                            for (int oy = j; oy <= lvlHeight; oy++)
                            {
                                if ((int)lvlTerrain[i, oy] != (int)LvlPieceInfo.TerrainDefinition.Empty || lvlTerrain[i - 1, oy] != LvlPieceInfo.TerrainDefinition.Full || oy == lvlHeight)
                                {
                                    Debug.DrawLine(new Vector2(i, j) * tileSize, new Vector2(i, oy - 1) * tileSize, Color.white, 5);
                                    Bounds bounds = new Bounds();
                                    bounds.SetMinMax(new Vector3((i - 0.5f) * tileSize, (j - 0.5f) * tileSize, 2), new Vector3((i - 0.5f) * tileSize, (oy - 1 + 0.5f) * tileSize, 100));
                                    leftSideWalls.Add(bounds);

                                    break;
                                }
                                else
                                {
                                    leftRowsChecked[i, oy] = true;
                                }
                            }

                        }

                        //right has terra
                        if (i < lvlWidth && lvlTerrain[i + 1, j] == LvlPieceInfo.TerrainDefinition.Full)
                        {

                            // Mirrors the left run with Full at i+1. The strip sits on the right
                            // edge of the cells at (i+0.5)*tileSize and goes into rightSideWalls.
                            for (int oy = j; oy <= lvlHeight; oy++)
                            {
                                if ((int)lvlTerrain[i, oy] != (int)LvlPieceInfo.TerrainDefinition.Empty || lvlTerrain[i + 1, oy] != LvlPieceInfo.TerrainDefinition.Full || oy == lvlHeight)
                                {
                                    Debug.DrawLine(new Vector2(i, j) * tileSize, new Vector2(i, oy - 1) * tileSize, Color.white, 5);
                                    Bounds bounds = new Bounds();
                                    bounds.SetMinMax(new Vector3((i + 0.5f) * tileSize, (j - 0.5f) * tileSize, 2), new Vector3((i + 0.5f) * tileSize, (oy - 1 + 0.5f) * tileSize, 100));
                                    rightSideWalls.Add(bounds);

                                    break;
                                }
                                else
                                {
                                    leftRowsChecked[i, oy] = true;
                                }
                            }

                        }
                    }

                    leftRowsChecked[i, j] = true;
                }
            }
        }



        // Each strip's far z is pulled in to the front of any back wall it overlaps, so props set
        // against it stay in front of that wall. With several overlaps, the nearest front wins
        // through Mathf.Min.
        for (int i = 0; i < floors.Count; i++)
        {
            foreach (Bounds backWall in backWallBounds)
            {
                Bounds floor = floors[i];

                if (floor.Intersects(backWall))
                {
                    floor.max = new Vector3(floor.max.x, floor.max.y, Mathf.Min(floor.max.z, backWall.min.z));
                    floors[i] = floor;
                }
            }
        }
        for (int i = 0; i < ceilings.Count; i++)
        {
            foreach (Bounds backWall in backWallBounds)
            {
                Bounds ceiling = ceilings[i];

                if (ceiling.Intersects(backWall))
                {
                    ceiling.max = new Vector3(ceiling.max.x, ceiling.max.y, Mathf.Min(ceiling.max.z, backWall.min.z));
                    ceilings[i] = ceiling;
                }
            }
        }
        for (int i = 0; i < leftSideWalls.Count; i++)
        {
            foreach (Bounds backWall in backWallBounds)
            {
                Bounds leftWall = leftSideWalls[i];

                if (leftWall.Intersects(backWall))
                {
                    leftWall.max = new Vector3(leftWall.max.x, leftWall.max.y, Mathf.Min(leftWall.max.z, backWall.min.z));
                    leftSideWalls[i] = leftWall;
                }
            }
        }
        for (int i = 0; i < rightSideWalls.Count; i++)
        {
            foreach (Bounds backWall in backWallBounds)
            {
                Bounds rightWall = rightSideWalls[i];

                if (rightWall.Intersects(backWall))
                {
                    rightWall.max = new Vector3(rightWall.max.x, rightWall.max.y, Mathf.Min(rightWall.max.z, backWall.min.z));
                    rightSideWalls[i] = rightWall;
                }
            }
        }

        //Add walls between back-walls that overlap eachother at different depths
        foreach (Bounds backWallBoundsA in backWallBounds)
        {
            // Where two back walls overlap and B's front is nearer than A's (smaller z), their
            // shared x-y area between the two fronts becomes a new surface. If it is taller than
            // wide, it becomes a side wall on the side of A's center where it lies. Otherwise it
            // becomes a floor when below A's center and a ceiling when above.
            foreach (Bounds backWallBoundsB in backWallBounds)
            {
                if (backWallBoundsA != backWallBoundsB && backWallBoundsA.Intersects(backWallBoundsB) && backWallBoundsB.min.z < backWallBoundsA.min.z)
                {
                    Bounds overlappingBounds = new Bounds();
                    overlappingBounds.SetMinMax(new Vector3(Mathf.Max(backWallBoundsA.min.x, backWallBoundsB.min.x), Mathf.Max(backWallBoundsA.min.y, backWallBoundsB.min.y), backWallBoundsB.min.z), new Vector3(Mathf.Min(backWallBoundsA.max.x, backWallBoundsB.max.x), Mathf.Min(backWallBoundsA.max.y, backWallBoundsB.max.y), backWallBoundsA.min.z));

                    if (overlappingBounds.size.x < overlappingBounds.size.y)
                    {
                        if (overlappingBounds.center.x > backWallBoundsA.center.x)
                        {
                            rightSideWalls.Add(overlappingBounds);
                        }
                        else
                        {
                            leftSideWalls.Add(overlappingBounds);
                        }
                    }
                    else
                    {
                        if (overlappingBounds.center.y < backWallBoundsA.center.y)
                        {
                            floors.Add(overlappingBounds);
                        }
                        else
                        {
                            ceilings.Add(overlappingBounds);
                        }
                    }
                }
            }
        }

        // Debug drawing only, colored by list: red floors, blue ceilings, green walls with terrain
        // on the left, magenta walls with terrain on the right.
        foreach (Bounds bounds in floors)
        {
            DebugScript.DrawWireCube(bounds.center, bounds.size / 2, Color.red, 5);
        }

        foreach (Bounds bounds in ceilings)
        {
            DebugScript.DrawWireCube(bounds.center, bounds.size / 2, Color.blue, 5);
        }

        foreach (Bounds bounds in leftSideWalls)
        {
            DebugScript.DrawWireCube(bounds.center, bounds.size / 2, Color.green, 5);
        }

        foreach (Bounds bounds in rightSideWalls)
        {
            DebugScript.DrawWireCube(bounds.center, bounds.size / 2, Color.magenta, 5);
        }


        // Only ceilings that sit against a back wall get supports and corner props. The first back
        // wall found decides the span.
        foreach (Bounds ceilingBounds in ceilings)
        {

            bool showCeilingSupport = false;
            Bounds cachedCeilingBounds = ceilingBounds;

            foreach (Bounds backWallBounds in backWallBounds)
            {
                Bounds ceilingBoundsHorizontal = ceilingBounds;
                // The test box is narrowed to 90% width and lowered by 0.1. This way a wall that
                // only touches a ceiling's end or its top does not count.
                ceilingBoundsHorizontal.size = new Vector3(ceilingBoundsHorizontal.size.x * 0.9f, ceilingBoundsHorizontal.size.y, ceilingBoundsHorizontal.size.z);
                ceilingBoundsHorizontal.center += Vector3.down * 0.1f;
                if (ceilingBoundsHorizontal.Intersects(backWallBounds))
                {
                    // The span runs horizontally over the shared part of the ceiling and wall, and
                    // vertically from the wall's bottom up to the ceiling.
                    cachedCeilingBounds.min = new Vector3(Mathf.Max(cachedCeilingBounds.min.x, backWallBounds.min.x), backWallBounds.min.y, cachedCeilingBounds.min.z);
                    cachedCeilingBounds.max = new Vector3(Mathf.Min(cachedCeilingBounds.max.x, backWallBounds.max.x), ceilingBounds.max.y, cachedCeilingBounds.max.z);

                    showCeilingSupport = true;
                    break;
                }
            }

            if (showCeilingSupport)
            {
                //Add ceiling supports on the ceilings

                if (visualAssetsCeilingSupport.Count > 0)
                {
                    // Supports are set in from each end by a fifth of the span width, clamped to
                    // 1..4 units. Example: a 10-unit span gives 2, and a 30-unit span gives 4.
                    float offsetFromEdge = Mathf.Clamp(cachedCeilingBounds.size.x / 5f, 1, 4);
                    MeshRenderer ceilSupport = SpawnObj(visualAssetsCeilingSupport, new Vector3(cachedCeilingBounds.min.x + offsetFromEdge, cachedCeilingBounds.max.y, cachedCeilingBounds.max.z), Vector3.zero, Vector3.one).GetComponent<MeshRenderer>();
                    FitWithinBounds(ceilSupport, cachedCeilingBounds, true, false, true);
                    DestroyIfWithinNoDecorationZone(ceilSupport);

                    // A second support at the right end is added only when the span is wider than
                    // two supports and more than 2 units.
                    if (cachedCeilingBounds.size.x > ceilSupport.bounds.size.x * 2 && cachedCeilingBounds.size.x > 2)
                    {
                        ceilSupport = SpawnObj(visualAssetsCeilingSupport, new Vector3(cachedCeilingBounds.max.x - offsetFromEdge, cachedCeilingBounds.max.y, cachedCeilingBounds.max.z), Vector3.zero, Vector3.one).GetComponent<MeshRenderer>();
                        FitWithinBounds(ceilSupport, cachedCeilingBounds, true, false, true);
                        DestroyIfWithinNoDecorationZone(ceilSupport);
                    }

                }

                //Add junk on the ceilings

                if (visualAssetsCeilingBackCorner.Count > 0)
                {

                    // Walks right from a random start 0 to 8 units in. Each step places a prop
                    // with a 25% chance and then skips past the prop's half-width plus 1 to 10
                    // units. Otherwise it skips 2 to 10 units.
                    float posX = cachedCeilingBounds.min.x + Random.Range(0f, 8f);
                    while (posX < cachedCeilingBounds.max.x)
                    {
                        if (Random.value > 0.75f)
                        {
                            float scale = Random.Range(0.75f, 3f);
                            Vector3 localScale = new Vector3(scale * Random.Range(1f, 3f), scale * Random.Range(0.75f, 2f), scale * Random.Range(0.5f, 1.2f));
                            MeshRenderer ceilCorner = SpawnObj(visualAssetsCeilingBackCorner, new Vector3(posX, cachedCeilingBounds.max.y, cachedCeilingBounds.max.z), Vector3.zero, localScale).GetComponent<MeshRenderer>();
                            FitWithinBounds(ceilCorner, cachedCeilingBounds, true, true, false);
                            DestroyIfWithinNoDecorationZone(ceilCorner);
                            posX += ceilCorner.bounds.extents.x + Random.Range(1f, 10f);
                        }
                        else
                        {
                            posX += Random.Range(2f, 10f);
                        }
                    }
                }
            }
        }

        // Junk goes at the floor's y, with random depth within the strip and random yaw. It is
        // fitted into a box as wide and deep as the floor and as tall as the level. The next piece
        // starts 1 to 10 units past the right side of the last one.
        if (visualAssetsJunk.Count > 0)
        {
            //Add junk on the floors

            foreach (Bounds floor in floors)
            {
                float posX = floor.min.x + Random.Range(0f, 8f);
                while (posX < floor.max.x)
                {
                    float scale = Random.Range(0.5f, 5f);
                    Vector3 localScale = new Vector3(scale * Random.Range(1f, 1.1f), scale * Random.Range(0.9f, 1.7f), scale * Random.Range(1f, 1.1f));
                    MeshRenderer junkMr = SpawnObj(visualAssetsJunk, new Vector3(posX, floor.min.y, Random.Range(floor.min.z, floor.max.z)), new Vector3(0, Random.Range(0f, 360f), 0), localScale).GetComponent<MeshRenderer>();
                    FitWithinBounds(junkMr, new Bounds(floor.center, new Vector3(floor.size.x, lvlBounds.size.y, floor.size.z)), true, true, false);
                    posX = junkMr.bounds.max.x + Random.Range(1f, 10f);
                    DestroyIfWithinNoDecorationZone(junkMr);
                }
            }
        }

        if (visualAssetsSideWall.Count > 0)
        {
            //Add side wall details on the right side walls

            foreach (Bounds rightWall in leftSideWalls)
            {
                // leftSideWalls hold strips with terrain on their left. Details are stacked upward
                // from a random 0 to 20 unit offset, each next one starting 1 to 10 units above
                // the last. Style 0 places a single detail at three quarters of the wall height.
                float posY = rightWall.min.y + Random.Range(0f, 20f);
                while (posY < rightWall.max.y)
                {
                    float scale = Random.Range(0.5f, 5f);
                    Vector3 localScale;
                    if (visualStyle == 0)
                    {
                        localScale = Vector3.one * Random.Range(0.9f, 1.1f);
                        posY = rightWall.min.y + rightWall.size.y * 0.75f;
                    }
                    else
                    {
                        localScale = new Vector3(scale * Random.Range(0.9f, 1.4f), scale * Random.Range(0.9f, 1.4f), scale * Random.Range(0.9f, 1.4f));
                    }

                    MeshRenderer sideWallMr = SpawnObj(visualAssetsSideWall, new Vector3(rightWall.min.x, posY, Random.Range(rightWall.min.z, rightWall.max.z)), new Vector3(Random.Range(-10f, 10f), 0, 0), localScale).GetComponent<MeshRenderer>();
                    FitWithinBounds(sideWallMr, new Bounds(rightWall.center, new Vector3(lvlBounds.size.x, rightWall.size.y, rightWall.size.z)), true, true, true);
                    posY = sideWallMr.bounds.max.y + Random.Range(1f, 10f);
                    DestroyIfWithinNoDecorationZone(sideWallMr);

                    if (visualStyle == 0)
                    {
                        break;
                    }
                }
            }

            //Add side wall details on the left side walls

            foreach (Bounds leftWall in rightSideWalls)
            {
                // Strips with terrain on their right get the same details mirrored, through a
                // negative x scale.
                float posY = leftWall.min.y + Random.Range(0f, 20f);
                while (posY < leftWall.max.y)
                {
                    float scale = Random.Range(0.5f, 5f);
                    Vector3 localScale;
                    if (visualStyle == 0)
                    {
                        localScale = Vector3.one * Random.Range(0.9f, 1.1f);
                        posY = leftWall.min.y + leftWall.size.y * 0.75f;
                    }
                    else
                    {
                        localScale = new Vector3(-scale * Random.Range(0.9f, 1.4f), scale * Random.Range(0.9f, 1.4f), scale * Random.Range(0.9f, 1.4f));
                    }

                    MeshRenderer sideWallMr = SpawnObj(visualAssetsSideWall, new Vector3(leftWall.min.x, posY, Random.Range(leftWall.min.z, leftWall.max.z)), new Vector3(Random.Range(-10f, 10f), 0, 0), localScale).GetComponent<MeshRenderer>();
                    FitWithinBounds(sideWallMr, new Bounds(leftWall.center, new Vector3(lvlBounds.size.x, leftWall.size.y, leftWall.size.z)), true, true, true);
                    posY = sideWallMr.bounds.max.y + Random.Range(1f, 10f);
                    DestroyIfWithinNoDecorationZone(sideWallMr);

                    if (visualStyle == 0)
                    {
                        break;
                    }
                }
            }
        }

        //Find spaces between ceilings and the floors below them, build pillars there
        List<Bounds> pillarSpaces = new List<Bounds>();

        // For each ceiling, the nearest floor below it that overlaps it in x and z gives a box
        // from the floor's top to the ceiling. Only boxes larger than 1 unit on every axis are
        // kept.
        foreach (Bounds ceiling in ceilings)
        {
            Bounds closestFloor;
            if (GetClosestFloor(ceiling, false, out closestFloor))
            {
                Bounds pillarBounds = ceiling;
                pillarBounds.min = new Vector3(Mathf.Max(closestFloor.min.x, pillarBounds.min.x), closestFloor.max.y, Mathf.Max(closestFloor.min.z, pillarBounds.min.z));
                pillarBounds.max = new Vector3(Mathf.Min(closestFloor.max.x, pillarBounds.max.x), pillarBounds.max.y, Mathf.Min(closestFloor.max.z, pillarBounds.max.z));

                if (pillarBounds.size.x > 1 && pillarBounds.size.y > 1 && pillarBounds.size.z > 1)
                {
                    pillarSpaces.Add(pillarBounds);
                }
            }
        }

        //Add pillars in the space of said pillars
        {
            if (visualAssetsPillar.Count > 0)
            {
                foreach (Bounds pillarSpace in pillarSpaces)
                {
                    // Pillars are spaced 2 to 6 units apart from the space's left side. Style 0
                    // keeps them unrotated.
                    float posX = pillarSpace.min.x + Random.Range(2f, 6f);

                    while (posX < pillarSpace.max.x)
                    {
                        float scale = Random.Range(0.5f, 3f);
                        Transform pillar = SpawnObj(visualAssetsPillar, new Vector3(posX, pillarSpace.min.y, Random.Range(pillarSpace.min.z, pillarSpace.max.z)), new Vector3(0, (visualStyle == 0) ? 0 : Random.Range(0f, 360f), 0), new Vector3(scale, 1, scale));
                        MeshRenderer mr = pillar.GetComponent<MeshRenderer>();

                        // Scales y so the pillar's top reaches the ceiling. Example: pivot at y 4
                        // with the top at 6 and the ceiling at 14 multiplies the y scale by
                        // (14-4)/(6-4) = 5.
                        pillar.localScale = new Vector3(pillar.localScale.x, pillar.localScale.y * (pillarSpace.max.y - pillar.position.y) / (mr.bounds.max.y - pillar.position.y), pillar.localScale.z);
                        // Shifts the pillar right by half its rendered width, and the next posX is
                        // taken from its right side.
                        pillar.transform.position += Vector3.right * mr.bounds.extents.x;
                        FitWithinBounds(mr, pillarSpace, true, false, true);
                        posX = mr.bounds.max.x + Random.Range(2f, 6f);
                        DestroyIfWithinNoDecorationZone(mr);
                    }
                }
            }
        }

        // Bridges a wall with terrain on its left to the nearest wall with terrain on its right,
        // when their centers are less than 30 units apart. The bridge spans the x gap over the y
        // and z range the two walls share, at a random height in the upper half of that range.
        if (visualAssetsWallToWall.Count > 0)
        {
            //Add wall-to-walls on the right side walls

            foreach (Bounds rightWall in leftSideWalls)
            {
                Bounds closestLeftWall;
                if (GetClosestRightWall(rightWall, out closestLeftWall) && closestLeftWall.center.x - rightWall.center.x < 30)
                {
                    Bounds wallToWallBounds = rightWall;
                    wallToWallBounds.min = new Vector3(rightWall.min.x, Mathf.Max(rightWall.min.y, closestLeftWall.min.y), Mathf.Max(rightWall.min.z, closestLeftWall.min.z));
                    wallToWallBounds.max = new Vector3(closestLeftWall.max.x, Mathf.Min(rightWall.max.y, closestLeftWall.max.y), Mathf.Min(rightWall.max.z, closestLeftWall.max.z));
                    Transform wallToWall = SpawnObj(visualAssetsWallToWall, new Vector3(wallToWallBounds.min.x, Random.Range(wallToWallBounds.min.y + wallToWallBounds.extents.y, wallToWallBounds.max.y), Random.Range(wallToWallBounds.min.z, wallToWallBounds.max.z)), Vector3.zero, Vector3.one);
                    MeshRenderer mr = wallToWall.GetComponent<MeshRenderer>();
                    float randomHeight = Random.Range(0.8f, 1.5f);
                    // The x scale is set so the rendered width equals the gap. Height and depth
                    // get one shared random factor.
                    wallToWall.localScale = new Vector3(wallToWallBounds.size.x / mr.bounds.size.x, randomHeight, randomHeight);
                    FitWithinBounds(mr, wallToWallBounds, true, false, true);

                    // A zero-width result is destroyed at once, because the width correction below
                    // divides by it.
                    if (mr.bounds.size.x <= 0)
                    {
                        DestroyImmediate(wallToWall.gameObject);
                    }
                    else
                    {
                        //maintain scale even when the actual size is off
                        wallToWall.localScale = new Vector3(wallToWall.transform.localScale.x * (wallToWallBounds.size.x / mr.bounds.size.x), wallToWall.transform.localScale.y, wallToWall.transform.localScale.z);
                        DestroyIfWithinNoDecorationZone(mr);
                    }
                    DebugScript.DrawWireCube(wallToWallBounds.center, wallToWallBounds.size / 2 - Vector3.one * 0.05f, Color.gray, 1);
                }
            }
        }
        if (visualAssetsTopCorner.Count > 0)
        {
            //Add small corner-visuals above the right and left walls with adjacent ceilings
            foreach (Bounds ceilingBound in ceilings)
            {
                // A corner is placed where a wall's top end coincides exactly with a ceiling's
                // end. Exact float equality holds here because both come from the same tile-edge
                // arithmetic.
                foreach (Bounds leftWall in leftSideWalls)
                {
                    if (leftWall.max.x == ceilingBound.min.x && leftWall.max.y == ceilingBound.min.y)
                    {
                        Bounds cornerBounds = leftWall;
                        cornerBounds.max = ceilingBound.max;
                        Vector3 localScale;
                        if (visualStyle == 0)
                        {
                            localScale = Vector3.one;
                        }
                        else
                        {
                            localScale = Vector3.one * Random.Range(1f, 3f);
                        }
                        MeshRenderer corner = SpawnObj(visualAssetsTopCorner, leftWall.max, Vector3.zero, localScale).GetComponent<MeshRenderer>();
                        FitWithinBounds(corner, cornerBounds, true, false, true);
                        DestroyIfWithinNoDecorationZone(corner);
                    }
                }
                foreach (Bounds rightWall in rightSideWalls)
                {
                    if (rightWall.max.x == ceilingBound.max.x && rightWall.max.y == ceilingBound.min.y)
                    {
                        Bounds cornerBounds = rightWall;
                        cornerBounds.min = new Vector3(ceilingBound.min.x, rightWall.min.y, rightWall.min.z);
                        Vector3 localScale;
                        if (visualStyle == 0)
                        {
                            localScale = Vector3.one;
                        }
                        else
                        {
                            localScale = Vector3.one * Random.Range(1f, 3f);
                        }
                        Transform corner = SpawnObj(visualAssetsTopCorner, rightWall.max, Vector3.zero, localScale);
                        // The right-hand corner reuses the same assets, mirrored on x.
                        corner.localScale = new Vector3(-corner.localScale.x, corner.localScale.y, corner.localScale.z);
                        MeshRenderer cornerRenderer = corner.GetComponent<MeshRenderer>();
                        FitWithinBounds(cornerRenderer, cornerBounds, true, false, true);
                        DestroyIfWithinNoDecorationZone(cornerRenderer);
                    }
                }
            }
        }
        if (visualAssetsBackWallObject.Count > 0)
        {
            //Add details on the backwalls

            foreach (Bounds backWall in backWallBounds)
            {
                // Each back wall gets a detail with a 50% chance, at a random spot on its face.
                if (Random.value > 0.5f)
                {
                    Vector3 localScale;
                    if (visualStyle == 0)
                    {
                        localScale = Vector3.one;
                    }
                    else
                    {
                        localScale = Vector3.one * Random.Range(0.8f, 3f);
                    }
                    MeshRenderer mr = SpawnObj(visualAssetsBackWallObject, new Vector3(Random.Range(backWall.min.x, backWall.max.x), Random.Range(backWall.min.y, backWall.max.y), backWall.min.z), new Vector3(0, 0, Random.Range(-10f, 10f)), localScale).GetComponent<MeshRenderer>();
                    Bounds reducedBounds = backWall;
                    // The fitting box runs in z from 4 up to the wall's front, so the detail stays
                    // in front of the wall.
                    reducedBounds.min = new Vector3(backWall.min.x, backWall.min.y, 4);
                    reducedBounds.max = new Vector3(backWall.max.x, backWall.max.y, backWall.min.z);
                    FitWithinBounds(mr, reducedBounds, true, true, true);
                    DestroyIfWithinNoDecorationZone(mr);
                }
            }
        }

        //Add details on the floors and front walls along them

        int dontSpawnOnTopCalledCounter = 0;
        // Per floor, a floor object has a 50% chance. Front-wall runs are attempted only after a
        // countdown of 1 to 4 floors, and then with a 50% chance.
        foreach (Bounds floor in floors)
        {
            if (visualAssetsFloorObject.Count > 0 && Random.value > 0.5f)
            {
                // In style 0 the object keeps its size, and it is destroyed when it is wider than
                // the floor rather than being scaled down.
                if (visualStyle == 0)
                {
                    MeshRenderer mr = SpawnObj(visualAssetsFloorObject, new Vector3(Random.Range(floor.min.x, floor.max.x), floor.min.y, Random.Range(floor.min.z, floor.max.z)), new Vector3(0, Random.Range(-80f, 80f), 0), Vector3.one * Random.Range(0.9f, 1f)).GetComponent<MeshRenderer>();
                    Bounds bounds = new Bounds(floor.center, new Vector3(floor.size.x, lvlBounds.size.y, floor.size.z));
                    if (bounds.size.x < mr.bounds.size.x)
                    {
                        Destroy(mr.gameObject);
                    }
                    else
                    {
                        FitWithinBounds(mr, bounds, false, false, false);
                        DestroyIfWithinNoDecorationZone(mr);
                    }
                }
                else
                {
                    MeshRenderer mr = SpawnObj(visualAssetsFloorObject, new Vector3(Random.Range(floor.min.x, floor.max.x), floor.min.y, Random.Range(floor.min.z, floor.max.z)), new Vector3(0, Random.Range(0f, 360f), 0), Vector3.one * Random.Range(0.9f, 1.8f)).GetComponent<MeshRenderer>();
                    FitWithinBounds(mr, new Bounds(floor.center, new Vector3(floor.size.x, lvlBounds.size.y, floor.size.z)), true, true, true);
                    DestroyIfWithinNoDecorationZone(mr);
                }
            }

            if (visualAssetsFrontWall.Count > 0)
            {
                dontSpawnOnTopCalledCounter--;
                if (dontSpawnOnTopCalledCounter <= 0)
                {
                    dontSpawnOnTopCalledCounter = Random.Range(1, 5);

                    if (Random.value > 0.5f)
                    {
                        Transform nextPs = SpawnObj(visualAssetsFrontWall, new Vector3(floor.min.x, floor.min.y, floor.min.z), Vector3.zero, Vector3.one * Random.Range(0.9f, 1.1f));

                        MeshRenderer mr = nextPs.GetComponent<MeshRenderer>();
                        if (mr.bounds.size.x <= floor.size.x)
                        {
                            //fit objs within bounds
                            FitWithinBounds(mr, new Bounds(floor.center, new Vector3(floor.size.x, lvlBounds.size.y, floor.size.z)), false, false, false);
                            // Further copies overlap by 10% of their width and continue while the
                            // next one still ends before the floor's right side. Example: for
                            // 3-unit pieces, each starts 2.7 units after the previous one.
                            float posX = mr.bounds.max.x - mr.bounds.size.x * 0.1f;

                            while (posX + mr.bounds.size.x * 0.9f < floor.max.x)
                            {
                                MeshRenderer mr2 = SpawnObj(visualAssetsFrontWall, new Vector3(posX, nextPs.position.y, nextPs.position.z), Vector3.zero, nextPs.localScale).GetComponent<MeshRenderer>();
                                posX = posX + mr2.bounds.size.x * 0.9f;
                                DestroyIfWithinNoDecorationZone(mr2);
                            }

                            DestroyIfWithinNoDecorationZone(mr);
                        }
                        else
                        {
                            DestroyImmediate(nextPs.gameObject);
                        }
                    }
                }
            }
        }

        if (visualAssetsPipeStraight.Count > 0 && visualAssetsPipeTurn.Count > 0)
        {
            //Pipes
            foreach (Bounds backWallBound in backWallBounds)
            {
                // Walls whose diagonal is over 25 units always get a pipe. Walls over 8 units get
                // one with a 70% chance.
                float backWallBoundSizeMag = backWallBound.size.magnitude;
                if (backWallBoundSizeMag > 25 || (backWallBoundSizeMag > 8 && Random.value > 0.3f))
                {
                    float startDirRandom = Random.value;
                    Vector3 startDir = Vector3.up;
                    if (startDirRandom > 0.75f)
                    {
                        startDir = Vector3.right;
                    }
                    else if (startDirRandom > 0.5f)
                    {
                        startDir = Vector3.down;
                    }
                    else if (startDirRandom > 0.25f)
                    {
                        startDir = Vector3.left;
                    }

                    // 40% of pipes are thick, with radius 0.9 to 1.2. The rest have radius 0.2 to
                    // 0.6.
                    float pipeRadius = Random.value > 0.6f ? Random.Range(0.9f, 1.2f) : Random.Range(0.2f, 0.6f);
                    Vector3 startPos = new Vector3(Random.Range(backWallBound.min.x, backWallBound.max.x), Random.Range(backWallBound.min.y, backWallBound.max.y), backWallBound.min.z);

                    // Random.Range with int bounds excludes the upper bound, so 0 to 5 turns are
                    // planned. That gives up to six segments.
                    int pipeLoops = Random.Range(0, 6);
                    bool startPipe = true;
                    while (pipeLoops >= 0)
                    {
                        Vector2 startDir2 = startDir;

                        // The final segment ends by turning toward +z.
                        if (pipeLoops <= 0)
                        {
                            startDir = Vector3.forward;
                        }
                        else
                        {
                            // Each other segment turns 90 degrees within the wall plane. For
                            // example, Cross(up, forward) is right, and a random sign picks left
                            // instead.
                            startDir = Vector3.Cross(startDir, Vector3.forward) * ((Random.value > 0.5f) ? -1 : 1);
                        }

                        Bounds stickToBounds;

                        // Routing stops as soon as no wall lies under the current position, or a
                        // segment reports it hit an edge with nothing beyond.
                        if (GetBackWallBoundsAtPos(startPos, out stickToBounds))
                        {
                            if (CreatePipe(startPos, stickToBounds, startDir2, Random.Range(5f, 40f), pipeRadius, startPipe, startDir, out startPos))
                            {
                                startPipe = false;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }

                        pipeLoops--;
                    }
                }
            }
        }

        if (LvlEditorScript.editMode)
        {
            visualsHolder.SetActive(false);
        }
    }

    /// <summary>
    /// Points the elbow's forward along toDir with its up along fromDir. The exit is reported one
    /// radius along each of those axes from the pivot.
    /// </summary>
    private Transform CreatePipeTurn(Vector3 pos, Vector3 fromDir, Vector3 toDir, float radius, out Vector3 exitPos)
    {
        Transform pipeTurn = SpawnObj(visualAssetsPipeTurn, pos, Vector3.zero, Vector3.one * radius);
        pipeTurn.LookAt(pipeTurn.position + toDir, fromDir);
        exitPos = pipeTurn.transform.position + pipeTurn.up * radius + pipeTurn.forward * radius;
        DestroyIfWithinNoDecorationZone(pipeTurn.GetComponent<MeshRenderer>());

        return pipeTurn;
    }
    /// <summary>
    /// The y scale is half the length, and the exit is the full length along dir from pos.
    /// </summary>
    private Transform CreatePipeStraight(Vector3 pos, Vector3 dir, float length, float radius, out Vector3 exitPos)
    {
        Transform pipeTurn = SpawnObj(visualAssetsPipeStraight, pos, Vector3.zero, new Vector3(radius, length / 2, radius));
        pipeTurn.up = dir;
        exitPos = pipeTurn.transform.position + pipeTurn.up * length;
        DestroyIfWithinNoDecorationZone(pipeTurn.GetComponent<MeshRenderer>());

        return pipeTurn;
    }
    /// <summary>
    /// Lays one pipe run along dir on the wall face, starting at from. If the run would pass the
    /// wall's edge and another wall lies beyond, it routes to the edge, steps in depth to that
    /// wall's face with two elbows, and recurses with the remaining length. If no wall lies beyond,
    /// it stops at the edge and returns false. If the run ends inside the wall, it ends with an
    /// elbow toward endDir and returns true with the exit position.
    /// </summary>
    private bool CreatePipe(Vector2 from, Bounds stickToBounds, Vector2 dir, float length, float radius, bool createStart, Vector3 endDir, out Vector3 exitPos)
    {
        dir = dir.normalized;
        exitPos = Vector3.zero;
        float orgLength = length;

        Vector3 fromPos = new Vector3(from.x, from.y, stickToBounds.min.z);

        if (createStart)
        {
            // The first segment leaves the wall face through an elbow turning from -z into dir,
            // which uses up one radius of the length.
            CreatePipeTurn(fromPos, Vector3.back, dir, radius, out fromPos);
            length -= radius;
        }
        else
        {
            // Continuing segments are pulled one radius off the wall so they meet the previous
            // elbow.
            fromPos += Vector3.back * radius;
        }

        // A point far along dir, at twice the wall's diagonal, clamped onto the wall box gives
        // where the run leaves this wall.
        Vector3 stickTo = stickToBounds.ClosestPoint(fromPos + (Vector3)dir * stickToBounds.size.magnitude * 2);

        float distX = Vector2.Distance(stickTo, fromPos);

        if (length >= distX)
        {

            Bounds backWallBounds;

            // The next wall is looked for half a tile past the edge, along the same direction.
            if (GetBackWallBoundsAtPos((Vector2)stickTo + dir * (tileSize / 2), out backWallBounds))
            {
                DebugScript.DrawWireCube(stickTo, Vector3.one * 1.5f, Color.white, 1);
                Debug.DrawLine(fromPos, backWallBounds.center, Color.white, 1);


                //draw along back wall
                Vector3 newDir = Vector3.forward;
                float extraLengthX = distX;
                // When the next wall's front has smaller z, the pipe steps toward -z. That leg is
                // shortened by two radii to leave room for the elbows.
                bool goBack = backWallBounds.min.z < stickToBounds.min.z;
                if (goBack)
                {
                    newDir = Vector3.back;
                    extraLengthX -= radius * 2;
                }

                CreatePipeStraight(fromPos, dir, extraLengthX, radius, out fromPos);
                CreatePipeTurn(fromPos, dir, newDir, radius, out fromPos);
                // The depth leg is laid only when the elbow has not already passed the target
                // face. Otherwise the position snaps to the face.
                if ((goBack && fromPos.z >= backWallBounds.min.z) || (!goBack && fromPos.z <= backWallBounds.min.z))
                {
                    CreatePipeStraight(fromPos, newDir, Mathf.Abs(fromPos.z - backWallBounds.min.z) - ((!goBack) ? radius * 2 : 0), radius, out fromPos);
                }
                else
                {
                    fromPos.z = backWallBounds.min.z;
                }
                CreatePipeTurn(fromPos, newDir, dir, radius, out fromPos);

                // The remaining length is the distance from here to where the original run would
                // have ended, but never less than 4 radii.
                float newLength = Mathf.Max(Vector2.Distance(fromPos, from + dir * orgLength), radius * 4);
                return CreatePipe(fromPos, backWallBounds, dir, newLength, radius, false, endDir, out exitPos);
            }
            else
            {
                CreatePipeStraight(fromPos, dir, distX, radius, out fromPos);
                return false;
            }
        }
        else
        {
            // Two radii are held back so the closing elbow fits within the planned length.
            CreatePipeStraight(fromPos, dir, length - radius * 2, radius, out fromPos);
            CreatePipeTurn(fromPos, dir, endDir, radius, out fromPos);
            exitPos = fromPos;
            return true;
        }
    }

    /// <summary>
    /// Casts along +z from pos at z 0. Among the walls hit, it returns the one whose front has the
    /// smallest z.
    /// </summary>
    private bool GetBackWallBoundsAtPos(Vector2 pos, out Bounds result)
    {
        result = new Bounds();
        bool found = false;

        foreach (Bounds backWallBounds in backWallBounds)
        {
            if (backWallBounds.IntersectRay(new Ray(pos, Vector3.forward)))
            {
                if (!found || backWallBounds.min.z < result.min.z)
                {
                    result = backWallBounds;
                    found = true;
                }
            }
        }

        return found;
    }

    private bool IsOverlappingBounds(Bounds checkBounds, List<Bounds> boundsListToCheck, out Bounds result)
    {
        result = new Bounds();

        foreach (Bounds checkedBounds in boundsListToCheck)
        {
            if (checkBounds.Intersects(checkedBounds))
            {
                result = checkedBounds;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Picks a random prefab from the list, parents it under visualsHolder, sets its world pose,
    /// and marks it static. Each call consumes one Random value.
    /// </summary>
    private Transform SpawnObj(List<Transform> sourceList, Vector3 pos, Vector3 rot, Vector3 scale)
    {
        Transform trans = Instantiate(sourceList[Random.Range(0, sourceList.Count)].gameObject, visualsHolder.transform).transform;
        trans.position = pos;
        trans.rotation = Quaternion.Euler(rot);
        trans.localScale = scale;
        trans.gameObject.isStatic = true;
        return trans;
    }

    /// <summary>
    /// Moves first. On x it checks min and then max, and on y and z max and then min, so an object
    /// larger than the box ends flush right on x and flush at the low side on y and z. With
    /// allowScale it then shrinks along depth, x and y wherever it still sticks out. Example: a
    /// 6-unit-wide object in a 4-unit box gets its x and z scale multiplied by 4/6, and its y scale
    /// too only with uniformScale.
    /// </summary>
    private void FitWithinBounds(MeshRenderer mr, Bounds fitWithin, bool allowScale, bool uniformScale, bool scaleDepth)
    {
        //move to bounds
        if (mr.bounds.min.x < fitWithin.min.x)
        {
            mr.transform.position += Vector3.right * (fitWithin.min.x - mr.bounds.min.x);
        }
        if (mr.bounds.max.x > fitWithin.max.x)
        {
            mr.transform.position += Vector3.right * (fitWithin.max.x - mr.bounds.max.x);
        }
        if (mr.bounds.max.y > fitWithin.max.y)
        {
            mr.transform.position += Vector3.up * (fitWithin.max.y - mr.bounds.max.y);
        }
        if (mr.bounds.min.y < fitWithin.min.y)
        {
            mr.transform.position += Vector3.up * (fitWithin.min.y - mr.bounds.min.y);
        }
        if (mr.bounds.max.z > fitWithin.max.z)
        {
            mr.transform.position += Vector3.forward * (fitWithin.max.z - mr.bounds.max.z);
        }
        if (mr.bounds.min.z < fitWithin.min.z)
        {
            mr.transform.position += Vector3.forward * (fitWithin.min.z - mr.bounds.min.z);
        }
        //clamp within bounds
        if (allowScale)
        {
            if (scaleDepth)
            {
                if (mr.bounds.max.z > fitWithin.max.z)
                {
                    float scale = fitWithin.size.z / mr.bounds.size.z;
                    mr.transform.localScale = new Vector3(mr.transform.localScale.x * scale, mr.transform.localScale.y * ((uniformScale) ? scale : 1), mr.transform.localScale.z * scale);
                    mr.transform.position += Vector3.forward * (fitWithin.max.z - mr.bounds.max.z);
                }
                // The recursive calls pass allowScale false, so they only translate and never
                // recurse further.
                FitWithinBounds(mr, fitWithin, false, false, true);
            }
            if (mr.bounds.min.x < fitWithin.min.x)
            {
                float scale = fitWithin.size.x / mr.bounds.size.x;
                mr.transform.localScale = new Vector3(mr.transform.localScale.x * scale, mr.transform.localScale.y * ((uniformScale) ? scale : 1), mr.transform.localScale.z * scale);
                mr.transform.position += Vector3.right * (fitWithin.min.x - mr.bounds.min.x);
            }
            FitWithinBounds(mr, fitWithin, false, false, true);
            if (mr.bounds.max.y > fitWithin.max.y)
            {
                float scale = fitWithin.size.y / mr.bounds.size.y;
                mr.transform.localScale = new Vector3(mr.transform.localScale.x * ((uniformScale) ? scale : 1), mr.transform.localScale.y * scale, mr.transform.localScale.z * ((uniformScale) ? scale : 1));
                mr.transform.position += Vector3.up * (fitWithin.max.y - mr.bounds.max.y);
            }
            FitWithinBounds(mr, fitWithin, false, false, true);
        }
    }

    private bool GetClosestCeiling(Bounds checkBounds, bool includeLvlTerrain, out Bounds result)
    {
        result = new Bounds();
        bool found = false;

        Bounds inputCheckBounds = checkBounds;
        checkBounds.max = new Vector3(checkBounds.max.x, lvlBounds.max.y, checkBounds.max.z);
        foreach (Bounds ceilBounds in ceilings)
        {
            if (checkBounds.Intersects(ceilBounds))
            {
                checkBounds.max = new Vector3(checkBounds.max.x, ceilBounds.min.y, checkBounds.max.z);
                result = ceilBounds;
                found = true;
            }
        }

        if (includeLvlTerrain)
        {
            RaycastHit2D hit = Physics2D.BoxCast(new Vector2(inputCheckBounds.center.x, inputCheckBounds.center.y), new Vector2(inputCheckBounds.size.x, 0.1f), 0, Vector2.up, lvlBounds.size.y, (int)LayerMasks.solid);

            if (hit)
            {
                result = new Bounds(new Vector3(inputCheckBounds.center.x, hit.point.y, inputCheckBounds.center.z), new Vector3(inputCheckBounds.size.x, 0, inputCheckBounds.size.z));
                found = true;
            }
        }

        return found;
    }

    /// <summary>
    /// Stretches the box down to the level's bottom, then walks floors in list order. Each floor it
    /// still touches becomes the result and raises the box's lower edge to that floor's top, so
    /// floors below an earlier hit no longer match. Matches also need overlap in x and z. With
    /// includeLvlTerrain, a downward box cast on the solid layer replaces the result with a flat
    /// box at the hit.
    /// </summary>
    private bool GetClosestFloor(Bounds checkBounds, bool includeLvlTerrain, out Bounds result)
    {
        result = new Bounds();
        bool found = false;

        Bounds inputCheckBounds = checkBounds;
        checkBounds.min = new Vector3(checkBounds.min.x, lvlBounds.min.y, checkBounds.min.z);
        foreach (Bounds floorBounds in floors)
        {
            if (checkBounds.Intersects(floorBounds))
            {
                checkBounds.min = new Vector3(checkBounds.min.x, floorBounds.max.y, checkBounds.min.z);
                result = floorBounds;
                found = true;
            }
        }

        if (includeLvlTerrain)
        {
            RaycastHit2D hit = Physics2D.BoxCast(new Vector2(inputCheckBounds.center.x, inputCheckBounds.center.y), new Vector2(inputCheckBounds.size.x, 0.1f), 0, Vector2.down, lvlBounds.size.y, (int)LayerMasks.solid);

            if (hit)
            {
                result = new Bounds(new Vector3(inputCheckBounds.center.x, hit.point.y, inputCheckBounds.center.z), new Vector3(inputCheckBounds.size.x, 0, inputCheckBounds.size.z));
                found = true;
            }
        }

        return found;
    }

    /// <summary>
    /// Stretches the box right to the level's edge. Each overlapping right wall becomes the result
    /// and pulls the box's right side in to that wall's x. If the box collapses to zero width or
    /// less, nothing is reported. Example: a wall at x 3 matched against the left wall at x 3
    /// leaves no gap.
    /// </summary>
    private bool GetClosestRightWall(Bounds checkBounds, out Bounds result)
    {
        result = new Bounds();
        bool found = false;

        checkBounds.max = new Vector3(lvlBounds.max.x, checkBounds.max.y, checkBounds.max.z);
        foreach (Bounds wallBounds in rightSideWalls)
        {
            if (checkBounds.Intersects(wallBounds))
            {
                checkBounds.max = new Vector3(wallBounds.min.x, checkBounds.max.y, checkBounds.max.z);
                result = wallBounds;
                found = true;
            }
        }

        if (checkBounds.max.x <= checkBounds.min.x)
        {
            found = false;
        }

        return found;
    }

    private bool GetClosestLeftWall(Bounds checkBounds, out Bounds result)
    {
        result = new Bounds();
        bool found = false;

        checkBounds.min = new Vector3(lvlBounds.min.x, checkBounds.min.y, checkBounds.min.z);
        foreach (Bounds wallBounds in rightSideWalls)
        {
            if (checkBounds.Intersects(wallBounds))
            {
                checkBounds.min = new Vector3(wallBounds.max.x, checkBounds.min.y, checkBounds.min.z);
                result = wallBounds;
                found = true;
            }
        }

        if (checkBounds.max.x <= checkBounds.min.x)
        {
            found = false;
        }

        return found;
    }

    /// <summary>
    /// Places the fill at bottomLeft minus half a tile and scales it to the span plus one tile.
    /// Example: corners (0,0) and (4,2) at tileSize 2 give position (-1,-1) and scale (6,4). The
    /// outline's scale grows by 0.1 divided by the fill scale on each axis, and its local position
    /// moves back by half of that growth.
    /// </summary>
    GameObject CreateBlackFill(Vector2 bottomLeft, Vector2 topRight, bool isOutsideLevel = true)
    {
        GameObject blackFill = Instantiate((GameObject)Resources.Load("SpecialLvlPieces/BlackFill"), (isOutsideLevel) ? visualsHolder.transform : lvlHolder.transform);
        blackFill.transform.position = bottomLeft - Vector2.one * tileSize / 2;
        blackFill.transform.localScale = new Vector3(topRight.x - bottomLeft.x + tileSize, topRight.y - bottomLeft.y + tileSize, 1);

        Transform outline = blackFill.transform.Find("Outline");

        outline.localScale = new Vector3(1 + 0.1f / blackFill.transform.localScale.x, 1 + 0.1f / blackFill.transform.localScale.y, 1);
        outline.localPosition = new Vector3((outline.localScale.x - 1) * -0.5f, (outline.localScale.y - 1) * -0.5f, 0);

        return blackFill;
    }

    /// <summary>
    /// Runs before other scripts read instance or dataPath. It needs a "Global Volume" object in
    /// the scene and an initialized-check on PlatformManager.instance.
    /// </summary>
    private void Awake()
    {
        instance = this;

        dataPath = GetLaunchParam("-CampaignDir");

        if (dataPath == null)
        {
            dataPath = Application.persistentDataPath;
        }

        if (PlatformManager.instance.IsInitailized())
        {
            dataPath += "/" + PlatformManager.instance.GetUserID();
        }

        globalPostProcessingVolume = GameObject.Find("Global Volume").GetComponent<Volume>();
    }

    /// <summary>
    /// Returns the argument that follows the first exact match, or null when the name is absent or
    /// is the last argument.
    /// </summary>
    private string GetLaunchParam(string name)
    {
        string[] args = System.Environment.GetCommandLineArgs();

        for (int c = 0; c < args.Length; c++)
        {
            if (args[c] == name && args.Length > c + 1)
            {
                return args[c + 1];
            }
        }

        return null;
    }

    private void Start()
    {

    }

    /// <summary>
    /// In debug mode, F11 reapplies the current style and unlocks the cursor.
    /// </summary>
    private void LateUpdate()
    {
        if (RootScript.rootInstance.debugMode && Input.GetKeyDown(KeyCode.F11))
        {
            SetLvlStyle(lvlStyles[visualStyle]);
            Cursor.lockState = CursorLockMode.None;
        }

        // Raising the event here, after the frame's updates, lets listeners see the fully built
        // level. Clearing the flag makes it fire once per load.
        if (triggerEnterPlayModeInLateUpdate)
        {
            enterPlayMode.Invoke();
            triggerEnterPlayModeInLateUpdate = false;
        }

        framesSinceLvlBuilt++;
    }
}
