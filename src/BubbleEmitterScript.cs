/*
 * Spawns one bubble object on a repeating cycle while the level is not in edit mode. A countdown,
 * reduced by RootScript.timescale each frame, reinitializes and activates the bubble when it
 * expires. The emitter then waits until the bubble is inactive again before restarting the
 * countdown. Entering edit mode also restarts the countdown, and the emitter registers itself with
 * the checkpoint handler.
 */
using UnityEngine;

public class BubbleEmitterScript : MonoBehaviour
{
    public BubbleScript bubble;
    private float spawnTimer;
    private void ResetEmitter()
    {
        // With a timescale of 1, the bubble appears after 60 updates.
        spawnTimer = 60f;
    }
    private void enterEditMode()
    {
        ResetEmitter();
    }
    private void Start()
    {
        ResetEmitter();
        //listeners
        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        //checkpoint loading
        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    private void OnDestroy()
    {
        // The static event would otherwise still call this destroyed emitter.
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
    }

    // Update is called once per frame
    private void Update()
    {
        if (!LvlEditorScript.editMode)
        {
            if (spawnTimer > 0f)
            {
                spawnTimer -= RootScript.timescale;
                if (spawnTimer <= 0f)
                { //spawn bubble
                    bubble.isSpawning = true;
                    bubble.spawnDir = transform.up;
                    bubble.spawnTimer = 0f;
                    bubble.scale = Vector2.zero;
                    bubble.scaleSpeed = Vector2.zero;

                    if (bubble.fakePhysics != null)
                    {
                        bubble.fakePhysics.speed = Vector2.zero;
                    }

                    // Places the bubble one unit along the emitter's up direction.
                    bubble.transform.position = transform.position + transform.up;
                    bubble.UpdateBubbleGraphics();
                    bubble.gameObject.SetActive(true);
                    return;
                }
            }
            else if (bubble != null && !bubble.gameObject.activeSelf)
            {
                // With the timer at or below zero, this branch keeps the cycle paused until the
                // bubble deactivates, so only one bubble is out at a time.
                ResetEmitter();
            }
        }
    }
}
