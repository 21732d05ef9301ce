/*
 * Runs the final boss fight as a frame-driven state machine keyed by curMove, which Update
 * advances and keeps in step with Animator clips through PlayAnim and HasAnimFinished. ChangeMove
 * is the only place that switches state; it resets the per-move timer, stage and one-shot flag.
 * Public methods such as SpawnEnemies, Vomit, FingerGun and StartSprinkle carry out attack effects
 * and read state the current move prepared, for example shotsFired or curMoveStage. LateUpdate
 * turns hits on child HitScripts into damage and death, and drives the roar and movement audio.
 * Checkpoint events save and restore health and the vomit-boss index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Events;
using I2.Loc;
using System;
using UnityEngine.Assertions;

public class FinalBossScript : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it points at whichever boss awoke last.
    /// </summary>
    public static FinalBossScript instance;

    /// <summary>
    /// Boulder pool: the template child found in Start plus 30 clones, 31 in all, used round-robin
    /// by MakeItRain through curBoulder.
    /// </summary>
    List<BoulderScript> boulders = new List<BoulderScript>();
    private float checkpointHealth;

    List<EnemyScript> spawnedEnemies = new List<EnemyScript>();


    [Header("Bosses")]
    public GameObject[] vomitBosses;

    [Header("Misc")]
    public GameObject bombRef;
    public Transform sprinklePos;
    public Transform sprinklePosL;

    public List<GameObject> enemyRefs;

    private Animator theAnimator;
    public Transform eyeGlow;

    [HideInInspector]
    private Vector3 eyeGlowStartPos;

    public Material outlineMaterial;

    [HideInInspector]
    private Color outlineMaterialStartColor;

    public Light faceLight;

    /// <summary>
    /// Holds the last attack move (1 to 8), so Idle can pick the next one in order. Vomit (9) and
    /// non-attack states are never stored here.
    /// </summary>
    private int prevMove;
    private int curMove = -2;
    /*
        -2 = Null - Lvl start
        -1 = Wakeup
        0  = Idle
        1  = Attack_L
        2  = Attack_R
        3  = FAttack
        4  = RainFire
        5  = Spawn Skeletones
        6  = Sprinkle Bombs
        7  = Sprinkle Inverted
        8  = Finger Gun
        9  = Vomit Boss
    */
    private int curMoveStage;
    [HideInInspector]
    private int curBoulder;

    [Header("Audio")]
    private AudioSource generalMovementAudio;
    public Transform[] generalMovementAudioTransforms;
    /// <summary>
    /// Positions of generalMovementAudioTransforms from the previous LateUpdate, used to measure
    /// how far the skull moved per frame.
    /// </summary>
    private Vector3[] generalMovementAudioTransformsPrevPos;

    private AudioSource mouthRoarAudio;
    public Transform jaw;
    public Transform jawGlow;
    /// <summary>
    /// Roar loudness envelope: it jumps up at once to match the jaw opening and decays slowly when
    /// the jaw closes.
    /// </summary>
    private float roarAudioValue;

    private AudioSource sprinkleAudio;

    public AudioClip impactSound;
    public AudioClip rockFallSound;
    public AudioClip snapSpawnSound;
    public AudioClip[] fingerGunSound;
    public AudioClip bulletHitSound;

    /// <summary>
    /// Runs from 0 to 1 and scales the camera framing, so the view eases out when the fight starts
    /// and eases back in after death.
    /// </summary>
    private float zoomOutTimer;

    internal bool fullyDead;


    private GameObject currentlyVomitedBoss;
    /// <summary>
    /// Index of the next vomitBosses entry to activate. Vomit increments it, and the checkpoint
    /// saves and restores it.
    /// </summary>
    private int vomitBossNr;
    private int checkpointVomitBossNr;


    /// <summary>
    /// ChangeMove clears this flag, so each state's first-frame setup, such as starting its clip,
    /// runs exactly once.
    /// </summary>
    private bool changeMoveDoOnce;
    private float timer;
    private int shotsFired;
    private bool haveDroppedBombs;

    private bool doSprinkle;
    private float sprinkleTimer;

    private bool hasBeenActivated;

    public IOScript io;
    public IOScript startedDyingIOScript;

    private string curAnimName = "";
    /// <summary>
    /// Serves as the crossfade length in PlayAnim and as the time-before-end threshold in
    /// HasAnimFinished. HasAnimFinished overwrites it, so the next crossfade uses whatever
    /// threshold was checked last.
    /// </summary>
    private float animTransitionTime = 0.5f;
    private bool hasTransitionedToAnim;

    private BossAreaScript bossArea;
    private HitScript[] hitScripts;
    private Collider2D[] colliders;

    private float health;
    /// <summary>
    /// Idle timing and the vomit threshold divide by the literal 400 rather than this constant, so
    /// both must change together.
    /// </summary>
    private const float maxHealth = 400f;

    private bool dead;
    private float deadTimer;
    private Vector3 deadPos;
    private float deadExplosionTimer;

    void Awake()
    {
        instance = this;
    }

    void CheckpointSave()
    {
        checkpointHealth = health;
        checkpointVomitBossNr = vomitBossNr;
    }

    void CheckpointLoad()
    {
        // Before the fight has started there is nothing to reset, so loading leaves the dormant
        // boss alone.
        if (!hasBeenActivated)
        {
            return;
        }

        // With the load flag, prevMove is also set to 0 and the one-shot flag is set, so Idle does
        // not crossfade. Play switches to Idle instantly, and the attack rotation restarts from
        // move 1.
        ChangeMove(0, true);

        curAnimName = "Idle";
        theAnimator.Play("Idle");


        health = checkpointHealth;
        vomitBossNr = checkpointVomitBossNr;

        //it's new boss health system time
        BossHealthBarScript.instance.DoActivate(I2.Loc.LocalizationManager.GetTranslation("gBoss9"), true);
        BossHealthBarScript.instance.SetHealth(((float)health) / maxHealth);

        outlineMaterial.SetColor("_OutlineColor", new Color(outlineMaterialStartColor.r, outlineMaterialStartColor.g, outlineMaterialStartColor.b, 1));


        // Any vomited boss still active is hidden. vomitBossNr was restored above, so the
        // interrupted boss is vomited again later.
        foreach (GameObject g in vomitBosses)
        {
            g.SetActive(false);
        }

        foreach (BoulderScript g in boulders)
        {
            g.gameObject.SetActive(false);
            g.ResetBoulder();
        }

        // Entries already destroyed compare equal to null in Unity and are skipped.
        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            if (spawnedEnemies[i] != null)
            {
                Destroy(spawnedEnemies[i].gameObject);
            }
          
        }
        spawnedEnemies.Clear();

        PlayerScript.instance.transform.position = transform.position;
    }

    public void MakeItRain()
    {
        CameraScript.instance.Screenshake(0.8f);

        SFX.Play(impactSound, transform.position, 0.7f, 1.1f, 0.9f);
        SFX.Play(rockFallSound, transform.position, 0.7f, 1.4f, 0.7f);

        // Drops 8 boulders. The first falls at the player's x and the rest at random x inside the
        // arena, all starting 15 to 30 units above the arena top.
        for (int i = 0; i < 8; i++)
        {
            boulders[curBoulder].floorYPos = bossArea.areaBounds.min.y;

            if (i == 0)
            {
                boulders[curBoulder].transform.position = new Vector3(PlayerScript.instance.transform.position.x, bossArea.areaBounds.max.y + 15 + UnityEngine.Random.value * 15, 0);
            }
            else
            {
                boulders[curBoulder].transform.position = new Vector3(UnityEngine.Random.Range(bossArea.areaBounds.min.x, bossArea.areaBounds.max.x), bossArea.areaBounds.max.y + 15 + UnityEngine.Random.value * 15, 0);
            }

            boulders[curBoulder].gameObject.SetActive(true);

            // Mathf.Repeat wraps the index, so with 31 boulders the index after 30 is 0.
            curBoulder = (int)Mathf.Repeat(curBoulder+1, boulders.Count);
        }
    }

    public void SpawnEnemies()
    {
        // Setting stage 1 is what lets move 5 start checking whether the spawned enemies are dead.
        // Until then that state only waits.
        curMoveStage = 1;

        SFX.Play(snapSpawnSound, transform.position, 0.9f, 1.1f, 0.8f);

        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            if (spawnedEnemies[i] != null)
            {
                Destroy(spawnedEnemies[i].gameObject);
            }
        }
        spawnedEnemies.Clear();
        
        {
            // Eight enemies are placed on a half circle above the player: ang = i / 7 * 180
            // degrees, so i = 0 is right (0°), i = 3 is about 77° and i = 7 is left (180°). The
            // radius is random between 18 and 28.
            int s = 8;

            for (int i = 0; i < s; i++)
            {
                float ang = ((float)i / (s - 1)) * 180 * Mathf.Deg2Rad;

                Vector3 spawnPos = PlayerScript.instance.transform.position + new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0) * UnityEngine.Random.Range(22 - 4f, 22 + 6f);

                // Only x is clamped into the arena, with a 1-unit margin. y can still land above
                // the arena top.
                spawnPos.x = Mathf.Clamp(spawnPos.x, bossArea.areaBounds.min.x + 1, bossArea.areaBounds.max.x - 1);

                EffectsScript.instance.Smoke(spawnPos, Vector3.up);
                EffectsScript.instance.Sparks(spawnPos, Vector3.up);
                EffectsScript.instance.MuzzleFlashBig(spawnPos, Vector3.up);

                EnemyScript newEnemySc = Instantiate(enemyRefs[UnityEngine.Random.Range(0, enemyRefs.Count)], spawnPos, Quaternion.Euler(0, 0, 0), LvlBuilderScript.instance.lvlHolder.transform).GetComponent<EnemyScript>();
                newEnemySc.disableWeaponSpawn = true;

                newEnemySc.GetComponent<FakePhysics>().speed = new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(0.05f, 0.2f), 0);

                AiScript newAI = newEnemySc.GetComponent<AiScript>();
                // The spawned AI starts out already aware of the player and aimed at the player's
                // current position.
                newAI.hasSeenPlayer = true;
                newAI.attentionPos = PlayerScript.instance.transform.position;

                spawnedEnemies.Add(newEnemySc);
            }
        }
    }

    public void Vomit()
    {
        BossHealthBarScript.instance.SetHealth(1);

        // Indexes vomitBosses without a bounds check. Idle only chooses move 9 while vomitBossNr <
        // vomitBosses.Length. Move 9 then waits until this object deactivates.
        currentlyVomitedBoss = vomitBosses[vomitBossNr];
        currentlyVomitedBoss.SetActive(true);
        vomitBossNr++;
    }

    public void FingerGun()
    {
        CameraScript.instance.Screenshake(0.6f);

        // Each call moves the origin around the player by 60 degrees: shot 0 at 0°, 1 at 60°, 2 at
        // 120°, 3 at 180°, at distance 26. Move 8 resets shotsFired to 0 on entry.
        float ang = ((float)shotsFired / 3) * 180 * Mathf.Deg2Rad;

        Vector3 startPos = PlayerScript.instance.transform.position + new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0) * 26;
        startPos.x = Mathf.Clamp(startPos.x, bossArea.areaBounds.min.x + 1, bossArea.areaBounds.max.x - 1);


        int bulletNr = 12;

        // Twelve bullets in a full ring, 30 degrees apart.
        for (int i = 0; i < bulletNr; i++) 
        {
            float bulletAng = ((float)i / bulletNr) * 360 * Mathf.Deg2Rad;

            BulletScript.FireBullet(startPos, new Vector3(Mathf.Cos(bulletAng), Mathf.Sin(bulletAng), 0), 0.25f, 1, 1f, 50, 0, true, false, true);
        }


        EffectsScript.instance.WhiteFlash(startPos, Vector3.up);
        SFX.Play(fingerGunSound, startPos, 0.8f, 1.2f, 0.8f);

        shotsFired++;
    }

    public void StartSprinkle()
    {
        doSprinkle = true;
        // A zero timer makes the first bomb or bullet fire on the next frame. The audio starts
        // silent and the active move fades it in.
        sprinkleTimer = 0;

        sprinkleAudio.volume = 0;
        sprinkleAudio.Play();
    }

    public void StopSprinkle()
    {
        sprinkleAudio.Stop();
        doSprinkle = false;
    }


    void ChangeMove(int moveNr, bool isCheckpointLoad = false)
    {
        // Idle (0), wakeup (-1) and vomit (9) are not recorded, so the rotation picks up where it
        // left off after a vomit.
        if (curMove > 0 && curMove != 9)
        {
            prevMove = curMove;
        }

        curMove = moveNr;
        if (isCheckpointLoad)
        {
            prevMove = curMove;
            changeMoveDoOnce = true;
        }
        else
        {
            changeMoveDoOnce = false;
        }

        // Clears doSprinkle so a new move never inherits sprinkle spawning from the previous one.
        curMoveStage = 0;
        timer = 0;
        hasTransitionedToAnim = false;
        doSprinkle = false;
    }

    void PlayAnim(string animName)
    {
        curAnimName = animName;

        theAnimator.CrossFadeInFixedTime(curAnimName, animTransitionTime);
    }

    bool HasAnimFinished(float startTransitionWhenTimeRemains = 0.5f, string animName = "")
    {
        if (animName == "")
        {
            animName = curAnimName;
        }

        // This call also sets the crossfade length for the next PlayAnim.
        animTransitionTime = startTransitionWhenTimeRemains;

        AnimatorStateInfo animInfo = theAnimator.GetCurrentAnimatorStateInfo(0);

        // Elapsed seconds in the clip. Example: a 3 s clip with a 0.5 threshold reports finished
        // from 2.5 s on.
        float time = animInfo.normalizedTime * animInfo.length;

        // During a crossfade the current state is still the outgoing clip, so the name check stops
        // its ending from counting. An empty curAnimName, as during wakeup, matches any state.
        return ((animName == "" || animInfo.IsName(animName)) && time >= animInfo.length - animTransitionTime);
    }

    // Start is called before the first frame update
    void Start()
    {
        theAnimator = transform.Find("Skulll_HighRes_Background").GetComponent<Animator>();
        // The skull stays frozen until the fight starts. From then on Update sets the speed every
        // frame.
        theAnimator.speed = 0;

        generalMovementAudio = GetComponent<AudioSource>();
        generalMovementAudioTransformsPrevPos = new Vector3[generalMovementAudioTransforms.Length];

        mouthRoarAudio = transform.Find("MouthRoarAudio").GetComponent<AudioSource>();

        sprinkleAudio = transform.Find("SprinkleAudio").GetComponent<AudioSource>();

        eyeGlowStartPos = eyeGlow.localPosition;
        // Dormant look: the eye glow is pushed 1.5 back in z, the light is off and the outline is
        // transparent. Wakeup damps the glow and light back, and sets the outline alpha after 260
        // units.
        eyeGlow.localPosition = Vector3.forward * 1.5f;
        faceLight.intensity = 0;
        outlineMaterialStartColor = outlineMaterial.GetColor("_OutlineColor");
        outlineMaterial.SetColor("_OutlineColor", new Color(outlineMaterialStartColor.r, outlineMaterialStartColor.g, outlineMaterialStartColor.b, 0));


        // Counts the boss as an enemy, which matches setting the killed count equal to the enemy
        // count on death.
        RootScript.nrOfEnemies++;

        bossArea = GetComponent<BossAreaScript>();

        hitScripts = GetComponentsInChildren<HitScript>();
        // colliders[i] belongs to hitScripts[i]. Both arrays have the same length.
        colliders = new Collider2D[hitScripts.Length];

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i] = hitScripts[i].GetComponent<Collider2D>();
        }
      

        health = maxHealth;

        boulders.Add(transform.Find("Boulder").GetComponent<BoulderScript>());
        // The template is detached from the boss and parented to lvlHolder before cloning, so
        // every clone lives under lvlHolder.
        boulders[0].transform.parent = LvlBuilderScript.instance.lvlHolder.transform;
        boulders[0].gameObject.SetActive(false);

        for (int i = 0; i < 30; i++)
        {
            boulders.Add(Instantiate(boulders[0].gameObject, LvlBuilderScript.instance.lvlHolder.transform).GetComponent<BoulderScript>());
        }

        MusicMixerScript.instance.ChangeSong(true);

        // The checkpoint events are static. OnDestroy removes these listeners so a destroyed boss
        // is not called back.
        CheckpointHandlerScript.CheckpointSaved.AddListener(CheckpointSave);
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoad);
    }

    void OnDestroy()
    {
        CheckpointHandlerScript.CheckpointSaved.RemoveListener(CheckpointSave);
        CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoad);
    }

    // Update is called once per frame
    void Update()
    {
        if (dead)
        {
            // deadTimer counts in timescale-scaled frames. The dying sequence lasts 240 of them.
            deadTimer += RootScript.timescale;

            startedDyingIOScript.ActivateOutput();

            

            if (deadTimer < 240)
            {
                CameraScript.instance.Screenshake(0.3f);

                // v runs from 0 to 1 over 240 units. At deadTimer 120 the light is at 500, the jaw
                // glow at half scale and the eye glow halfway back.
                float v = deadTimer / 240;
                eyeGlow.localPosition = Vector3.Lerp( eyeGlowStartPos, Vector3.forward * 1.5f, v);

                faceLight.intensity = 1000 * (1 - v);

                jawGlow.localScale = Vector3.one * (1 - v);


                deadExplosionTimer -= RootScript.timescale;
                if (deadExplosionTimer <= 0)
                {
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        EffectsScript.instance.Explosion(transform.position + new Vector3(UnityEngine.Random.Range(-18f, 18f), UnityEngine.Random.Range(4f, 25f), 0), Vector3.up, false, 0);
                    }
                    else
                    {
                        EffectsScript.instance.ExplosionSmall(transform.position + new Vector3(UnityEngine.Random.Range(-18f, 18f), UnityEngine.Random.Range(4f, 25f), 0), Vector3.up, false, 0);
                    }

                    // The next random explosion comes 10 to 50 units later, placed within ±18 in x
                    // and 4 to 25 in y of the boss.
                    deadExplosionTimer = UnityEngine.Random.Range(10f, 50f);
                }
            }
            else
            {
                // After the shake phase, the camera eases back (zoomOutTimer drops by 1/180 per
                // unit) and io fires, but only once fullyDead is set and BloodMagicScript has
                // finished its animation.
                if (fullyDead && BloodMagicScript.instance.finishedAnim)
                {
                    zoomOutTimer = Mathf.Clamp01(zoomOutTimer - 1f / 180f * RootScript.timescale);

                    io.ActivateOutput();
                }
            }


            CameraScript.instance.FocusOnPos(bossArea.areaBounds.center + Vector3.up * 9, new Vector2(0.5f, 0.65f) * zoomOutTimer, 14 * zoomOutTimer);

            return;
        }

        if (RootScript.rootInstance.debugMode)
        {
            if (Input.GetKeyDown(KeyCode.K))
            {
                // Death is only checked when LateUpdate processes a hit, so the boss dies on the
                // next hit after this.
                health = 0;
            }
        }

        if (curMove != -2)
        {
            CameraScript.instance.FocusOnPos(bossArea.areaBounds.center + Vector3.up * 9, new Vector2(0.5f, 0.65f) * zoomOutTimer, 14*zoomOutTimer);
            zoomOutTimer = Mathf.Clamp01(zoomOutTimer + 1f / 180f * RootScript.timescale);

            // The animation speeds up as health drops: 1.0 at full health, 1.3 at half, 1.6 at
            // zero.
            theAnimator.speed = 1 + Mathf.Clamp01(1 - health / maxHealth) * 0.6f;
        }

        if (curMove == -2)
        {
            if (io.IsInputActive())
            {
                hasBeenActivated = true;
                ChangeMove(-1);
                // Saving right after the fight starts means a load returns to Idle with full
                // health and no vomit bosses used.
                CheckpointHandlerScript.instance.SaveCheckpoint();
            }
        }
        else if (curMove == -1)
        {
            if (!changeMoveDoOnce)
            {
                // No clip is requested here. The animator, frozen since Start, resumes its current
                // state, and HasAnimFinished with the empty curAnimName waits for that state to
                // near its end.
                BossHealthBarScript.instance.DoActivate(I2.Loc.LocalizationManager.GetTranslation("gBoss9"), false);

                theAnimator.speed = 1;
                changeMoveDoOnce = true;
            }

            eyeGlow.localPosition = Dampen.Damp(eyeGlowStartPos, eyeGlow.localPosition, 0.1f);

            faceLight.intensity = Dampen.Damp(1000, faceLight.intensity, 0.1f);

            timer += RootScript.timescale;


            if (curMoveStage == 0)
            {
                // After 260 units the outline turns fully visible. Moving to stage 1 makes this
                // happen only once.
                if (timer > 260)
                {

                    outlineMaterial.SetColor("_OutlineColor", new Color(outlineMaterialStartColor.r, outlineMaterialStartColor.g, outlineMaterialStartColor.b, 1));

                    curMoveStage = 1;
                }
            }

            if (timer < 60)
            {
                CameraScript.instance.Screenshake(0.4f);
            }

            if (HasAnimFinished())
            {
                ChangeMove(0);
            }
        }
        else if (curMove == 0)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("Idle");
                changeMoveDoOnce = true;
            }

            timer += RootScript.timescale;

            // The pause shortens as health drops: 120 units at full health, 90 at half, close to
            // 60 near death.
            if (timer >  60 + 60 * (health / 400) )
            {
                int nextMove = prevMove + 1;

                // Move 6 (bombs) is skipped while vomitBossNr is 2 or less, so the rotation goes
                // from 5 to 7.
                if (nextMove == 6)
                {
                    if (vomitBossNr <= 2)
                    {
                        nextMove++;
                    }
                }

                // Mathf.Repeat wraps 9 to 0 and Max raises 0 to 1. So after move 8 the rotation
                // starts again at 1, and Vomit is never picked by rotation.
                ChangeMove((int)Mathf.Max(Mathf.Repeat(nextMove, 9), 1));

                float hp = health / 400;
                // The vomit threshold falls as bosses are used up. With four vomitBosses, the
                // threshold is 0.77 at index 0 (health under 308), 0.537 at index 1, 0.303 at
                // index 2 and 0.07 at index 3 (health under 28).
                float gonnaDoBoss = 1 - ((float)vomitBossNr / (vomitBosses.Length - 1));

                if (vomitBossNr < vomitBosses.Length)
                {
                    if (hp < 0.07f + gonnaDoBoss * 0.7f)
                    {
                        // Before the fourth boss (index 3), the bomb move is forced if it has
                        // never run. It sets haveDroppedBombs, so the next Idle goes to vomit.
                        if (!haveDroppedBombs && vomitBossNr == 3)
                        {
                            ChangeMove(6);
                        }
                        else
                        {
                            ChangeMove(9);
                        }
                    }
                }
            }
        }
        else if (curMove == 1)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("ArmAttack_L");
                changeMoveDoOnce = true;
            }

            if (HasAnimFinished())
            {
                // The left arm attack chains straight into the right one without an Idle in
                // between. prevMove ends as 2, so the next attack chosen is 3.
                ChangeMove(2);
            }
        }
        else if (curMove == 2)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("ArmAttack_R");
                changeMoveDoOnce = true;
            }

            if (HasAnimFinished())
            {
                ChangeMove(0);
            }
        }
        else if (curMove == 3)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("FAttack");
                changeMoveDoOnce = true;
            }

            if (HasAnimFinished())
            {
                ChangeMove(0);
            }
        }
        else if (curMove == 4)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("MakeItRain");
                
                changeMoveDoOnce = true;
            }

            if (HasAnimFinished())
            {
                ChangeMove(0);
            }
        }
        else if (curMove == 5)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("SpawnEnemies");
                
                changeMoveDoOnce = true;
            }

            if (curMoveStage == 1)
            {
                // An empty list, or entries that are destroyed or marked considerDead, all count
                // as dead. Only after that does the finishing clip play.
                bool allDead = true;
                foreach (EnemyScript e in spawnedEnemies)
                {
                    if (e != null)
                    {
                        if (!e.considerDead)
                        {
                            allDead = false;
                            break;
                        }
                    }

                }

                if (allDead)
                {
                    PlayAnim("SpawnEnemies_Finish");
                    curMoveStage = 2;
                }
            }
            else if (curMoveStage == 2)
            {
                if (HasAnimFinished())
                {
                    ChangeMove(0);
                }
            }

        }
        else if (curMove == 6)
        {

            if (!changeMoveDoOnce)
            {
                PlayAnim("Sprinkle");
                haveDroppedBombs = true;
                
                changeMoveDoOnce = true;
            }

            // Once sprinkling starts, volume rises 0.05 per unit (full after 20 units) and one
            // ignited bomb drops from sprinklePos every 25 units.
            if (doSprinkle)
            {
                if (sprinkleAudio.volume < 1)
                {
                    sprinkleAudio.volume = Mathf.Clamp01(sprinkleAudio.volume + 0.05f * RootScript.timescale);
                }

                sprinkleTimer -= 1 * RootScript.timescale;
                if (sprinkleTimer <= 0)
                {
                    BombScript b = Instantiate(bombRef, (Vector2)sprinklePos.position, Quaternion.Euler(0, 0, 0), LvlBuilderScript.instance.lvlHolder.transform).GetComponent<BombScript>();
                    
                    b.Ignite();

                    b.timer = 180;
                    b.spawnScale = 0;

                    b.invincibilityTimer = 60;

                    sprinkleTimer = 25;
                }
            }

            if (HasAnimFinished())
            {
                ChangeMove(0);
            }
        }
        else if (curMove == 7)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("Sprinkle_Inverted");
                
                changeMoveDoOnce = true;
            }

            // Unlike move 6, the volume here fades in whether or not sprinkling has started.
            if (sprinkleAudio.volume < 1)
            {
                sprinkleAudio.volume = Mathf.Clamp01(sprinkleAudio.volume + 0.05f * RootScript.timescale);
            }

            if (doSprinkle)
            {
                sprinkleTimer -= 1 * RootScript.timescale;
                if (sprinkleTimer <= 0)
                {
                    // Three bullets fire down from sprinklePosL every 12 units. They differ only
                    // in the argument 0, 20 or -20.
                    BulletScript.FireBullet((Vector2)sprinklePosL.position, Vector3.down, 0.35f, 1, 1f, 30, 0, true, false, true);
                    BulletScript.FireBullet((Vector2)sprinklePosL.position, Vector3.down, 0.35f, 1, 1f, 30, 20, true, false, true);
                    BulletScript.FireBullet((Vector2)sprinklePosL.position, Vector3.down, 0.35f, 1, 1f, 30, -20, true, false, true);

                    sprinkleTimer = 12;
                }
            }

            if (HasAnimFinished())
            {
                ChangeMove(0);
            }
        }
        else if (curMove == 8)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("FingerGun");
                shotsFired = 0;
                
                changeMoveDoOnce = true;
            }

            if (HasAnimFinished())
            {
                ChangeMove(0);
            }
        }
        else if (curMove == 9)
        {
            if (!changeMoveDoOnce)
            {
                PlayAnim("Vomit");
                // Stays null until Vomit runs. The state only ends when the vomited boss object
                // deactivates, not when the clip ends.
                currentlyVomitedBoss = null;
                
                changeMoveDoOnce = true;
            }

            if (currentlyVomitedBoss != null)
            {
                if (!currentlyVomitedBoss.activeSelf)
                {

                    // The vomited boss is gone, so the bar shows this boss's health again. The
                    // checkpoint is saved with vomitBossNr already advanced.
                    BossHealthBarScript.instance.DoActivate(I2.Loc.LocalizationManager.GetTranslation("gBoss9"), false);
                    BossHealthBarScript.instance.SetHealth(((float)health) / maxHealth);

                    animTransitionTime = 1.5f; //slowwww transition
                    ChangeMove(0);

                    CheckpointHandlerScript.instance.SaveCheckpoint();
                }
            }
        }
    }

    private void LateUpdate()
    {
        if (!dead)
        {
            foreach (HitScript h in hitScripts)
            {

                // Colliders are enabled only while their world z is below 12, so parts pushed back
                // in depth cannot be hit.
                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = colliders[i].transform.position.z < 12;
                }

                if (h.hit)
                {
                    // Hits before the fight starts are consumed without damage, because h.hit is
                    // still cleared below.
                    if (curMove != -2)
                    {
                        SFX.Play(bulletHitSound, transform.position, 0.8f, 1.2f, 0.7f);
                        health -= h.hitStrength;

                        BossHealthBarScript.instance.SetHealth(((float)health) / maxHealth);

                        EffectsScript.instance.WhiteFlash((Vector3)h.hitPos - Vector3.forward * 0.2f, h.hitDirection);

                        CameraScript.instance.Screenshake(0.05f);
                        CameraScript.instance.ScreenshakePushback(h.hitDirection * -0.35f);

                        if (health <= 0)
                        {
                            BossHealthBarScript.instance.activated = false;

                            deadPos = transform.position;
                            theAnimator.CrossFadeInFixedTime("Dying", 0.1f);

                            for (int i = 0; i < colliders.Length; i++)
                            {
                                colliders[i].enabled = false;
                            }

                            outlineMaterial.SetColor("_OutlineColor", new Color(outlineMaterialStartColor.r, outlineMaterialStartColor.g, outlineMaterialStartColor.b, 0));

                            startedDyingIOScript.ActivateOutput();

                            RootScript.nrOfEnemiesKilled = RootScript.nrOfEnemies;

                            RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(19); //Boss Eradicated achivement

                            if (RatingScreenScript.hurtNrOfTimes <= 0)
                            {
                                RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(10); //Pacifist achivement
                            }

                            // From here LateUpdate stops processing, and Update runs only the
                            // dying branch.
                            dead = true;
                        }
                    }

                    h.hit = false;
                }
            }



            // Jaw local y of 4.75 gives 0 and y of 0 gives 1. When the jaw closes, the envelope
            // falls 0.003 per unit, about 333 units from 1 to 0.
            float roarAudioV = 1 - jaw.localPosition.y / 4.75f;
            if (roarAudioV >= roarAudioValue)
            {
                roarAudioValue = roarAudioV;
            }
            else
            {
                roarAudioValue = Mathf.Max(roarAudioValue - 0.003f * RootScript.timescale, 0);
            }

            // The squared term makes the roar loud quickly: v = 0.3 gives 0.21 + 0.63 = 0.84, and
            // from about 0.33 on the volume is clamped to 1. Pitch runs from 0.5 to 1.2.
            mouthRoarAudio.volume = Mathf.Clamp01(roarAudioValue * 0.7f + roarAudioValue * roarAudioValue * 7);
            mouthRoarAudio.pitch = 0.5f + roarAudioValue * 0.7f;

            float movingAmount = 0;
            for (int i = 0; i < generalMovementAudioTransforms.Length; i++)
            {
                movingAmount += Vector3.Distance(generalMovementAudioTransformsPrevPos[i], generalMovementAudioTransforms[i].position);
                generalMovementAudioTransformsPrevPos[i] = generalMovementAudioTransforms[i].position;
            }

            if (RootScript.timescale != 0)
            {
                // Turns the movement into distance per timescale unit, so slow motion does not
                // quieten the audio. The zero check avoids dividing by zero while paused.
                movingAmount /= RootScript.timescale;
            }

            generalMovementAudio.volume = Mathf.Clamp01(movingAmount * 1.3f);
            // Example: 0.5 units per unit of time gives volume 0.65 and pitch 1.05.
            generalMovementAudio.pitch = 0.4f + movingAmount * 1.3f;
        }
    }
}
