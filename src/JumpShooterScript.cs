/*
 * Controls an enemy that waits on the ground, beeps twice, then leaps and drifts down while firing
 * one bullet to each side. It dies with a tumbling fall when its health runs out. Update runs a
 * state machine in animState: 0 is idle on the ground, 1 is winding up and 2 is airborne after a
 * jump. The state is driven by timer, which only counts down while fakePhysics reports the enemy
 * on the ground. Hits arrive as HitScript flags that are consumed and cleared here. Once dead, the
 * enemy moves itself, because FakePhysics is told to leave its logic to this script. LateUpdate
 * shifts the cannons along x according to fireTimer.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;



public class JumpShooterScript : MonoBehaviour
{
    Transform visuals;
    Animator theAnimator;
    FakePhysics fakePhysics;
    HitScript hitScript;
    CircleCollider2D theCollider;
    AimAssistScript aimAssistScript;

    Transform cannonL;
    Transform cannonR;

    float timer;
    float prevTimer;

    int animState;
    float fireTimer;

    /// <summary>
    /// Each hit subtracts hitStrength. For example, three hits of strength 1 bring 3 down to 0,
    /// which is fatal.
    /// </summary>
    float health = 3;

    public AudioClip beepSound;
    public AudioClip jumpSound;
    public AudioClip[] shootSound;
    public AudioClip bulletHitSound;
    public AudioClip deadSound;

    void Start()
    {
        visuals = transform.Find("Visuals");
        theAnimator = visuals.GetComponent<Animator>();
        fakePhysics = GetComponent<FakePhysics>();
        hitScript = GetComponent<HitScript>();
        theCollider = GetComponent<CircleCollider2D>();
        aimAssistScript = GetComponent<AimAssistScript>();

        cannonL = visuals.Find("Armature/Body/CannonL");
        cannonR = visuals.Find("Armature/Body/CannonR");
        // The first wind-up starts after 60 timescale units on the ground.
        timer = 60;

        CheckpointHandlerScript.componentsToHandle.Add(this);
        // The collider is registered for enable-state restore only, because death disables it and
        // a checkpoint reload has to bring it back.
        CheckpointHandlerScript.componentsEnableStateOnlyToHandle.Add(theCollider);
    }

    bool dead;
    float deadRotSpeed;
    void Update()
    {
        if (!LvlEditorScript.editMode)
        {
            // Dead enemies follow a manual fall: gravity of 0.02 per unit, horizontal damping of
            // 0.95 per timescale unit, z eased toward -1.5 and a constant spin. Pow keeps the
            // damping consistent when timescale is fractional.
            if (dead)
            {
                fakePhysics.speed.y -= 0.02f * RootScript.timescale;
                fakePhysics.speed.x *= Mathf.Pow(0.95f, RootScript.timescale);
                transform.position += fakePhysics.speed * RootScript.timescale;
                transform.position = new Vector3(transform.position.x, transform.position.y, Dampen.Damp(-1.5f, transform.position.z, 0.1f));
                transform.rotation *= Quaternion.Euler(0, 0, deadRotSpeed * RootScript.timescale);
            }
            else
            {
                // Being squished becomes a fatal upward hit. Setting health to -1 ensures that the
                // subtraction below always kills: -1 - 10 = -11.
                if (fakePhysics.isSquished)
                {
                    hitScript.hit = true;
                    hitScript.hitDirection = Vector3.up;
                    hitScript.hitPos = transform.position;
                    hitScript.hitStrength = 10;
                    health = -1;
                }

                if (hitScript.hit)
                {
                    health -= hitScript.hitStrength;

                    if (health <= 0)
                    {
                        RootScript.FreezeFrame(4);
                        CameraScript.instance.Screenshake(0.2f);
                        SFX.Play(deadSound, transform.position, 0.8f, 1.2f, 0.5f, 0.8f);

                        dead = true;
                        fakePhysics.speed.y = Random.Range(0.4f, 0.5f);
                        fakePhysics.speed.x = hitScript.hitDirection.x * 0.25f;
                        // The spin direction is opposite to the sign of the hit's x direction. For
                        // example, a hit with positive x spins at -15 to -20 per timescale unit.
                        deadRotSpeed = (hitScript.hitDirection.x > 0 ? -1 : 1) * Random.Range(15.0f, 20.0f);
                        fakePhysics.handleLogicExternally = true;
                        hitScript.enabled = false;
                        theCollider.enabled = false;
                        aimAssistScript.enabled = false;
                        // Both push multipliers are zeroed, so the corpse neither pushes other
                        // bodies nor gets pushed.
                        fakePhysics.deliverPushMultiplier = fakePhysics.recievePushMultiplier = Vector2.zero;
                    }
                    else
                    {
                        RootScript.FreezeFrame(1);
                        CameraScript.instance.Screenshake(0.075f);
                        SFX.Play(bulletHitSound, transform.position, 0.6f, 1.5f, 0.5f, 1);

                        // A non-fatal hit tilts the body by -30 × hitDirection.x degrees. The damp
                        // on the next step eases it back upright over the following frames.
                        transform.rotation *= Quaternion.Euler(0, 0, hitScript.hitDirection.x * -30);
                    }
                    hitScript.hit = false;

                }

                transform.rotation = Dampen.Damp(Quaternion.Euler(0, 0, 0), transform.rotation, 0.3f);

                // Time spent in the air does not shorten the ground wait. Landing always returns
                // the enemy to idle with normal gravity of 0.02.
                if (fakePhysics.onGround)
                {
                    timer -= RootScript.timescale;
                    if (animState != 0)
                    {
                        theAnimator.CrossFadeInFixedTime("Idle", 0.3f);
                        fakePhysics.gravity = 0.02f;
                        animState = 0;
                    }
                }
                else
                {
                    // After a jump, the fall speed is capped at -0.04 for a slow descent. While
                    // descending, fireTimer accumulates, and every time it passes 45 units a
                    // volley fires with a small 0.05 upward kick.
                    if (animState == 2)
                    {
                        if (fakePhysics.speed.y < -0.04f)
                        {
                            fakePhysics.speed.y = -0.04f;
                        }

                        if (fakePhysics.speed.y <= 0)
                        {
                            fireTimer += RootScript.timescale;
                            if (fireTimer > 45)
                            {
                                fakePhysics.speed.y = 0.05f;
                                Fire();
                                fireTimer = 0;
                            }
                        }
                    }
                }

                // Timer schedule: from 60 down to 0 the enemy idles. From 0 down to -60 it winds
                // up, with beeps as the timer crosses -30 and then -35. Below -60 it jumps and the
                // timer resets to 60. Comparing against prevTimer makes each beep fire on exactly
                // one frame.
                if (timer <= 0)
                {
                    if (timer > -60)
                    {
                        if (animState != 1)
                        {
                            theAnimator.CrossFadeInFixedTime("ReadyJump", 0.3f);
                            animState = 1;
                        }
                        if (timer < -30 && prevTimer >= -30)
                        {
                            if (CameraScript.IsPointOnScreen(transform.position))
                            {
                                SFX.Play(beepSound, transform.position, 0.8f, 1, 0.5f, 0.6f);
                            }
                        }
                        if (timer < -35 && prevTimer >= -35)
                        {
                            if (CameraScript.IsPointOnScreen(transform.position))
                            {
                                SFX.Play(beepSound, transform.position, 0.9f, 1, 0.5f, 0.6f);
                            }
                        }
                    }
                    else
                    {
                        theAnimator.Play("Jump");
                        animState = 2;

                        SFX.Play(jumpSound, transform.position, 0.9f, 1.1f, 0.8f, 1);

                        fireTimer = 0;
                        // The launch volley is fired silently because the jump sound is already
                        // playing.
                        Fire(false);

                        fakePhysics.speed.y = 0.5f;
                        fakePhysics.gravity = 0.01f;
                        timer = 60;
                    }
                }
            }
        }

        // Updated every frame, edit mode included, so the crossing checks always compare
        // consecutive frames.
        prevTimer = timer;
    }

    void Fire(bool playSound = true)
    {
        // Each cannon fires horizontally, spawning 0.4 units ahead of its own position along its
        // firing direction: L fires toward +x and R toward -x.
        BulletScript.FireBullet(cannonL.position + Vector3.right * 0.4f, Vector3.right, 0.2f, 1, 1, 25, 0, true, false, true);
        BulletScript.FireBullet(cannonR.position - Vector3.right * 0.4f, -Vector3.right, 0.2f, 1, 1, 25, 0, true, false, true);
        if (playSound)
        {
            SFX.Play(shootSound, transform.position, 0.8f, 1.1f, 0.5f, 0.6f);
        }
    }

    void LateUpdate()
    {
        if (!LvlEditorScript.editMode)
        {
            // cannonR is moved toward -x by up to 0.5, scaled by fireTimer over its first 15
            // units. For example, fireTimer 7.5 gives 0.25. cannonL copies R's position with the x
            // mirrored.
            cannonR.localPosition -= Vector3.right * Mathf.Clamp01(fireTimer / 15) * 0.5f;
            cannonL.localPosition = new Vector3(-cannonR.localPosition.x, cannonR.localPosition.y, cannonR.localPosition.z);
        }
    }
}
