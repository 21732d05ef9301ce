/*
 * Lets one world object at a time be picked up, carried at the player's carry point, and thrown in
 * a straight line. The throw runs on its FakePhysics component. The static fields are shared by
 * every instance: each free instance's Update competes to become closestPickUpObject, PickUp makes
 * it currentlyPickedUp, and LateUpdate snaps it to the carry transform. Throw saves nothing
 * itself; it overrides FakePhysics settings whose originals Awake cached, and sets throw state.
 * Update then drives the flight until a collision in OnFakeCollision or a distance limit ends it,
 * after which ResetFakePhysics restores the cached settings.
 */
using UnityEngine;

public class PickUpObjectScript : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances. While it is non-null, no instance updates closestPickUpObject.
    /// </summary>
    public static PickUpObjectScript currentlyPickedUp;
    public static PickUpObjectScript closestPickUpObject;

    public LayerMask throwLayerMask;
    private float playerDist;

    private FakePhysics fakePhysics;
    private AimAssistScript aimAssistScript;

    private Vector2 orgFakePhysicsPush;
    private Vector2 orgFakePhysicsRecieve;
    private LayerMask orgFakePhysicsLayerMask;
    /// <summary>
    /// Originals captured in Awake, before any throw has changed FakePhysics, so ResetFakePhysics
    /// can restore them.
    /// </summary>
    private bool orgFakePhysicsDoRaycastTerrainChecks;

    private Vector2 throwPos;
    internal bool isThrowing;
    private bool throwDoOnce;
    private Vector2 throwDir;
    /// <summary>
    /// Counts down by RootScript.timescale per frame. While it is above 0, collisions with objects
    /// that have no HitScript are ignored.
    /// </summary>
    private float throwIgnoreCollisionTimer;

    public bool dealDamageToHitObjectOnHit = true;
    public bool fastAndLongThrow;

    public bool bounceOnImpact = true;
    public bool dealDamageToSelfOnHit;
    public bool doBloodExplosionOnImpact;

    private HitScript hitScript;
    internal HitScript collidedWithHitScript; //is null if not valid
    private Collider2D theCollider;
    public AudioClip[] hitSounds;

    /// <summary>
    /// Starts true, so collisions before the first throw are ignored by OnFakeCollision.
    /// </summary>
    internal bool touchedSinceThrow = true;

    private void OnFakeCollision(RaycastHit2D rHit)
    {
        // Only the first contact after a throw is handled. Later contacts wait for the next Throw.
        if (touchedSinceThrow) return;

        collidedWithHitScript = null;

        if (dealDamageToHitObjectOnHit)
        {
            collidedWithHitScript = rHit.transform.GetComponent<HitScript>();
        }

        // During the ignore window, only hits on a HitScript register. Terrain and other objects
        // are passed through.
        if (throwIgnoreCollisionTimer <= 0 || collidedWithHitScript != null)
        {
            if (collidedWithHitScript)
            {
                collidedWithHitScript.DoHit(false, true, 2, throwDir, rHit.normal, rHit.point, false, false);
            }

            if (doBloodExplosionOnImpact)
            {
                EffectsScript.instance.BloodExplosionSmall(transform.position + Vector3.back * 0.05f, fakePhysics.speed.normalized, true, 5f, false, false, false);
            }

            touchedSinceThrow = true;
            isThrowing = false;

            //bounce
            if (bounceOnImpact)
            {
                // A near-vertical surface (|normal.x| > 0.95) gives a small rebound: 0.2 of the
                // throw's x in the opposite direction, plus 0.25 upward. Any other surface
                // reflects the speed about the normal.
                if (rHit.normal.x > 0.95f || rHit.normal.x < -0.95f)
                {
                    fakePhysics.speed.x = throwDir.x * -0.2f;
                    fakePhysics.speed.y = 0.25f;
                }
                else
                {
                    fakePhysics.speed = Vector2.Reflect(fakePhysics.speed, rHit.normal);
                }
            }

            if (hitSounds != null && hitSounds.Length > 0)
            {
                // Both values scale with speed after the bounce. For example, speed 0.3 gives
                // maxPitch 0.5 and minPitch 0.3, so the ranges passed are 0.45–0.5 and 0.2–0.3.
                float maxPitch = Mathf.Clamp(fakePhysics.speed.magnitude / 0.6f, 0.35f, 1f);
                float minPitch = Mathf.Clamp01(fakePhysics.speed.magnitude);
                SFX.Play(hitSounds, transform.position, maxPitch - 0.05f, maxPitch, minPitch - 0.1f, minPitch, false);
            }

            // Restores the normal collision mask at once, so the object stops using the throw mask
            // after impact.
            fakePhysics.layerMask = orgFakePhysicsLayerMask;

            if (dealDamageToSelfOnHit && hitScript != null)
            {
                hitScript.DoHit(true, true, 3, fakePhysics.speed.normalized, rHit.normal, rHit.point, false, true);
            }
        }
    }

    private void Awake()
    {
        fakePhysics = GetComponent<FakePhysics>();
        orgFakePhysicsPush = fakePhysics.deliverPushMultiplier;
        orgFakePhysicsRecieve = fakePhysics.recievePushMultiplier;
        orgFakePhysicsLayerMask = fakePhysics.layerMask;
        orgFakePhysicsDoRaycastTerrainChecks = fakePhysics.doRaycastTerrainChecks;
        // Listens only if FakePhysics has created its event. Otherwise no impacts reach
        // OnFakeCollision.
        if (fakePhysics.OnFakeCollision != null)
        {
            fakePhysics.OnFakeCollision.AddListener(OnFakeCollision);
        }
        aimAssistScript = GetComponent<AimAssistScript>();
        hitScript = GetComponent<HitScript>();

        theCollider = GetComponent<Collider2D>();

        // Adds itself, and its collider for enable state only, to CheckpointHandlerScript's lists.
        CheckpointHandlerScript.componentsToHandle.Add(this);

        if (theCollider != null)
        {
            CheckpointHandlerScript.componentsEnableStateOnlyToHandle.Add(theCollider);
        }
    }

    public void PickUp()
    {
        currentlyPickedUp = this;
        // Clearing this stops the prompt from pointing at an object that is now carried.
        closestPickUpObject = null;

        if (aimAssistScript != null)
        {
            aimAssistScript.enabled = false;
        }

        // Physics, collider and aim assist stay off while carried. LateUpdate positions the object
        // each frame instead.
        fakePhysics.enabled = false;

        if (theCollider != null)
        {
            theCollider.enabled = false;
        }
    }

    public void Throw(Vector2 dir)
    {
        // Snaps nearly horizontal throws that point level or downward to exact horizontal. For
        // example, (0.98, -0.2) has |x| > 0.97 and y ≤ 0, so it becomes (1, 0).
        if (Mathf.Abs(dir.x) > 0.97f && dir.y <= 0) dir = new Vector2(Mathf.Round(dir.x), 0).normalized;

        currentlyPickedUp = null;

        if (aimAssistScript != null)
        {
            aimAssistScript.enabled = true;
        }

        fakePhysics.enabled = true;

        if (theCollider != null)
        {
            theCollider.enabled = true;
        }

        throwDir = dir;
        fakePhysics.speed = throwDir;
        // Zero push multipliers and no terrain checks for the flight. Update restores them after
        // the throw ends: terrain checks only once the object is on the ground.
        fakePhysics.deliverPushMultiplier = Vector2.zero;
        fakePhysics.recievePushMultiplier = Vector2.zero;
        fakePhysics.layerMask = throwLayerMask;
        fakePhysics.doRaycastTerrainChecks = false;
        fakePhysics.isTouchingAnything = false;

        Vector2 throwPosAdjusted = PlayerScript.instance.primaryFirePos.position;

        transform.position = throwPosAdjusted;

        throwDoOnce = true;
        isThrowing = true;
        throwPos = transform.position;

        touchedSinceThrow = false;

        //ignore collision with things that are behind us
        bool doIgnore = true;

        // Looks 3 units ahead. If nothing but the object itself is hit, there is nothing close in
        // front, and the ignore window is opened.
        RaycastHit2D[] rHits = Physics2D.RaycastAll(throwPosAdjusted, dir, 3f, throwLayerMask);
        foreach (RaycastHit2D rHit in rHits)
        {
            if (rHit.transform != transform)
            {
                doIgnore = false;
            }
        }

        if (doIgnore)
        {
            throwIgnoreCollisionTimer = 10f;
        }
    }

    private void Update()
    {
        if (currentlyPickedUp == null && !isThrowing)
        {
            playerDist = Vector2.Distance(PlayerScript.instance.transform.position, transform.position);

            // Candidate only within 5 units with a clear line of sight. Both ends of the linecast
            // are raised 0.1 so the test does not start at floor level.
            if (playerDist < 5f && !Physics2D.Linecast(transform.position + Vector3.up * 0.1f, PlayerScript.instance.transform.position + Vector3.up * 0.1f, PlayerScript.instance.layerMask))
            {
                //close enough
                if (closestPickUpObject != null && closestPickUpObject.enabled && playerDist >= closestPickUpObject.playerDist)
                {
                    //not the closest one
                }
                else
                {
                    // Takes over if no object is closest, the current one is disabled, or this one
                    // is nearer.
                    closestPickUpObject = this;
                }
            }
            else if (closestPickUpObject == this)
            {
                // Gives up the slot when it moves out of range or out of sight, so a stale object
                // is not left selected.
                closestPickUpObject = null;
            }
        }

        if (!touchedSinceThrow)
        {
            transform.rotation *= Quaternion.Euler(0, 0, 10f * RootScript.timescale);
        }

        if (isThrowing)
        {
            if (throwIgnoreCollisionTimer > 0)
            {
                throwIgnoreCollisionTimer -= RootScript.timescale;
            }

            // Speed is rewritten every frame, so the flight is a straight line at a constant 0.8
            // (or 1.1) per unit of speed. No gravity or drag builds up.
            fakePhysics.speed = throwDir * (fastAndLongThrow ? 1.1f : 0.8f);

            float throwDist = Vector2.Distance(transform.position, throwPos);

            // Beyond 3 units from the release point the ignore window ends, even if timer time is
            // left.
            if (throwDist > 3)
            {
                throwIgnoreCollisionTimer = 0;
            }

            // The flight stops after 6 units, or 24 with fastAndLongThrow, even with no collision.
            // FakePhysics then takes over normally.
            if (throwDist > (fastAndLongThrow ? 24 : 6))
            {
                isThrowing = false;
                throwIgnoreCollisionTimer = 0;
            }
        }
        else
        {
            if (throwDoOnce)
            {
                // Runs once after each throw. It restores the mask and push settings but leaves
                // terrain checks off until the object is on the ground.
                ResetFakePhysics(false);

                throwDoOnce = false;
            }

            if (fakePhysics.onGround)
            {
                fakePhysics.doRaycastTerrainChecks = orgFakePhysicsDoRaycastTerrainChecks;
            }
        }
    }

    public void ResetFakePhysics(bool resetTerrainCheck = true)
    {
        fakePhysics.layerMask = orgFakePhysicsLayerMask;
        if (resetTerrainCheck)
        {
            fakePhysics.doRaycastTerrainChecks = orgFakePhysicsDoRaycastTerrainChecks;
        }
        fakePhysics.deliverPushMultiplier = orgFakePhysicsPush;
        fakePhysics.recievePushMultiplier = orgFakePhysicsRecieve;
    }

    private void LateUpdate()
    {
        if (currentlyPickedUp == this)
        {
            // Set in LateUpdate, after the carry point has moved this frame, so the carried object
            // does not trail a frame behind.
            transform.position = PlayerScript.instance.carryPos.position;
            transform.rotation = PlayerScript.instance.carryPos.rotation;
        }
    }
}
