/*
 * Runs a boss that hangs between two wheels riding the walls of its arena. Each wheel's position
 * is an angle in degrees around the arena centre. The current move sets target angles, a body
 * slider target and per-frame attack flags. The shared tail of Update then eases the angles,
 * places the wheels by raycast, sets the body on the line between them, and handles gunfire,
 * recoil and the laser. The fight waits for IO input, plays a warning move, then cycles through
 * three attacks with a calm move after each. LateUpdate applies hits, drops weapons as health
 * falls and starts a shaking death that ends in an explosion and an output signal.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class WallClimbBossScript : MonoBehaviour
{
    private Transform body;
    private Transform connectorR;
    private Transform connectorL;

    private Transform wheelR;
    private Transform wheelL;

    private Transform gunR;
    private Transform gunTipR;

    private Transform gunL;
    private Transform gunTipL;

    private Transform laserBallR;
    private Transform beamR;

    private Transform laserBallL;
    private Transform beamL;

    /// <summary>
    /// These are the current wheel angles; each frame Update moves them toward the targets below by
    /// at most 0.9 degrees per unit of timescale.
    /// </summary>
    private float wheelPosR;
    private float wheelPosL;

    private float targetWheelPosR;
    private float targetWheelPosL;

    private AudioSource servoAudioSource;
    public AudioClip wheelTickSound;
    /// <summary>
    /// This adds up the distance rolled by both wheels; a tick plays each time it passes 1 unit,
    /// and then it resets.
    /// </summary>
    private float wheelTickSoundTimer;


    public AudioClip[] fireSound;
    public AudioClip laserFireSound;
    public AudioClip bulletHitSound;

    /// <summary>
    /// activateLaser and fireInterval are reset at the start of every live frame and only the
    /// current move sets them again, so an attack stops on the first frame its move no longer asks
    /// for it.
    /// </summary>
    private bool activateLaser;
    private bool laserDoOnce;
    /// <summary>
    /// Ranges from 0 to 2 at 1/60 per timescale step. Above 0 the laser balls grow, above 1 the
    /// beams appear, and at 2 the beams are fully swung in.
    /// </summary>
    private float laserTimer;

    private bool hasBeenActivated;
    private IOScript io;
    private BossAreaScript bossArea;
    private HitScript hitScript;

    private float health;
    private const float maxHealth = 200f;
    private bool dead;
    private Vector3 deadPos;
    /// <summary>
    /// A weapon drops when health falls below 50 times this value, and then the value drops by 1.
    /// That gives drops under 150, 100 and 50, at most one per hit, and no more once it reaches 0.
    /// </summary>
    private float weaponSpawnHealthRef = 3f;

    private void SetWheelPos(Transform wheelTransform, float angle)
    {
        // Wheel positions are angles in degrees around the arena centre; a ray from the centre
        // finds the wall, on the solid layer, at that angle.
        var dir = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
        // The ray runs from the arena centre, as long as the bounds' diagonal, against the solid
        // layer only.
        var hit = Physics2D.Raycast(bossArea.areaBounds.center, dir, bossArea.areaBounds.size.magnitude, (int)LayerMasks.solid);
        if (hit)
        {
            // The wheel rests 2 units off the wall along the surface normal. If the ray hits
            // nothing, the wheel keeps its last position.
            wheelTransform.position = Dampen.Damp(hit.point + hit.normal * 2f, (Vector2)wheelTransform.position, 0.2f);
        }
    }

    private float fireTimer;
    private bool fireRightGun;
    /// <summary>
    /// -1 means no firing; a move sets a positive interval, in timescale steps, for the frame it
    /// wants shots.
    /// </summary>
    private float fireInterval = -1f;

    private float gunPushBackR;
    private float gunPushBackL;

    private void FireBullet(bool rGun)
    {
        // The bullet starts 2 units beyond the tip along its up axis.
        Vector3 pos = rGun ? gunTipR.position + gunTipR.up * 2f : gunTipL.position + gunTipL.up * 2f;
        if (rGun)
        {
            // Recoil adds 0.7, capped at 1; Update shortens the tip's local offset by this
            // fraction and lets it decay.
            gunPushBackR = Mathf.Clamp01(gunPushBackR + 0.7f);
        }
        else
        {
            gunPushBackL = Mathf.Clamp01(gunPushBackL + 0.7f);
        }
        SFX.Play(fireSound, pos, 0.8f, 1.2f, 0.7f, 1f, false, 128);
        BulletScript.FireBullet(pos, gunTipR.up, 0.2f, 1f, 1f, 40f, 0f, true, false, true);
        EffectsScript.instance.MuzzleFlashBig(pos, gunTipR.up);
    }

    /// <summary>
    /// A fraction from 0 to 1 that gives the body's place along the span between the two wheels;
    /// 0.5 is the middle.
    /// </summary>
    private float bodyPosSlider = 0.5f;
    private float bodyPosSliderTarget = 0.5f;

    /// <summary>
    /// Move codes are -2 waiting for the start, -1 warning, 0 calm movement, 1 laser, 2 strafing
    /// fire from a side wall, and 3 moving along the upper wall while firing.
    /// </summary>
    private int curMove = -2;

    private bool AreWheelsInPosition()
    {
        // Both wheels must be within 0.5 degrees of their targets.
        return Mathf.Abs(targetWheelPosL - wheelPosL) < 0.5f && Mathf.Abs(targetWheelPosR - wheelPosR) < 0.5f;
    }

    private bool IsBodySliderInPosition()
    {
        return Mathf.Abs(bodyPosSliderTarget - bodyPosSlider) < 0.5f;
    }

    private int prevMove;
    private int curMoveStage;
    private bool changeMoveDoOnce;

    private float timer;
    private float timer2;

    private void ChangeMove(int moveNr)
    {
        // Only attack moves (1 to 3) are recorded, so during move 0 prevMove still holds the
        // attack that came just before it, and move 0 uses that to pick the next attack.
        if (curMove > 0)
        {
            prevMove = curMove;
        }

        curMove = moveNr;
        // Resetting the stage, the setup flag and the timers makes each move's first-frame setup
        // run again, even when the same move is picked again.
        curMoveStage = 0;
        changeMoveDoOnce = false;

        timer = 0f;
        timer2 = 0f;
        fireTimer = 0f;
    }

    private void Start()
    {
        body = transform.Find("Body");
        connectorR = body.Find("ConnectorR");
        connectorL = body.Find("ConnectorL");
        wheelR = transform.Find("WheelR");
        wheelL = transform.Find("WheelL");

        gunR = body.Find("GunR");
        gunTipR = gunR.Find("Tip");
        gunL = body.Find("GunL");
        gunTipL = gunL.Find("Tip");

        laserBallR = body.Find("LaserBallR");
        beamR = body.Find("BeamR");
        laserBallL = body.Find("LaserBallL");
        beamL = body.Find("BeamL");

        servoAudioSource = body.GetComponent<AudioSource>();

        beamR.gameObject.SetActive(false);
        beamL.gameObject.SetActive(false);
        laserBallR.localScale = new Vector3(0.2f, 0.2f, 1f);
        laserBallL.localScale = new Vector3(0.2f, 0.2f, 1f);

        io = GetComponent<IOScript>();

        bossArea = GetComponent<BossAreaScript>();

        hitScript = body.GetComponent<HitScript>();

        // Body and wheels are moved to this object's parent so Update can place them in world
        // space without this transform carrying them along.
        body.parent = transform.parent;
        wheelR.parent = transform.parent;
        wheelL.parent = transform.parent;

        health = maxHealth;
        // Counted as an enemy here; the matching kill count is added at death in LateUpdate.
        RootScript.nrOfEnemies += 1;

        // Starts with the wheels 46 degrees apart, centred on angle 0, the +x side of the arena
        // centre.
        wheelPosR = targetWheelPosR = 23f;
        wheelPosL = targetWheelPosL = -23f;
    }

    private void Update()
    {
        if (dead)
        {
            timer += RootScript.timescale;
            // The death countdown lasts 120 steps. The body shakes around deadPos with an
            // amplitude that grows from 0 to 0.5, while servo volume and pitch rise until the
            // final explosion.
            body.transform.position = deadPos + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0f) * (timer / 120f);
            servoAudioSource.volume = 0.6f + timer / 120f * 0.5f;
            servoAudioSource.pitch = 0.5f + timer / 120f * 1.3f;

            if (timer > 120f)
            {
                EffectsScript.instance.Explosion(body.transform.position, Vector3.up, false, 10f);
                io.ActivateOutput();

                wheelR.gameObject.SetActive(false);
                wheelL.gameObject.SetActive(false);
                body.gameObject.SetActive(false);

                // Everything is switched off only after the output fires, so the output fires
                // once.
                gameObject.SetActive(false);
            }
        }
        else
        {
            fireInterval = -1f;
            activateLaser = false;
            // The body position from the last frame is kept to work out servo volume from how far
            // the body moved.
            var prevBodyPos = body.position;

            if (curMove != -2)
            {
                // Once the fight starts, the camera holds the arena's centre x and a height
                // halfway between the arena centre and the body.
                CameraScript.instance.FocusOnPos(new Vector3(bossArea.areaBounds.center.x, Mathf.Lerp(bossArea.areaBounds.center.y, body.position.y, 0.5f)), new Vector2(0.7f, 0.6f));
            }

            if (curMove == -2) //Waiting for boss encounter to start
            {
                if (io.IsInputActive())
                {
                    hasBeenActivated = true;
                    ChangeMove(-1);
                }
            }
            else if (curMove == -1) // First move, a warning before the real fight starts
            {
                if (!changeMoveDoOnce)
                {
                    BossHealthBarScript.instance.DoActivate(I2.Loc.LocalizationManager.GetTranslation("gBoss1"));
                    targetWheelPosR = 30f;
                    targetWheelPosL = -30f;
                    changeMoveDoOnce = true;
                }

                timer += RootScript.timescale;
                if (timer > 120f)
                {
                    // After 120 steps the warning ends in move 2; the screen shakes only during
                    // the first 40 of them.
                    ChangeMove(2);
                }
                if (timer < 40f)
                {
                    CameraScript.instance.Screenshake(0.4f);
                }
            }
            else if (curMove == 0) // Normal move without attacking
            {
                if (!changeMoveDoOnce)
                {
                    // The first slider change comes after 10 to 20 steps; after that, the body
                    // slides to a random point from 0.15 to 0.85 every 15 to 30 steps.
                    timer2 = Random.Range(10f, 20f);
                    changeMoveDoOnce = true;
                }

                timer += RootScript.timescale;
                timer2 -= RootScript.timescale;
                if (timer2 <= 0f)
                {
                    bodyPosSliderTarget = Random.Range(0.15f, 0.85f);
                    timer2 = Random.Range(15f, 30f);
                }

                if (timer > 120f)
                {
                    // The attacks rotate: after 2 comes 3, after 1 comes 2, and anything else (3,
                    // or none yet) gives 1. The fight therefore runs 2, 0, 3, 0, 1, 0, 2 and so
                    // on.
                    if (prevMove == 2)
                    {
                        ChangeMove(3);
                    }
                    else if (prevMove == 1)
                    {
                        ChangeMove(2);
                    }
                    else
                    {
                        ChangeMove(1);
                    }
                }
            }
            else if (curMove == 1) //Laser Attack
            {
                if (!changeMoveDoOnce)
                {
                    bodyPosSliderTarget = 0.5f;
                    changeMoveDoOnce = true;
                }

                if (curMoveStage == 0) //Looks upward
                {
                    if (IsBodySliderInPosition())
                    {
                        timer = 0f;
                        curMoveStage = 1;
                    }
                }
                else if (curMoveStage == 1) //Is looking upward, no attacks yet
                {
                    timer += RootScript.timescale;
                    if (timer > 40f)
                    {
                        timer = 0f;
                        // Both wheels move to the arc from 50 to 130 degrees, centred on 90, which
                        // is straight above the arena centre.
                        targetWheelPosR = 130f;
                        targetWheelPosL = 50f;
                        curMoveStage = 2;
                    }
                }
                else if (curMoveStage == 2) //Changes rotation so that it points flat down
                {
                    if (AreWheelsInPosition())
                    {
                        activateLaser = true;
                        // Stage 3 waits until laserTimer has reached its cap of 2, about 120 steps
                        // at 1/60 per step.
                        if (laserTimer >= 2f) //So that it doesn't ramp up the shooting too much
                        {
                            timer = 0f;
                            curMoveStage = 3;
                        }
                    }
                }
                else if (curMoveStage == 3) // Shoots out the laser
                {
                    activateLaser = true;
                    timer += RootScript.timescale;
                    // The slider follows a sine with a period of 2π × 75, about 471 steps. It
                    // starts at 0.5 heading toward 1, so the 480-step attack sweeps the body just
                    // over one full cycle.
                    bodyPosSliderTarget = (1f + Mathf.Sin(timer / 75f)) / 2f;
                    if (timer > 480f)
                    {
                        curMoveStage = 4;
                    }
                }
                else if (curMoveStage == 4) //wait until the laser has turned off and then it exits
                {
                    // Draining from 2 takes about 120 steps, during which the beams shut off once
                    // laserTimer falls to 1 or below.
                    if (laserTimer <= 0f)
                    {
                        ChangeMove(0);
                    }
                }
            }
            else if (curMove == 2) //Alternative
            {
                if (!changeMoveDoOnce)
                {
                    // The first use (prevMove 0) and half of the later ones put the wheels at 40
                    // and -40, centred on 0 degrees, the +x side. Otherwise they go to 220 and
                    // 140, centred on 180, the opposite side.
                    if (prevMove == 0 || Random.value > 0.5f)
                    {
                        targetWheelPosR = 40f;
                        targetWheelPosL = -40f;
                    }
                    else
                    {
                        targetWheelPosR = 220f;
                        targetWheelPosL = 140f;
                    }
                    bodyPosSliderTarget = Random.value;
                    // timer2 counts up only while the body is at its slider target. Shots come
                    // every 4 steps once timer2 is above 0. At 40 a new target is picked and
                    // timer2 goes back to -30, so each cycle waits 30 steps and then fires for 40;
                    // the first cycle waits 60.
                    timer2 = -60f; //when it starts shooting
                    changeMoveDoOnce = true;
                }

                if (AreWheelsInPosition())
                {
                    timer += RootScript.timescale;
                    if (IsBodySliderInPosition())
                    {
                        timer2 += RootScript.timescale;
                        if (timer2 > 40f)
                        {
                            var prevTarget = bodyPosSliderTarget;
                            bodyPosSliderTarget = Random.value;
                            if (Mathf.Abs(bodyPosSliderTarget - prevTarget) < 0.3f)
                            {
                                // A new target within 0.3 of the old one is pushed 0.5 toward the
                                // other side. For example, old 0.6 and new 0.7 gives 0.2.
                                bodyPosSliderTarget = Mathf.Clamp01(bodyPosSliderTarget + (bodyPosSliderTarget > 0.5f ? -0.5f : 0.5f));
                            }
                            timer2 = -30f;
                        }
                        if (timer2 > 0f)
                        {
                            fireInterval = 4f;
                        }
                    }

                    // This timer counts only while the wheels are in place, so the move lasts 700
                    // steps of settled time.
                    if (timer > 700f)
                    {
                        ChangeMove(0);
                    }
                }
            }
            else if (curMove == 3) //Moves along the wall while shooting
            {
                if (!changeMoveDoOnce)
                {
                    // The wheels re-centre on their current midpoint, 40 degrees apart, before the
                    // 60-step pause in stage 0.
                    var pos1 = (targetWheelPosL + targetWheelPosR) / 2f;
                    targetWheelPosR = pos1 + 20f;
                    targetWheelPosL = pos1 - 20f;
                    bodyPosSliderTarget = 0.5f;
                    changeMoveDoOnce = true;
                }

                if (curMoveStage == 0)
                {
                    if (AreWheelsInPosition())
                    {
                        timer += RootScript.timescale;
                        if (timer > 60f)
                        {
                            curMoveStage = 1;
                            timer = 0f;
                            timer2 = 0f;
                        }
                    }
                }
                else if (curMoveStage == 1)
                {
                    timer += RootScript.timescale;

                    if (AreWheelsInPosition())
                    {
                        fireInterval = 6f;
                        timer2 -= RootScript.timescale;
                        if (timer2 <= 0f)
                        {
                            // The new midpoint lies in the upper arc from 30 to 150 degrees. If it
                            // lands within 15 degrees of the current one, it shifts by 30 either
                            // way; for example, current 90 and a pick of 100 gives 130 or 70.
                            var nextPos = Random.Range(30f, 150f);
                            if (Mathf.Abs(nextPos - (targetWheelPosL + targetWheelPosR) / 2f) < 15f)
                            {
                                nextPos += Random.value > 0.5f ? 30f : -30f;
                            }

                            targetWheelPosR = nextPos + 20f;
                            targetWheelPosL = nextPos - 20f;
                            // After arriving, the boss fires every 6 steps and moves again 60
                            // steps later. The 600-step limit below counts whether or not the
                            // wheels are in place.
                            timer2 = 60f;
                        }
                    }

                    if (timer > 600f)
                    {
                        ChangeMove(0);
                    }
                }
            }

            // The damped step is clamped to ±0.9 degrees per timescale unit, which caps how fast a
            // wheel can travel along the wall.
            wheelPosR += Mathf.Clamp(Dampen.DampAdd(targetWheelPosR, wheelPosR, 0.2f), -0.9f, 0.9f) * RootScript.timescale;
            wheelPosL += Mathf.Clamp(Dampen.DampAdd(targetWheelPosL, wheelPosL, 0.2f), -0.9f, 0.9f) * RootScript.timescale;

            var prevWheelPosR = wheelR.position;
            var prevWheelPosL = wheelL.position;

            SetWheelPos(wheelR, wheelPosR);
            SetWheelPos(wheelL, wheelPosL);

            // Each wheel spins 20 degrees per unit it travelled this frame; the sign depends on
            // which side of its target the angle lies.
            wheelR.rotation *= Quaternion.Euler(0f, 0f, Vector2.Distance(wheelR.position, prevWheelPosR) * 20f * (wheelPosR < targetWheelPosR ? -1f : 1f));
            wheelL.rotation *= Quaternion.Euler(0f, 0f, Vector2.Distance(wheelL.position, prevWheelPosL) * 20f * (wheelPosL < targetWheelPosL ? -1f : 1f));

            bodyPosSlider = Dampen.Damp(bodyPosSliderTarget, bodyPosSlider, 0.1f);
            var vectBetweenWheels = wheelR.position - wheelL.position;
            var dirBetweenWheels = vectBetweenWheels.normalized;
            float dstBetweenWheels = Vector2.Distance(wheelR.position, wheelL.position);
            // The body sits 5 units in from the left wheel, plus the slider times (span - 10).
            // Slider 0 puts it 5 units from the left wheel, and slider 1 puts it 5 units from the
            // right.
            body.position = wheelL.position + dirBetweenWheels * (5f + (dstBetweenWheels - 10f) * bodyPosSlider);

            body.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(wheelR.position.y - wheelL.position.y, wheelR.position.x - wheelL.position.x) * Mathf.Rad2Deg);

            connectorL.localScale = new Vector3(1f, Vector2.Distance(wheelL.position, connectorL.position), 1f);
            connectorR.localScale = new Vector3(1f, Vector2.Distance(wheelR.position, connectorR.position), 1f);

            // A body movement of 0.8 units in one frame gives full servo volume, and pitch rises
            // from 0.4 with the same measure.
            var movement = Vector2.Distance(prevBodyPos, body.position) / 0.8f;
            servoAudioSource.volume = movement;
            servoAudioSource.pitch = 0.4f + movement * 0.8f;

            wheelTickSoundTimer += Vector2.Distance(prevWheelPosL, wheelL.position) + Vector2.Distance(prevWheelPosR, wheelR.position);
            if (wheelTickSoundTimer > 1f)
            {
                SFX.Play(wheelTickSound, body.position, 0.7f, 1.2f, 0.7f, 1f, false, 128);
                wheelTickSoundTimer = 0f;
            }


            if (fireInterval > -1f)
            {
                fireTimer += RootScript.timescale;
                if (fireTimer > fireInterval)
                {
                    // The guns alternate, so each one fires at twice the set interval.
                    fireRightGun = !fireRightGun;
                    FireBullet(fireRightGun);
                    fireTimer = 0f;
                }
            }

            gunTipR.localPosition = Vector3.up * 2.25f * (1f - gunPushBackR);
            gunTipL.localPosition = Vector3.up * 2.25f * (1f - gunPushBackL);

            if (gunPushBackR > 0f)
            {
                // Recoil decays by 10% per step plus a flat 0.01, so it reaches exactly 0 instead
                // of only approaching it.
                gunPushBackR *= Mathf.Pow(0.9f, RootScript.timescale);
                gunPushBackR = Mathf.Clamp01(gunPushBackR - 0.01f * RootScript.timescale);
            }
            if (gunPushBackL > 0f)
            {
                gunPushBackL *= Mathf.Pow(0.9f, RootScript.timescale);
                gunPushBackL = Mathf.Clamp01(gunPushBackL - 0.01f * RootScript.timescale);
            }

            if (activateLaser)
            {
                laserTimer = Mathf.Clamp(laserTimer + (1f / 60f) * RootScript.timescale, 0f, 2f);
            }
            else
            {
                laserTimer = Mathf.Clamp(laserTimer - (1f / 60f) * RootScript.timescale, 0f, 2f);
            }

            if (laserTimer > 0f)
            {
                // The balls keep at least 0.2 and at most 1 in size, with random jitter from -0.1
                // to +0.2 each frame.
                float size = Mathf.Clamp(laserTimer, 0.2f, 1f) + Random.Range(-0.1f, 0.2f);
                laserBallL.localScale = laserBallR.localScale = new Vector3(size, size, 1f);

                if (laserTimer > 1f)
                {
                    if (!laserDoOnce)
                    {
                        beamR.gameObject.SetActive(true);
                        beamL.gameObject.SetActive(true);
                        SFX.Play(laserFireSound, body.position, 0.4f, 0.6f, 1f, 1f, false, 128);
                        laserDoOnce = true;
                    }
                    // timer3 runs from 0 to 1 as laserTimer goes from 1 to 2, so the beams start
                    // turned 90 degrees to either side and swing to their rest angle at the cap.
                    float timer3 = -1f + (laserTimer);
                    beamR.localRotation = Quaternion.Euler(0f, 0f, -90f * (1f - timer3));
                    beamL.localRotation = Quaternion.Euler(0f, 0f, 90f * (1f - timer3));
                }
                else if (laserDoOnce)
                {
                    beamR.gameObject.SetActive(false);
                    beamL.gameObject.SetActive(false);
                    laserDoOnce = false;
                }
            }
            else
            {
                laserBallL.localScale = laserBallR.localScale = new Vector3(0.2f, 0.2f, 1f);
            }
        }
    }

    private void LateUpdate()
    {
        if (!dead)
        {
            if (hitScript.hit)
            {
                // Hits before the fight starts do no damage, but the flag is still cleared below.
                if (curMove != -2)
                {
                    health -= hitScript.hitStrength;
                    BossHealthBarScript.instance.SetHealth(health / maxHealth);

                    EffectsScript.instance.WhiteFlash((Vector3)hitScript.hitPos - Vector3.forward * 0.2f, hitScript.hitDirection);

                    if (health > 0f)
                    {
                        if (health < 50f * weaponSpawnHealthRef)
                        {
                            PlayerScript.instance.SpawnRandomWeapon(body.position + body.up * 8f).droppedByEnemyTimer = -300f;
                            CameraScript.instance.Screenshake(0.8f);
                            weaponSpawnHealthRef -= 1f;
                        }
                    }

                    SFX.Play(bulletHitSound, hitScript.hitPos, 0.8f, 1.2f, 0.8f, 1f, false, 128);
                    CameraScript.instance.Screenshake(0.05f);
                    CameraScript.instance.ScreenshakePushback(hitScript.hitDirection * -0.35f);

                    if (health <= 0f)
                    {
                        EffectsScript.instance.Explosion(body.position, Vector3.up, false, 0f);
                        BossHealthBarScript.instance.activated = false;
                        // Resetting timer starts the 120-step death countdown that Update runs
                        // once dead is set.
                        timer = 0;
                        deadPos = body.position;
                        beamL.gameObject.SetActive(false);
                        beamR.gameObject.SetActive(false);
                        RootScript.nrOfEnemiesKilled += 1;
                        // These achievement ids are queued for level completion; the second is
                        // added only if hurtNrOfTimes is 0 or less.
                        RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(18);
                        if (RatingScreenScript.hurtNrOfTimes <= 0)
                        {
                            RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(10);
                        }


                        dead = true;
                    }
                }

                // The hit flag is cleared after every processed hit, so each hit counts only once.
                hitScript.hit = false;
            }
        }
    }
}
