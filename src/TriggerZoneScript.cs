/*
 * Level object that fires its output when the player is inside a rectangle around it; an enemy
 * zone fires instead on whether enemies are inside. Settings define the rectangle in tiles and are
 * applied to the editor-only Zone sprite whenever options change. Outside edit mode the test runs
 * only while the input is active. The exception is a stay-on zone that has fired, which keeps its
 * output on every frame. beenTriggered is saved and restored with checkpoints.
 */
using UnityEngine;

public class TriggerZoneScript : MonoBehaviour
{
    IOScript ioScript;
    ObjSettingsScript objSettings;
    SpriteRenderer zone;
    GameObject icon;

    Rect triggerRect;

    /// <summary>
    /// Set when option 1 is above 50. Once the zone has fired, the output then stays on even
    /// without an active input.
    /// </summary>
    bool stayOn;
    bool beenTriggered;

    float width;
    float height;
    float xOffset;
    float yOffset;

    public bool isEnemyTriggerZone;

    bool triggerWhenEmpty;

    bool beenTriggeredSavedState;

    void CheckpointSaved()
    {
        beenTriggeredSavedState = beenTriggered;
    }

    void CheckpointLoaded()
    {
        beenTriggered = beenTriggeredSavedState;
    }

    void enterEditMode()
    {
        icon.SetActive(true);
        zone.gameObject.SetActive(true);
    }

    void enterPlayMode()
    {
        icon.SetActive(false);
        zone.gameObject.SetActive(false);
    }

    void Start()
    {
        ioScript = GetComponent<IOScript>();
        objSettings = GetComponent<ObjSettingsScript>();
        zone = transform.Find("Zone").GetComponent<SpriteRenderer>();
        icon = transform.Find("Icon").gameObject;
        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
        CheckpointHandlerScript.CheckpointSaved.AddListener(CheckpointSaved);
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.RemoveListener(enterPlayMode);
        CheckpointHandlerScript.CheckpointSaved.RemoveListener(CheckpointSaved);
        CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
    }


    void Update()
    {
        if (objSettings.optionsHaveBeenUpdated)
        {
            // Width and height in tiles are 1 + option value, and offsets are value - 50. Options
            // 4 and 5 at 0 with both offsets at 50 give a one-tile rectangle from -0.5 to 0.5 tile
            // on each axis, centred on the object.
            stayOn = objSettings.GetOptionValue(1) > 50;

            width = 1 + objSettings.GetOptionValue(4);
            height = 1 + objSettings.GetOptionValue(5);
            xOffset = -50 + objSettings.GetOptionValue(6);
            yOffset = -50 + objSettings.GetOptionValue(7);

            if (isEnemyTriggerZone)
            {
                triggerWhenEmpty = objSettings.GetOptionValue(8) > 50;
            }

            // The rectangle lives in this object's local space, in world units. The Zone sprite is
            // sized and centred to match, slightly in front at z -0.1.
            triggerRect.min = new Vector2(xOffset - 0.5f, yOffset - 0.5f) * LvlBuilderScript.tileSize;
            triggerRect.max = triggerRect.min + new Vector2(width, height) * LvlBuilderScript.tileSize;
            zone.size = triggerRect.size;
            zone.transform.localPosition = new Vector3(triggerRect.center.x, triggerRect.center.y, -0.1f);
        }

        if (!LvlEditorScript.editMode)
        {

            if (stayOn && beenTriggered)
            {
                ioScript.ActivateOutput();
            }
            if (ioScript.IsInputActive())
            {
                if (!isEnemyTriggerZone)
                {

                    // The player position is brought into the same local space, so the object's
                    // rotation and scale also apply to the test.
                    Vector2 playerPosInGrid = transform.InverseTransformPoint(PlayerScript.instance.transform.position);
            
                    if (triggerRect.Contains(playerPosInGrid))
                    {
                        ioScript.ActivateOutput();
                        beenTriggered = true;
                    }
                }
                else
                {
                    // shouldTrigger stays true only if no enemy that is not considered dead stands
                    // inside the rectangle.
                    bool shouldTrigger = true;

                    foreach (var item in EnemyScript.allEnemyScripts)
                    {
                        if (!item.considerDead)
                        {
                            Vector2 enemyPosInGrid = transform.InverseTransformPoint(item.transform.position);

                            if (triggerRect.Contains(enemyPosInGrid))
                            {
                                shouldTrigger = false;
                                break;
                            }
                        }
                    }


                    // Fires when the zone state matches the setting. With triggerWhenEmpty on, it
                    // fires while no live enemy is inside; with it off, it fires while at least
                    // one is.
                    if ((triggerWhenEmpty && shouldTrigger) || (!triggerWhenEmpty && !shouldTrigger))
                    {
                        ioScript.ActivateOutput();
                        beenTriggered = true;
                    }
                }
            }
        }
    }
}
