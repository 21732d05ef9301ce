/*
 * Runs a saw-blade boss as a per-frame state machine keyed on curMove: −2 waits, −1 plays an
 * intro, 0 circles the arena centre, 1 chases the player, 2 hops and lands to release a wall
 * hugger, and 3 swings three extra blades as a sweeping arm. Update sets a target per move and,
 * unless a move sets overrideMovement, steers toward it with a damped spring. It then clamps the
 * body inside bossArea and applies contact damage. LateUpdate consumes hits flagged on HitScript,
 * lowering health, dropping weapons and starting death. After death, Update shakes the body and
 * fires the IO output.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class SawBossScript : MonoBehaviour
{
    #region Variables
    public bool finalBoss;
    Transform blade;
    SawBossEyeScript eye;
    Transform smallBlade;
    Transform smallerBlade;
    Transform smallestBlade;
    List<SawBossWallHuggerScript> wallHuggers = new List<SawBossWallHuggerScript>();
    internal bool hasBeenActivated;
    IOScript io;
    internal BossAreaScript bossArea;
    HitScript hitScript;
    float targetBladeSpinSpeed;
    float bladeSpinSpeed;
    Vector2 speed;
    float maxSpeed;
    Vector2 targetPos;
    bool overrideMovement;
    Vector3 startPos;
    int nrOfActiveWallHuggers;
    int maxAmountOfWallHuggers;
    float wallHuggerSpeedToUse;
    bool dead;
    float health;
    float maxHealth = 220;
    float deadTimer;
    Vector3 deadPos;
    int curMove = -2;
    int prevMove;
    int curMoveStage;
    bool changeMoveDoOnce;
    float timer;
    public AudioClip[] impactSounds;
    public AudioClip hurtPlayerSound;
    AudioSource bladeAudioSource;
    public AudioClip stompSound;
    public AudioClip spinSwoosh;
    /// <summary>
    /// Counts down a normal boss's weapon-drop thresholds: 3, 2 and 1 give drops below 75%, 50% and
    /// 25% of maxHealth.
    /// </summary>
    float weaponSpawnHealthRef = 3;
    #endregion Variables

    #region Methods
    /// <summary>
    /// Only positive moves are stored in prevMove, so idle's next choice depends on the last attack
    /// (1, 2 or 3) and never on −2, −1 or 0. Clearing stage, timer and the do-once flag lets each
    /// move start its sequence fresh.
    /// </summary>
    void ChangeMove(int moveNr)
    {
        if (curMove > 0)
        {
            prevMove = curMove;
        }
        curMove = moveNr;
        curMoveStage = 0;
        changeMoveDoOnce = false;
        timer = 0;
    }
    void OnEnable()
    {
        if (finalBoss)
        {
            if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game)
            {
                // On the first enable OnEnable runs before Start, so the zero check stores the
                // placed position. Later enables snap back to it and reset health and the dormant
                // move; the final boss gets such an enable after disabling itself in Start.
                if (startPos == Vector3.zero)
                {
                    startPos = transform.position;
                }
                else
                {
                    transform.position = startPos;
                }
                health = maxHealth;
                ChangeMove(-2);
            }
        }
    }
    void OnDisable()
    {
        if (finalBoss)
        {
            if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game)
            {
                // smallBlade is found in Start; the null test covers a disable that happens before
                // Start has run.
                if (smallBlade != null)
                {
                    smallBlade.gameObject.SetActive(false);
                    smallerBlade.gameObject.SetActive(false);
                    smallestBlade.gameObject.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Counts every spawn, then reuses the first inactive hugger in the pool. Only when all are
    /// active is entry 0 cloned under the same parent, given the boss area and added to the pool.
    /// </summary>
    void SpawnWallHugger(Vector2 pos, float speed)
    {
        nrOfActiveWallHuggers++;
        foreach (SawBossWallHuggerScript swhs in wallHuggers)
        {
            if (!swhs.gameObject.activeSelf)
            {
                swhs.DoActivate(pos, speed);
                return;
            }
        }

        SawBossWallHuggerScript swh = Instantiate(wallHuggers[0], transform.parent);
        swh.bossArea = bossArea;
        wallHuggers.Add(swh);
        swh.DoActivate(pos, speed);
    }
    #endregion Methods

    #region Mono
    // Use this for initialization
    void Start()
    {
        blade = transform.Find("Blade");
        smallBlade = transform.Find("SmallBlade"); smallBlade.gameObject.SetActive(false);
        smallerBlade = transform.Find("SmallerBlade"); smallerBlade.gameObject.SetActive(false);
        smallestBlade = transform.Find("SmallestBlade"); smallestBlade.gameObject.SetActive(false);
        io = GetComponent<IOScript>();
        bossArea = GetComponent<BossAreaScript>();
        hitScript = GetComponent<HitScript>();
        bladeAudioSource = GetComponent<AudioSource>();
        eye = transform.Find("Eye").GetComponent<SawBossEyeScript>();
        health = maxHealth;
        targetPos = transform.position;
        startPos = transform.position;
        // The child hugger becomes pool entry 0 and the clone template; it stays disabled until
        // SpawnWallHugger activates it.
        wallHuggers.Add(transform.Find("WallHugger").GetComponent<SawBossWallHuggerScript>());
        wallHuggers[0].bossArea = bossArea;
        wallHuggers[0].gameObject.SetActive(false);
        RootScript.nrOfEnemies++;

        if (finalBoss)
        {
            // The final boss builds its own arena from a zero-size box that Encapsulate grows: 23
            // tiles either side horizontally, 5 tiles below and 8 above its spawn point.
            float minXDist = 23 * LvlBuilderScript.tileSize;
            float maxXDist = 23 * LvlBuilderScript.tileSize;
            float maxYDist = 8 * LvlBuilderScript.tileSize;
            float minYDist = 5 * LvlBuilderScript.tileSize;
            bossArea.areaBounds = new Bounds(transform.position, Vector3.zero);
            bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x - minXDist, transform.position.y - minYDist, 0));
            bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x + maxXDist, transform.position.y + maxYDist, 0));
            // Both fields become 220 / 3 ≈ 73.3. The object then stays disabled until it is
            // enabled again, which runs OnEnable.
            health = maxHealth /= 3;
            gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (dead)
        {
            deadTimer += RootScript.timescale;
            // Shake amplitude ramps linearly from 0 to ±0.5 units over 120 ticks of
            // RootScript.timescale.
            transform.position = deadPos + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f)) * Mathf.Clamp01(deadTimer / 120);
            // A normal boss shakes for more than 160 ticks before its output fires and it
            // explodes; the final boss does this on its first dead frame.
            if (deadTimer > 160 || finalBoss)
            {
                io.ActivateOutput();
                EffectsScript.instance.Explosion(transform.position, Vector3.up, false, 10);
                gameObject.SetActive(false);
            }
        }
        else if (!LvlEditorScript.editMode)
        {
            // These defaults are reset every frame, so each move only sets what differs from them.
            targetBladeSpinSpeed = 5;
            maxSpeed = 0.2f;
            overrideMovement = false;
            float healthPerc = Mathf.Clamp01(health / maxHealth);
            // The hugger allowance grows as health falls: at 100% health ceil(0) = 0, at 90%
            // ceil(0.3) = 1, at 50% ceil(1.5) = 2, below one third 3.
            maxAmountOfWallHuggers = Mathf.CeilToInt((1 - healthPerc) * 3);
            if (curMove != -2)
            {
                CameraScript.instance.FocusOnPos(bossArea.areaBounds.center + Vector3.up, new Vector2(0.5f, 0.65f));
            }
            if (curMove == -2)
            {
                targetBladeSpinSpeed = 1f;
                // The final boss skips waiting for an IO input and starts at once.
                if (io.IsInputActive() || finalBoss)
                {
                    hasBeenActivated = true;
                    ChangeMove(-1);
                }
                targetPos = startPos + new Vector3(Mathf.Cos(Time.time) * 1.5f, Mathf.Sin(Time.time) * 1.5f);
            }
            else if (curMove == -1)//START SEQUENCE
            {
                if (!changeMoveDoOnce)
                {
                    BossHealthBarScript.instance.DoActivate(LocalizationManager.GetTranslation("gBoss5"), false);
                    // The final boss leaves the intro immediately. ChangeMove clears the do-once
                    // flag, so the line below sets it again, and the rest of this branch still
                    // runs once before idle takes over next frame.
                    if (finalBoss)
                    {
                        CameraScript.instance.Screenshake(1f);
                        ChangeMove(0);
                    }
                    changeMoveDoOnce = true;
                }
                targetBladeSpinSpeed = 10;
                timer += RootScript.timescale;
                if (timer < 60)
                {
                    CameraScript.instance.Screenshake(0.4f);
                }
                // A normal boss spins up and shakes the camera for 60 ticks, then waits until tick
                // 120 before going idle.
                if (timer > 120)
                {
                    ChangeMove(0);
                }
            }
            else if (curMove == 0)//IDLE
            {
                if (!changeMoveDoOnce)
                {
                    changeMoveDoOnce = true;
                }
                targetPos = bossArea.areaBounds.center + new Vector3(Mathf.Cos(Time.time * 1.5f) * 3, Mathf.Sin(Time.time * 1.5f) * 3);
                
                timer += RootScript.timescale;
                // Idle lasts 300 ticks at full health and 120 at zero. After circling comes the
                // blade arm. After the blade arm, a normal boss spawns a hugger if it is below its
                // allowance, otherwise it circles again. After a hugger, or at the start, it
                // circles.
                if (timer > 120 + 180 * healthPerc)
                {
                    if (prevMove == 1)
                    {
                        ChangeMove(3);
                    }
                    else if (!finalBoss && prevMove == 3 && nrOfActiveWallHuggers < maxAmountOfWallHuggers)
                    {
                        ChangeMove(2);
                    }
                    else
                    {
                        ChangeMove(1);
                    }
                }
            }
            else if (curMove == 1)//CIRCLING PLAYER
            {
                if (!changeMoveDoOnce)
                {
                    changeMoveDoOnce = true;
                }
                maxSpeed = 0.3f;
                targetPos = PlayerScript.instance.transform.position;
                timer += RootScript.timescale;
                // Chasing lasts 200 ticks at full health and 250 at zero health.
                if (timer > (250 - 50 * healthPerc))
                {
                    ChangeMove(0);
                }
            }
            else if (curMove == 2)//SPAWN WALL HUGGER
            {
                if (curMoveStage == 0)
                {
                    targetPos = (Vector2)bossArea.areaBounds.center;
                    maxSpeed = 0.4f;
                    // The 20-tick wind-up only counts while the body is within 6 units of the
                    // centre.
                    if (Vector2.Distance(targetPos, transform.position) < 6)
                    {
                        timer += RootScript.timescale;
                        if (timer > 20)
                        {
                            // The hop starts at 0.4 upward and loses 0.025 per tick, so it rises
                            // for 16 ticks before falling.
                            speed = Vector2.up * 0.4f;
                            curMoveStage = 1;
                            timer = 0;
                        }
                    }
                }
                else if (curMoveStage == 1)
                {
                    overrideMovement = true;
                    speed.y -= 0.025f * RootScript.timescale;
                    transform.position += (Vector3)speed * RootScript.timescale;
                    // The landing check sits 2.1 above the floor, while the bounds clamp below
                    // stops the body 2 above it, so the check is always reached.
                    if (transform.position.y <= bossArea.areaBounds.min.y + 2.1f)
                    {
                        CameraScript.instance.Screenshake(0.8f);
                        // The direction is chosen once, from the player's side at the first
                        // landing (0.3 when the player is to the right), and kept for later
                        // huggers.
                        if (wallHuggerSpeedToUse == 0)
                        {
                            wallHuggerSpeedToUse = (PlayerScript.instance.transform.position.x > transform.position.x) ? 0.3f : -0.3f;
                        }
                        SpawnWallHugger(new Vector2(transform.position.x, bossArea.areaBounds.min.y), wallHuggerSpeedToUse);
                        SFX.Play(stompSound, transform.position, 0.8f, 0.9f, 0.9f);
                        curMoveStage = 2;
                        timer = 0;
                    }
                    targetBladeSpinSpeed = 9;
                }
                else if (curMoveStage == 2)
                {
                    targetBladeSpinSpeed = 2;
                    overrideMovement = true;
                    timer += RootScript.timescale;
                    // The rest lasts 30 ticks at zero health and up to 180 at full. Below 30%
                    // health another hop follows at once if the allowance permits.
                    if (timer > 30 + 150 * healthPerc)
                    {
                        if (healthPerc < 0.3f && nrOfActiveWallHuggers < maxAmountOfWallHuggers)
                        {
                            ChangeMove(2);
                        }
                        else
                        {
                            ChangeMove(0);
                        }
                    }
                }
            }
            else if (curMove == 3)//WHOLE BLADE MOVE
            {
                if (!changeMoveDoOnce)
                {
                    // The three extra blades start stacked on the body and are shown once per
                    // move.
                    smallerBlade.localPosition = smallestBlade.localPosition = smallBlade.localPosition = Vector3.zero;
                    smallBlade.gameObject.SetActive(true);
                    smallerBlade.gameObject.SetActive(true);
                    smallestBlade.gameObject.SetActive(true);
                    changeMoveDoOnce = true;
                }
                // Each blade has its own contact radius (2.5, 2, 2); the hurt sound plays at most
                // once per frame even if several blades land a hit.
                bool hitPlayer = false;
                if (Vector2.Distance(PlayerScript.instance.transform.position, smallBlade.position) < 2.5f)
                {
                    PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - smallBlade.position).normalized, Vector3.up, transform.position);
                    if (PlayerScript.instance.hitScript.hit)
                    {
                        hitPlayer = true;
                    }
                }
                if (Vector2.Distance(PlayerScript.instance.transform.position, smallerBlade.position) < 2f)
                {
                    PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - smallerBlade.position).normalized, Vector3.up, transform.position);
                    if (PlayerScript.instance.hitScript.hit)
                    {
                        hitPlayer = true;
                    }
                }
                if (Vector2.Distance(PlayerScript.instance.transform.position, smallestBlade.position) < 2f)
                {
                    PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - smallestBlade.position).normalized, Vector3.up, transform.position);
                    if (PlayerScript.instance.hitScript.hit)
                    {
                        hitPlayer = true;
                    }
                }
                if (hitPlayer)
                {
                    SFX.Play(hurtPlayerSound, PlayerScript.instance.transform.position, 0.9f, 1.1f, 0.8f);
                }
                if (curMoveStage == 0)
                {
                    maxSpeed = 0.3f;
                    // Stage 0 steers to 12 units inside the right edge. Stage 2's sway starts
                    // exactly there, because sin(π/2) = 1 gives centre + (extents.x − 12).
                    targetPos = new Vector2(bossArea.areaBounds.max.x - 12, bossArea.areaBounds.center.y);
                    if (transform.position.x > targetPos.x)
                    {
                        curMoveStage = 1;
                    }
                }
                else if (curMoveStage == 1)
                {
                    timer += RootScript.timescale;
                    // The blades slide out to radii 5.25, 9.25 and 12.25 over 40, 60 and 80 ticks,
                    // forming a straight arm pointing up; stage 2 begins after tick 120.
                    smallBlade.localPosition = Vector3.up * 5.25f * Mathf.Clamp01(timer / 40);
                    smallerBlade.localPosition = Vector3.up * 9.25f * Mathf.Clamp01(timer / 60);
                    smallestBlade.localPosition = Vector3.up * 12.25f * Mathf.Clamp01(timer / 80);
                    if (timer > 120)
                    {
                        timer = 0;
                        curMoveStage = 2;
                    }
                }
                else if (curMoveStage == 2)
                {                    
                    smallerBlade.localRotation = smallestBlade.localRotation = smallBlade.localRotation = blade.localRotation;
                    // The timer now falls by timescale/60 per frame, so the phase drops by
                    // timescale/20 radians per frame, matching the offset in the swoosh test
                    // below. Starting at π/2 points the arm straight up and turns it clockwise.
                    timer -= RootScript.timescale / 60f;
                    float bladeMoveMult = 1.5707964f;//90 degrees
                    float bladeMovePhase = timer * 3 + bladeMoveMult;
                    smallBlade.localPosition = new Vector3(Mathf.Cos(bladeMovePhase) * 5.25f, Mathf.Sin(bladeMovePhase) * 5.25f);
                    smallerBlade.localPosition = new Vector3(Mathf.Cos(bladeMovePhase) * 9.25f, Mathf.Sin(bladeMovePhase) * 9.25f);
                    smallestBlade.localPosition = new Vector3(Mathf.Cos(bladeMovePhase) * 12.25f, Mathf.Sin(bladeMovePhase) * 12.25f);
                    // True only on the frame the phase wraps past 0 degrees (the phase falls each
                    // frame, so the wrapped angle becomes larger than last frame's), so the swoosh
                    // plays once per turn.
                    if (Mathf.Repeat(bladeMovePhase * Mathf.Rad2Deg, 360) > Mathf.Repeat((bladeMovePhase + RootScript.timescale / 20f) * Mathf.Rad2Deg, 360))
                    {
                        SFX.Play(spinSwoosh, smallestBlade.position, 0.8f, 1.1f, 0.7f);
                    }
                    overrideMovement = true;
                    // The body sways horizontally between centre ± (extents.x − 12) at a quarter
                    // of the arm's angular rate. It is placed directly through Dampen.Damp rather
                    // than by the spring.
                    targetPos = new Vector2(bossArea.areaBounds.center.x + Mathf.Sin(bladeMoveMult + timer * 0.75f) * (bossArea.areaBounds.extents.x - 12), bossArea.areaBounds.center.y);
                    transform.position = Dampen.Damp(targetPos, (Vector2)transform.position, 0.1f);
                    // The sweep ends once the timer passes −8: at timescale 1 that takes 480
                    // frames and turns the arm through 24 radians, about 3.8 turns.
                    if (timer < -8)
                    {
                        timer = 0;
                        curMoveStage = 3;
                    }
                }
                else if (curMoveStage == 3)
                {
                    timer += RootScript.timescale;
                    // The blades ease back onto the body for 90 ticks, then are hidden before the
                    // return to idle.
                    smallBlade.localPosition = Dampen.Damp(Vector3.zero, smallBlade.localPosition, 0.2f);
                    smallerBlade.localPosition = Dampen.Damp(Vector3.zero, smallerBlade.localPosition, 0.3f);
                    smallestBlade.localPosition = Dampen.Damp(Vector3.zero, smallestBlade.localPosition, 0.35f);
                    if (timer > 90)
                    {
                       
                        smallBlade.gameObject.SetActive(false);
                        smallerBlade.gameObject.SetActive(false);
                        smallestBlade.gameObject.SetActive(false);
                        ChangeMove(0);
                        
                    }
                }
            }
            if (!overrideMovement)
            {
                // Spring steering: acceleration is 0.0025 × the distance to the target per tick,
                // so a target 10 units away adds 0.025. Speed then decays by 0.995 per tick,
                // raised to timescale so it compounds per tick, and is capped at the move's
                // maxSpeed.
                speed += (targetPos - (Vector2)transform.position) * 0.0025f * RootScript.timescale;
                speed *= Mathf.Pow(0.995f, RootScript.timescale);
                speed = Vector2.ClampMagnitude(speed, maxSpeed);
                transform.position += (Vector3)speed * RootScript.timescale;
            }
            // This runs even when a move overrides movement, keeping the body's centre 2 units
            // inside the arena on every side.
            transform.position = new Vector3(Mathf.Clamp(transform.position.x, bossArea.areaBounds.min.x + 2, bossArea.areaBounds.max.x - 2), Mathf.Clamp(transform.position.y, bossArea.areaBounds.min.y + 2, bossArea.areaBounds.max.y - 2));
            
            //DAMAGE PLAYER
            if (Vector2.Distance(PlayerScript.instance.transform.position, transform.position) < 3.25f)
            {
                // Contact range is 3.25 units; the sound plays only if HitScript reports that the
                // hit landed.
                PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - transform.position).normalized, Vector3.up, transform.position);
                if (PlayerScript.instance.hitScript.hit)
                {
                    SFX.Play(hurtPlayerSound, PlayerScript.instance.transform.position, 0.9f, 1.1f, 0.8f);
                }
            }

            bladeSpinSpeed = Dampen.Damp(targetBladeSpinSpeed, bladeSpinSpeed, 0.1f);
            blade.localRotation *= Quaternion.Euler(0, 0, bladeSpinSpeed * RootScript.timescale);
            // Pitch follows spin: a spin of 5 gives 1, clamped to 0.4–2, plus the current speed.
            // Volume reuses the same value.
            float audioPitch = Mathf.Clamp(bladeSpinSpeed / 5, 0.4f, 2) + speed.magnitude;
            bladeAudioSource.pitch = audioPitch;
            bladeAudioSource.volume = audioPitch;
            eye.engaged = hasBeenActivated;

        }

    }
    private void LateUpdate()
    {
        if (!dead)
        {
            if (hitScript.hit)
            {
                // Hits while dormant cost no health, but the flag is still cleared below so the
                // hit does not carry over.
                if (curMove != -2)
                {
                    health -= hitScript.hitStrength;
                    BossHealthBarScript.instance.SetHealth(health / maxHealth);
                    EffectsScript.instance.WhiteFlash((Vector3)hitScript.hitPos - Vector3.forward * 0.2f, hitScript.hitDirection);
                    // A normal boss drops a weapon when health is still positive but below
                    // maxHealth/4 × weaponSpawnHealthRef: first under 165, then 110, then 55.
                    // After the third drop the threshold is 0, so no more drops follow. Only one
                    // threshold is used per hit, so a hit that skips two leaves the next drop for
                    // the following hit. The final boss drops only on its killing blow.
                    if ((finalBoss && health <= 0) || (!finalBoss && health > 0 && health < (maxHealth / 4) * weaponSpawnHealthRef))
                    {
                        // For a normal boss the inner offset term always evaluates to 4 units up.
                        PlayerScript.instance.SpawnRandomWeapon(finalBoss ? FinalBossScript.instance.transform.position : transform.position + Vector3.up * (finalBoss ? 0 : 4)).droppedByEnemyTimer = -300;
                        CameraScript.instance.Screenshake(0.8f);
                        weaponSpawnHealthRef--;
                    }
                    CameraScript.instance.Screenshake(0.05f);
                    CameraScript.instance.ScreenshakePushback(hitScript.hitDirection * -0.35f);
                    SFX.Play(impactSounds, transform.position, 0.9f, 1.1f, 0.8f);
                    if (health <= 0)
                    {
                        BossHealthBarScript.instance.activated = false;
                        SFX.Play(BossHealthBarScript.instance.deadSound, transform.position, 0.9f, 1.1f, 0.8f);
                        deadPos = transform.position;
                        // Death disables every pooled hugger, active or not, with an explosion at
                        // each.
                        foreach (SawBossWallHuggerScript w in wallHuggers)
                        {
                            EffectsScript.instance.Explosion(w.transform.position, Vector3.up, false, 2);
                            w.gameObject.SetActive(false);
                        }

                        smallBlade.gameObject.SetActive(false);
                        smallerBlade.gameObject.SetActive(false);
                        smallestBlade.gameObject.SetActive(false);
                        RootScript.nrOfEnemiesKilled++;
                        RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(11);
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
    }
    #endregion Mono
}
