/*
 * Gives each enemy its sense of the player. An enemy activates once its position has been inside
 * the camera viewport, or at once when that is not required. It then linecasts toward the player
 * from time to time to decide whether it can see them, and stays alert for a while after losing
 * sight. The static fields are shared by all instances: the first instance to update in a frame
 * advances timeSinceAttemptedToHitPlayer and resets the engaged count, and only one instance per
 * frame may run the linecast. LateUpdate clears both per-frame flags so the next frame starts
 * fresh.
 */
using UnityEngine;

public class AiScript : MonoBehaviour
{
    public static bool someAiIsCheckingForPlayer = false;
    static bool globalAiCodeHasRunThisFrame = false;
    public static float timeSinceAttemptedToHitPlayer = 0;
    public static int nrOfAiEngagedWithPlayer = 0;

    /// <summary>
    /// Counted down by RootScript.timescale per Update, so at timescale 1 the alert lasts 180
    /// updates after sight is lost.
    /// </summary>
    const float alertTime = 3f * 60;
    float alertTimer = 0;
    internal bool isAlert = false;
    internal bool isAlertOneFrameTrigger = false;
    internal bool canSeePlayer = false;
    internal bool hasSeenPlayer = false;

    private float playerCheckTimer = 0;
    internal float playerDist = 0;
    internal float prevPlayerDist = 0;
    internal Vector2 attentionPos = Vector2.zero;

    public float playerCheckDist = 25;

    public bool requireOnScreenBeforeActivating = true;
    internal bool hasBeenOnScreen = false;
    internal bool activated = false;
    internal int framesSinceActivated = 0;

    private void Start()
    {
        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void Update()
    {
        if (!globalAiCodeHasRunThisFrame)
        {
            // Time builds at full rate only while the player is on the ground and still. It is 0.1
            // in the air and halved while moving, so an airborne, moving player adds 0.05 per
            // timescale unit.
            float d = 1;
            if (!PlayerScript.instance.onGround) d = .1f;
            if (PlayerScript.instance.fakePhysics.speed.magnitude > 0.05f) d *= 0.5f;
            timeSinceAttemptedToHitPlayer += d * RootScript.timescale;
            nrOfAiEngagedWithPlayer = 0;
            globalAiCodeHasRunThisFrame = true;
        }

        if (!hasBeenOnScreen)
        {
            Vector3 posInCamera = CameraScript.mainCamera.WorldToViewportPoint(transform.position);
            if (posInCamera.x >= 0 && posInCamera.x <= 1 && posInCamera.y <= 1 && posInCamera.y >= 0) hasBeenOnScreen = true;
        }
        if (!requireOnScreenBeforeActivating || hasBeenOnScreen) activated = true;

        if (activated)
        {
            framesSinceActivated++;

            prevPlayerDist = playerDist;
            playerDist = Vector2.Distance(PlayerScript.instance.transform.position, transform.position);
            // The check runs only within playerCheckDist + 15 (40 by default), or at any range
            // while the player is already seen, so a sighting keeps being refreshed.
            if (playerDist < playerCheckDist + 15 || canSeePlayer)
            {
                playerCheckTimer += RootScript.timescale;

                // Runs once the timer passes 30 and no other instance has claimed this frame's
                // check. An instance that loses the race keeps its timer growing and tries again
                // next frame.
                if (!AiScript.someAiIsCheckingForPlayer && playerCheckTimer > 30)
                {
                    playerCheckTimer = 0;
                    AiScript.someAiIsCheckingForPlayer = true;

                    // Both ends are raised half a unit, and any solid collider between them blocks
                    // sight.
                    if (Physics2D.Linecast(transform.position + Vector3.up * .5f, PlayerScript.instance.transform.position + Vector3.up * .5f, (int)LayerMasks.solid))
                    {
                        canSeePlayer = false;
                    }
                    else
                    {
                        canSeePlayer = true;
                    }
                }
            }

            // True only in the frame where a sighting starts the alert, not while the alert
            // continues.
            isAlertOneFrameTrigger = false;
            if (canSeePlayer)
            {
                hasSeenPlayer = true;

                alertTimer = alertTime;
                if (!isAlert)
                {
                    isAlertOneFrameTrigger = true;
                    isAlert = true;
                }
                attentionPos = PlayerScript.instance.transform.position;
                nrOfAiEngagedWithPlayer++;
            }
            else if (alertTimer > 0)
            {
                alertTimer -= RootScript.timescale;
                isAlert = true;
            }
            else isAlert = false;
        }
    }
    /// <summary>
    /// Runs after every Update in the frame, releasing the shared per-frame claims.
    /// </summary>
    private void LateUpdate()
    {
        AiScript.someAiIsCheckingForPlayer = false;
        globalAiCodeHasRunThisFrame = false;
    }
}
