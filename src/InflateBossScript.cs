/*
 * Runs an inflating boss as a move state machine in Update. The state in curMove picks an inflate
 * or deflate status, and that status in turn drives air-line effects, audio, pulling or pushing
 * the player, and a target inflation. A damped spring then carries inflateAmount toward that
 * target. Every body part, the collider, gravity and the arena clamps are set from inflateAmount
 * each frame. LateUpdate takes the hits that HitScript records, lowers health, drops weapons and
 * sets the dead flag; the next Update then runs the death sequence. The final-boss variant starts
 * at once and is reset each time it is enabled.
 */
using I2.Loc;
using UnityEngine;

public class InflateBossScript : MonoBehaviour
{
    public bool finalBoss;
    public CircleCollider2D mainCollider;
    Transform body;
    Transform cheekR;
    Transform cheekOutline1R;
    Transform cheekOutline2R;
    Transform cheekL;
    Transform cheekOutline1L;
    Transform cheekOutline2L;
    Transform armR;
    Transform armL;
    Transform legR;
    Transform legL;
    Transform eye;
    Transform mouth;
    Transform mouthVisual;
    Transform[] airLines;
    Transform armFollowPos;
    Transform legFollowPos;
    Vector3 armStartPos;
    Vector3 legStartPos;

    enum InflateStatus
    {
        None,
        Inflating,
        Deflating
    }
    InflateStatus inflateStatus;
    InflateStatus prevInflateStatus;

    float inflateAmount;

    float inflateSpeed;
    float targetInflateAmount;

    Vector3 speed;
    Vector3 wiggle;
    Vector3 wiggleSpeed;

    Vector3 jumpFromPos;
    Vector3 jumpToPos;

    bool hasBeenActivated = false;

    float maxHealth = 160;


    /// <summary>
    /// prevMove is only overwritten when the outgoing move is above 0, so it holds the last of
    /// moves 1 or 2. Move 0 reads it to alternate between them.
    /// </summary>
    void ChangeMove(int moveNr)
    {
        if (curMove > 0)
            prevMove = curMove;
        curMove = moveNr;
        curMoveStage = 0;
        changeMoveDoOnce = false;
        timer = 0;
    }

    /// <summary>
    /// -2 means waiting for activation and -1 is the intro. Moves 0, 1 and 2 are the repeating
    /// attacks.
    /// </summary>
    int curMove = -2;

    IOScript io;

    BossAreaScript bossArea;

    /// <summary>
    /// Only the final boss resets here, so it can be fought again after being disabled. On the
    /// first enable, startPos is still zero, so the body is looked up and its position cached.
    /// Later enables move the body back to that position and reset health, the spring state and the
    /// move.
    /// </summary>
    void OnEnable()
    {
        if (finalBoss && ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game)
        {
            if (startPos == Vector3.zero)
            {
                body = transform.Find("Body");
                startPos = body.position;
            }
            else
                body.position = startPos;
            health = maxHealth;
            inflateStatus = prevInflateStatus = InflateStatus.None;
            inflateAmount = 0;
            inflateSpeed = 0;
            targetInflateAmount = 0;
            speed = Vector3.zero;
            wiggle = Vector3.zero;
            wiggleSpeed = Vector3.zero;
            onGround = false;
            // Resets the weapon drop counter used in LateUpdate.
            weaponSpawnHealthRef = 3;

            ChangeMove(-2);
        }
    }

    void OnDisable()
    {
        // airLines is null until Start has created them, so the guard skips hiding them before
        // then.
        if (finalBoss && ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game && airLines != null)
            for (int i = 0; i < airLines.Length; i++)
            {
                airLines[i].gameObject.SetActive(false);
            }
    }

