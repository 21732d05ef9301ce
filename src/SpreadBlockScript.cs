/*
 * Makes blocks that copy refObj into free neighbouring grid tiles over time and vanish when hit.
 * Static fields are shared by every block: a global spawn timer must reach zero before any block's
 * own random timer counts down, and a hit counter makes every block wobble after one is hit. The
 * first block to update in a frame advances these shared values, and LateUpdate clears the flag.
 * Editor-placed blocks only hide when hit and return on entering edit mode, while spawned copies
 * are destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpreadBlockScript : MonoBehaviour
{
    //Statics
    static float globalSpawnTimer = 10f;
    /// <summary>
    /// Set by the first block to update each frame, so the shared timers tick only once per frame.
    /// </summary>
    static bool haveDoneGlobalProcessing;
    static int gotHitGlobalFrameCounter;

    //References
    HitScript hitScript;
    /// <summary>
    /// Only fetched for blocks placed in edit mode, which are the only ones that disable it.
    /// </summary>
    BoxCollider2D theCollider;

    //The object that you spread
    public GameObject refObj;

    //Visualizing spawning and dying
    Transform visuals;

    //Local stuff
    float localSpawnTimer;
    int spawnDir;
    Vector2 wobbleSpeed;

    bool madeInEditMode;
    bool dead;

    //Functions
    void ResetSpawnDetails()
    {
        // Each block waits 10 to 60 ticks of its own after the global timer runs out, and starts
        // trying from a random side.
        localSpawnTimer = Random.Range(10f, 60f);
        spawnDir = Random.Range(0, 4);
    }

    /// <summary>
    /// Walks the four sides clockwise from spawnDir, wrapping from left back to up. It returns the
    /// first neighbour tile whose centre, tested with a box one percent of a tile wide, overlaps no
    /// collider. If all four are blocked it returns (-999, -999), which Update checks by its x.
    /// </summary>
    Vector2 FindSpawnPos()
    {
        //Try 4 different dirs before giving up on spawning this time
        for (int i = 0; i < 4; i++)
        {
            Vector2 dir;

            if (spawnDir == 0) dir = Vector2.up;
            else if (spawnDir == 1) dir = Vector2.right;
            else if (spawnDir == 2) dir = Vector2.down;
            else dir = Vector2.left;

            //Can spawn here:
            if (!Physics2D.OverlapBox((Vector2)transform.position + (dir * LvlBuilderScript.tileSize), LvlBuilderScript.tileSize * Vector2.one * 0.01f, 0f))
            {
                return LvlBuilderScript.GetGridSnappedPosition((Vector2)transform.position + (dir * LvlBuilderScript.tileSize));
            }
            else
            {
                spawnDir++;

                //Out of range, reset spawndir
                if (spawnDir >= 4)
                {
                    spawnDir = 0;
                }
            }
        }

        return Vector2.one * -999f;
    }



    void enterEditMode()
    {
        //Reset static vars
        globalSpawnTimer = 10f;
        haveDoneGlobalProcessing = false;
        gotHitGlobalFrameCounter = 0;

        //Kill self and spawned boxes since they don't work in the editor
        if (!madeInEditMode)
        {
            Destroy(gameObject);
        }
        else
        {
            wobbleSpeed = Vector2.zero;

            if (dead)
            {
                theCollider.enabled = true;
                visuals.gameObject.SetActive(true);
                dead = false;
            }
        }
    }

    void enterPlayMode()
    {
    }


    void Start()
    {
        visuals = transform.Find("Visuals");
        hitScript = GetComponent<HitScript>();
        ResetSpawnDetails();
        madeInEditMode = LvlEditorScript.editMode;

        if (!madeInEditMode)
        {
            // Spawned copies start small, and the wobble spring in Update grows them toward full
            // scale.
            visuals.localScale = new Vector3(Random.Range(0.2f, 0.4f), Random.Range(0.2f, 0.4f), 1f);
        }
        else
        {
            theCollider = GetComponent<BoxCollider2D>();
        }

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
    }

    void Update()
    {
        if (!LvlEditorScript.editMode && !dead)
        {
            //Hit?
            if (hitScript.hit)
            {
                gotHitGlobalFrameCounter = 2;
                // A hit pushes the next spawns back to 30 ticks and sets the shared counter so
                // every block wobbles.
                globalSpawnTimer = 30f;

                if (madeInEditMode)
                {
                    dead = true;
                    theCollider.enabled = false;
                    visuals.gameObject.SetActive(false);
                }
                else
                {
                    Destroy(gameObject);
                }

                hitScript.hit = false;

                return;
            }
            else
            {
                if (!haveDoneGlobalProcessing)
                {
                    globalSpawnTimer -= RootScript.timescale;

                    if (gotHitGlobalFrameCounter > 0) gotHitGlobalFrameCounter--;

                    haveDoneGlobalProcessing = true;
                }

                //Spawn new box
                if (globalSpawnTimer <= 0f && localSpawnTimer > 0f)
                {
                    localSpawnTimer -= RootScript.timescale;

                    //Spawn
                    if (localSpawnTimer <= 0f)
                    {
                        Vector2 spawnPos = FindSpawnPos();

                        if (spawnPos.x != -999f)
                        {
                            wobbleSpeed += new Vector2(Random.Range(-0.4f, 0.4f), Random.Range(-0.4f, 0.4f));

                            Instantiate(refObj, spawnPos, Quaternion.Euler(0f, 0f, 0f), transform.parent);

                            // A successful spawn resets the global timer to 10. After a failure it
                            // stays at or below zero, so the fresh local timer from
                            // ResetSpawnDetails starts counting at once.
                            globalSpawnTimer = 10f;
                        }

                        ResetSpawnDetails();
                    }
                }

                //Rotation wobble when hit
                if (gotHitGlobalFrameCounter > 0)
                {
                    wobbleSpeed = new Vector2(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f));
                }
                // Springs the visual scale back toward 1, with damping of 0.85 per tick of
                // timescale.
                wobbleSpeed += Dampen.DampAdd(Vector2.one, (Vector2)visuals.localScale, 0.25f);
                wobbleSpeed *= Mathf.Pow(0.85f, RootScript.timescale);
                visuals.localScale += (Vector3)wobbleSpeed * RootScript.timescale;
            }
        }
    }

    private void LateUpdate()
    {
        //reset globalstuff since we've broadcasted it now!
        haveDoneGlobalProcessing = false;
    }

    private void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
    }
}
