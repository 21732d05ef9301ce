/*
 * Thorn block that switches between harmless and dangerous when hit, and damages FakePhysics
 * bodies that collide with it while dangerous. The dangerous flag and switch cooldown are static,
 * so a hit on any block toggles every block at once and all blocks share one cooldown. Update
 * handles the toggle, a scale pop after a toggle, collision damage and a rotate-and-grow animation
 * driven by lerpAmount. LateUpdate re-arms the once-per-frame cooldown step. Each instance stores
 * the shared flag on checkpoint save and writes it back on load.
 */
using UnityEngine;

public class ToggleDangerScript : MonoBehaviour
{
    /// <summary>
    /// Each instance's Start sets this to false, so it resets whenever any block starts.
    /// </summary>
    static bool dangerous;
    static float switchCoolDown;
    /// <summary>
    /// Makes the shared cooldown tick once per frame: the first instance to run Update decrements
    /// it, and LateUpdate clears this flag for the next frame.
    /// </summary>
    static bool doneGlobalStuff;

    public Transform[] allThorns;
    Quaternion[] startRot;
    float lerpAmount;

    /// <summary>
    /// Per-thorn spin direction, +1 or -1, chosen at random in Start.
    /// </summary>
    float[] ranNr;

    HitScript hitScript;
    FakePhysicsCollisionDetectionScript colDetector;

    /// <summary>
    /// Lets the scale pop run on only one frame per cooldown period; cleared again once the
    /// cooldown has run out.
    /// </summary>
    bool hitDoOnce;

    bool dangerousSaveState;

    public AudioClip toggleOnSound;
    public AudioClip toggleOffSound;
    public AudioClip damageSound;

    void CheckpointSaved()
    {
        dangerousSaveState = dangerous;
    }

    void CheckpointLoaded()
    {
        dangerous = dangerousSaveState;
    }

    void Start()
    {
        hitScript = GetComponent<HitScript>();
        colDetector = GetComponent<FakePhysicsCollisionDetectionScript>();
        // Each thorn gets a random nudge of up to 0.1 in x and y and a random spin direction. Its
        // rotation is recorded as the rest pose for the animation.
        startRot = new Quaternion[allThorns.Length];
        ranNr = new float[allThorns.Length];
        for (int i = 0; i < allThorns.Length; i++)
        {
            allThorns[i].localPosition += new Vector3(
                Random.Range(-0.1f, 0.1f),
                Random.Range(-0.1f, 0.1f)
                );
            startRot[i] = allThorns[i].localRotation;
            ranNr[i] = Random.value > 0.5f ? 1 : -1;

        }
        dangerous = false;

        CheckpointHandlerScript.CheckpointSaved.AddListener(CheckpointSaved);
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
    }

    void OnDestroy()
    {
        CheckpointHandlerScript.CheckpointSaved.RemoveListener(CheckpointSaved);
        CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
    }

    void Update()
    {
        if (!doneGlobalStuff)
        {
            if (switchCoolDown > 0)
            {
                switchCoolDown -= RootScript.timescale;
            }

            doneGlobalStuff = true;
        }

        if (hitScript.hit)
        {

            // A hit toggles only once the shared cooldown has run out, then sets it to 10
            // timescale units. Hits during the cooldown are dropped, because the flag is cleared
            // either way.
            if (switchCoolDown <= 0)
            {
                switchCoolDown = 10;

                dangerous = !dangerous;

                if (dangerous)
                {
                    SFX.Play(toggleOnSound, hitScript.hitPos, 0.8f, 1.3f, 0.7f, 1f, false, 128);
                }
                else
                {
                    SFX.Play(toggleOffSound, hitScript.hitPos, 0.8f, 1.3f, 0.7f, 1f, false, 128);
                }
            }
            hitScript.hit = false;
        }

        // The cooldown is shared, so every block pops its thorns to a random scale on the first
        // frame after any toggle. Turning dangerous also jumps lerpAmount to 0.75, so the spin
        // starts mostly complete.
        if (switchCoolDown > 0)
        {
            if (!hitDoOnce)
            {
                for (int i = 0; i < allThorns.Length; i++)
                {
                    if (dangerous)
                    {
                        allThorns[i].localScale = Vector3.one * Random.Range(1.25f, 2f);


                        lerpAmount = 0.75f;
                    }
                    else
                    {
                        allThorns[i].localScale = Vector3.one * Random.Range(1.1f, 1.3f);
                    }
                }
                hitDoOnce = true;
            }
        }
        else
        {
            hitDoOnce = false;
        }

        if (colDetector.collided)
        {
            if (dangerous)
            {
                HitScript collidedHitScript = colDetector.collidedFakePhysics.GetComponent<HitScript>();
                if (collidedHitScript)
                {
                    SFX.Play(damageSound, colDetector.collidedFakePhysics.transform.position, 0.95f, 1.4f, 0.3f, 0.5f, false, 128);

                    collidedHitScript.DoHit(true, true, 1, colDetector.collidedFakePhysics.speed.normalized, Vector3.up, colDetector.collidedFakePhysics.transform.position);
                    // The body's speed plus 0.5 into the surface is reflected about the hit
                    // normal, so it bounces outward. The bounce is capped at 0.3 plus up to 0.15
                    // more the more the normal faces up, and then lifted by 0.1.
                    colDetector.collidedFakePhysics.speed = Vector2.ClampMagnitude(Vector2.Reflect(colDetector.collidedFakePhysics.speed + -(Vector3)colDetector.collidedRayHit.normal * 0.5f, -colDetector.collidedRayHit.normal), 0.3f + Mathf.Clamp01(Vector2.Dot(colDetector.collidedRayHit.normal, Vector2.up)) * 0.15f);
                    colDetector.collidedFakePhysics.speed.y += 0.1f;
                }
            }
            colDetector.collided = false;
        }


        // lerpAmount maps to a target scale from 0.4 at 0 to 1.25 at 1. needsUpdate reads only the
        // first thorn, so allThorns must not be empty.
        float toScale = 0.4f + lerpAmount * 0.85f;
        bool needsUpdate = Mathf.Abs(allThorns[0].localScale.x - toScale) > 0.05f;
        // Each frame, lerpAmount is damped toward 1 or 0 and also stepped by 0.005 per timescale
        // unit, so it reaches the end exactly instead of only approaching it.
        if (dangerous)
        {
            if (lerpAmount < 1)
            {
                lerpAmount = Dampen.Damp(1, lerpAmount, 0.15f);
                lerpAmount = Mathf.Clamp01(lerpAmount + 0.005f * RootScript.timescale);
                needsUpdate = true;
            }
        }
        else
        {
            if (lerpAmount > 0)
            {
                lerpAmount = Dampen.Damp(0, lerpAmount, 0.1f);
                lerpAmount = Mathf.Clamp01(lerpAmount - 0.005f * RootScript.timescale);
                needsUpdate = true;
            }
        }
        if (needsUpdate)
        {
            for (int i = 0; i < allThorns.Length; i++)
            {
                // At lerpAmount 1, each thorn is turned 179 degrees from its rest pose in its own
                // spin direction.
                allThorns[i].localRotation = Quaternion.Slerp(startRot[i], startRot[i] * Quaternion.Euler(0, 0, 179 * ranNr[i]), lerpAmount);
                allThorns[i].localScale = Dampen.Damp(Vector3.one * toScale, allThorns[i].localScale, 0.1f);
            }
        }
    }

    void LateUpdate()
    {
        doneGlobalStuff = false;
    }
}