    /// <summary>
    /// Registers one enemy and caches the child parts. It remembers the arm and leg start
    /// positions, because Update resets these before moving them toward follow points.
    /// </summary>
    void Start()
    {
        io = GetComponent<IOScript>();
        bossArea = GetComponent<BossAreaScript>();
        RootScript.nrOfEnemies++;

        body = transform.Find("Body");
        cheekR = body.Find("CheekR");
        cheekOutline1R = body.Find("CheekR_outline1");
        cheekOutline2R = body.Find("CheekR_outline2");
        cheekL = body.Find("CheekL");
        cheekOutline1L = body.Find("CheekL_outline1");
        cheekOutline2L = body.Find("CheekL_outline2");
        armR = body.Find("ArmR");
        armL = body.Find("ArmL");
        legR = body.Find("LegR");
        legL = body.Find("LegL");
        eye = body.Find("Eye");
        mouth = body.Find("Mouth");
        mouthVisual = mouth.Find("MouthVisual");
        blowingAudioSource = GetComponent<AudioSource>();
        inhaleAudioSource = body.GetComponent<AudioSource>();
        hitScript = body.GetComponent<HitScript>();

        armFollowPos = cheekR.Find("ArmFollowPos");
        legFollowPos = cheekR.Find("LegFollowPos");
        armStartPos = armR.localPosition;
        legStartPos = legR.localPosition;

        // Index 0 is the hidden template found under the mouth. The other 14 are clones with a
        // random length from 0 to 20 and a random direction on the unit circle, each turned to
        // point outward.
        airLines = new Transform[15];
        airLines[0] = mouth.Find("AirLine");
        airLines[0].gameObject.SetActive(false);
        for (int i = 1; i < airLines.Length; i++)
        {
            airLines[i] = Instantiate(airLines[0], mouth).transform;
            airLines[i].localScale = new Vector3(0, Random.value * 20, 1);
            float dir = Random.value * 360;
            airLines[i].localPosition = new Vector3(Mathf.Sin(dir * Mathf.Deg2Rad), Mathf.Cos(dir * Mathf.Deg2Rad), 0);
            airLines[i].up = airLines[i].localPosition.normalized;
        }

        health = maxHealth;

        if (finalBoss)
        {
            // The arena reaches 12 tiles left, right and up from the spawn point, and half a tile
            // down. Bounds starts at zero size at the spawn point, and Encapsulate grows it to the
            // two corners.
            float maxLeft = 12 * LvlBuilderScript.tileSize;
            float maxRight = 12 * LvlBuilderScript.tileSize;
            float maxUp = 12 * LvlBuilderScript.tileSize;
            float maxDown = 0.5f * LvlBuilderScript.tileSize;

            bossArea.areaBounds = new Bounds(transform.position, Vector3.zero);
            bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x - maxLeft, transform.position.y - maxDown, 0));
            bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x + maxRight, transform.position.y + maxUp, 0));

            // The final boss halves maxHealth (160 to 80) and sets health to match. It then
            // disables itself until something enables it.
            health = maxHealth /= 2;

            gameObject.SetActive(false);
        }
    }

    bool dead;
    float deadTimer;
    Vector3 deadPos;
    int prevMove;
    int curMoveStage;
    bool changeMoveDoOnce;
    float timer;
    /// <summary>
    /// Fraction of maxHealth, in quarters, below which the next weapon drops. It starts at 3, so 75
    /// percent.
    /// </summary>
    float weaponSpawnHealthRef = 3;

    void Update()
    {

        if (dead)
        {
            // Screen jitter reaches full size at 120 units of deadTimer. Blowing volume goes from
            // 0.7 to 1.0 and pitch from 0.6 to 1.3 over 160 units.
            deadTimer += RootScript.timescale;
            body.position = deadPos + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f)) * Mathf.Clamp01(deadTimer / 120);
            blowingAudioSource.volume = 0.7f + deadTimer / 160 * 0.3f;
            blowingAudioSource.pitch = 0.6f + deadTimer / 160 * 0.7f;

            // The normal boss explodes and fires its output after 160 units. The final boss does
            // so on the first dead frame.
            if (deadTimer > 160 || finalBoss)
            {
                io.ActivateOutput();
                EffectsScript.instance.Explosion(body.position, Vector3.up, false, 10);
                gameObject.SetActive(false);
            }
        }
        else
        {

            // The camera holds on the arena for every move except waiting.
            if (curMove != -2)
                CameraScript.instance.FocusOnPos(bossArea.areaBounds.center + Vector3.up, new Vector2(0.5f, 0.65f), 0);

            if (curMove == -2)
            {
                //wait to activate

                if (io.IsInputActive() || finalBoss)
                {
                    hasBeenActivated = true;
                    ChangeMove(-1);
                }
            }
            else if (curMove == -1)
            {
                //intro: start inhaling with screenshake before movements begin

                if (changeMoveDoOnce == false)
                {
                    // The do-once flag makes the health bar appear and inhaling start only on the
                    // first intro frame. The screen shakes for the first 60 units, and move 0
                    // begins after 120.
                    BossHealthBarScript.instance.DoActivate(LocalizationManager.GetTranslation("gBoss7"), false);
                    inflateStatus = InflateStatus.Inflating;
                    changeMoveDoOnce = true;
                }

                timer += RootScript.timescale;
                if (timer > 120)
                {
                    ChangeMove(0);
                }

                if (timer < 60)
                    CameraScript.instance.Screenshake(0.4f);
            }
            else if (curMove == 0)
            {
                //inflating continuosly

                if (changeMoveDoOnce == false)
                {
                    changeMoveDoOnce = true;
                }

                timer += RootScript.timescale;

                // Stage 0 waits 90 units, then keeps the inhaling status set until the target
                // inflation reaches 1. Stage 1 waits another 90 before picking the next move.
                if (curMoveStage == 0)
                {
                    if (timer > 90)
                    {
                        inflateStatus = InflateStatus.Inflating;
                        if (targetInflateAmount >= 1)
                        {
                            timer = 0;
                            curMoveStage = 1;
                        }
                    }
                }
                else if (curMoveStage == 1)
                {
                    if (timer > 90)
                    {
                        // Alternates the attacks: after a burst (move 2) the boss deflates (move
                        // 1), otherwise it bursts. Traced: 0 leads to 2, 2 to 0 with prevMove 2, 0
                        // to 1, 1 to 0 with prevMove 1, then 0 to 2 again.
                        if (prevMove == 2)
                        {
                            ChangeMove(1);
                        }
                        else
                        {
                            ChangeMove(2);
                        }
                    }
                }
            }
            else if (curMove == 1)
            {
                //deflating continuosly

                if (changeMoveDoOnce == false)
                {
                    // Deflating lowers the target by itself, and the move ends once the target
                    // reaches 0.
                    inflateStatus = InflateStatus.Deflating;
                    changeMoveDoOnce = true;
                }

                if (targetInflateAmount <= 0)
                {
                    ChangeMove(0);
                }
            }
            else if (curMove == 2)
            {
                //big inflate and burst

                if (changeMoveDoOnce == false)
                {
                    // The burst drives the target directly, so the inflate and deflate blocks are
                    // switched off.
                    inflateStatus = InflateStatus.None;
                    targetInflateAmount = 1;
                    changeMoveDoOnce = true;
                }

                if (curMoveStage == 0)
                {
                    timer += RootScript.timescale;
                    CameraScript.instance.Screenshake(0.08f);
                    {
                        // The mouth scale ramps from 1 to 3 over 25 units, plus noise of up to ±1,
                        // and is damped toward that value.
                        float mouthScale = 1 + Mathf.Clamp01(timer / 25) * 2 + Random.Range(-1f, 1f);
                        mouthVisual.localScale = Dampen.Damp(new Vector3(mouthScale, mouthScale, 1), mouthVisual.localScale, 0.1f);
                    }
                    // The boss shrinks slightly, to 0.9, during the build-up before the blast.
                    targetInflateAmount = 1 - Mathf.Clamp01(timer / 25) * 0.1f;

                    //randomize wiggle speed for a bit
                    {
                        Vector3 target = new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.4f, 0.4f), 0);
                        wiggleSpeed += target;
                    }

                    if (timer > 25)
                    {
                        // After 25 units the target drops to 0.6 and an upward speed launches the
                        // body. Gravity then brings it back down in stage 1.
                        targetInflateAmount = 0.6f;
                        mouthVisual.localScale = Vector3.one;

                        SFX.Play(jumpSound, body.position, 0.8f, 1.2f, 0.8f, 1, false, 128);
                        SFX.Play(swooshSound, body.position, 0.8f, 1.2f, 0.9f, 1, false, 128);

                        //blast in the air
                        speed.y = 0.4f;
                        timer = 0;
                        curMoveStage = 1;
                    }
                }
                else if (curMoveStage == 1)
                {
                    //in the air
                    if (speed.y < 0 && body.position.y < bossArea.areaBounds.center.y)
                    {
                        if (targetInflateAmount > 0)
                        {
                            targetInflateAmount = Mathf.Clamp01(targetInflateAmount - 0.1f);
                            CameraScript.instance.Screenshake(0.3f);

                            SFX.Play(fireSounds, body.position, 0.8f, 1.2f, 0.7f, 1, false, 128);

                            int nrOfShots = 10;
                            // Ten shots spaced 36 degrees apart. A random offset within the first
                            // 36 degrees turns the whole ring each burst.
                            float offsetDir = Random.value * (360f / nrOfShots);
                            for (int i = 0; i < nrOfShots; i++)
                            {
                                float targetAngle = (((float)i / nrOfShots * 360 + offsetDir)) * Mathf.Deg2Rad;
                                BulletScript.FireBullet(mouth.position + Vector3.back * 0.05f, new Vector3(Mathf.Sin(targetAngle), Mathf.Cos(targetAngle)),
                                    0.2f, 1, 1, 60, 0, true, false, true);
                            }

                            speed.y = 0.25f;
                        }
                        else
                        {
                            timer = 0;

                            jumpFromPos = body.position;
                            // The jump lands 1 unit above the arena floor. If the body is within 5
                            // units of the center horizontally, it jumps to a random side 1 unit
                            // inside the wall; otherwise it jumps back to the center.
                            jumpToPos.y = bossArea.areaBounds.min.y + 1;
                            if (Mathf.Abs(body.position.x - bossArea.areaBounds.center.x) < 5)
                            {
                                jumpToPos.x = Random.value > 0.5f ? bossArea.areaBounds.max.x - 1 : bossArea.areaBounds.min.x + 1;
                            }
                            else
                            {
                                jumpToPos.x = bossArea.areaBounds.center.x;
                            }

                            SFX.Play(swooshSound, body.position, 0.8f, 1.2f, 0.9f, 1, false, 128);

                            curMoveStage = 2;
                        }
                    }
                }
                else if (curMoveStage == 2)
                {
                    //jumping to other side
                    timer += RootScript.timescale;
                    // The jump lasts 90 units. The sine term adds an arc that peaks 8 units high
                    // halfway through; at posRef 0.5 the body is at the lerp midpoint plus 8 and
                    // has turned 720 degrees.
                    float posRef = Mathf.Clamp01(timer / 90);

                    Vector3 prevPos = body.position;
                    body.position = Vector3.Lerp(jumpFromPos, jumpToPos, posRef) + Vector3.up * 8 * Mathf.Sin(posRef * Mathf.PI);
                    // Four full turns over the jump. The sign follows the direction of the
                    // horizontal motion, so the body rolls the way it travels.
                    body.rotation = Quaternion.Euler(0, 0, posRef * 360 * 4 * (body.position.x > prevPos.x ? -1 : 1));

                    // Speed is zeroed so gravity does not build up while the position is set
                    // directly. Movement is fed back into the wiggle, against the direction of
                    // travel.
                    speed = Vector3.zero;
                    wiggleSpeed += (body.position - prevPos) * -0.5f * RootScript.timescale;

                    if (posRef >= 1)
                    {
                        ChangeMove(0);
                    }
                }
            }

            if (inflateStatus == InflateStatus.Inflating)
            {
                // Entry actions run only when the status has changed since the last frame;
                // prevInflateStatus records that change.
                if (prevInflateStatus != inflateStatus)
                {
                    for (int i = 0; i < airLines.Length; i++)
                    {
                        airLines[i].gameObject.SetActive(true);
                    }

                    inhaleAudioSource.volume = 1;
                    inhaleAudioSource.Play();

                    prevInflateStatus = inflateStatus;
                }

                CameraScript.instance.Screenshake(0.1f);
                // As the target rises from 0 to 1, inhale volume falls from 1 to 0.6 and pitch
                // rises from 0.9 to 1.1.
                inhaleAudioSource.volume = Mathf.Clamp01(1 - targetInflateAmount * 0.4f);
                inhaleAudioSource.pitch = 0.9f + targetInflateAmount * 0.2f;
                // Pulls the player toward the body at 0.15 per timescale unit. At 0.0035 per unit,
                // a full inflation from 0 takes about 286 units.
                PlayerScript.instance.transform.position += (body.position - PlayerScript.instance.transform.position).normalized * 0.15f * RootScript.timescale;
                mouthVisual.localScale = new Vector3(Random.Range(0.7f, 1.1f), Random.Range(0.7f, 1.1f), 1);
                targetInflateAmount = Mathf.Clamp01(targetInflateAmount + 0.0035f * RootScript.timescale);

                if (targetInflateAmount >= 1)
                {
                    inflateStatus = InflateStatus.None;
                }
            }
            else if (inflateStatus == InflateStatus.Deflating)
            {
                if (prevInflateStatus != inflateStatus)
                {
                    for (int i = 0; i < airLines.Length; i++)
                    {
                        airLines[i].gameObject.SetActive(true);
                    }

                    blowingAudioSource.volume = 1;
                    blowingAudioSource.Play();

                    prevInflateStatus = inflateStatus;
                }

                CameraScript.instance.Screenshake(0.1f);
                // Volume stays full until the target falls below 1/3, then fades to 0. Pitch goes
                // from 1.0 at a target of 1 to 1.2 at 0.
                blowingAudioSource.volume = Mathf.Clamp01(targetInflateAmount * 3);
                blowingAudioSource.pitch = 1.2f - targetInflateAmount * 0.2f;
                // Pushes the player away at the same rate at which inhaling pulls.
                PlayerScript.instance.transform.position += (body.position - PlayerScript.instance.transform.position).normalized * -0.15f * RootScript.timescale;
                mouthVisual.localScale = new Vector3(Random.Range(0.9f, 1.8f), Random.Range(0.9f, 1.8f), 1);
                targetInflateAmount = Mathf.Clamp01(targetInflateAmount - 0.0035f * RootScript.timescale);

                if (targetInflateAmount <= 0)
                {
                    inflateStatus = InflateStatus.None;
                }
            }
            else
            {
                // With no inflation status, the air lines are hidden and the mouth is reset once,
                // on the change.
                if (prevInflateStatus != inflateStatus)
                {
                    for (int i = 0; i < airLines.Length; i++)
                    {
                        airLines[i].gameObject.SetActive(false);
                    }
                    prevInflateStatus = inflateStatus;

                    mouthVisual.localScale = Vector3.one;
                }
            }

            {
                for (int i = 0; i < airLines.Length; i++)
                {
                    // Each line's scale y is both its length and its distance from the mouth.
                    // Inhaling shrinks it, so lines travel inward; width is 1 minus length/19, so
                    // they thicken near the mouth. A line that reaches length 0 respawns 20 units
                    // out in a new direction. The per-index speed term keeps the lines out of
                    // step.
                    if (inflateStatus == InflateStatus.Inflating)
                    {
                        airLines[i].localScale = new Vector3(1 - Mathf.Clamp01(airLines[i].localScale.y / 19), airLines[i].localScale.y - (0.7f + i * 0.005f) * RootScript.timescale, 1);
                        airLines[i].localPosition = airLines[i].localPosition.normalized * airLines[i].localScale.y;
                        if (airLines[i].localScale.y <= 0)
                        {
                            float dir = Random.value * 360;
                            airLines[i].localPosition = new Vector3(Mathf.Sin(dir * Mathf.Deg2Rad), Mathf.Cos(dir * Mathf.Deg2Rad), 0);
                            airLines[i].localScale = new Vector3(0, 20, 1);
                            airLines[i].up = airLines[i].localPosition.normalized;
                        }
                    }
                    else if (inflateStatus == InflateStatus.Deflating)
                    {
                        // Exhaling runs the same cycle outward, respawning at 0.05 once a line
                        // reaches 20.
                        airLines[i].localScale = new Vector3(1 - Mathf.Clamp01(airLines[i].localScale.y / 19), airLines[i].localScale.y + (0.7f + i * 0.005f) * RootScript.timescale, 1);
                        airLines[i].localPosition = airLines[i].localPosition.normalized * airLines[i].localScale.y;
                        if (airLines[i].localScale.y >= 20)
                        {
                            float dir = Random.value * 360;
                            airLines[i].localPosition = new Vector3(Mathf.Sin(dir * Mathf.Deg2Rad), Mathf.Cos(dir * Mathf.Deg2Rad), 0);
                            airLines[i].localScale = new Vector3(0, 0.05f, 1);
                            airLines[i].up = airLines[i].localPosition.normalized;
                        }
                    }
                }
            }

            // A spring: the pull toward the target is added to a velocity that decays by 0.8 per
            // timescale unit. That velocity moves inflateAmount, so it can overshoot the target a
            // little.
            inflateSpeed += Dampen.DampAdd(targetInflateAmount, inflateAmount, 0.2f);
            inflateSpeed *= Mathf.Pow(0.8f, RootScript.timescale);
            inflateAmount += inflateSpeed * RootScript.timescale;

            // Vertical speed pushes the wiggle the other way, which makes the face lag behind the
            // motion. The wiggle springs back to zero and is clamped to length 1.
            wiggleSpeed -= speed * 0.4f * RootScript.timescale;
            wiggleSpeed += Dampen.DampAdd(Vector3.zero, wiggle, 0.3f);
            wiggleSpeed *= Mathf.Pow(0.9f, RootScript.timescale);
            wiggle += wiggleSpeed * RootScript.timescale;
            wiggle = Vector3.ClampMagnitude(wiggle, 1);

            // The collider grows from radius 0.6 when deflated to 5.0 when fully inflated.
            mainCollider.radius = 0.6f + 4.4f * inflateAmount;
            // The cheek reaches its top position once inflateAmount is 1/6 and scales from 0.45 to
            // 10. The eye starts rising only after inflateAmount passes 1/6 and the mouth only
            // after about 0.09.
            cheekR.localPosition = Vector3.Lerp(new Vector3(0.45f, 0, 0), new Vector3(0, 0.5f, 0), Mathf.Clamp01(inflateAmount * 6));
            cheekR.localScale = Vector3.Lerp(new Vector3(0.45f, 0.45f, 1f), new Vector3(10, 10, 1), inflateAmount);
            eye.localPosition = new Vector3(0, 1 + Mathf.Clamp01(-0.2f + inflateAmount * 1.2f) * 1.5f, 0) + wiggle * 0.5f;
            mouth.localPosition = Vector3.down * Mathf.Clamp01(-0.1f + inflateAmount * 1.1f) * 1.5f + new Vector3(wiggle.x, -wiggle.y, 0) * 0.3f;

            // The arm is reset to its start pose before being pulled toward the follow point, so
            // the lerp does not build on the last frame's result. It reaches the follow point
            // fully at inflateAmount 0.25.
            armR.localPosition = armStartPos;
            armR.position = Vector3.Lerp(armR.position, armFollowPos.position, Mathf.Clamp01(inflateAmount * 4));
            armR.localRotation = Quaternion.Euler(0, 0, 90 * inflateAmount + wiggle.y * 35);

            legR.localPosition = legStartPos;
            legR.position = Vector3.Lerp(legR.position, legFollowPos.position, Mathf.Clamp01(inflateAmount * 4));
            // The leg only wiggles while the body's center is less than 1 unit above the arena
            // floor.
            legR.localRotation = Quaternion.Euler(0, 0, 45 * inflateAmount + wiggle.y * 35 * Mathf.Clamp01((bossArea.areaBounds.min.y + 1 - body.position.y) * 0.5f));

            cheekOutline1R.localScale = new Vector3(cheekR.localScale.x + 0.2f, cheekR.localScale.y + 0.2f, 1);
            cheekOutline2R.localScale = new Vector3(cheekR.localScale.x + 0.4f, cheekR.localScale.y + 0.4f, 1);
            cheekOutline1R.localPosition = cheekOutline2R.localPosition = cheekR.localPosition;

            // The left side mirrors the right by negating x in position and scale, and z in
            // rotation.
            cheekL.localPosition = new Vector3(-cheekR.localPosition.x, cheekR.localPosition.y, cheekR.localPosition.z);
            cheekL.localScale = new Vector3(-cheekR.localScale.x, cheekR.localScale.y, cheekR.localScale.z);
            cheekOutline1L.localPosition = new Vector3(-cheekOutline1R.localPosition.x, cheekOutline1R.localPosition.y, cheekOutline1R.localPosition.z);
            cheekOutline1L.localScale = new Vector3(-cheekOutline1R.localScale.x, cheekOutline1R.localScale.y, cheekOutline1R.localScale.z);
            cheekOutline2L.localPosition = new Vector3(-cheekOutline2R.localPosition.x, cheekOutline2R.localPosition.y, cheekOutline2R.localPosition.z);
            cheekOutline2L.localScale = new Vector3(-cheekOutline2R.localScale.x, cheekOutline2R.localScale.y, cheekOutline2R.localScale.z);

            armL.localPosition = new Vector3(-armR.localPosition.x, armR.localPosition.y, armR.localPosition.z);
            armL.localRotation = Quaternion.Euler(0, 0, -(armR.localRotation.eulerAngles.z));

            legL.localPosition = new Vector3(-legR.localPosition.x, legR.localPosition.y, legR.localPosition.z);
            legL.localRotation = Quaternion.Euler(0, 0, -(legR.localRotation.eulerAngles.z));

            // Gravity is 0.01 per timescale unit. Horizontal speed is always zeroed, so x only
            // changes during the jump.
            speed.y -= 0.01f * RootScript.timescale;
            speed.x = 0;
            body.position += speed * RootScript.timescale;

            // The visual radius is 1 when deflated and 4.7 when fully inflated. It is used to keep
            // the body inside the arena's top and bottom.
            float visualRadius = 1 - inflateAmount * 0.3f + Mathf.Clamp01(-0.2f + inflateAmount * 1.2f) * 4;
            if (body.position.y + visualRadius > bossArea.areaBounds.max.y)
            {
                body.position = new Vector3(body.position.x, bossArea.areaBounds.max.y - visualRadius);
                speed.y = 0;
            }
            if (body.position.y - visualRadius < bossArea.areaBounds.min.y)
            {
                // The landing sound plays only on the frame of touchdown; onGround stays true
                // until the body leaves the floor.
                if (!onGround)
                {
                    SFX.Play(landingSound, body.position, 0.8f, 1.2f, 1, 1, false, 128);
                    onGround = true;
                }
                body.position = new Vector3(body.position.x, bossArea.areaBounds.min.y + visualRadius);
                speed.y = 0;
            }
            else
            {
                onGround = false;
            }

            // Contact damages the player within a radius that grows from 2 to 6 with inflation.
            if (Vector2.Distance((Vector2)PlayerScript.instance.transform.position, body.position) < 2 + inflateAmount * 4)
            {
                PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - body.position).normalized, Vector3.up, body.position);
            }
        }
    }

    bool onGround;

    Vector3 startPos;

    /// <summary>
    /// Consumes the hit flag every frame. Hits during the waiting state are cleared without doing
    /// damage.
    /// </summary>
    void LateUpdate()
    {
        if (!dead && hitScript.hit)
        {
            if (curMove != -2)
            {
                health -= hitScript.hitStrength;
                BossHealthBarScript.instance.SetHealth(health / maxHealth);
                EffectsScript.instance.WhiteFlash((Vector3)hitScript.hitPos - Vector3.forward * 0.2f, hitScript.hitDirection);

                // The final boss drops one weapon when its health reaches 0. The normal boss drops
                // one each time health falls under maxHealth/4 times the counter: with 160 health
                // that is below 120, then 80, then 40, as the counter goes from 3 down.
                if (finalBoss && health <= 0 || !finalBoss && health > 0 && health < (maxHealth / 4) * weaponSpawnHealthRef)
                {
                    // The drop spawns at the final boss object, or above the body at a height that
                    // grows with inflation.
                    PlayerScript.instance.SpawnRandomWeapon(finalBoss ? FinalBossScript.instance.transform.position : body.position + Vector3.up * (4 + inflateAmount * (finalBoss ? 0 : 4))).droppedByEnemyTimer = -300;
                    CameraScript.instance.Screenshake(0.8f);
                    weaponSpawnHealthRef--;
                }

                SFX.Play(bulletHitSound, hitScript.hitPos, 0.8f, 1.2f, 0.7f, 1);
                CameraScript.instance.Screenshake(0.05f);
                CameraScript.instance.ScreenshakePushback(hitScript.hitDirection * -0.35f);

                // Death hides the air lines and health bar, and stores the position for the
                // shaking in Update. It starts the blowing audio at volume 0 so Update can ramp
                // it. It counts the kill, queues achievement 17, and queues 10 when hurtNrOfTimes
                // is at most 0.
                if (health <= 0)
                {
                    for (int i = 0; i < airLines.Length; i++)
                    {
                        airLines[i].gameObject.SetActive(false);
                    }

                    BossHealthBarScript.instance.activated = false;

                    deadPos = body.position;
                    blowingAudioSource.volume = 0;
                    blowingAudioSource.Play();
                    EffectsScript.instance.Explosion(body.position, Vector3.up, false, 0);

                    RootScript.nrOfEnemiesKilled++;
                    RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(17);
                    if (RatingScreenScript.hurtNrOfTimes <= 0)
                    {
                        RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(10);
                    }

                    dead = true;
                }
            }

            hitScript.hit = false;
        }
    }

    float health;
    HitScript hitScript;
    AudioSource blowingAudioSource;
    AudioSource inhaleAudioSource;

    public AudioClip jumpSound;
    public AudioClip[] fireSounds;
    public AudioClip swooshSound;
    public AudioClip landingSound;
    public AudioClip bulletHitSound;
}
