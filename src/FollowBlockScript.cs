/*
 * Makes a block chase a target point along one axis at a time and hit the player on contact.
 * Update first picks the axis with the larger gap to ai.attentionPos. It then extends the spikes
 * over engageTransition and pauses for dontMoveTimer before sliding. On an overshoot or a
 * fake-physics collision it stops, then turns to the perpendicular axis, or disengages if the
 * target is no longer seen. Start must run before Update because it caches the components and
 * spike children that Update uses every frame, and OnFakeCollision shares dontMoveTimer with
 * Update.
 */
using UnityEngine;

public class FollowBlockScript : MonoBehaviour
{
    AiScript ai;
    FakePhysics fakePhysics;

    Vector3 moveDir;
    bool doMove;
    Vector3 moveSpeed;

    /// <summary>
    /// Pause length in RootScript.timescale units; while positive the block brakes, and when it
    /// runs out the block either changes axis or disengages.
    /// </summary>
    float dontMoveTimer;

    Transform spikesU, spikesR, spikesD, spikesL;
    /// <summary>
    /// Runs from 0 (spikes retracted) to 1 (fully engaged); it drives the spike offsets and the
    /// random shake.
    /// </summary>
    float engageTransition;

    float ranOffset;

    HitScript hitScript;

    public AudioClip engageAudio, disengageAudio, ricochetAudio;
    AudioSource followAudio;

