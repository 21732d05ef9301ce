/*
 * Runs one enemy's behaviour and animation each frame. Start caches components and named child
 * bones. It then sets up the state for the chosen EnemyType: a hidden Druid, the pieces of a Split
 * enemy or the parts of a Saw. It also registers the enemy with the checkpoint handler and the
 * level builder's edit-mode event. Update handles the Druid emerging, the fall after death,
 * facing, aiming, firing cadence, hits and death, and per-type movement. LateUpdate runs after
 * animation and overrides bones for tilt, arm aim, wings, split pieces and footsteps. It also
 * spawns the bullets that Update requested through doFire and doMiss.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Start fetches AiScript with GetComponent, and Update reads ai on nearly every path, so the
/// component must exist.
/// </summary>
[RequireComponent(typeof(AiScript))]
public class EnemyScript : MonoBehaviour {

  /// <summary>
  /// Selects which branches run in Start, Update and LateUpdate. Regular, Civilian and Druid share
  /// the walking code, Flying and Saw share the hovering code, and Split adds teleporting.
  /// </summary>
  public enum EnemyType {
    Regular,
    Flying,
    Civilian,
    Druid,
    Saw,
    Split
  }

  /// <summary>
  /// Sets the firing cadence in Update and the bullet pattern in LateUpdate. None never aims or
  /// fires, because the aim branch requires a weapon other than None.
  /// </summary>
  public enum Weapon {
    Pistol,
    SlowBullet,
    None,
    Shotgun,
    DruidShot
  }

  public bool emitBlood = true;
  /// <summary>
  /// Independent of emitBlood; when set, hits produce smoke and a lethal hit adds a grey blood
  /// mist, so both kinds of effect can play together.
  /// </summary>
  public bool emitGreyBlood = false;

  public EnemyType enemyType;
  public Weapon weapon;

  public static List<GameObject> activeGibs = new List<GameObject>();
  /// <summary>
  /// Added to in OnEnable and removed from in OnDisable, so it lists only enemies that are
  /// currently enabled.
  /// </summary>
  public static List<EnemyScript> allEnemyScripts = new List<EnemyScript>();

  /// <summary>
  /// Reduced by hitStrength on each accepted hit, and the enemy dies at zero or below. Going
  /// strictly below zero can gib it: with 2 health, a strength-2 hit leaves 0 and the body falls
  /// whole, while a strength-3 hit leaves -1 and can blow it apart.
  /// </summary>
  public float health = 2;

  /// <summary>
  /// Scales the walking target speed and the hover direction vector.
  /// </summary>
  public float speedMultiplier = 1;

  /// <summary>
  /// Is +1 when the visuals are flipped (negative x scale) to face right and -1 otherwise. It signs
  /// the run animation, the body tilt and the forearm recoil.
  /// </summary>
  float faceDirMultiplier = -1f;
  internal AiScript ai;
  internal HitScript hitScript;
  internal PickUpObjectScript pickUpObjectScript;
  Collider2D theCollider;
  AimAssistScript aimAssistScript;
  public AudioClip[] impactSounds, deadRegularSounds, deadSplatSounds, deadScreamSounds, noticePlayerSounds, gunSounds;

  /// <summary>
  /// Bone lookups are made only for non-Saw enemies; a Saw fills only gibHolder and enemyVisuals
  /// from this list.
  /// </summary>
  Transform gibHolder, enemyVisuals, center, armUpperL, armLowerL, legUpperL, legLowerL, legUpperR, legLowerR, wingL, wingR;

  Transform footL, footR;
  /// <summary>
  /// Latches that let each foot play one step per ground contact, until the foot lifts again.
  /// </summary>
  bool footstepLDoOnce = false;
  bool footstepRDoOnce = false;

  /// <summary>
  /// Holds thirteen transforms for a Split enemy. Start positions are stored only for the first
  /// four body pieces, so indices 0 to 3 line up across both lists.
  /// </summary>
  List<Transform> splitPieces = new List<Transform>();
  List<Vector3> splitPiecesStartPos = new List<Vector3>();
  /// <summary>
  /// splitAmount blends from 0 (assembled) to 1 (fully scattered). splitTimer counts down while
  /// split, and after a burst it runs below zero as a wait.
  /// </summary>
  float splitTimer, splitAmount;
  bool splitDoOnce;
  Vector3 splitPos;

  SkinnedMeshRenderer skinnedMesh;

  /// <summary>
  /// Weight from 0 to 1 used to slerp the arm from its animated pose toward the target.
  /// </summary>
  float aimAmount;

  internal FakePhysics fakePhysics;
  /// <summary>
  /// Saved in Start before the Druid setup zeroes the multipliers, so they can be restored when it
  /// emerges.
  /// </summary>
  Vector2 fakePhysicsRecievePushStartValue, fakePhysicsDeliverPushStartValue;

  /// <summary>
  /// Spawn position: the anchor for standing-still flyers and the centre of Split teleports.
  /// </summary>
  Vector2 startPos;

  internal bool dead = false;
  float deadRotSpeed;
  bool blowToPieces = false;
  internal bool disableWeaponSpawn;

  /// <summary>
  /// Set by Update when a shot is due and consumed by LateUpdate, which aims the arm and spawns the
  /// bullet in the same frame.
  /// </summary>
  bool doFire;
  bool doMiss;
  Transform firePos;
  /// <summary>
  /// fireTimer is recoil that falls from 1 to 0 in 7 ticks. fireDelay counts down to the next shot.
  /// fireCounter counts the shots in the current burst.
  /// </summary>
  float fireTimer;
  float fireDelay;
  int fireCounter;
  Vector2 moveDir;
  /// <summary>
  /// Distance kept from the attention point: 8 by default, 3 for Civilians, 0 (close in) for
  /// walkers that lose sight, and a random 11 to 14 for flyers.
  /// </summary>
  float movePosKeepDist = 8;
  /// <summary>
  /// Dead zone of one unit on each side of the target x, within which walkers stop.
  /// </summary>
  float stopMovementBuffer = 1;
  Vector2 targetMovePos;

  Animator theAnimator;

  /// <summary>
  /// Random phase from 0 to 10. It offsets the hover wobble, wing flap and split orbits, and it
  /// lengthens later Split cycles.
  /// </summary>
  float timeOffset;

  /// <summary>
  /// When set, walkers stop pursuing the player and flyers return to startPos.
  /// </summary>
  internal bool standStill = false;

  /// <summary>
  /// Accepted hits are applied only once this has counted down to zero or below; it drops by
  /// timescale each tick.
  /// </summary>
  internal float invincibiltyTimer;

  /// <summary>
  /// Stays false while the Druid lurks hidden, and becomes true once emergence finishes in Update.
  /// </summary>
  internal bool druidTriggered;
  float druidSpawnTimer;
  ParticleSystem lurkingParticles;
  AudioSource druidLurkingParticles;
  public AudioClip druidSpawnSound;

  SawBossEyeScript sawEye;
  Transform saw;

  /// <summary>
  /// Deaths of such enemies also increment a separate spawned-kill counter.
  /// </summary>
  internal bool spawnedFromEnemySpawnPoint;

  public AudioClip sawHitSound;
  AudioSource sawMovementSound;

  AudioSource splitEnemyIdleSound;
  float splitEnemyIdleSoundPitch;

  AudioSource buzzingSoundSource;

  void OnEnable () {
    allEnemyScripts.Add(this);
  }

  void OnDisable () {
    allEnemyScripts.Remove(this);
  }

  /// <summary>
  /// Listener added in Start; the enemy destroys itself when the level builder enters edit mode.
  /// </summary>
  void enterEditMode () {
    Destroy(gameObject);
  }

  /// <summary>
  /// Runs after a checkpoint restores state. It re-syncs the collider with the dead flag, restarts
  /// the effects of a Druid still lurking at a random point in the audio clip, and re-applies the
  /// animator's carried flag.
  /// </summary>
  void CheckpointLoad () {
    theCollider.enabled = !dead;
    if (enemyType == EnemyType.Druid && !druidTriggered) {
      lurkingParticles.Play();
      druidLurkingParticles.Play();
      druidLurkingParticles.time = druidLurkingParticles.clip.length * UnityEngine.Random.value;
    }
    if (theAnimator != null) {
      theAnimator.SetBool("PickedUp", PickUpObjectScript.currentlyPickedUp == pickUpObjectScript);
    }
  }
  
  void Start () {
    
    ai = GetComponent<AiScript>();
    hitScript = GetComponent<HitScript>();
    fakePhysics = GetComponent<FakePhysics>();
    theCollider = GetComponent<Collider2D>();
    aimAssistScript = GetComponent<AimAssistScript>();

    gibHolder = transform.Find("Gibs");
    enemyVisuals = transform.Find("EnemyVisuals");

    // Counted once per enemy at Start; the weapon-spawn threshold on death is derived from this
    // total.
    RootScript.nrOfEnemies ++;

    // Random initial facing sign; Update overwrites it once the enemy is carried or alert.
    faceDirMultiplier = Random.value > 0.5f ? -1 : 1;

    // Only non-Saw enemies have the humanoid armature and animator that the lookups below expect.
    if (enemyType != EnemyType.Saw) {

      pickUpObjectScript = GetComponent<PickUpObjectScript>();

      theAnimator = enemyVisuals.GetComponent<Animator>();
      skinnedMesh = enemyVisuals.Find("Enemy").GetComponent<SkinnedMeshRenderer>();

      center = enemyVisuals.Find("Armature/Center");

      armUpperL = enemyVisuals.Find("Armature/Center/ArmUpper.L");
      armLowerL = armUpperL.Find("ArmLower.L");

      legUpperL = center.Find("LegUpper.L");
      legLowerL = legUpperL.Find("LegLower.L");

      legUpperR = center.Find("LegUpper.R");
      legLowerR = legUpperR.Find("LegLower.R");

      wingL = center.Find("Wing_L");
      wingR = center.Find("Wing_R");

      footL = legLowerL.Find("Foot");
      footR = legLowerR.Find("Foot");

      // When the rig has no Foot bone, an empty one is created half a unit up the lower leg, so
      // the footstep checks in LateUpdate always have a transform to read.
      if (footL == null) {
        GameObject fL = new GameObject("Foot");
        fL.transform.parent = legLowerL;
        fL.transform.localPosition = Vector3.up * 0.5f;
        footL = fL.transform;
      }
      if (footR == null) {
        GameObject fR = new GameObject("Foot");
        fR.transform.parent = legLowerR;
        fR.transform.localPosition = Vector3.up * 0.5f;
        footR = fR.transform;
      }

      firePos = armLowerL.Find("Pistol/FirePos");

      // Indices 0 to 3 are body pieces whose local start positions are stored. Indices 4 to 12 are
      // the arms, legs and head, which start from their animated pose.
      if (enemyType == EnemyType.Split) {
        splitPieces.Add(center.Find("Enemy_BodyPiece_0"));
        splitPiecesStartPos.Add(splitPieces[0].localPosition);
        splitPieces.Add(center.Find("Enemy_BodyPiece_1"));
        splitPiecesStartPos.Add(splitPieces[1].localPosition);
        splitPieces.Add(center.Find("Enemy_BodyPiece_2"));
        splitPiecesStartPos.Add(splitPieces[2].localPosition);
        splitPieces.Add(center.Find("Enemy_BodyPiece_3"));
        splitPiecesStartPos.Add(splitPieces[3].localPosition);
        splitPieces.Add(armUpperL);
        splitPieces.Add(armLowerL);
        splitPieces.Add(enemyVisuals.Find("Armature/Center/ArmUpper.R"));
        splitPieces.Add(enemyVisuals.Find("Armature/Center/ArmUpper.R/ArmLower.R"));
        splitPieces.Add(legUpperL);
        splitPieces.Add(legLowerL);
        splitPieces.Add(legUpperR);
        splitPieces.Add(legLowerR);
        splitPieces.Add(center.Find("Head"));
        splitPos = transform.position;
        splitEnemyIdleSound = enemyVisuals.GetComponent<AudioSource>();
        // A random pitch from 0.9 to 1.1 is kept as the base pitch, which Update raises while the
        // enemy is scattered; playback starts at a random point in the clip.
        splitEnemyIdleSoundPitch = Random.Range(0.9f, 1.1f);
        splitEnemyIdleSound.pitch = splitEnemyIdleSoundPitch;
        splitEnemyIdleSound.Play();
        splitEnemyIdleSound.time = splitEnemyIdleSound.clip.length * Random.value;
      }

    }
    else {
      saw = enemyVisuals.Find("Saw");
      sawEye = enemyVisuals.Find("Eye").GetComponent<SawBossEyeScript>();
      sawMovementSound = enemyVisuals.GetComponent<AudioSource>();
    }

    startPos = transform.position;
    targetMovePos = transform.position;

    // Read before the Druid branch zeroes them below; otherwise the Druid could not restore them.
    fakePhysicsRecievePushStartValue = fakePhysics.recievePushMultiplier;
    fakePhysicsDeliverPushStartValue = fakePhysics.deliverPushMultiplier;

    LvlBuilderScript.enterEditMode.AddListener(enterEditMode);

    if (enemyType == EnemyType.Flying) {
      // Flyers keep a random 11 to 14 units from the player, and that distance is used when
      // pushing away from a visible player.
      movePosKeepDist = Random.Range(11f, 14f);
      buzzingSoundSource = enemyVisuals.Find("Buzzing").GetComponent<AudioSource>();
    }
    else if (enemyType == EnemyType.Druid) {
      lurkingParticles = transform.Find("LurkingParticles").GetComponent<ParticleSystem>();
      druidLurkingParticles = lurkingParticles.GetComponent<AudioSource>();
      druidLurkingParticles.pitch = Random.Range(0.9f, 1.1f);
      druidLurkingParticles.time = druidLurkingParticles.clip.length * Random.value;

      fakePhysics.recievePushMultiplier = Vector2.zero;
      fakePhysics.deliverPushMultiplier = Vector2.zero;

      enemyVisuals.gameObject.SetActive(false);
      fakePhysics.handleLogicExternally = true;
      theCollider.enabled = false;
      aimAssistScript.enabled = false;
      pickUpObjectScript.enabled = false;
    }

    timeOffset = Random.value * 10;

    // Registers this component and its transform hierarchy for checkpoint saving, and subscribes
    // CheckpointLoad so state can be re-synced after a restore.
    CheckpointHandlerScript.componentsToHandle.Add(this);
    CheckpointHandlerScript.AddTransformAndChildrenToHandleList(transform);
    CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoad);
    
  }

  /// <summary>
  /// Unsubscribes both listeners added in Start, so the static events do not keep calling into a
  /// destroyed enemy.
  /// </summary>
  void OnDestroy () {
      LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
      CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoad);
  }

  /// <summary>
  /// Has three exclusive states: a Druid still lurking, a dead body falling, and the living logic,
  /// which runs only once the AI is activated.
  /// </summary>
  void Update () {

    if (enemyType == EnemyType.Druid && !druidTriggered) {
      // Emergence starts when the player can be seen between 5 and 20 units away, with the
      // player's aim pointing away from the Druid (negative dot). Once the timer is above zero it
      // continues regardless of the player.
      if (druidSpawnTimer > 0 || (ai.canSeePlayer && ai.playerDist < 20 && ai.playerDist > 5 && Vector2.Dot(PlayerScript.instance.aimDir, ((Vector2)transform.position - (Vector2)PlayerScript.instance.transform.position).normalized) < 0)) {
        if (druidSpawnTimer == 0) {
          enemyVisuals.gameObject.SetActive(true);
        }
        if (druidSpawnTimer < 1) {
          // Rises 0.1 per tick, so emergence takes about 10 ticks at timescale 1. Meanwhile the
          // visuals grow in y from 0 to 0.5 and their z offset shrinks from 0.1 to 0.
          druidSpawnTimer = Mathf.Clamp01(druidSpawnTimer + 0.1f * RootScript.timescale);
          enemyVisuals.localScale = new Vector3(0.5f, 0.5f * druidSpawnTimer, 0.5f);
          enemyVisuals.localPosition = new Vector3(0, -1, 0.1f * (1 - druidSpawnTimer));
        }
        else {
          // On completion, the state disabled in Start is restored, a small upward pop is applied,
          // and the first shot waits 60 ticks.
          fakePhysics.handleLogicExternally = false;
          fakePhysics.speed = Vector3.up * Random.Range(0.25f, 0.35f);
          theCollider.enabled = true;
          aimAssistScript.enabled = true;
          pickUpObjectScript.enabled = true;

          // Discards any hit flag set while the Druid was hidden, so that hit is not applied on
          // its first visible frame.
          hitScript.hit = false;
          fakePhysics.recievePushMultiplier = fakePhysicsRecievePushStartValue;
          fakePhysics.deliverPushMultiplier = fakePhysicsDeliverPushStartValue;

          lurkingParticles.Stop();
          druidLurkingParticles.Stop();

          SFX.Play(druidSpawnSound, transform.position, 0.7f, 1.3f, 0.7f, 1);

          fireDelay = 60;

          druidTriggered = true;
        }
      }
    }
    else if (dead) {
      
      // A gibbed body is left untouched here, since its gibs carry the motion. A whole body falls
      // at 0.02 per tick, loses 5% of its x speed per tick, eases to z -1.5 and spins at
      // deadRotSpeed.
      if (!blowToPieces) {
        fakePhysics.speed.y -= 0.020f * RootScript.timescale;
        // Raising 0.95 to the timescale keeps the damping consistent: two half-scale ticks lose
        // the same speed as one full tick.
        fakePhysics.speed.x *= Mathf.Pow(0.95f, RootScript.timescale);
        transform.position += fakePhysics.speed * RootScript.timescale;
        transform.position = new Vector3(transform.position.x, transform.position.y, Dampen.Damp(-15f/10, transform.position.z, 0.1f));
        transform.rotation *= Quaternion.Euler(0, 0, deadRotSpeed * RootScript.timescale);
      }

    }
    else {

      // Recomputed each frame. While carried, the enemy shows a standing, airborne animation,
      // faces its attention point and drops its aim to zero.
      beingCarried = false;
      if (pickUpObjectScript != null) {
        beingCarried = PickUpObjectScript.currentlyPickedUp == pickUpObjectScript;
        if (beingCarried) {
          theAnimator.SetFloat("RunSpeed", 0f);
          theAnimator.SetBool("OnGround", false);
          if (enemyType != EnemyType.Civilian) {
            theAnimator.SetBool("PickedUp", true);
          }
          if (ai.attentionPos.x > transform.position.x) {
            enemyVisuals.localScale = new Vector3(-0.5f, 0.5f, 0.5f);
            faceDirMultiplier = 1;
          }
          else {
            enemyVisuals.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            faceDirMultiplier = -1;
          }

          aimAmount = 0;
        }
      }

      // Hits on an enemy whose AI is not activated are thrown away.
      if (!ai.activated) {
        hitScript.hit = false;
      }
      if (ai.activated) {

        // The && binds tighter than ||, so the logic runs when there is no pickup script, or when
        // it has been touched since being thrown and is not being carried.
        if (pickUpObjectScript == null || pickUpObjectScript.touchedSinceThrow && !beingCarried) {
          if (fakePhysics.allowOptimizationMode) {
            fakePhysics.enableOptimizationMode = false;
          }

          if (fireTimer > 0) {
            // Recoil drops 1/7 per tick, so a fresh shot's kick fades in 7 ticks.
            fireTimer = Mathf.Max(fireTimer - 1f/7 * RootScript.timescale, 0);
          }

          if (ai.isAlert) {

            // On the frame the AI becomes alert, the first shot is delayed 30 to 40 ticks, the
            // burst count resets, and a notice sound plays with a 70% chance.
            if (ai.isAlertOneFrameTrigger) {
              fireDelay = Random.Range(30f, 40f);
              fireCounter = 0;

              if (noticePlayerSounds.Length > 0 && Random.value > 0.3f) {
                SFX.Play(noticePlayerSounds, transform.position, 0.7f, 1.1f, 0.3f, 0.5f);
              }
            }

            // A negative x scale mirrors the visuals to face a target on the right;
            // faceDirMultiplier follows the same side.
            if (enemyType != EnemyType.Saw) {
              if (ai.attentionPos.x > transform.position.x) {
                enemyVisuals.localScale = new Vector3(-0.5f, 0.5f, 0.5f);
                faceDirMultiplier = 1;
              }
              else {
                enemyVisuals.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                faceDirMultiplier = -1;
              }
            }

            if (ai.canSeePlayer && weapon != Weapon.None) {
              // Eases toward 1 and snaps to exactly 1 past 0.999, so the slerp in LateUpdate
              // reaches the target pose fully.
              if (aimAmount < 0.999f) {
                aimAmount = Dampen.Damp(1, aimAmount, 0.2f);
              }
              else {
                aimAmount = 1;
              }
              if (fireDelay > 0) {
                /// EASIER THE CLOSER PLAYER IS
                if (ai.playerDist < 14 && ai.playerDist > 1 && ai.playerDist < ai.prevPlayerDist ) {
                  float prevSpeed = PlayerScript.instance.fakePhysics.speed.magnitude;
                  if (ai.playerDist < 4 && prevSpeed > 0.01f && fireDelay < 30) {
                    fireDelay = 30;
                  }
                  else if (prevSpeed > 0.4f && fireDelay < 70) {
                    fireDelay = 70;
                  }
                }
                // Within 5 units the delay runs at half rate, so at timescale 1 a delay of 30
                // takes 60 ticks instead of 30.
                if (ai.playerDist < 5) {
                  fireDelay -= 0.5f * RootScript.timescale;
                }
                else {
                  fireDelay -= 1 * RootScript.timescale;
                }
              }
              else if (fireTimer <= 0) {
                // A shot waits for both the delay and the recoil timer. It is marked as a miss
                // unless the aimed-shot check below clears doMiss.
                doFire = true;
                doMiss = true;

                fireTimer = 1;
                // Shots below the counter limit (2, or 4 for DruidShot) use the short delay. The
                // shot that reaches the limit gets the long cooldown and may be aimed. The counter
                // is reset to 0 and then incremented to 1, so after the first burst of three, each
                // aimed pistol shot is preceded by only one short-delay shot.
                if (fireCounter < 2 || (weapon == Weapon.DruidShot && fireCounter < 4)) {
                  /// WEAPONS FIRE VALUES
                  if (weapon == Weapon.DruidShot) {
                    // Each druid shot freezes walking for 30 ticks and allows the next shot after
                    // only 5.
                    dontMoveTimer = 30;
                    fireDelay = 5;
                  }
                  else if (weapon == Weapon.Shotgun) {
                    fireDelay = Random.Range(60f, 70f);
                  }
                  else {
                    fireDelay = Random.Range(30f, 40f);
                  }
                }
                else {
                  /// WEAPONS HIT cooldown suggestion is to be higher than fireDelay.
                  if (weapon == Weapon.Shotgun) {
                    fireDelay = Random.Range(120f, 135f);
                  }
                  else {
                    fireDelay = Random.Range(85f, 100f);
                  }
                  /// resert counter
                  fireCounter = 0;
                  // The threshold in ticks since any enemy last tried to hit is 60 minus 5 per
                  // engaged AI, capped at six. With 2 engaged the wait is 50; with 6 or more it is
                  // 30.
                  if (AiScript.timeSinceAttemptedToHitPlayer > 60 - Mathf.Clamp(AiScript.nrOfAiEngagedWithPlayer, 0, 6) * 5) {
                    /// Linear scale by difficulty, 60 > 35 when 0..6 enemies shoot player
                    doMiss = false;

                    // The static timer is shared, so one enemy's aimed shot makes every enemy wait
                    // again.
                    AiScript.timeSinceAttemptedToHitPlayer = 0;
                  }
                }
                fireCounter ++;
              }
            }
            else if (aimAmount > 0.01f) {
              // Without a visible player, aim decays 15% per tick until it drops under 0.01 and
              // snaps to 0.
              aimAmount *= Mathf.Pow(0.85f, RootScript.timescale);
            }
            else {
              aimAmount = 0;
            }

          }

          // Being squished forces a lethal hit. Invincibility is cleared, and health -1 minus
          // strength 10 gives -11, so the enemy gibs when gore is on and it has a gib holder.
          if (fakePhysics.isSquished) {
            invincibiltyTimer = 0;
            hitScript.hitDirection = Vector3.up;
            hitScript.hitPos = transform.position;
            hitScript.hitStrength = 10;
            hitScript.hit = true;
            health = -1;
          }

          if (invincibiltyTimer > 0) {
            invincibiltyTimer -= RootScript.timescale;
          }

          if (hitScript.hit) {
            
            // Hits that arrive during invincibility fall through to the flag reset below and are
            // lost, not queued.
            if (invincibiltyTimer <= 0) {

              if (enemyType == EnemyType.Saw) {
                fakePhysics.speed = hitScript.hitDirection * 0.6f;
                EffectsScript.instance.WhiteFlash(hitScript.hitPos, hitScript.hitDirection);
                EffectsScript.instance.Sparks(hitScript.hitPos, hitScript.hitDirection);
              }
              else if (enemyType == EnemyType.Flying) {
                fakePhysics.speed = hitScript.hitDirection * 0.5f;
              }
              else {
                // Walkers keep their x speed and get a fixed upward hop of 0.12, while Saw and
                // Flying enemies are knocked along the hit direction.
                fakePhysics.speed.y = 0.12f;
              }

              transform.rotation = Quaternion.Euler(0, 0, Random.Range(-15f, 15f));

              // Any accepted hit pushes back the next shot by 60 to 80 ticks.
              fireDelay = Random.Range(60f, 80f);

              if (emitBlood) {
                // Blood splatter is skipped whenever a final boss instance exists, but the
                // directional blood still plays.
                if (FinalBossScript.instance == null) {
                  EffectsScript.instance.BloodSplatter(transform.position);
                }
                EffectsScript.instance.Blood(hitScript.hitPos, hitScript.hitDirection);
              }
              if (emitGreyBlood) {
                EffectsScript.instance.Smoke((Vector3)hitScript.hitPos + Vector3.back * 0.05f, hitScript.hitDirection);
              }

              if (impactSounds != null && impactSounds.Length > 0) {
                SFX.Play(impactSounds, hitScript.hitPos, 0.9f, 1.1f, 0.8f, 1);
              }

              health -= hitScript.hitStrength;
              
              if (health <= 0) {

                // A lethal hit freezes 4 frames with a stronger shake; a non-lethal one freezes 1
                // frame.
                RootScript.FreezeFrame(4);

                CameraScript.instance.Screenshake(0.2f);
                
                if (pickUpObjectScript != null) {
                  pickUpObjectScript.enabled = false;
                }
                
                // Gibbing needs a gib holder, negative health and gore turned on; a Saw is set to
                // gib right below whatever these give.
                blowToPieces = gibHolder != null && health < 0 && RootScript.bloodAndGore;

                if (enemyType == EnemyType.Saw) {
                  EffectsScript.instance.ExplosionSmall(transform.position, Vector3.up, false, 0, true, true, false);
                  blowToPieces = true;
                  sawEye.gameObject.SetActive(false);
                }
                else if (enemyType == EnemyType.Flying) {
                  buzzingSoundSource.volume = 0.2f;
                }

                if (emitGreyBlood) {
                  EffectsScript.instance.BloodMistGrey((Vector3)hitScript.hitPos + Vector3.back * 0.05f, hitScript.hitDirection);
                }

                if (blowToPieces) {
                  if (enemyType != EnemyType.Saw) {
                    AchievementsStats.instance.nrOfEnemiesBlownToPieces ++;

                    // The achievement is attempted once, when the lifetime count reaches 100, and
                    // the tried flag blocks further attempts.
                    if (!AchievementsStats.instance.haveTriedToUnlockEnemyBlowToPiecesAchievement && AchievementsStats.instance.nrOfEnemiesBlownToPieces >= 100) {
                      PlatformManager.instance.UnlockAchievement(9);
                      AchievementsStats.instance.haveTriedToUnlockEnemyBlowToPiecesAchievement = true;
                    }
                  }

                  // The body's physics and visuals are switched off and the gib children shown
                  // instead. Each gib settles when it stops moving.
                  fakePhysics.enabled = false;
                  enemyVisuals.gameObject.SetActive(false);
                  gibHolder.gameObject.SetActive(true);
                  FakePhysics[] gibFakePhysicsScripts = gibHolder.GetComponentsInChildren<FakePhysics>();
                  foreach (FakePhysics gx in gibFakePhysicsScripts) {
                    gx.settleWhenStill = true;
                    // Each gib flies outward along its local offset; a gib at local (1,0) starts
                    // moving right at 0.15 to 0.45. Random lift and a push along the hit direction
                    // are added, and its spin follows its x speed.
                    gx.speed = gx.transform.localPosition.normalized * Random.Range(0.15f, 0.45f);
                    gx.speed += new Vector3(Random.Range(-0.08f, 0.08f), Random.Range(0.08f, 0.15f), 0);
                    gx.speed += hitScript.hitDirection * Random.Range(0.1f, 0.3f);
                    gx.rotationSpeed = gx.speed.x * 10 + Random.Range(-5f, 5f);
                  }
                  if (deadSplatSounds != null && deadSplatSounds.Length > 0) {
                    SFX.Play(deadSplatSounds, hitScript.hitPos, 0.9f, 1.1f, 0.8f, 1);
                  }

                }
                else {
                  if (deadRegularSounds != null && deadRegularSounds.Length > 0) {
                    SFX.Play(deadRegularSounds, hitScript.hitPos, 0.9f, 1.1f, 0.8f, 1);
                  }
                  if (deadScreamSounds != null && deadScreamSounds.Length > 0) {
                    SFX.Play(deadScreamSounds, hitScript.hitPos, 0.8f, 1.5f, 0.5f, 1f);
                  }
                }

                if (!disableWeaponSpawn) {
                  PlayerScript.instance.weaponSpawnEnemiesKilled ++;
                  // Integer division sets the threshold. With 10 enemies, a pistol player needs
                  // more than 3 kills and others more than 5. A weapon spawns only if the linecast
                  // from the player to this body finds nothing on that mask. Otherwise the count
                  // keeps growing until a later kill is in clear view.
                  if (PlayerScript.instance.weaponSpawnEnemiesKilled > (PlayerScript.instance.primaryWeapon == PlayerScript.PrimaryWeapon.Pistol ? RootScript.nrOfEnemies / 3 : RootScript.nrOfEnemies / 2) &&
                      !Physics2D.Linecast(PlayerScript.instance.transform.position, transform.position, 9792)) {
                    /// BALANCING -> amount of enemies before a new weapon is spawned (half or third)
                    PlayerScript.instance.SpawnRandomWeapon(transform.position);
                    PlayerScript.instance.weaponSpawnEnemiesKilled = 0;
                  }
                }

                /// if flying kick, get achievement
                if (PlatformManager.instance.AllowAchievements() && pickUpObjectScript != null && pickUpObjectScript.touchedSinceThrow && pickUpObjectScript.collidedWithHitScript != null && pickUpObjectScript.collidedWithHitScript.GetComponent<EnemyScript>() != null) {
                  PlatformManager.instance.UnlockAchievement(7);
                }
                
                dead = true;
                RootScript.nrOfEnemiesKilled ++;
                if (spawnedFromEnemySpawnPoint) {
                  RootScript.nrOfSpawnedEnemiesKilled ++;
                } 
                fakePhysics.speed.y = Random.Range(0.4f, 0.5f);
                fakePhysics.speed.x = hitScript.hitDirection.x * 0.25f;
                // A hit moving right (positive x) spins the body with a negative z rotation, and a
                // leftward hit spins it the other way, at 15 to 20 degrees per tick.
                deadRotSpeed = (hitScript.hitDirection.x > 0 ? -1 : 1) * Random.Range(15f, 20f);
                fakePhysics.ignoreFans = true;

                if (emitBlood) {
                  if (FinalBossScript.instance == null) {
                    EffectsScript.instance.BloodSplatter(transform.position, true);
                  }
                  EffectsScript.instance.BloodMist(hitScript.hitPos, hitScript.hitDirection);
                }

                // External handling lets the dead branch of Update move the transform directly.
                // AI, hit detection, collider, aim assist and pushing are all turned off.
                fakePhysics.handleLogicExternally = true;
                ai.enabled = false;
                hitScript.enabled = false;
                theCollider.enabled = false;
                if (aimAssistScript != null) {
                  aimAssistScript.enabled = false;
                }
                fakePhysics.deliverPushMultiplier = fakePhysics.recievePushMultiplier = Vector2.zero;
                // A kill by a bullet without hardPushSlideBlocks refunds secondary ammo to the
                // player.
                if (hitScript.hitBullet != null && !hitScript.hitBullet.hardPushSlideBlocks) {
                  PlayerScript.instance.IncreaseSecondaryAmmo();
                }
              }
              else {
                RootScript.FreezeFrame(1);
                CameraScript.instance.Screenshake(0.075f);
              }
            }
            // Cleared whether or not the hit was applied, so each hit is handled at most once.
            hitScript.hit = false;
          }

          // On the ground, an enemy tipped so its up axis has y of 0.2 or less gets a 0.25 hop.
          // Rotation eases upright ten times faster grounded (0.3) than airborne (0.03).
          if (fakePhysics.onGround) {
            if (transform.up.y <= 0.2f) {
              fakePhysics.speed.y = 0.25f;
            }
            transform.rotation = Dampen.Damp(Quaternion.Euler(0, 0, 0), transform.rotation, 0.3f);
          }
          else {
            transform.rotation = Dampen.Damp(Quaternion.Euler(0, 0, 0), transform.rotation, 0.03f);
          }

          if (enemyType == EnemyType.Regular || enemyType == EnemyType.Civilian || enemyType == EnemyType.Druid)  {
            
            // With no sighting the target stays at the current position, which keeps moveDir at
            // zero.
            moveDir.x = 0;
            targetMovePos = transform.position;
            if (!standStill && ai.hasSeenPlayer) {
              if (enemyType == EnemyType.Civilian) {
                movePosKeepDist = 3;
              }
              else {
                // A visible player is kept 8 units away; otherwise movePosKeepDist is 0 and the
                // enemy walks to the attention point.
                movePosKeepDist = ai.canSeePlayer ? 8 : 0;
              }

              if (movePosKeepDist == 0 || !fakePhysics.onGround) {
                targetMovePos = ai.attentionPos;
              }
              else {
                // The stand-off point is on the enemy's own side of the attention point. With
                // attention at x 10, the enemy at x 20 and a distance of 8, the target is x 18.
                if (ai.attentionPos.x < transform.position.x) {
                  targetMovePos = new Vector2(ai.attentionPos.x + movePosKeepDist, ai.attentionPos.y);
                }
                else {
                  targetMovePos = new Vector2(ai.attentionPos.x - movePosKeepDist, ai.attentionPos.y);
                }
              }
            }
            
            // With the buffer of 1, a target at x 18 and the enemy at x 18.5, neither test passes
            // and the enemy stops.
            if (targetMovePos.x + stopMovementBuffer < transform.position.x) {
              moveDir.x = -1;
            }
            else if (targetMovePos.x - stopMovementBuffer > transform.position.x) {
              moveDir.x = 1;
            }
            else {
              moveDir.x = 0;
            }

            // Set by DruidShot firing; while positive it forces a standstill.
            if (dontMoveTimer > 0) {
              dontMoveTimer = Mathf.Max(dontMoveTimer - RootScript.timescale, 0);
              moveDir.x = 0;
            }

            if (moveDir.x != 0) {
              // Base speed is 0.175. Civilians use 0.2, or 0.1 near the player. Others use 0.1
              // while they see the player, and a running jump raises any of these to 0.2.
              float moveSpeed = 0.175f;
              if (enemyType == EnemyType.Civilian) {
                moveSpeed = 0.2f;
                if (ai.playerDist < movePosKeepDist * 1.5f) {
                  moveSpeed = 0.1f;
                }
              }
              else if (ai.canSeePlayer) {
                moveSpeed = 0.1f;
              }

              if (jumpTimer > 0) {
                moveSpeed = 0.2f;
              }

              // True when the walk direction points toward the attention point, which is the only
              // case where gap jumps are tried.
              bool justMove = (ai.attentionPos.x > transform.position.x && moveDir.x > 0) || (ai.attentionPos.x < transform.position.x && moveDir.x < 0);

              bool doJumpTest = true;

              // Only when grounded and more than 6 plus the keep distance from the player: a wall
              // within 4 units ahead causes a half jump if the tile above the hit point is clear,
              // and a full stop if it is not.
              if (fakePhysics.onGround && ai.playerDist > 6 + movePosKeepDist) {
                RaycastHit2D jumpTest = Physics2D.Raycast(transform.position, Vector2.right * moveDir.x, 4, fakePhysics.layerMask);
                if (jumpTest) {
                  if (!Physics2D.OverlapBox(jumpTest.point + Vector2.up * LvlBuilderScript.tileSize, Vector2.one * (LvlBuilderScript.tileSize - 0.2f), 0, fakePhysics.layerMask)) {
                    Jump(0.5f);
                    doJumpTest = false;
                  }
                  else {
                    moveSpeed = 0;
                    doJumpTest = false;
                  }
                }
              }

              bool needToStop = false;

              // When the target is more than a unit below, the downward probe reaches its depth
              // plus two tiles, so a drop toward it is not read as a ledge. Otherwise the probe
              // reaches three tiles.
              bool needToFall = targetMovePos.y < transform.position.y - 1;
              float rayCastLength = LvlBuilderScript.tileSize * 3;
              if (needToFall) {
                rayCastLength = transform.position.y - targetMovePos.y + LvlBuilderScript.tileSize * 2;
              }
              if (doJumpTest && fakePhysics.onGround) {

                bool edgeTest = false;
                // Probes straight down half a tile ahead. No ground, or landing on a spike or saw
                // blade, counts as an edge and stops the walk.
                RaycastHit2D standingOn = Physics2D.Raycast(transform.position + Vector3.right * moveDir.x * LvlBuilderScript.tileSize * 0.5f, Vector2.down, rayCastLength, fakePhysics.layerMask);
                if (!standingOn) {
                  edgeTest = true;
                }
                else {
                  if (standingOn.transform.GetComponent<SpikeScript>() != null || standingOn.transform.GetComponent<SawBladeScript>() != null) {
                    edgeTest = true;
                  }
                }

                if (edgeTest) {
                  moveSpeed = 0;
                  needToStop = true;
                }
              }

              // At an edge while heading toward the attention point, the enemy looks up to 4 tiles
              // ahead, shortened to any wall hit. It then probes down half a tile back from there
              // and jumps fully if ground is found.
              if (needToStop && justMove && !needToFall) {
                float jumpTestLength = LvlBuilderScript.tileSize * 4;
                Vector2 jumpTestOrigin = (Vector2) transform.position + Vector2.right * moveDir.x * jumpTestLength;
                RaycastHit2D hCheck = Physics2D.Linecast(transform.position, jumpTestOrigin, fakePhysics.layerMask);
                if (hCheck) {
                  jumpTestOrigin = hCheck.point;
                  jumpTestLength = hCheck.distance;
                }

                if (Physics2D.Raycast(jumpTestOrigin - Vector2.right * moveDir.x * LvlBuilderScript.tileSize / 2, Vector2.down, rayCastLength, fakePhysics.layerMask)) {
                  Jump(1f);
                }
              }

              // Eases toward the target speed, four times more slowly in the air (0.05) than on
              // the ground (0.2).
              fakePhysics.speed.x = Dampen.Damp(moveDir.x * moveSpeed * speedMultiplier, fakePhysics.speed.x, fakePhysics.onGround ? 0.2f : 0.05f);
            }
            else {
              fakePhysics.speed.x = Dampen.Damp(0, fakePhysics.speed.x, fakePhysics.onGround ? 0.15f : 0.005f);
            }

            // While positive, adds lift of 0.01 times the remaining timer and loses 1/60 per tick,
            // so Jump(1) lifts for 60 ticks and Jump(0.5) for 30.
            if (jumpTimer > 0) {
              fakePhysics.speed.y += 0.01f * jumpTimer * RootScript.timescale;
              jumpTimer -= 1/60f * RootScript.timescale;
            }

            // Speed over 0.2 sets the animation rate, made negative when moving against the
            // facing. Speed.x -0.1 facing -1 gives 0.5; speed.x 0.1 facing -1 gives -0.5.
            theAnimator.SetFloat("RunSpeed", Mathf.Abs(fakePhysics.speed.x) / 0.2f * ((fakePhysics.speed.x < 0 && faceDirMultiplier < 0) || (fakePhysics.speed.x > 0 && faceDirMultiplier > 0) ? 1 : -1));
            theAnimator.SetBool("OnGround", fakePhysics.onGround);

          }
          if (enemyType == EnemyType.Flying || enemyType == EnemyType.Saw) {

            if (standStill) {
              // Outside standStill, the target follows the attention point only after the player
              // has been seen; before that it keeps its last value.
              targetMovePos = startPos;
            }
            else {
              if (ai.hasSeenPlayer) {
                targetMovePos = ai.attentionPos;
              }
            }

            timeOffset += RootScript.timescale / 60;
            // Wobbles the goal within one unit of the target on each axis, at different x and y
            // rates, so hovering enemies do not sit still.
            Vector2 morePos = targetMovePos + new Vector2(Mathf.Sin(timeOffset * 2) * 1, Mathf.Cos(timeOffset * 1.3f) * 1);

            float speedTarget = 0.35f;
            if (ai.canSeePlayer) {
              speedTarget = 0.30f;
            }

            if (enemyType == EnemyType.Saw) {
              // The step toward the goal is capped at the speed target; flyers add a 0.1 upward
              // bias before clamping.
              moveDir = Vector2.ClampMagnitude(morePos - (Vector2)transform.position, speedTarget) * speedMultiplier;
            }
            else {
              moveDir = Vector2.ClampMagnitude(morePos - (Vector2)transform.position + Vector2.up * 0.1f, speedTarget) * speedMultiplier;
            }

            fakePhysics.speed += Dampen.DampAdd((Vector3)moveDir, fakePhysics.speed, 0.05f);

            if (enemyType == EnemyType.Saw) {
              // Volume and pitch rise with speed relative to the speed target; at that target
              // speed the volume is 1.0 and the pitch 1.2.
              float speedRatio = fakePhysics.speed.magnitude / speedTarget;
              sawMovementSound.volume = 0.3f + speedRatio * 0.7f;
              sawMovementSound.pitch = 0.9f + speedRatio * 0.3f;
            }

            if (!standStill) {
              // Rebuilt every frame from the colliders found below.
              List<Vector2> allSurroundingPoints = new List<Vector2>();

              if (enemyType != EnemyType.Saw && ai.canSeePlayer) {
                Vector2 playerDiff = targetMovePos - (Vector2)transform.position;
                float playerDist = Mathf.Clamp01(playerDiff.magnitude / movePosKeepDist);
                if (playerDist < 1) {
                  // A flyer that sees the player is pushed away when closer than movePosKeepDist,
                  // more strongly the closer it is, capped at 0.2. With 12 to keep and the player
                  // 6 away, the ratio is 0.5 and the push 0.03 per tick.
                  fakePhysics.speed -= Vector3.ClampMagnitude((Vector3)playerDiff.normalized * (1 - playerDist) * 0.06f, 0.2f) * RootScript.timescale;
                }
              }

              // Avoids colliders within 8 units: each nearest point pushes away in proportion to
              // its closeness and is divided by the point count, so the total stays bounded.
              // Vertical pushes are twice as strong as horizontal ones. A Saw that sees the player
              // within 15 units skips this and charges.
              if (enemyType != EnemyType.Saw || !ai.canSeePlayer || ai.playerDist > 15) {
                Collider2D[] col = Physics2D.OverlapCircleAll(transform.position, 8f, fakePhysics.layerMask);
                foreach (Collider2D c in col) {
                  Vector2 closestPoint = c.ClosestPoint(transform.position);
                  Debug.DrawLine(transform.position, closestPoint, Color.blue);
                  allSurroundingPoints.Add(closestPoint);
                }

                foreach (Vector2 sp in allSurroundingPoints) {
                  Vector2 diff = sp - (Vector2)transform.position;
                  float dist = Mathf.Clamp01(diff.magnitude / 8);
                  if (dist < 1) {
                    Vector2 dir = diff.normalized;
                    fakePhysics.speed.x -= dir.x * (1 - dist) * (1 / (float)allSurroundingPoints.Count) * 0.025f * RootScript.timescale;
                    fakePhysics.speed.y -= dir.y * (1 - dist) * (1 / (float)allSurroundingPoints.Count) * 0.05f * RootScript.timescale;
                  }
                }
              }

            }
          }
          else if (enemyType == EnemyType.Split) {

            // On the alert frame, if the enemy is not already split, the current position becomes
            // the orbit centre and the enemy scatters for 60 to 160 ticks.
            if (ai.isAlertOneFrameTrigger && splitTimer <= 0) {
              splitPos = transform.position;
              splitTimer = Random.Range(60f, 160f);
            }

            // While split, the pieces spread and firing is held off. When the timer runs out, the
            // body moves 4 to 10 units from startPos in a random direction, or to 3 units short of
            // a wall if the ray hits one.
            if (splitTimer > 0) {
              splitAmount = Dampen.Damp(1, splitAmount, 0.2f);
              fireDelay = 30;
              splitTimer -= RootScript.timescale;
              if (splitTimer <= 0) {
                float randomAngle = Random.value * 360 * Mathf.Deg2Rad;
                Vector2 randomDir = new Vector2(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle));
                float randomDist = Random.Range(4f, 10f);
                RaycastHit2D checkTest = Physics2D.Raycast(startPos, randomDir, randomDist, fakePhysics.layerMask);
                if (checkTest) {
                  transform.position = checkTest.point - randomDir * 3;
                }
                else {
                  transform.position = startPos + randomDir * randomDist;
                }
                splitTimer = 0;
              }
            }
            else {
              // The linear 0.05 step after the damping makes reassembly reach exactly 0, about 20
              // ticks at most, instead of approaching it forever.
              splitAmount = Dampen.Damp(0, splitAmount, 0.01f);
              splitAmount = Mathf.Clamp01(splitAmount - 0.05f * RootScript.timescale);
              if (splitAmount > 0) {
                fireDelay = 30;
              }
              else {
                fireDelay -= 1 * RootScript.timescale;
              }
              
              // After two shots the timer runs negative and holds fire for 30 ticks. Then the
              // burst resets and a new positive timer starts the next split on the following
              // frame, lasting 60 to 120 ticks plus three times timeOffset.
              if (fireCounter >= 2) {
                splitTimer -= RootScript.timescale; 
                if (splitTimer > -30) {
                  fireDelay = 30;
                }
                else {
                  fireCounter = 0;
                  splitPos = transform.position;
                  splitTimer = Random.Range(60f, 120f) + timeOffset * 3;
                }
              }
            }

            // Idle sound grows louder and up to 0.7 higher in pitch as the pieces scatter.
            splitEnemyIdleSound.volume = 0.7f + splitAmount * 0.3f;
            splitEnemyIdleSound.pitch = splitEnemyIdleSoundPitch + splitAmount * 0.7f;

            // Runs only on transitions. When fully assembled, the collider, aim assist and pickup
            // are turned on; when any scatter remains, they are turned off. While scattered, the
            // skinned mesh is updated even when Unity considers it offscreen.
            if (splitAmount <= 0) {
              if (!splitDoOnce) {
                aimAssistScript.enabled = true;
                theCollider.enabled = true;
                skinnedMesh.updateWhenOffscreen = false;
                pickUpObjectScript.enabled = true;
                splitDoOnce = true;
              }
            }
            else {
              if (splitDoOnce) {
                aimAssistScript.enabled = false;
                theCollider.enabled = false;
                skinnedMesh.updateWhenOffscreen = true;
                pickUpObjectScript.enabled = false;
                splitDoOnce = false;
              }
            }

          }

        }
      }
    }

    // Set every frame for other code: true when dead, carried or being thrown.
    considerDead = dead || beingCarried || (pickUpObjectScript != null && pickUpObjectScript.isThrowing);
  }

  float jumpTimer;
  /// <summary>
  /// Ignored while a jump is running. Otherwise it sets a fixed 0.27 upward speed and a horizontal
  /// speed that grows with duration: 0.2 for 0.5 and 0.25 for 1.
  /// </summary>
  void Jump (float duration) {
    if (jumpTimer <= 0) {
      fakePhysics.speed.y = 0.27f;
      jumpTimer = duration;
      fakePhysics.speed.x = moveDir.x * (0.15f + 0.1f * duration);
      theAnimator.Play("Jump");
    }
  }

  float tiltSmoothed = 0;
  float dontMoveTimer;
  /// <summary>
  /// Runs after the Animator has posed the bones, so the rotations and positions set here override
  /// the animation for this frame.
  /// </summary>
  void LateUpdate () {
    if (!dead) {

      if (enemyType != EnemyType.Druid || druidTriggered) {

        if (enemyType == EnemyType.Saw) {

          // The blade spins 5 degrees per tick plus 10 per unit of speed.
          saw.localRotation *= Quaternion.Euler(0, 0, (5 + fakePhysics.speed.magnitude * 10) * RootScript.timescale);

          // Within 2 units of a seen player, the Saw deals a hit every frame the condition holds.
          // It knocks the player away by 0.4 with at least 0.3 upward speed and bounces itself
          // back at 0.6.
          if (ai.hasSeenPlayer && ai.playerDist < 2) {
            Vector3 hitDir = (PlayerScript.instance.transform.position - transform.position).normalized;
            PlayerScript.instance.hitScript.DoHit(true, true, 1, hitDir, Vector3.up, transform.position);
            SFX.Play(sawHitSound, PlayerScript.instance.transform.position, 0.8f, 1.2f, 0.4f, 0.6f);
            PlayerScript.instance.fakePhysics.speed += hitDir * 0.4f;
            PlayerScript.instance.fakePhysics.speed.y = Mathf.Max(PlayerScript.instance.fakePhysics.speed.y, 0.3f);
            fakePhysics.speed = -hitDir * 0.6f;
          }

          sawEye.engaged = ai.canSeePlayer;

        }
        else {

          // Airborne for more than 6, the body tilts by horizontal speed: 0.3 times 60 is 18
          // degrees, clamped at 25. Grounded, it tilts to match the ground normal's angle.
          if (fakePhysics.timeSinceOnGround > 6) {
            tiltSmoothed = Dampen.Damp(Mathf.Clamp(fakePhysics.speed.x * 60, -25, 25), tiltSmoothed, 0.45f);
          }
          else {
            tiltSmoothed = Dampen.Damp(Mathf.Atan2(fakePhysics.groundNormal.x, fakePhysics.groundNormal.y) * Mathf.Rad2Deg, tiltSmoothed, 0.5f);
          }
          // Multiplied onto the animated pose, with its sign set by facing.
          center.localRotation *= Quaternion.Euler(0, 0, tiltSmoothed * faceDirMultiplier);

          if (aimAmount > 0) {

            Vector2 attentionDir =(ai.attentionPos - (Vector2)armUpperL.position).normalized;

            // NEVER MISS SETTINGS
            if (weapon != Weapon.Pistol) {
              doMiss = false;
            }

            float randomSide = Random.value > 0.5f ? 1 : -1;

            // A miss aims 2 units beside the target, on the side opposite to the player's sideways
            // motion, or on a random side if that motion is under 0.01.
            if (doFire && doMiss) {
              Vector2 left = Vector2.Perpendicular(attentionDir);
              float playerPerpDot = Vector2.Dot(PlayerScript.instance.fakePhysics.speed, left);

              randomSide = playerPerpDot > 0.01f ? -1 : playerPerpDot < -0.01f ? 1 : randomSide;
              attentionDir = ((ai.attentionPos + left * 2 * randomSide) - (Vector2)armUpperL.position).normalized;
            }

            // Subtracting 90 degrees turns the arm's local up axis toward the aim direction.
            Quaternion frameRotationTarget = Quaternion.Euler(0, 0, Mathf.Atan2(attentionDir.y, attentionDir.x) * Mathf.Rad2Deg - 90);

            // Using aimAmount as the slerp weight blends the animated arm pose with the aim pose.
            armUpperL.rotation = Quaternion.Slerp(armUpperL.rotation, frameRotationTarget, aimAmount);
            armLowerL.rotation = Quaternion.Slerp(armLowerL.rotation, frameRotationTarget, aimAmount);

            if (doFire) {

              if (doMiss) {
                // Misses play no gun sound, though they still get the muzzle flash and light
                // below.
                BulletScript.FireBullet(firePos.position, attentionDir, 5 * 1, 1, 15, 25, 0, false, false, false);
              }
              else {
                if (weapon == Weapon.Shotgun) {
                  // Three bullets that differ only in the seventh argument: 0, 15 and -15.
                  BulletScript.FireBullet(firePos.position, attentionDir, 0.2f * 1, 1, 1f, 25, 0, true, false, true);
                  BulletScript.FireBullet(firePos.position, attentionDir, 0.2f * 1, 1, 1f, 25, 15, true, false, true);
                  BulletScript.FireBullet(firePos.position, attentionDir, 0.2f * 1, 1, 1f, 25, -15, true, false, true);
                }
                else if (weapon == Weapon.DruidShot) {
                  BulletScript.FireBullet(firePos.position, attentionDir, 0.3f * 1, 1, 1f, 25, 0, true, false, true);
                  EffectsScript.instance.WhiteFlash((Vector2)firePos.position + attentionDir * 0.5f, attentionDir);
                  // Halving the recoil lets DruidShot, with its 5-tick delay, fire again sooner.
                  fireTimer *= 0.5f;
                }
                else if (weapon == Weapon.SlowBullet) {
                  BulletScript.FireBullet(firePos.position, attentionDir, 0.2f * 1, 1, 1f, 25, 0, true, false, true);
                }
                else {
                  BulletScript.FireBullet(firePos.position, attentionDir, 5 * 1, 1, 15, 25, Random.Range(-2f, 2f), true, false, false);
                }
                if (gunSounds.Length > 0) {
                  SFX.Play(gunSounds, transform.position, 0.85f, 1.15f, 0.7f, 1);
                }
              }

              EffectsScript.instance.MuzzleFlash(firePos.position, attentionDir);
              EffectsScript.instance.FireLight(firePos.position, Random.Range(0.5f, 0.7f)); 

              // Cleared so each request from Update spawns one shot.
              doFire = false;

            }

            if (fireTimer > 0) {
              // Recoil kicks the forearm up to 45 degrees, in the facing direction, fading as
              // fireTimer falls.
              armLowerL.rotation *= Quaternion.Euler(0, 0, fireTimer * 45 * faceDirMultiplier);
            }

          }

          if (enemyType == EnemyType.Flying) {

            if (!buzzingSoundSource.isPlaying) {
              buzzingSoundSource.Play();
            }
            // Speed relative to 0.2, clamped to 1, raises the buzz from pitch 0.7 and volume 0.5
            // up to 1.2 and 0.9.
            float speedValue = Mathf.Clamp01(fakePhysics.speed.magnitude / 0.20f);
            buzzingSoundSource.pitch = 0.7f + speedValue * 0.5f;
            buzzingSoundSource.volume = 0.5f + speedValue * 0.4f;

            // Wings flap 30 degrees either side of a 30-degree base, in mirror image.
            float wingTilt = Mathf.Sin(timeOffset * 66) * 30;
            wingL.localRotation = Quaternion.Euler(30 + wingTilt, 90, 90);
            wingR.localRotation = Quaternion.Euler(-30 - wingTilt, 90, 90);
            var legs = legUpperL;
            var legs2 = legLowerL;
            // All four leg bones get the same world rotation: hanging down (180 degrees) and
            // swinging up to 30 degrees against the x motion.
            legs2.rotation = legLowerR.rotation = legUpperR.rotation = Quaternion.Euler(0, 0, (180 - Mathf.Clamp(fakePhysics.speed.x * 600, -30f, 30f)));
            legs.rotation = legs2.rotation;
          }
          else if (enemyType == EnemyType.Split) {
            // Each frame the four body pieces reset to their stored local pose before blending;
            // limbs start from the animated pose. Each piece orbits splitPos at a radius of 3 plus
            // or minus 1.5, with its own rate and angle offset. Position and spin are lerped by
            // splitAmount. The small random jitter is added at any splitAmount, including 0.
            for (int i = 0; i < splitPieces.Count; i ++) {
              if (i <= 3) {
                splitPieces[i].localPosition = splitPiecesStartPos[i];
                splitPieces[i].localRotation = Quaternion.Euler(0, 0, 0);
              }
              float time = Time.time + timeOffset;
              float move = 3 + Mathf.Sin(time * (3.3f + i * 0.3f) + i * 0.05f) * 1.5f;
              float rotations = time + (2 + Mathf.Sin(time * (0.1f + i * 0.1f)) * 0.1f) * 10 + i * 30.6f;
              Vector3 normalPos = splitPos + new Vector3(Mathf.Cos(rotations) * move, Mathf.Sin(rotations) * move, 0); 
              splitPieces[i].position = Vector3.Lerp(splitPieces[i].position, normalPos, splitAmount);
              splitPieces[i].rotation = Quaternion.Slerp(splitPieces[i].rotation, Quaternion.Euler(0, 0, time * (500 + i * 30) + i * 66 + splitAmount * 360), splitAmount); 
              splitPieces[i].rotation *= Quaternion.Euler(0, 0, Random.Range(-3f, 3f)); 
              splitPieces[i].position += new Vector3(Random.Range(-0.05f, 0.05f), Random.Range(-0.05f, 0.05f), 0); 
            }	
          }  

          if (enemyType == EnemyType.Regular || enemyType == EnemyType.Druid || enemyType == EnemyType.Civilian) {
            if (fakePhysics.onGround) {
              // A foot counts as a step when it drops below -1.51 in the body's local space. Each
              // contact plays once, is silent for the first 10 frames after activation, and the
              // latches reset when airborne.
              if (center.InverseTransformPoint(footL.position).y < -1.51f) {
                if (!footstepLDoOnce) {
                  if (ai.framesSinceActivated > 10) {
                    EffectsScript.instance.FootSplash(footL.position, footL.forward);
                    SFX.Play(SFX.instance.footstepSounds, transform.position, 0.9f, 1.3f, 0.7f, 0.9f);
                  }
                  footstepLDoOnce = true;
                }
              }
              else {
                footstepLDoOnce = false;
              }
              if (center.InverseTransformPoint(footR.position).y < -1.51f) {
                if (!footstepRDoOnce) {
                  if (ai.framesSinceActivated > 10) {
                    EffectsScript.instance.FootSplash(footR.position, footR.forward);
                    SFX.Play(SFX.instance.footstepSounds, transform.position, 0.9f, 1.3f, 0.7f, 0.9f);
                  }
                  footstepRDoOnce = true;
                }
              }
              else {
                footstepRDoOnce = false;
              }
            }
            else {
              footstepLDoOnce = false;
              footstepRDoOnce = false;
            }
          }

        }

      }

    }
  }

  /// <summary>
  /// Updated in Update from the pickup script, and it decides whether the enemy poses as carried.
  /// </summary>
  internal bool beingCarried;

  /// <summary>
  /// Read elsewhere to treat the enemy as inactive. It includes dead, carried and thrown enemies,
  /// recomputed at the end of each Update.
  /// </summary>
  internal bool considerDead;
}
