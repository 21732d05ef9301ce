/*
 * Decides once, at Start, whether a tile edge decoration stays visible by checking the level tiles
 * around it. Each rule lists tile offsets that must hold tileIdToCheckFor and offsets that must
 * not. If any rule passes, the object stays and the optional mesh renderer is switched off;
 * otherwise the object is deactivated. With no rules the object is left untouched. When selected
 * in the editor, it draws the rule offsets as green and red cubes.
 */
using UnityEngine;

public class TileVisualEdgeScript : MonoBehaviour
{
    /// <summary>
    /// Offsets are in tile units relative to this transform, so they turn and scale with it.
    /// </summary>
    [System.Serializable]
    public struct TileEdgeRules
    {
        public Vector2[] requireFilledTiles;
        public Vector2[] requireUnfilledTiles;
    }

    public int tileIdToCheckFor;
    public MeshRenderer disableMeshRendererIfShowing;

    public TileEdgeRules[] showIfAnyTrue;

    void Start()
    {
        if (showIfAnyTrue.Length != 0)
        {
            bool show = false;

            foreach (var rule in showIfAnyTrue)
            {
                //one of the required filled tiles
                bool oneOfTheRulesForThisTileTrue = true;

                // A rule fails as soon as one required filled offset holds another tile type; a
                // rule with both lists empty passes.
                foreach (var pos in rule.requireFilledTiles)
                {
                    // Converts an offset to a tile index: scale to world units, move into world
                    // space through this transform, divide back into tiles and round. With
                    // tileSize t, an unrotated object at world (3t, 2t) with offset (1, 0) checks
                    // tile (4, 2).
                    Vector2 tilePos = transform.TransformPoint(pos * LvlBuilderScript.tileSize) / LvlBuilderScript.tileSize;
                    if (LvlBuilderScript.instance.GetTileTypeAsInt(Mathf.RoundToInt(tilePos.x), Mathf.RoundToInt(tilePos.y)) != tileIdToCheckFor)
                    {
                        oneOfTheRulesForThisTileTrue = false;
                        break;
                    }
                }

                if (oneOfTheRulesForThisTileTrue)
                {
                    foreach (var pos in rule.requireUnfilledTiles)
                    {
                        Vector2 tilePos = transform.TransformPoint(pos * LvlBuilderScript.tileSize) / LvlBuilderScript.tileSize;
                        if (LvlBuilderScript.instance.GetTileTypeAsInt(Mathf.RoundToInt(tilePos.x), Mathf.RoundToInt(tilePos.y)) == tileIdToCheckFor)
                        {
                            oneOfTheRulesForThisTileTrue = false;
                            break;
                        }
                    }
                }


                // The first passing rule decides, and later rules are not evaluated.
                if (oneOfTheRulesForThisTileTrue)
                {
                    show = true;
                    break;
                }
            }

            if (show)
            {
                if (disableMeshRendererIfShowing)
                {
                    disableMeshRendererIfShowing.enabled = false;
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (showIfAnyTrue.Length != 0)
        {
            foreach (var rule in showIfAnyTrue)
            {
                //one of the required filled tiles
                Gizmos.color = Color.green;
                foreach (var pos in rule.requireFilledTiles)
                {
                    Gizmos.DrawWireCube(transform.TransformPoint(pos * LvlBuilderScript.tileSize), Vector2.one * 1.9f);
                }

                Gizmos.color = Color.red;
                foreach (var pos in rule.requireUnfilledTiles)
                {
                    // Red cubes are drawn slightly smaller than green ones, so an offset listed in
                    // both still shows two outlines.
                    Gizmos.DrawWireCube(transform.TransformPoint(pos * LvlBuilderScript.tileSize), Vector2.one * 1.85f);
                }
            }
        }
    }
}
