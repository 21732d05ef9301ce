/*
 * Runs a boss fight in which a floating face, built from several separately wobbling parts,
 * switches between timed attack moves and can pull loose physics objects into a segmented body
 * that then dashes across the arena. Update runs the move state machine, driven by curMove,
 * curMoveStage, timer and timer2, and turns faceSpreadAmount, faceWobbleAmount and bodyMorphValue
 * into face animation, sound and contact damage. LateUpdate runs afterwards each frame: it reads
 * and clears hit flags, applies damage and death, lays out the body pieces from bodyMorphValue and
 * pins the face to the body. Start must run before both, since it caches the child transforms,
 * their rest poses and the arena bounds that every move reads. ChangeMove is the only way moves
 * change, and it resets the per-move timers and the once-per-move flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnBossScript : MonoBehaviour
{
    /// <summary>
    /// Enemies created by the spawning move; cleared when that move begins, polled to end it, and
    /// hit when the boss dies.
    /// </summary>
    private List<EnemyScript> spawnedEnemies = new List<EnemyScript>();
    public bool finalBoss;
    public GameObject enemyNormal;
    public GameObject enemyFlying;
    [SerializeField]
    private float maxHealth = 200;
    /// <summary>
    /// Move id: -2 waits for activation, -1 is the intro roar, 0 is a recovery pause, 1 spawns
    /// enemies, 2 gathers physics objects into a body, 3 dashes.
    /// </summary>
    private int curMove = -2;
    /// <summary>
    /// Disabled while the face is spread more than halfway and re-enabled when it closes again.
    /// </summary>
    public Collider2D[] faceColliders;

    private Transform face;
    private Transform faceL;
    private Transform faceR;
    private Transform faceB;
    private Transform hornL;
    private Transform hornR;
    private Transform faceTarget;

    /// <summary>
    /// Rest local positions of the face parts; each frame's wobble and spread offsets are rebuilt
    /// from these, so offsets never pile up across frames.
    /// </summary>
    private Vector3 faceLStartPos;
    private Vector3 faceRStartPos;
    private Vector3 faceBStartPos;
    private Vector3 hornLStartPos;
    private Vector3 hornRStartPos;
    /// <summary>
    /// Amplitude of the face-part wobble; it is also read by the roar pitch and volume.
    /// </summary>
    private float faceWobbleAmount;
    /// <summary>
    /// Phase fed to the face wobble sines; it grows faster while the face is spread.
    /// </summary>
    private float faceWobbleTime;
    /// <summary>
    /// Range 0 to 1: how far the face parts fly apart; it also widens the face's contact-damage
    /// radius and mutes the face colliders above 0.5.
    /// </summary>
    private float faceSpreadAmount;
    /// <summary>
    /// True while faceColliders are disabled, so the enable loops run only when the spread crosses
    /// 0.5.
    /// </summary>
    private bool faceSpreadDoOnce;

    private Animator bodyAnimator;
    /// <summary>
    /// Boss position when the Attack animation starts; the dash interpolates from here to
    /// dashTargetPos.
    /// </summary>
    private Vector3 dashRefPos;
    private Vector3 dashTargetPos;

    /// <summary>
    /// Range 0 to 1: how far the body has assembled. It is capped by maxBodyMorphValue, which move
    /// 2 raises as it absorbs objects.
    /// </summary>
    private float bodyMorphValue;
    private float maxBodyMorphValue;
    /// <summary>
    /// True while the body colliders are enabled at full morph.
    /// </summary>
    private bool bodyMorphDoOnce;
    /// <summary>
    /// Each array comes from GetComponentsInChildren on a "Pieces" object, so index 0 is that
    /// object's own transform and the layout loops skip it.
    /// </summary>
    private Transform[] torsoPieces;
    private Transform[] upperArmRPieces;
    private Transform[] lowerArmRPieces;
    private Transform[] upperLegRPieces;
    private Transform[] lowerLegRPieces;
    private Transform[] upperArmLPieces;
    private Transform[] lowerArmLPieces;
    private Transform[] upperLegLPieces;
    private Transform[] lowerLegLPieces;
    /// <summary>
    /// Rest local poses of each piece, captured once in Start; the layout loops blend from a
    /// scattered pose back to these.
    /// </summary>
    private Vector3[] torsoPiecesStartPos;
    private Vector3[] upperArmRPiecesStartPos;
    private Vector3[] lowerArmRPiecesStartPos;
    private Vector3[] upperLegRPiecesStartPos;
    private Vector3[] lowerLegRPiecesStartPos;
    private Vector3[] upperArmLPiecesStartPos;
    private Vector3[] lowerArmLPiecesStartPos;
    private Vector3[] upperLegLPiecesStartPos;
    private Vector3[] lowerLegLPiecesStartPos;

    private Quaternion[] torsoPiecesStartRot;
    private Quaternion[] upperArmRPiecesStartRot;
    private Quaternion[] lowerArmRPiecesStartRot;
    private Quaternion[] upperLegRPiecesStartRot;
    private Quaternion[] lowerLegRPiecesStartRot;
    private Quaternion[] upperArmLPiecesStartRot;
    private Quaternion[] lowerArmLPiecesStartRot;
    private Quaternion[] upperLegLPiecesStartRot;
    private Quaternion[] lowerLegLPiecesStartRot;
    /// <summary>
    /// Hit receivers and colliders anywhere under the torso; the colliders stay off until the body
    /// is fully assembled.
    /// </summary>
    private HitScript[] bodyHitScripts;
    private BoxCollider2D[] bodyColliders;
    private ParticleSystem bodyPiecesParticles;
    /// <summary>
    /// While true, LateUpdate snaps the face onto the torso's FaceTarget each frame.
    /// </summary>
    private bool attachFaceToBody;
    /// <summary>
    /// Current target of the face's wandering in move 1.
    /// </summary>
    private Vector3 faceRandomPos;

    private bool hasBeenActivated;
    private IOScript io;
    private BossAreaScript bossArea;
    private HitScript hitScript;

    /// <summary>
    /// Timers below grow by RootScript.timescale each Update, so their thresholds are in
    /// timescale-scaled frames.
    /// </summary>
    private float health;
    private bool dead;
    private float deadTimer;
    /// <summary>
    /// Position the death shake is centred on.
    /// </summary>
    private Vector3 deadPos;

    /// <summary>
    /// Only moves above 0 are recorded in prevMove, so after the pause (move 0) prevMove still
    /// names the last attack. Examples: 1 then 0 leads to 2; 3 then 0 leads to 1. Resetting
    /// changeMoveDoOnce lets the new move run its entry block on the next Update, even when the
    /// move re-enters itself.
    /// </summary>
    private void ChangeMove (int moveNr) {
        if (curMove > 0)
            prevMove = curMove;
        curMove = moveNr;
        curMoveStage = 0;
        changeMoveDoOnce = false;
        timer = 0;
        timer2 = 0;
    }

    /// <summary>
    /// Only the final-boss instance resets itself here, and only in Game mode. On its first enable
    /// OnEnable runs before Start, so face is still null and is only looked up, while bossArea is
    /// not touched yet. On later enables the face is moved back to the arena centre.
    /// </summary>
    private void OnEnable () {
        if (finalBoss && ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game) {
            if (face == null)
                face = transform.Find("Face");
            else
                face.position = (Vector2)bossArea.areaBounds.center;

            // Start has already halved maxHealth for the final boss, so every re-enable restores
            // the halved amount.
            health = maxHealth;
            faceWobbleAmount = 0;
            faceWobbleTime = 0;
            faceSpreadAmount = 0;
            faceSpreadDoOnce = false;
            bodyMorphValue = 0;
            maxBodyMorphValue = 0;
            bodyMorphDoOnce = false;
            attachFaceToBody = false;
            // Restores the weapon-drop counter used by LateUpdate to its full count of three.
            weaponSpawnHealthRef = 3;

            ChangeMove(-2);
        }
    }

    /// <summary>
    /// Removes the spawned enemies when the final boss is switched off in Game mode. The
    /// SetActive(false) at the end of Start also lands here, while the list is still empty.
    /// </summary>
    private void OnDisable () {
        if (finalBoss && ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.Game) {

            for (int i = 0; i < spawnedEnemies.Count; i++) {
                Destroy(spawnedEnemies[i].gameObject);
            }
        }
    }

    // Start is called before the first frame update
    void Start () {
        // Caches components and child transforms by hierarchy path; a renamed child makes Find
        // return null and the later accesses throw.
        io = GetComponent<IOScript>();
        bossArea = GetComponent<BossAreaScript>();
        roarAudioSource = GetComponent<AudioSource>();
        bodyAnimator = transform.Find("Torso").GetComponent<Animator>();
        face = transform.Find("Face");
        faceL = face.Find("FaceL");
        faceR = face.Find("FaceR");
        faceB = face.Find("FaceB");
        hornL = face.Find("HornL");
        hornR = face.Find("HornR");
        hitScript = face.GetComponent<HitScript>();
        faceTarget = transform.Find("Torso/FaceTarget");
        // Rest poses of the face parts, which the Update animation offsets from.
        faceLStartPos = faceL.localPosition;
        faceRStartPos = faceR.localPosition;
        faceBStartPos = faceB.localPosition;
        hornLStartPos = hornL.localPosition;
        hornRStartPos = hornR.localPosition;
        // Starting wobble; the fight's idle level is the same 0.2.
        faceWobbleAmount = 0.2f;

        torsoPieces = transform.Find("Torso/Pieces").GetComponentsInChildren<Transform>();
        upperArmRPieces = transform.Find("Torso/ArmUpperR/Pieces").GetComponentsInChildren<Transform>();
        lowerArmRPieces = transform.Find("Torso/ArmUpperR/ArmLowerL/Pieces").GetComponentsInChildren<Transform>();
        upperLegRPieces = transform.Find("Torso/LegR/Pieces").GetComponentsInChildren<Transform>();
        lowerLegRPieces = transform.Find("Torso/LegR/LegLowerL/Pieces").GetComponentsInChildren<Transform>();
        upperArmLPieces = transform.Find("Torso/ArmUpperL/Pieces").GetComponentsInChildren<Transform>();
        lowerArmLPieces = transform.Find("Torso/ArmUpperL/ArmLowerL/Pieces").GetComponentsInChildren<Transform>();
        upperLegLPieces = transform.Find("Torso/LegL/Pieces").GetComponentsInChildren<Transform>();
        lowerLegLPieces = transform.Find("Torso/LegL/LegLowerL/Pieces").GetComponentsInChildren<Transform>();

        // Each of the nine loops below stores the rest position and rotation of one group's
        // pieces, index for index with its transform array.
        torsoPiecesStartPos = new Vector3[torsoPieces.Length];
        torsoPiecesStartRot = new Quaternion[torsoPieces.Length];
        for (int i = 0; i < torsoPieces.Length; i++) {
            torsoPiecesStartPos[i] = torsoPieces[i].localPosition;
            torsoPiecesStartRot[i] = torsoPieces[i].localRotation;
        }
        upperArmRPiecesStartPos = new Vector3[upperArmRPieces.Length];
        upperArmRPiecesStartRot = new Quaternion[upperArmRPieces.Length];
        for (int i = 0; i < upperArmRPieces.Length; i++) {
            upperArmRPiecesStartPos[i] = upperArmRPieces[i].localPosition;
            upperArmRPiecesStartRot[i] = upperArmRPieces[i].localRotation;
        }
        lowerArmRPiecesStartPos = new Vector3[lowerArmRPieces.Length];
        lowerArmRPiecesStartRot = new Quaternion[lowerArmRPieces.Length];
        for (int i = 0; i < lowerArmRPieces.Length; i++) {
            lowerArmRPiecesStartPos[i] = lowerArmRPieces[i].localPosition;
            lowerArmRPiecesStartRot[i] = lowerArmRPieces[i].localRotation;
        }
        upperLegRPiecesStartPos = new Vector3[upperLegRPieces.Length];
        upperLegRPiecesStartRot = new Quaternion[upperLegRPieces.Length];
        for (int i = 0; i < upperLegRPieces.Length; i++) {
            upperLegRPiecesStartPos[i] = upperLegRPieces[i].localPosition;
            upperLegRPiecesStartRot[i] = upperLegRPieces[i].localRotation;
        }
        lowerLegRPiecesStartPos = new Vector3[lowerLegRPieces.Length];
        lowerLegRPiecesStartRot = new Quaternion[lowerLegRPieces.Length];
        for (int i = 0; i < lowerLegRPieces.Length; i++) {
            lowerLegRPiecesStartPos[i] = lowerLegRPieces[i].localPosition;
            lowerLegRPiecesStartRot[i] = lowerLegRPieces[i].localRotation;
        }
        upperArmLPiecesStartPos = new Vector3[upperArmLPieces.Length];
        upperArmLPiecesStartRot = new Quaternion[upperArmLPieces.Length];
        for (int i = 0; i < upperArmLPieces.Length; i++) {
            upperArmLPiecesStartPos[i] = upperArmLPieces[i].localPosition;
            upperArmLPiecesStartRot[i] = upperArmLPieces[i].localRotation;
        }
        lowerArmLPiecesStartPos = new Vector3[lowerArmLPieces.Length];
        lowerArmLPiecesStartRot = new Quaternion[lowerArmLPieces.Length];
        for (int i = 0; i < lowerArmLPieces.Length; i++) {
            lowerArmLPiecesStartPos[i] = lowerArmLPieces[i].localPosition;
            lowerArmLPiecesStartRot[i] = lowerArmLPieces[i].localRotation;
        }
        upperLegLPiecesStartPos = new Vector3[upperLegLPieces.Length];
        upperLegLPiecesStartRot = new Quaternion[upperLegLPieces.Length];
        for (int i = 0; i < upperLegLPieces.Length; i++) {
            upperLegLPiecesStartPos[i] = upperLegLPieces[i].localPosition;
            upperLegLPiecesStartRot[i] = upperLegLPieces[i].localRotation;
        }
        lowerLegLPiecesStartPos = new Vector3[lowerLegLPieces.Length];
        lowerLegLPiecesStartRot = new Quaternion[lowerLegLPieces.Length];
        for (int i = 0; i < lowerLegLPieces.Length; i++) {
            lowerLegLPiecesStartPos[i] = lowerLegLPieces[i].localPosition;
            lowerLegLPiecesStartRot[i] = lowerLegLPieces[i].localRotation;
        }
        // The body starts out harmless: its colliders are switched off until bodyMorphValue
        // reaches 1.
        bodyHitScripts = transform.Find("Torso").GetComponentsInChildren<HitScript>();
        bodyColliders = transform.Find("Torso").GetComponentsInChildren<BoxCollider2D>();
        foreach (var item in bodyColliders) {
            item.enabled = false;
        }
        bodyPiecesParticles = transform.Find("BodyParticles").GetComponent<ParticleSystem>();
        health = maxHealth;
        // Registers this boss in the global enemy count; LateUpdate adds to the kill count on
        // death.
        RootScript.nrOfEnemies++;

        if (finalBoss) {

            // The final-boss arena extends from the spawn point 29 tiles left, 5 right, 10 up and
            // 5 down. Bounds starts with zero size at the spawn point and grows to include both
            // corners.
            float outerRadiusWidthLeft = 29 * LvlBuilderScript.tileSize;
            float outerRadiusWidthRight = 5 * LvlBuilderScript.tileSize;
            float outerRadiusHeight = 10 * LvlBuilderScript.tileSize;
            float outerRadiusHeightBottom = 5 * LvlBuilderScript.tileSize;
            bossArea.areaBounds = new Bounds(transform.position, Vector3.zero);
            bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x - outerRadiusWidthLeft, transform.position.y - outerRadiusHeightBottom));
            bossArea.areaBounds.Encapsulate(new Vector3(transform.position.x + outerRadiusWidthRight, transform.position.y + outerRadiusHeight));

            // Halves maxHealth itself, not only health, so the health bar fraction and every
            // maxHealth threshold use the halved value.
            health = maxHealth /= 2; //since final boss' body already did some damage.

            face.position = (Vector2)bossArea.areaBounds.center;
            // Parks the final boss inactive until something enables it; that triggers OnEnable's
            // reset.
            gameObject.SetActive(false);
        }
    }

    private float timer;
    private float timer2;
    private int prevMove;
    private int curMoveStage;
    private bool changeMoveDoOnce;

    AudioSource roarAudioSource;
    public AudioClip fireSwooshSound;
    public AudioClip spawnEnemySound;
    public AudioClip[] bodyHitSounds;
    public AudioClip bulletHitSound;
    // Update is called once per frame
    void Update () {
        // Death sequence: the boss shakes around deadPos with an amplitude that grows to full over
        // 120 ticks, while the roar rises to pitch 1.9 at tick 160. Then the output fires, an
        // explosion plays and the object turns off. The final boss skips the wait and ends on the
        // first dead Update.
        if (dead) {
            deadTimer += RootScript.timescale;
            transform.position = deadPos + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f)) * Mathf.Clamp01(deadTimer / 120);
            roarAudioSource.volume = 0.3f + deadTimer / 160;
            roarAudioSource.pitch = 0.6f + (deadTimer / 160) * 1.3f;
            if (deadTimer > 120 + 40 || finalBoss) {
                io.ActivateOutput();
                EffectsScript.instance.Explosion(face.position, Vector3.up, false, 10);
                gameObject.SetActive(false);
            }
            return;
        }

        // The camera frames the arena only after activation; before that, move -2 leaves the
        // camera alone.
        if (curMove != -2) {
            CameraScript.instance.FocusOnPos(bossArea.areaBounds.center + Vector3.up * 2, new Vector2(0.5f, 0.7f));
        }
        if (curMove == -2) {
            // A normal boss waits for its IOScript input; the final boss starts as soon as it is
            // active.
            if (io.IsInputActive() || finalBoss) {
                hasBeenActivated = true;
                ChangeMove(-1);

            }
        }
        else if (curMove == -1) {
            // The health bar is activated once on entering the intro.
            if (!changeMoveDoOnce) {
                BossHealthBarScript.instance.DoActivate(I2.Loc.LocalizationManager.GetTranslation("gBoss3"));
                changeMoveDoOnce = true;
            }
            // The face half-opens during the intro; the screen shakes only in the first 60 of its
            // 120 ticks.
            faceSpreadAmount = Dampen.Damp(0.75f, faceSpreadAmount, 0.1f);
            timer += RootScript.timescale;
            if (timer > 120) {
                ChangeMove(0);
            }
            if (timer < 60) {
                CameraScript.instance.Screenshake(0.4f);
            }
        }
        else if (curMove == 0) {
            if (!changeMoveDoOnce) {
                changeMoveDoOnce = true;
            }
            // Recovery pause: any assembled body shrinks at 0.025 per tick, so from 1 it is gone
            // in 40 ticks. The face closes through damping plus a linear decrease, and after 90
            // ticks all three values are set exactly to rest.
            if (bodyMorphValue > 0) {
                bodyMorphValue = Mathf.Clamp01(bodyMorphValue - 0.025f * RootScript.timescale);
            }
            if (faceSpreadAmount > 0) {
                faceSpreadAmount = Dampen.Damp(0, faceSpreadAmount, 0.05f);
                faceSpreadAmount = Mathf.Clamp01(faceSpreadAmount - 0.01f * RootScript.timescale);
            }
            faceWobbleAmount = Dampen.Damp(0.2f, faceWobbleAmount, 0.1f);
            timer += RootScript.timescale;
            if (timer > 90) {
                bodyMorphValue = 0;
                faceSpreadAmount = 0;
                faceWobbleAmount = 0.2f;
                // Moves alternate: after spawning (1) comes the body (2), and after anything else
                // comes spawning. The body move chains into the dash, so the loop is 1, 0, 2, 3,
                // maybe 3 again, 0, 1.
                if (prevMove == 1) {
                    ChangeMove(2);
                }
                else {
                    ChangeMove(1);
                }
            }
        }
        else if (curMove == 1) {
            // Entry block: starts a fresh enemy list and detaches the face from the body. timer2
            // starts at 70, so the first jump comes about 20 ticks in instead of 90.
            if (!changeMoveDoOnce) {
                spawnedEnemies.Clear();
                attachFaceToBody = false;
                faceRandomPos = face.position;
                timer2 = 70;
                changeMoveDoOnce = true;
            }
            if (curMoveStage == 0) {
                timer += RootScript.timescale;
                timer2 += RootScript.timescale;
                // The face eases toward faceRandomPos every tick, whether or not it is jumping.
                face.position = Dampen.Damp(faceRandomPos, face.position, 0.3f);
                // Picks a new target in the upper half of the arena, 8 in from the sides and 6
                // below the top. New jumps are only allowed before tick 260, and stage 0 ends at
                // tick 300.
                if (timer2 > 90 && timer < 220 + 40) {
                    Vector3 newPos = new Vector3(Random.Range(bossArea.areaBounds.min.x + 8, bossArea.areaBounds.max.x - 8)
                        , Random.Range(bossArea.areaBounds.center.y, bossArea.areaBounds.max.y - 6), 0);
                    // When the candidate is closer than 10 to the current target, the target
                    // becomes the unit direction from the old target to the candidate, times 10,
                    // and is then clamped into the same box.
                    if (Vector2.Distance(newPos, faceRandomPos) < 10) {
                        faceRandomPos = (newPos - faceRandomPos).normalized * 10;
                        faceRandomPos = new Vector3(Mathf.Clamp(faceRandomPos.x, bossArea.areaBounds.min.x + 8, bossArea.areaBounds.max.x - 8)
                            , Mathf.Clamp(faceRandomPos.y, bossArea.areaBounds.center.y, bossArea.areaBounds.max.y - 6), 0);
                    }
                    else {
                        faceRandomPos = newPos;
                    }
                    SFX.Play(fireSwooshSound, face.position, 0.8f, 1.5f, 0.7f);
                    // The next jump comes after another 45 to 90 ticks, because timer2 restarts
                    // somewhere in 0 to 45 and fires above 90.
                    timer2 = Random.Range(0f, 45f);
                }
                if (timer > 220 + 80) {
                    timer = timer2 = 0;
                    curMoveStage = 1;
                }
            }
            else if (curMoveStage == 1) {
                timer += RootScript.timescale;
                // A 90-tick wind-up: the wobble rises toward 0.5 and the phase gets extra speed.
                // At amount 0.5 that is clamp(-0.2 + 1.5) = 1.3 per tick, on top of the shared
                // increase further down.
                faceWobbleAmount = Dampen.Damp(0.5f, faceWobbleAmount, 0.1f);
                faceWobbleTime += Mathf.Clamp(-0.2f + faceWobbleAmount * 3, 0, 3) * RootScript.timescale;
                if (timer > 90) {
                    curMoveStage = 2;
                    timer = 0;
                }
            }
            else if (curMoveStage == 2) {
                timer += RootScript.timescale;
                timer2 += RootScript.timescale;
                // The face spreads fully while spawning, so it passes 0.5 and its colliders switch
                // off for this stage.
                faceSpreadAmount = Dampen.Damp(1, faceSpreadAmount, 0.3f);
                // Spawns one enemy when timer2 passes 60; timer2 then restarts at 0 to 30, so
                // spawns come 30 to 60 ticks apart.
                if (timer2 > 60) {
                    GameObject g;
                    // Walkers are always chosen above half health and for the first three spawns.
                    // Otherwise a flyer appears 80% of the time.
                    if (health > maxHealth * 0.5f || spawnedEnemies.Count < 3 || Random.value > 0.8f) {
                        //create enemy
                        g = Instantiate(enemyNormal, new Vector3(face.position.x, face.position.y), Quaternion.Euler(0, 0, 0), transform.parent);
                        // Walkers are flung sideways and slightly down; flyers get an upward push.
                        g.GetComponent<FakePhysics>().speed = new Vector3(Random.Range(-2f, 2f), Random.Range(-0.1f, -0.5f), 0);
                    }
                    else {
                        g = Instantiate(enemyFlying, new Vector3(face.position.x, face.position.y), Quaternion.Euler(0, 0, 0), transform.parent);
                        g.GetComponent<FakePhysics>().speed = new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(0.1f, 0.7f), 0);
                    }
                    AiScript gScript = g.GetComponent<AiScript>();
                    // Spawned enemies already know the player's position. They are briefly
                    // invincible and drop no weapon.
                    gScript.hasSeenPlayer = true;
                    gScript.attentionPos = PlayerScript.instance.transform.position;
                    EnemyScript enemyScript = g.GetComponent<EnemyScript>();
                    enemyScript.invincibiltyTimer = 30;
                    enemyScript.disableWeaponSpawn = true;
                    // The list feeds both the spawn cap below and the all-dead check in stage 3.
                    spawnedEnemies.Add(enemyScript);
                    SFX.Play(spawnEnemySound, face.position, 0.8f, 1.2f, 0.7f);
                    EffectsScript.instance.Smoke(g.transform.position, Vector3.up);
                    timer2 = Random.value * 30;
                    // The cap rises as health falls: 4 + (1 - health/max) * 5. At full health it
                    // is 4. At half health it is 6.5, so stage 3 starts once the count reaches 7.
                    // At zero health it would be 9.
                    if (spawnedEnemies.Count >= 4 + Mathf.Clamp01(1 - (health / maxHealth)) * 5) {
                        curMoveStage = 3;
                    }
                }
            }
            else if (curMoveStage == 3) {
                faceSpreadAmount = Dampen.Damp(0.6f, faceSpreadAmount, 0.1f);
                faceWobbleAmount = Dampen.Damp(0.2f, faceWobbleAmount, 0.1f);
                // The pause begins only once every spawned enemy reports considerDead.
                bool allDead = true;
                foreach (EnemyScript enemy in spawnedEnemies) {
                    if (!enemy.considerDead) {
                        allDead = false;
                        break;
                    }
                }
                if (allDead) {
                    ChangeMove(0);
                }
            }
        }
        else if (curMove == 2) {
            // The entry block resets the body animation to Idle before the face flies to the
            // torso.
            if (!changeMoveDoOnce) {
                bodyAnimator.Play("Idle");
                SFX.Play(fireSwooshSound, face.position, 0.8f, 1.5f, 0.7f);
                timer = 0;
                changeMoveDoOnce = true;
            }
            if (curMoveStage == 0) {
                // Holding the cap at 0 keeps the body hidden while the face is still travelling.
                maxBodyMorphValue = 0;
                face.position = Dampen.Damp(faceTarget.position, face.position, 0.3f);
                // The face is attached once it is within 0.1 of FaceTarget; from then on
                // LateUpdate holds it there.
                if (Vector2.Distance(face.position, faceTarget.position) < 0.1f) {
                    attachFaceToBody = true;
                    curMoveStage = 1;
                }
            }
            else if (curMoveStage == 1) {
                timer += RootScript.timescale;
                bool allPhysicsSettled = true;
                faceSpreadAmount = Dampen.Damp(1, faceSpreadAmount, 0.1f);
                List<GameObject> destroyList = new List<GameObject>();
                // Every FakePhysics not handled externally is pulled straight at the face. Gravity
                // is off and the speed is capped at 0.3 per tick, set again each tick.
                foreach (FakePhysics item in FakePhysics.allFakePhysics) {
                    if (item != null && !item.handleLogicExternally) {
                        item.hasSettled = false;
                        item.gravity = 0;
                        item.speed = Vector3.ClampMagnitude(face.position - item.transform.position, 0.3f);
                        // The heart's physics object is pulled too, but it is never absorbed and
                        // never keeps the move waiting.
                        if (item != HeartScript.instance.fakePhysics) {
                            allPhysicsSettled = false;
                            // An object is absorbed when it comes within 0.2 of the face, or for
                            // everything once the move has run 240 ticks. Each absorption raises
                            // the body's growth cap by 0.03.
                            if (Vector2.Distance(item.transform.position, face.position) < 0.2f || timer > 240) {
                                SFX.Play(spawnEnemySound, transform.position, 0.4f, 0.8f, 0.2f, 0.4f);
                                maxBodyMorphValue += 0.03f;
                                destroyList.Add(item.gameObject);
                            }
                        }
                    }
                }
                // Absorbed objects are deactivated only after the scan over allFakePhysics has
                // finished.
                for (int i = 0; i < destroyList.Count; i++) {
                    destroyList[i].SetActive(false);
                }
                // The body grows at 0.005 per tick up to the cap. Example: 10 absorptions give a
                // cap of 0.3, reached after 60 ticks.
                bodyMorphValue = Mathf.Clamp(bodyMorphValue + 0.005f * RootScript.timescale, 0, maxBodyMorphValue);
                // Once nothing is left to absorb, or after 240 ticks, the cap opens to 1. The dash
                // starts when the body is whole; from 0.3 that takes another 140 ticks.
                if (timer > 240 || allPhysicsSettled) {
                    maxBodyMorphValue = 1;
                    if (bodyMorphValue >= 1) {
                        ChangeMove(3);
                    }
                }
            }
        }
        else if (curMove == 3) {
            // The dash aims at the far side of the arena, 8 in from the wall, at the boss's
            // current height. The x scale flips the body to face that way. Re-entering move 3 runs
            // this again from the new position, so a second dash goes back.
            if (!changeMoveDoOnce) {
                if (transform.position.x > bossArea.areaBounds.center.x) {
                    dashTargetPos = new Vector3(bossArea.areaBounds.min.x + 8, transform.position.y, 0);
                    transform.localScale = Vector3.one;
                }
                else {
                    dashTargetPos = new Vector3(bossArea.areaBounds.max.x - 8, transform.position.y, 0);
                    transform.localScale = new Vector3(-1, 1, 1);
                }
                changeMoveDoOnce = true;
            }
            // prevMove is 3 only during a repeated dash. During its Taunt the face opens along a
            // sine of the animation's progress, peaking at 1 halfway through.
            if (prevMove == 3 && bodyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Taunt")) {
                faceSpreadAmount = Dampen.Damp(Mathf.Clamp01(Mathf.Sin(bodyAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime * 3.1415927f)), faceSpreadAmount, 0.1f);
            }
            else {
                faceSpreadAmount = Dampen.Damp(0, faceSpreadAmount, 0.1f);
            }
            if (curMoveStage == 0) {
                timer += RootScript.timescale;
                // Waits 120 ticks, then starts the wind-up animation.
                if (timer > 120) {
                    bodyAnimator.Play("PrepareAttack");
                    curMoveStage = 1;
                    timer = 0;
                }
            }
            else if (curMoveStage == 1) {
                // After PrepareAttack completes (normalizedTime 1), waits 30 more ticks before
                // dashing from the current spot.
                if (bodyAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1) {
                    timer += RootScript.timescale;
                    if (timer > 30) {
                        dashRefPos = transform.position;
                        bodyAnimator.Play("Attack");
                        curMoveStage = 2;
                        timer = 0;
                    }
                }
                // While winding up, the face opens to half the animation's progress.
                faceSpreadAmount = Dampen.Damp((bodyAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime) * 0.5f, faceSpreadAmount, 0.1f);
            }
            else if (curMoveStage == 2) {
                // Follows a point that Lerp moves from dashRefPos to dashTargetPos with the Attack
                // progress; Lerp clamps it at the target once the clip passes 1.
                transform.position = Dampen.Damp(Vector3.Lerp(dashRefPos, dashTargetPos, bodyAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime), transform.position, 0.2f);
                timer += RootScript.timescale;
                if (timer > 150) {
                    // At or below half health the boss dashes a second time, with a Taunt first.
                    // After the repeat, or above half health, it returns to the pause.
                    if (prevMove == 3 || health > maxHealth * 0.5f) {
                        ChangeMove(0);
                    }
                    else {
                        ChangeMove(3);
                        bodyAnimator.Play("Taunt");
                    }
                }
            }
        }

        // Face colliders are switched only when the spread crosses 0.5, tracked by
        // faceSpreadDoOnce.
        if (faceSpreadAmount > 0.5f) {
            if (!faceSpreadDoOnce) {
                foreach (Collider2D item in faceColliders) {
                    item.enabled = false;
                }
                faceSpreadDoOnce = true;
            }
        }
        else {
            if (faceSpreadDoOnce) {
                foreach (Collider2D item in faceColliders) {
                    item.enabled = true;
                }
                faceSpreadDoOnce = false;
            }
        }

        // The base phase speed is 1/60 per tick. At full spread it is 101/60, so the spread face
        // jitters quickly.
        faceWobbleTime += (1 + faceSpreadAmount * 100) * RootScript.timescale / 60f;
        // Example at rest (spread 0, wobble 0.2): pitch target 0.6 + 0.2 = 0.8 and volume 0.16.
        roarAudioSource.pitch = Dampen.Damp(0.6f+faceSpreadAmount*0.3f + faceWobbleAmount / 0.5f * 0.5f, roarAudioSource.pitch, 0.3f);
        roarAudioSource.volume = faceSpreadAmount + faceWobbleAmount / 0.5f * 0.4f;

        // Each part circles around its rest position with its own phase offset, at a radius equal
        // to the wobble amount. It also tilts by up to wobble * 10 degrees.
        faceL.localPosition = faceLStartPos + new Vector3(Mathf.Cos(faceWobbleTime) * faceWobbleAmount, Mathf.Sin(0.2f + faceWobbleTime) * faceWobbleAmount, 0);
        faceR.localPosition = faceRStartPos + new Vector3(Mathf.Cos(-0.3f + faceWobbleTime) * faceWobbleAmount, Mathf.Sin(0.15f + faceWobbleTime) * faceWobbleAmount, 0);
        faceB.localPosition = faceBStartPos + new Vector3(Mathf.Cos(-0.2f + faceWobbleTime) * faceWobbleAmount, Mathf.Sin(0.7f + faceWobbleTime) * faceWobbleAmount, 0);
        hornL.localPosition = hornLStartPos + new Vector3(Mathf.Cos(-0.1f + faceWobbleTime) * faceWobbleAmount, Mathf.Sin(0.3f + faceWobbleTime) * faceWobbleAmount, 0);
        hornR.localPosition = hornRStartPos + new Vector3(Mathf.Cos(0.6f + faceWobbleTime) * faceWobbleAmount, Mathf.Sin(0.5f + faceWobbleTime) * faceWobbleAmount, 0);
        faceL.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(faceWobbleTime) * faceWobbleAmount * 10);
        faceR.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(-0.3f + faceWobbleTime) * faceWobbleAmount * 10);
        faceB.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(-0.2f + faceWobbleTime) * faceWobbleAmount * 10);
        hornL.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(-0.2f + faceWobbleTime) * faceWobbleAmount * 10);
        hornR.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(0.6f + faceWobbleTime) * faceWobbleAmount * 10);

        // Adds the spread on top of this frame's wobble. Each part is pushed away along its own
        // rest x and a quarter of its rest y, with ±0.35 jitter, all times 3 * spread. At spread 0
        // this adds nothing.
        faceL.localPosition += new Vector3(faceLStartPos.x + Random.Range(-0.35f, 0.35f), faceLStartPos.y * 0.25f + Random.Range(-0.35f, 0.35f), 0) * 3 * faceSpreadAmount;
        faceR.localPosition += new Vector3(faceRStartPos.x + Random.Range(-0.35f, 0.35f), faceRStartPos.y * 0.25f + Random.Range(-0.35f, 0.35f), 0) * 3 * faceSpreadAmount;
        faceB.localPosition += new Vector3(faceBStartPos.x + Random.Range(-0.35f, 0.35f), faceBStartPos.y * 0.25f + Random.Range(-0.35f, 0.35f), 0) * 3 * faceSpreadAmount;
        hornL.localPosition += new Vector3(hornLStartPos.x + Random.Range(-0.35f, 0.35f), hornLStartPos.y * 0.25f + Random.Range(-0.35f, 0.35f), 0) * 3 * faceSpreadAmount;
        hornR.localPosition += new Vector3(hornRStartPos.x + Random.Range(-0.35f, 0.35f), hornRStartPos.y * 0.25f + Random.Range(-0.35f, 0.35f), 0) * 3 * faceSpreadAmount;

        // Touching the face hurts; the radius grows from 2 closed to 4 fully spread.
        if (Vector2.Distance(face.position, PlayerScript.instance.transform.position) < 2 + faceSpreadAmount * 2) {
            PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - face.position).normalized, Vector3.up, transform.position, false, false, null, 0);
        }

        // The forming body hurts in a column 5 units either side of the boss. It reaches down from
        // the face by 10 * bodyMorphValue, so 5 units at half morph.
        if (bodyMorphValue > 0 && Mathf.Abs(PlayerScript.instance.transform.position.x - transform.position.x) < 5 &&
            PlayerScript.instance.transform.position.y < face.position.y && PlayerScript.instance.transform.position.y > face.position.y - 10 * bodyMorphValue) {
            PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - transform.position).normalized, Vector3.up, transform.position, false, false, null, 0);
        }

        // At full morph the body colliders turn on and old hit flags are cleared once, so hits
        // registered earlier do not count. Below full morph they turn off again.
        if (bodyMorphValue >= 1) {
            if (!bodyMorphDoOnce) {
                foreach (BoxCollider2D item in bodyColliders) {
                    item.enabled = true;
                }
                foreach (HitScript item in bodyHitScripts) {
                    item.hit = false;
                }
                bodyMorphDoOnce = true;
            }
        }
        else {
            if (bodyMorphDoOnce) {
                foreach (BoxCollider2D item in bodyColliders) {
                    item.enabled = false;
                }
                bodyMorphDoOnce = false;
            }

        }
    }



    /// <summary>
    /// Counts the remaining weapon drops. A normal boss drops a weapon each time health falls below
    /// maxHealth/4 times this value. With 200 max health that is below 150, then 100, then 50; at 0
    /// no threshold is left.
    /// </summary>
    private float weaponSpawnHealthRef = 3;
    /// <summary>
    /// Runs after Update each frame, so the hits collected here and the body layout use this
    /// frame's move results.
    /// </summary>
    private void LateUpdate () {
        if (!dead) {
            float damageTaken = 0;
            // Damage from the face and from every body piece is added together, and each hit flag
            // is cleared once read.
            if (hitScript.hit) {
                damageTaken += hitScript.hitStrength;
                SFX.Play(bulletHitSound, hitScript.hitPos, 0.7f, 1.3f, 0.7f);

                EffectsScript.instance.WhiteFlash((Vector3)hitScript.hitPos - Vector3.forward * 0.2f, hitScript.hitDirection);
                hitScript.hit = false;
            }
            foreach (HitScript item in bodyHitScripts) {
                if (item.hit) {
                    bodyPiecesParticles.transform.position = item.hitPos;
                    bodyPiecesParticles.transform.up = item.hitNormal;
                    bodyPiecesParticles.Play();
                    SFX.Play(bodyHitSounds, item.hitPos, 0.7f, 1.3f, 0.7f);
                    EffectsScript.instance.Blood((Vector3)item.hitPos + Vector3.forward * 0.1f, -item.hitDirection);
                    damageTaken += item.hitStrength;
                    item.hit = false;
                }
            }
            // Hits that arrive before activation (move -2) are still consumed but cost no health.
            if (damageTaken > 0 && curMove != -2) {
                health -= damageTaken;
                BossHealthBarScript.instance.SetHealth(health / maxHealth);
                // The final boss drops one weapon only when it reaches zero; a normal boss drops
                // at the thresholds above. One hit can trigger at most one drop, even if it
                // crosses two thresholds.
                if ((finalBoss && health <= 0) || (!finalBoss && health > 0 && health < (maxHealth / 4) * weaponSpawnHealthRef)) {
                    // The final boss's drop spawns at FinalBossScript's position; a normal boss's
                    // drop spawns 5 above the face.
                    WeaponPickupScript w = PlayerScript.instance.SpawnRandomWeapon(finalBoss ? FinalBossScript.instance.transform.position : face.position + Vector3.up * (finalBoss ? 0 : 5));
                    w.droppedByEnemyTimer = -300;
                    CameraScript.instance.Screenshake(0.8f);
                    weaponSpawnHealthRef--;
                }

                CameraScript.instance.Screenshake(0.05f);
                CameraScript.instance.ScreenshakePushback(hitScript.hitDirection * -0.35f);
                // On death: the health bar hides, every spawned enemy takes a 10-strength hit, the
                // kill is counted and achievement ids are queued. Setting dead hands control to
                // the death sequence in Update.
                if (health <= 0) {
                    BossHealthBarScript.instance.activated = false;
                    deadPos = transform.position;
                    foreach (EnemyScript enemy in spawnedEnemies) {
                        enemy.hitScript.DoHit(true, true, 10, Vector3.up, Vector3.up, enemy.transform.position, true, true, null, 0);
                    }
                    EffectsScript.instance.Explosion(face.position, Vector3.up, false);
                    RootScript.nrOfEnemiesKilled++;
                    RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(15);
                    if (RatingScreenScript.hurtNrOfTimes <= 0)
                        RootScript.rootInstance.triggerAchivementsOnLevelComplete.Add(10);
                    dead = true;
                }
            }
            // Lays out the torso pieces: each value runs from 0 (scattered) to 1 (in place). At
            // bodyMorphValue 0 every piece has scale 0 and is hidden. Torso piece i reaches its
            // pose at morph 1/(2 + 0.1i), for piece 1 about 0.48, so the torso forms first.
            for (int i = 1; i < torsoPieces.Length; i++) {
                float value = Mathf.Clamp01(bodyMorphValue * (2 + 0.1f * i));
                // Pieces slide in from a gathering point 6 above the torso origin. They turn from
                // a fixed per-piece noise angle toward their rest rotation plus a live noise sway
                // of up to 80 degrees.
                torsoPieces[i].localPosition = Vector3.Lerp(new Vector3(0, 6, 0), torsoPiecesStartPos[i], value);
                torsoPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), torsoPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (3 + i * 0.4f), i) * 80), value);
                // Scale reaches its full 0.5 when value is a quarter done, so pieces appear before
                // they settle.
                value = Mathf.Clamp01(value * 4) * 0.5f;
                torsoPieces[i].localScale = new Vector3(value, value, 1);
            }
            // Each limb loop uses a negative offset so it starts later. The upper left arm begins
            // above morph 0.8/2.9, about 0.28, and its limb pieces gather from the parent's
            // origin.
            for (int i = 1; i < upperArmLPieces.Length; i++) {
                float value = Mathf.Clamp01(-0.8f + bodyMorphValue * (2.8f + 0.1f * i));
                upperArmLPieces[i].localPosition = Vector3.Lerp(Vector3.zero, upperArmLPiecesStartPos[i], value);
                upperArmLPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), upperArmLPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (1 + i * 0.4f), i) * 80), value);
                value = Mathf.Clamp01(value * 4) * 0.5f;
                upperArmLPieces[i].localScale = new Vector3(value, value, 1);
            }
            for (int i = 1; i < lowerArmLPieces.Length; i++) {
                float value = Mathf.Clamp01(-1.8f + bodyMorphValue * (2.8f + 0.1f * i));
                lowerArmLPieces[i].localPosition = Vector3.Lerp(Vector3.zero, lowerArmLPiecesStartPos[i], value);
                lowerArmLPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), lowerArmLPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (2 + i * 0.4f), i) * 80), value);
                value = Mathf.Clamp01(value * 4) * 0.5f;
                lowerArmLPieces[i].localScale = new Vector3(value, value, 1);
            }
            for (int i = 1; i < upperArmRPieces.Length; i++) {
                float value = Mathf.Clamp01(-0.5f + bodyMorphValue * (1.5f + 0.1f * i));
                upperArmRPieces[i].localPosition = Vector3.Lerp(Vector3.zero, upperArmRPiecesStartPos[i], value);
                upperArmRPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), upperArmRPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (3 + i * 0.4f), i) * 80), value);
                value = Mathf.Clamp01(value * 4) * 0.5f;
                upperArmRPieces[i].localScale = new Vector3(value, value, 1);
            }
            for (int i = 1; i < lowerArmRPieces.Length; i++) {
                float value = Mathf.Clamp01(-1.5f + bodyMorphValue * (2.5f + 0.1f * i));
                lowerArmRPieces[i].localPosition = Vector3.Lerp(Vector3.zero, lowerArmRPiecesStartPos[i], value);
                lowerArmRPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), lowerArmRPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (2 + i * 0.4f), i) * 80), value);
                value = Mathf.Clamp01(value * 4) * 0.5f;
                lowerArmRPieces[i].localScale = new Vector3(value, value, 1);
            }
            for (int i = 1; i < upperLegLPieces.Length; i++) {
                float value = Mathf.Clamp01(-1 + bodyMorphValue * (2f + 0.1f * i));
                upperLegLPieces[i].localPosition = Vector3.Lerp(Vector3.zero, upperLegLPiecesStartPos[i], value);
                upperLegLPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), upperLegLPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (3 + i * 0.4f), i) * 80), value);
                value = Mathf.Clamp01(value * 4) * 0.5f;
                upperLegLPieces[i].localScale = new Vector3(value, value, 1);
            }
            // Lower legs come last. Piece 1 starts at morph 4/5.1, about 0.78, and finishes near
            // 0.98.
            for (int i = 1; i < lowerLegLPieces.Length; i++) {
                float value = Mathf.Clamp01(-4 + bodyMorphValue * (5f + 0.1f * i));
                lowerLegLPieces[i].localPosition = Vector3.Lerp(Vector3.zero, lowerLegLPiecesStartPos[i], value);
                lowerLegLPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), lowerLegLPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (4 + i * 0.4f), i) * 80), value);
                value = Mathf.Clamp01(value * 4) * 0.5f;
                lowerLegLPieces[i].localScale = new Vector3(value, value, 1);
            }
            for (int i = 1; i < upperLegRPieces.Length; i++) {
                float value = Mathf.Clamp01(-1 + bodyMorphValue * (2f + 0.1f * i));
                upperLegRPieces[i].localPosition = Vector3.Lerp(Vector3.zero, upperLegRPiecesStartPos[i], value);
                upperLegRPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), upperLegRPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (1 + i * 0.4f), i) * 80), value);
                value = Mathf.Clamp01(value * 4) * 0.5f;
                upperLegRPieces[i].localScale = new Vector3(value, value, 1);
            }
            for (int i = 1; i < lowerLegRPieces.Length; i++) {
                float value = Mathf.Clamp01(-4 + bodyMorphValue * (5f + 0.1f * i));
                lowerLegRPieces[i].localPosition = Vector3.Lerp(Vector3.zero, lowerLegRPiecesStartPos[i], value);
                lowerLegRPieces[i].localRotation = Quaternion.Slerp(Quaternion.Euler(0, 0, Mathf.PerlinNoise(0, i) * 360), lowerLegRPiecesStartRot[i] * Quaternion.Euler(0, 0, Mathf.PerlinNoise(Time.time * (2 + i * 0.4f), i) * 80), value);
                value = Mathf.Clamp01(value * 4) * 0.5f;
                lowerLegRPieces[i].localScale = new Vector3(value, value, 1);
            }
            // Keeps the face on the torso's FaceTarget after this frame's body movement.
            if (attachFaceToBody) {
                face.position = faceTarget.position;
            }


        }

    }
}
