/*
 * Runs a thrown boomerang that enters attack mode when thrown and then, with gravity off, flies
 * toward the nearest visible enemy within 20 units, else the nearest visible locked keyhole, else
 * the player or the last spot the player was seen from. The pull toward the target builds through
 * returnStrength, and enemies within 2 units are hit as it passes. Coming within 2 units of a
 * keyhole latches it to that lock, where it hovers and sets unlocked each frame until the player
 * picks it up. Attack mode ends when a collision hides the target, when it is picked up, or when
 * it gets near a player target, and ordinary gravity then returns. IsLineOfSightClear decides
 * every visibility test.
 */
using UnityEngine;
using UnityEngine.Events;

public class BoomerangScript : MonoBehaviour
{
    private FakePhysics fakePhysics;
    private PickUpObjectScript pickupScript;
    private float returnStrength;

    private bool attackMode;

    /// <summary>
    /// Lets the boomerang head back around corners toward where the player was last visible.
    /// </summary>
    private Vector3 lastPlaceWherePlayerCanBeSeenFrom;
    private Vector3 targetPos;

    public LayerMask layerMask;

    private BoomerangKeyHoleScript attachToLock;
    private AudioSource throwingAudio;

    public AudioClip lockUnlockSound;

    /// <summary>
    /// FakePhysics collision callback: after a bounce, attack mode ends if the current target can
    /// no longer be seen.
    /// </summary>
    private void OnFakeCollision(RaycastHit2D rHit)
    {
        if(attackMode)
        {
            if (!IsLineOfSightClear(transform.position, targetPos))
            {
                attackMode = false;
            }
        }
    }