    void OnFakeCollision(RaycastHit2D rHit)
    {
        // Any fake-physics collision forces a 10–20 unit pause, after which Update turns the block
        // onto the other axis.
        dontMoveTimer = Random.Range(10, 20f);
    }
    void Start()
    {
        ai = GetComponent<AiScript>();
        fakePhysics = GetComponent<FakePhysics>();
        hitScript = GetComponent<HitScript>();
        followAudio = GetComponent<AudioSource>();
        fakePhysics.OnFakeCollision.AddListener(OnFakeCollision);
        spikesU = transform.Find("SpikesU");
        spikesR = transform.Find("SpikesR");
        spikesD = transform.Find("SpikesD");
        spikesL = transform.Find("SpikesL");
        ranOffset = Mathf.Round(Random.value * 100f);
        // Registers with the checkpoint handler, which receives this component instance.
        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    // Update is called once per frame
    void Update()
    {
        if (ai.canSeePlayer && !LvlEditorScript.editMode)
        {
            if (!doMove)
            {
                // The axis with the larger gap wins. For example, if the target is 3 right and 5
                // below, |3| < |5|, so the block moves down.
                if (Mathf.Abs(ai.attentionPos.x - transform.position.x) > Mathf.Abs(ai.attentionPos.y - transform.position.y))
                {
                    if (ai.attentionPos.x > transform.position.x)
                    {
                        moveDir = Vector2.right;
                    }
                    else
                    {
                        moveDir = Vector2.left;
                    }
                }
                else
                {
                    if (ai.attentionPos.y > transform.position.y)
                    {
                        moveDir = Vector2.up;
                    }
                    else
                    {
                        moveDir = Vector2.down;
                    }
                }
                SFX.Play(engageAudio, transform.position, 0.8f, 1.2f, 0.6f, 0.8f, false, 128);
                // This initial pause only starts counting down once engageTransition reaches 1,
                // because the countdown sits in the else branch below.
                dontMoveTimer = Random.Range(25f, 40f);
                followAudio.volume = 0;
                followAudio.Play();
                followAudio.time = followAudio.clip.length * Random.value;
                doMove = true;
            }
            // Within 2 units the player is hit, pushed in the direction from the block to the
            // player.
            if (Vector2.Distance(PlayerScript.instance.transform.position, transform.position) < 2)
            {
                PlayerScript.instance.hitScript.DoHit(true, true, 1f, (PlayerScript.instance.transform.position - transform.position).normalized, Vector3.up, transform.position);
            }
        }


        if (doMove)
        {
            if (engageTransition < 1)
            {
                // At timescale 1 this takes 20 frames to go from 0 to 1. The rotation is reset at
                // 1 because the shake below only applies strictly between 0 and 1.
                engageTransition = Mathf.Clamp01(engageTransition + 0.05f * RootScript.timescale);
                if (engageTransition >= 1)
                {
                    transform.rotation = Quaternion.Euler(0, 0, 0);
                }
            }
            else
            {
                if (dontMoveTimer <= 0)
                {
                    // Overshoot check on the current axis: moving right, the block stops once its
                    // x is within 1 unit of the target x or past it, then waits 30 units.
                    if ((moveDir.x > 0 && transform.position.x > ai.attentionPos.x - 1) || (moveDir.x < 0 && transform.position.x < ai.attentionPos.x + 1)
                        || (moveDir.y > 0 && transform.position.y > ai.attentionPos.y - 1) || (moveDir.y < 0 && transform.position.y < ai.attentionPos.y + 1))
                    {
                        dontMoveTimer = 30;
                    }
                }
                if (dontMoveTimer > 0)
                {
                    moveSpeed = Dampen.Damp(Vector3.zero, moveSpeed, 0.4f);
                    dontMoveTimer -= RootScript.timescale;
                    // When a pause ends, the block turns to the perpendicular axis toward the
                    // target if it is still seen, so it closes in with alternating horizontal and
                    // vertical slides.
                    if (dontMoveTimer <= 0)
                    {
                        if (ai.canSeePlayer)
                        {
                            if (moveDir.x != 0)
                            {
                                if (ai.attentionPos.y > transform.position.y)
                                {
                                    moveDir = Vector3.up;
                                }
                                else
                                {
                                    moveDir = Vector3.down;
                                }
                            }
                            else
                            {
                                if (ai.attentionPos.x > transform.position.x)
                                {
                                    moveDir = Vector3.right;
                                }
                                else
                                {
                                    moveDir = Vector3.left;
                                }
                            }
                        }
                        else
                        {
                            SFX.Play(disengageAudio, transform.position, 0.8f, 1.2f, 0.6f, 0.8f, false, 128);
                            followAudio.Stop();
                            doMove = false;
                        }
                    }
                }
                else
                {
                    // Eases the velocity toward 0.4 units per timescale step along moveDir.
                    moveSpeed = Dampen.Damp(moveDir * 0.4f, moveSpeed, 0.2f);
                }
                // Normalises the speed against the 0.4 maximum. At rest v is 0, giving volume 0
                // and pitch 0.5; at 0.4, v is 1, giving volume 1 and pitch 1.
                float v = moveSpeed.magnitude / 0.4f;
                followAudio.volume = v;
                followAudio.pitch = 0.5f + 0.5f * v;

            }

        }
        else
        {
            if (engageTransition > 0)
            {
                // Retracts twice as fast as it engages, in 10 frames at timescale 1.
                engageTransition = Mathf.Clamp01(engageTransition - 0.1f * RootScript.timescale);
                if (engageTransition <= 0)
                {
                    transform.rotation = Quaternion.Euler(0, 0, 0);
                }
            }
            moveSpeed = Dampen.Damp(Vector3.zero, moveSpeed, 0.4f);
        }

        float standardOffset = 0.6f;
        // Each spike sits 0.6 units out when retracted and 1.0 when engaged. For example,
        // engageTransition 0.5 gives 0.6 + 0.5 × 0.4 = 0.8.
        spikesU.localPosition = Vector3.up * (standardOffset + engageTransition * (1f - standardOffset));
        spikesR.localPosition = Vector3.right * (standardOffset + engageTransition * (1f - standardOffset));
        spikesD.localPosition = Vector3.down * (standardOffset + engageTransition * (1f - standardOffset));
        spikesL.localPosition = Vector3.left * (standardOffset + engageTransition * (1f - standardOffset));

        if (engageTransition > 0 && engageTransition < 1)
        {
            // Random shake of up to ±20° near 0, fading to ±10° at 0.5 and to none at 1.
            transform.rotation = Quaternion.Euler(0, 0, Random.Range(-20f, 20f) * Mathf.Clamp01(1 - engageTransition));
        }
        if (hitScript.hit)
        {
            if (hitScript.hitBullet != null)
            {
                // Refires the bullet from 1.5 units back along its incoming path, mirrored about
                // the hit normal, so it bounces off the block.
                hitScript.hitBullet.FireNewBulletWithPreviousProperties(hitScript.hitPos - (Vector2)hitScript.hitDirection.normalized * 1.5f, Vector2.Reflect(hitScript.hitDirection, hitScript.hitNormal));
                SFX.Play(ricochetAudio, hitScript.hitPos, 0.9f, 1.8f, 0.4f, 1f, false, 128);
            }
            // The flag is cleared every frame, so each hit is handled once.
            hitScript.hit = false;
        }

        // Position is integrated even when disengaged, so the damped speed coasts to a stop rather
        // than halting at once.
        transform.position += moveSpeed * RootScript.timescale;
    }
}