    private void Start()
    {
        fakePhysics = GetComponent<FakePhysics>();
        pickupScript = GetComponent<PickUpObjectScript>();
        throwingAudio = GetComponent<AudioSource>();

        fakePhysics.OnFakeCollision.AddListener(OnFakeCollision);

        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    private void Update()
    {
        if(pickupScript.isThrowing)
        {
            if(!throwingAudio.isPlaying)
            {
                // Starts muted; the volume is set by the steering code once the throw phase ends.
                throwingAudio.volume = 0f;
                throwingAudio.Play();
            }
            attackMode = true;
        }

        if (attachToLock != null)
        {
            // While latched to a lock, the lock branch overrides every other behaviour and returns
            // early.
            if (throwingAudio.isPlaying)
            {
                throwingAudio.Stop();
            }

            pickupScript.touchedSinceThrow = true;
            pickupScript.isThrowing = false;
            fakePhysics.movementSpeedInfluencesRotation = Vector2.zero;
            fakePhysics.speed = Vector3.zero;
            fakePhysics.rotationSpeed = 0f;

            // Hovers at (1, -1) from the lock with Perlin jitter of plus or minus 0.2 per axis,
            // matching the target offset used when choosing a keyhole.
            transform.position = Dampen.Damp(attachToLock.transform.position + new Vector3
            (
                1f + (-(0.2f) + Mathf.PerlinNoise(Time.time * 10f, 0f) * (0.4f)),
                -1f + (-(0.2f) + Mathf.PerlinNoise(Time.time * 10f, 1f) * (0.4f)),
                0
            ), transform.position, 0.3f);

            transform.rotation = Dampen.Damp(Quaternion.Euler(0f, 0f, -3 + Mathf.PerlinNoise(Time.time * 10f, 2f) * 6f), transform.rotation, 0.3f);

            transform.localScale = Dampen.Damp(Vector3.one * (1f + Mathf.PerlinNoise(Time.time * 10f, 3f) * 0.25f), transform.localScale, 0.3f);

            // Set every frame because the keyhole clears the flag in its LateUpdate.
            attachToLock.unlocked = true;

            // Picking the boomerang up releases the lock and undoes the jitter scaling.
            if (PickUpObjectScript.currentlyPickedUp == pickupScript)
            {
                transform.localScale = Vector3.one;
                attachToLock = null;
            }

            return;
        }

        if (attackMode)
        {
            // Being picked up ends attack mode, though the rest of this frame's attack code still
            // runs.
            if (PickUpObjectScript.currentlyPickedUp == pickupScript)
            {
                attackMode = false;
            }

            bool canSeePlayer = false;

            if (IsLineOfSightClear(transform.position, PlayerScript.instance.transform.position))
            {
                lastPlaceWherePlayerCanBeSeenFrom = transform.position;
                canSeePlayer = true;
            }

            pickupScript.touchedSinceThrow = false;

            if (!pickupScript.isThrowing)
            {
                // Grows by 0.015 per timescale unit, reaching full pull after about 67 units, and
                // is reset to 0 outside attack mode.
                returnStrength = Mathf.Clamp01(returnStrength + (0.12f / 8f) * RootScript.timescale);

                targetPos = lastPlaceWherePlayerCanBeSeenFrom;

                if (canSeePlayer)
                {
                    targetPos = PlayerScript.instance.transform.position;
                }

                bool targetIsEnemy = false;
                // Search radius of 20; each closer visible enemy replaces the last, so the nearest
                // visible one wins.
                float targetDistance = 2.5f * 8f;

                foreach (EnemyScript enemyScript in EnemyScript.allEnemyScripts)
                {
                    if (enemyScript != null && !enemyScript.dead && enemyScript.ai != null && enemyScript.ai.hasBeenOnScreen)
                    {
                        // Druids only count as targets once triggered.
                        if (enemyScript.enemyType != EnemyScript.EnemyType.Druid ||
                           (enemyScript.enemyType == EnemyScript.EnemyType.Druid && enemyScript.druidTriggered))
                        {
                            float distance = Vector2.Distance(enemyScript.transform.position, transform.position);

                            // The contact hit of strength 3 repeats every frame an enemy stays
                            // within 2 units.
                            if (distance < (0.25f * 8f))
                            {
                                enemyScript.hitScript.DoHit(true, true, 3, fakePhysics.speed, fakePhysics.speed, transform.position, false, true);

                                SFX.Play(fakePhysics.impactSound, transform.position, 1.4f, 1.8f, 0.4f, 6f);
                            }

                            if (distance <= targetDistance && IsLineOfSightClear(transform.position, enemyScript.transform.position))
                            {
                                targetIsEnemy = true;
                                targetPos = enemyScript.transform.position;
                                targetDistance = distance;
                            }
                        }
                    }
                }

                if (!targetIsEnemy)
                {
                    BoomerangKeyHoleScript closestKeyHole = null;
                    float closestDistance = 2.5f * 8;

                    foreach (BoomerangKeyHoleScript keyHoleScript in BoomerangKeyHoleScript.allBoomerangKeyHoleScripts)
                    {
                        if (keyHoleScript != null && !keyHoleScript.unlocked)
                        {
                            float distance = Vector2.Distance(keyHoleScript.transform.position, transform.position);

                            if (distance < closestDistance && IsLineOfSightClear(transform.position, keyHoleScript.transform.position))
                            {
                                closestKeyHole = keyHoleScript;

                                targetPos = keyHoleScript.transform.position + new Vector3(1f, -1f);

                                closestDistance = distance;
                            }
                        }
                    }

                    if (closestKeyHole != null)
                    {
                        // Within 4 units of the chosen keyhole, speed decays by a factor of 0.9
                        // per timescale unit; within 2 units the boomerang latches on.
                        if (closestDistance < (0.5f * 8))
                        {
                            fakePhysics.speed *= Mathf.Pow(0.9f, RootScript.timescale);

                            if (closestDistance < (0.25f * 8))
                            {
                                attachToLock = closestKeyHole;

                                SFX.Play(lockUnlockSound, transform.position);
                            }
                        }
                    }
                    else
                    {
                        // With no enemy or keyhole, the target is the player or their last seen
                        // spot, and arriving within 3 units ends the attack.
                        if(Vector2.Distance(targetPos, transform.position) < 3)
                        {
                            attackMode = false;
                        }
                    }
                }

                
                fakePhysics.movementSpeedInfluencesRotation = Vector2.zero;
                // Acceleration is 0.09 times returnStrength toward the target, with speed capped
                // at 0.6.
                fakePhysics.speed += (targetPos - transform.position).normalized * (0.09f * returnStrength) * RootScript.timescale;
                fakePhysics.speed = Vector3.ClampMagnitude(fakePhysics.speed, 0.6f);
                fakePhysics.gravity = 0f;
                // Spin rises from 5 to 17 degrees per unit as returnStrength goes from 0 to 1.
                transform.rotation = transform.rotation * Quaternion.Euler(0f, 0f, (5f + 12f * returnStrength) * RootScript.timescale);

                // Pitch rises from 1.6 to 2.9 and volume falls from 0.5 to 0.2 as the pull builds.
                throwingAudio.pitch = 1.6f + returnStrength * 1.3f;
                throwingAudio.volume = 0.5f - returnStrength * 0.3f;
            }

            
        }
        else
        {
            if (throwingAudio.isPlaying)
            {
                throwingAudio.Stop();
            }

            returnStrength = 0f;

            // Outside attack mode, normal gravity and rolling rotation are restored.
            fakePhysics.gravity = 0.02f;
            fakePhysics.movementSpeedInfluencesRotation = new Vector2(-5f, 0f);
        }
    }

    /// <summary>
    /// A linecast hit blocks sight unless it is on layer 10 and has a HitScript that refuses hits
    /// from this direction; with no hits the line is clear.
    /// </summary>
    private bool IsLineOfSightClear(Vector2 fromPos, Vector2 toPos)
    {
        RaycastHit2D[] rHits = Physics2D.LinecastAll(fromPos, toPos, layerMask);

        foreach (RaycastHit2D hit in rHits)
        {
            if (hit.collider.gameObject.layer == 10)
            {
                HitScript hitScript = hit.collider.GetComponent<HitScript>();

                if (hitScript)
                {
                    if (hitScript.IsHitAllowedFromDirection((toPos - fromPos).normalized))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // Only clear lines are drawn in the editor view.
        Debug.DrawLine(fromPos, toPos, Color.yellow);
        return true;
    }
}
