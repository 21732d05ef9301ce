/*
 * Runs the player character: each Update reads input (or, for tutorial copies, scripted values)
 * and turns it into aiming, primary fire, a shotgun blast that throws the player the opposite way,
 * walking, jumping, reloading and damage, then moves the transform by fakePhysics.speed.
 * LateUpdate then sweeps a circle from the last position to resolve collisions and ground contact,
 * poses the arms, spawns the bullets, animates reloads and drives the laser sight, prompts and
 * checkpoint saves. The two methods hand work to each other through shared flags such as doFire,
 * doAltFire, onGround and the arm timers, so a shot is decided in Update but its bullets leave in
 * LateUpdate after the arm has turned toward the aim. Weapon changes go through SetPrimaryWeapon,
 * which swaps the gun mesh, the fire cadence, burst mode and magazine size, and rebuilds the ammo
 * HUD. Several internal flags are one-frame requests that LateUpdate or Update clears again, so
 * callers must set them every frame they want the effect.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Audio;

public class PlayerScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake only by the non-tutorial player; tutorial copies also read it to measure their
    /// distance to the real player.
    /// </summary>
    public static PlayerScript instance;
    /// <summary>
    /// When on, holding fire re-fires after accessibilityRepeatFireTimer, which each shot sets to
    /// 10 steps, has run out; for a burst weapon the run-out also clears burstShots so a new burst
    /// can start.
    /// </summary>
    public static bool accessibilityRepeatFire = false;
    private float accessibilityRepeatFireTimer = 0f;
    /// <summary>
    /// When on, aim stays on accessibilityAimLockTarget until that target is disabled or inactive,
    /// or until the right stick moves and picks again.
    /// </summary>
    public static bool accessibilityAimLock = false;
    private AimAssistScript accessibilityAimLockTarget = null;
    /// <summary>
    /// When on, a HUD cursor is drawn 12 units opposite the aim, rounded to one of eight
    /// directions, which is the way a shotgun blast would push the player.
    /// </summary>
    public static bool accessibilityJumpGuide = false;
    private RectTransform accessibilityJumpGuideCursor = null;
    /// <summary>
    /// Eased copy of aimDir rounded per axis and clamped to length 1, so the guide cursor glides
    /// between the eight directions instead of jumping.
    /// </summary>
    private Vector2 accessibilityJumpGuideSnapAim = Vector2.zero;
    public static bool accessibilityAutoPickup = false;
    /// <summary>
    /// Read in HurtPlayer, where it only skips the heart hit animation; the rest of the damage path
    /// still runs.
    /// </summary>
    public static bool godMode = false;

    /// <summary>
    /// Tutorial copies skip the HUD and input lookups, play no weapon or reload sounds, spawn no
    /// real bullets and take their stick and trigger values from the scripted routine in Update.
    /// </summary>
    public bool tutorialPlayer = false;
    /// <summary>
    /// Chooses both the start offset applied in Start and the scripted input routine run in Update.
    /// </summary>
    public enum TutorialType { Jump, ShotgunJump, ShotgunJumpAndHover };
    public TutorialType tutorialType = TutorialType.Jump;
    /// <summary>
    /// Anchor recorded in Start for tutorial copies; scripted inputs, aim targets and loop
    /// teleports are all measured from it.
    /// </summary>
    Vector2 startPos;

    /// <summary>
    /// Unit aim direction; when a stick is in use it is recomputed to point from the left upper arm
    /// to aimPos, so shots converge on the aimed point rather than running parallel to the stick.
    /// </summary>
    internal Vector2 aimDir = Vector2.right;
    /// <summary>
    /// Aim direction as given by the sticks before aim assist bends it, except when aim lock
    /// overrides it; shotgun steering and the pistol jump test read this one.
    /// </summary>
    internal Vector2 aimDirStick = Vector2.right;
    /// <summary>
    /// 1 when facing right and -1 when facing left, set only by FaceDir; it flips the sign of arm
    /// kicks, wobble and tilt so they mirror with the body.
    /// </summary>
    float faceDirMultiplier = 1;

    internal HitScript hitScript;
    CircleCollider2D theCollider;
    internal PlayerInput playerInput;
    bool gamepad = false;
    /// <summary>
    /// Tracks the last known scheme so the mouse cursor is hidden or shown only on the frame the
    /// scheme changes.
    /// </summary>
    bool gamepadDoOnce = false;
    Vector2 mousePos;
    RectTransform mouseCursor;
    Vector2 lStick;
    /// <summary>
    /// Stick flags use a 0.35 magnitude threshold; the horizontal flag tests only the x axis, so a
    /// stick pushed straight down does not count as walking.
    /// </summary>
    internal bool lStickInUse = false;
    internal bool lStickInUseHorizontal = false;
    /// <summary>
    /// For the mouse this holds either the unit direction to the virtual cursor or the world offset
    /// from the player to the mouse point, not a stick value.
    /// </summary>
    internal Vector2 rStick;
    internal bool rStickInUse = false;
    /// <summary>
    /// Trigger values are analog; fireButton and altFireButton are derived from how they change
    /// between frames, not from their level.
    /// </summary>
    float rTrigger;
    float prevRTrigger;
    bool fireButton;
    bool fireButtonDoOnce;
    /// <summary>
    /// Queues a single shot on a fresh trigger press so a quick tap still fires once the cooldown
    /// allows, even if the trigger is released before then; cleared when that shot fires, when a
    /// reload completes, inside a pipe and when input is disabled.
    /// </summary>
    bool doDelayedFireButton;
    float lTrigger;
    float prevLTrigger;
    bool altFireButton;
    bool altFireButtonDoOnce;
    /// <summary>
    /// Cooldown that is set to 1 on each shot and drops by 1 / fireRate per step, so fireRate is
    /// the number of steps between shots: 7 steps for the default, 2 for the pistol, 20 for the
    /// penetrator.
    /// </summary>
    float fireTimer;
    /// <summary>
    /// Set to 1 per shotgun blast and lowered by 0.1 per step, giving a 10-step cooldown.
    /// </summary>
    float altFireTimer;

    /// <summary>
    /// Kept as floats; the HUD shows icon i while i &lt; ammo and the sounds use ammo / maxAmmo.
    /// </summary>
    float ammo;
    float altAmmo;

    bool jumpButton = false;
    /// <summary>
    /// Read from the legacy Input Manager "Jump" button, not from the PlayerInput action asset used
    /// for everything else.
    /// </summary>
    bool jumpButtonJustPressed = false;
    internal bool interactButton = false;
    /// <summary>
    /// True only on the frame the Interact action was pressed; the held value is interactButton.
    /// </summary>
    internal bool interactButtonThisFrame = false;
    bool interactButtonDoOnce = false;
    internal bool throwButton = false;
    internal bool throwButtonThisFrame = false;
    bool throwButtonDoOnce = false;

    /// <summary>
    /// Holds the velocity that Update adds to the position each step; LateUpdate copies onGround
    /// into it after collision handling.
    /// </summary>
    internal FakePhysics fakePhysics;
    /// <summary>
    /// Rebuilt each Update: the collision sweep excludes jump-through platforms while rising or
    /// while near the height where the player dropped through one.
    /// </summary>
    internal LayerMask layerMask;
    LayerMask layerMaskWithoutJumpThroughPlatform;
    LayerMask layerMaskLaserSight;
    internal bool onGround;
    internal float onGroundTimer = 0f;
    internal float totalTimeSpentOnGround = 0f;
    internal Transform groundTransform;
    bool prevOnGround;
    bool onJumpThroughPlatform;
    /// <summary>
    /// Height at which the player started dropping through a jump-through platform; float.MaxValue
    /// means no drop is active, and it is reset on landing and on each shotgun blast.
    /// </summary>
    float disableJumpThroughPlatformCollisionYPos;
    bool isJumping;
    /// <summary>
    /// Must be true again, which happens on any grounded frame, before another jump is allowed, so
    /// the coyote window cannot give two jumps.
    /// </summary>
    bool onGroundSinceJump;
    /// <summary>
    /// Starts at 1 when a jump begins and runs down over about one second; while jump is held it
    /// scales the extra upward push, so longer holds give higher jumps.
    /// </summary>
    float jumpTimer;

    float inAirTimer = 0f;

    internal bool isShootJumping = false;
    /// <summary>
    /// Tracks whether the collider has been shrunk for the current shoot jump so the radius is
    /// changed only at the start and end.
    /// </summary>
    bool isShootJumpingDoOnce;
    Vector3 shootJumpingDir;
    /// <summary>
    /// Distance from shootJumpPos after which the launch ends; shootJumpTimeFallback ends it after
    /// 60 steps if that distance is never reached.
    /// </summary>
    float shootJumpDist;
    float shootJumpTimeFallback;
    float shootJumpingSpeed;
    Vector3 shootJumpPos;
    /// <summary>
    /// While above zero no gravity is applied; air shots and the bubble set it to give a short
    /// hover.
    /// </summary>
    internal float disableGravityTimer;

    /// <summary>
    /// Position at the end of the previous LateUpdate; the collision sweep casts from here to the
    /// current position, so anything that moves the player outside the physics must update it too,
    /// as Teleport does.
    /// </summary>
    Vector2 prevPos;

    Animator theAnimator;
    internal Transform playerVisuals;
    internal Transform center;
    internal Transform head;
    internal Transform armUpperL;
    internal Transform armLowerL;
    internal Transform armUpperR;
    internal Transform armLowerR;
    internal Transform legUpperL;
    internal Transform legLowerL;
    internal Transform legUpperR;
    internal Transform legLowerR;
    internal Transform footL;
    internal Transform footR;
    /// <summary>
    /// Footstep flags make each foot trigger one splash and sound per dip below the step height.
    /// </summary>
    bool footstepLDoOnce;
    bool footstepRDoOnce;
    /// <summary>
    /// One renderer per primary weapon under the left lower arm; SetPrimaryWeapon enables only the
    /// one for the current weapon and points pistol at it.
    /// </summary>
    MeshRenderer pistolWeapon;
    MeshRenderer burstPistolWeapon;
    MeshRenderer machineGunWeapon;
    MeshRenderer bouncerWeapon;
    MeshRenderer penetratorWeapon;
    MeshRenderer flamethrowerWeapon;
    MeshRenderer minigunWeapon;
    MeshRenderer spreadPistolWeapon;
    MeshRenderer exploderWeapon;
    MeshRenderer laserWeapon;
    MeshRenderer splinterGunWeapon;
    MeshRenderer splitAutoAimerWeapon;
    MeshRenderer doubleShooterWeapon;
    MeshRenderer cloudGunWeapon;
    MeshRenderer splitLaserWeapon;
    MeshRenderer homingBouncerWeapon;
    MeshRenderer zigZagZapperWeapon;

    /// <summary>
    /// Pickup prefabs spawned by SpawnWeaponPickup; the plain pistol has none, so it can never
    /// drop.
    /// </summary>
    public GameObject burstPistolRef;
    public GameObject machineGunRef;
    public GameObject bouncerRef;
    public GameObject penetratorRef;
    public GameObject flamethrowerRef;
    public GameObject minigunRef;
    public GameObject spreadPistolRef;
    public GameObject exploderRef;
    public GameObject laserRef;
    public GameObject splinterGunRef;
    public GameObject splitAutoAimerRef;
    public GameObject doubleShooterRef;
    public GameObject cloudGunRef;
    public GameObject splitLaserRef;
    public GameObject homingBouncerRef;
    public GameObject zigZagZapperRef;

    SkinnedMeshRenderer theSkinnedMeshRenderer;
    /// <summary>
    /// Hidden when a heart pops out in HurtPlayer and shown again by ResetPlayer; SetVisibility
    /// leaves it alone while the heart is out.
    /// </summary>
    internal SkinnedMeshRenderer insideSkinnedMeshRenderer;
    MeshRenderer pistolMeshRenderer;
    MeshRenderer shotgunMeshRenderer;

    /// <summary>
    /// Transform of whichever primary gun is current, not only the pistol; reload spins and the
    /// dropped-gun copy act on it.
    /// </summary>
    internal Transform pistol;
    bool reloadingPistol;
    float pistolReloadTimer;

    Transform shotgun;
    bool reloadingShotgun;
    float shotgunReloadTimer;

    /// <summary>
    /// World point being aimed at; the initial x of float.MaxValue lies to the right of any
    /// position, so the player faces right until something is aimed at.
    /// </summary>
    Vector2 aimPos = new Vector2(float.MaxValue, 0);

    /// <summary>
    /// Bullets start at this muzzle point, after PreFireIntersectionCheck pulls it back if a wall
    /// lies between it and the body.
    /// </summary>
    internal Transform primaryFirePos;
    Transform secondaryFirePos;

    /// <summary>
    /// Steps the left arm stays raised after a shot attempt; each firing check sets it to 90 and
    /// LateUpdate counts it down.
    /// </summary>
    float aimLArmTimer = 0f;
    /// <summary>
    /// Steps the right arm holds the shotgun toward aimRArmDir after a blast; 60 per blast, capped
    /// to 10 once the shotgun reload starts.
    /// </summary>
    float aimRArmTimer = 0f;

    Vector3 aimRArmDir;

    /// <summary>
    /// Start at infinity so, before anything has been fired or hit, idle reloads are allowed at
    /// once and the hurt throb uses its smallest amplitude.
    /// </summary>
    float timeSinceFire = Mathf.Infinity;
    float timeSinceAltFire = Mathf.Infinity;
    float timeSinceHit = Mathf.Infinity;

    /// <summary>
    /// Body roll in degrees driven as a damped spring in Update; shots, hits and throws add
    /// impulses.
    /// </summary>
    float rotationWobble = 0f;
    float rotationWobbleSpeed = 0f;
    /// <summary>
    /// Smoothed body tilt in degrees, applied to center in LateUpdate; its target depends on
    /// bubble, air or ground state.
    /// </summary>
    float tiltSmoothed;

    /// <summary>
    /// Steps since the player last touched ground; jumps are allowed while it is under 10, the
    /// air-shot hover needs it above 10, and slope snapping needs it under 5.
    /// </summary>
    internal float timerSinceOnGround;

    /// <summary>
    /// Set in Update when a shot or blast is decided and consumed in LateUpdate after the arm has
    /// turned, so bullets leave from the posed muzzle.
    /// </summary>
    bool doFire, doAltFire;
    /// <summary>
    /// True for the current frame when aim assist found a target; while true with the right stick
    /// in use, idle reloads are held back.
    /// </summary>
    bool aimAssistTargetLocked = false;
    /// <summary>
    /// aimDir rounded per axis and clamped to length 1, so the shotgun fires and pushes in one of
    /// eight directions.
    /// </summary>
    Vector2 snappedAimDir;

    float maxAmmo = 8;
    float maxAltAmmo = 3;

    /// <summary>
    /// One-frame request: Update zeroes all input and clears the flag again, so a caller must set
    /// it every frame input should stay off; the black bars stay up for as long as requests keep
    /// arriving.
    /// </summary>
    internal bool disableAllInput = false;
    bool disableAllInputDoOnce = false;
    /// <summary>
    /// Set by a horizontal shotgun blast fired without the right stick, so walking cannot cancel
    /// the launch; cleared on landing or on the next primary shot.
    /// </summary>
    bool disableMovementInputUntilOnGround = false;
    bool disableWalkingInput = false;

    bool isSliding;
    bool isSlidingPrev;
    /// <summary>
    /// Signed slope speed; while non-zero it acts as a floor on horizontal speed in its own
    /// direction and decays once the player stops sliding.
    /// </summary>
    internal float slideSpeed;

    GameObject blackBars;
    const bool shootJumpAssist = false;

    Transform canvasTransform;
    UnityEngine.UI.Image hudHurtScreen;
    Color hudHurtScreenStartColor;
    CanvasGroup ammoCanvasGroup;
    RectTransform ammoHUD;
    RectTransform primaryAmmoHUD;
    /// <summary>
    /// One icon per round, rebuilt by SetUpAmmoHUD whenever the magazine size changes.
    /// </summary>
    RectTransform[] primaryAmmoHUDBullet;
    RectTransform secondaryAmmoHUD;
    RectTransform[] secondaryAmmoHUDBullet;
    UnityEngine.UI.Image weaponIcon;
    RectTransform weaponIconHolder;
    public List<Sprite> weaponIcons;
    /// <summary>
    /// Spring state for the weapon icon size: SetPrimaryWeapon kicks it and Update runs the spring
    /// until it settles at 44.
    /// </summary>
    bool weaponIconHolderElasticSettled = false;
    float weaponIconHolderElastic;
    float weaponIconHolderElasticSpeed;
    /// <summary>
    /// Steps left of ammo HUD shaking, set to 40 when firing empty in the air.
    /// </summary>
    float shakeAmmoHUDTimer;
    /// <summary>
    /// hurtThrobTimer cycles from 1 down to 0 every 45 steps to pulse the hurt overlay while the
    /// heart is out or the hat is lost.
    /// </summary>
    float hurtAmount;
    float hurtThrobTimer;

    /// <summary>
    /// health is subtracted only when neither heart nor hat mode is on; in those modes a hit
    /// toggles the heart or hat instead.
    /// </summary>
    internal float health;
    internal float healthMax = 3f;
    float reGenDelayTimer;
    /// <summary>
    /// Steps of invincibility left; HurtPlayer ignores hits while it is above zero, and heart or
    /// hat mode flashes the body meanwhile.
    /// </summary>
    internal float invincibilityTimer;
    bool invincibilityDoOnce;
    float flashTimer;
    internal bool dead;
    /// <summary>
    /// Guards the one-time setup of the death screen; enterPlayMode clears it.
    /// </summary>
    bool deadDoOnce;
    GameObject deadScreen;
    GameObject deadScreenTextBubble;
    GameObject deadScreenRestartPrompt;
    TextMeshProUGUI deadScreenText;
    GameObject deadSkipPrompt;
    AudioSource deadSpeechAudio;
    public AudioClip deadSpeechAudioClipI;
    public AudioClip deadSpeechAUdioClipDie;
    float deadSequenceTimer;
    /// <summary>
    /// Stage of the death screen sequence run in Update: zoom or reload, first line, second line,
    /// sad face, restart prompt.
    /// </summary>
    int deadSequenceStage;

    /// <summary>
    /// Raised by 0.15 per primary shot and 0.25 per blast, decayed each step and kept in 0..1; only
    /// written here.
    /// </summary>
    internal float shootIntensity;

    /// <summary>
    /// Result of the last LateUpdate sweep; IsTransformTouching reads cCast only while this is
    /// true.
    /// </summary>
    internal bool isTouchingAnything;
    internal bool isBeingBlownOnByFan;
    /// <summary>
    /// Helper object parented to the ground the player stands on; its movement between frames is
    /// added to the player so moving platforms carry them.
    /// </summary>
    Transform followTransform;
    Vector2 prevFollowTransformPos;

    /// <summary>
    /// Found under center in Start; not read here.
    /// </summary>
    internal Transform carryPos;

    /// <summary>
    /// When true the left stick may aim in any direction and the laser sight stays on; otherwise
    /// left stick aim is horizontal only.
    /// </summary>
    public bool allowAimingWithLStick;
    /// <summary>
    /// Hat mode: a hit knocks the hat off and a second hit without it kills; the hat's start pose
    /// is kept for it, and without the mode the hat is destroyed in Start.
    /// </summary>
    public bool hatForHealth;
    internal Transform orgHat;
    internal Vector3 orgHatPos;
    internal Quaternion orgHatRot;
    /// <summary>
    /// Heart mode: the first hit pops the heart out and a hit while it is out kills.
    /// </summary>
    public bool heartForHealth;

    /// <summary>
    /// Three laser sight segments; the second and third show bounces and are used only for the
    /// Bouncer.
    /// </summary>
    Transform laserSight;
    Transform laserSight2;
    Transform laserSight3;

    public AudioClip[] pistolClips;
    public AudioClip[] burstPistolClips;
    public AudioClip[] machineGunClips;
    public AudioClip[] bounceGunClips;
    public AudioClip[] sniperClips;
    public AudioClip[] spreadPistolClips;
    public AudioClip[] splinterGunClips;
    public AudioClip[] doubleShooterClips;
    public AudioClip[] splitAutoAimerClips;
    public AudioClip[] cloudGunClips;
    public AudioClip[] homingBouncerClips;
    public AudioClip[] minigunClips;
    public AudioClip[] zigZagZapperClips;
    public AudioClip[] exploderClips;
    public AudioClip[] splitLaserClips;
    public AudioClip[] laserClips;
    public AudioClip flamethrowerStartSound;
    public AudioClip flamethrowerEndSound;
    /// <summary>
    /// Looping flame sound; started with the first flame shot and stopped on release, on running
    /// dry and on weapon change.
    /// </summary>
    public AudioSource flamethrowerLoopAudio;
    AudioSource pistolAudio;
    AudioSource lowAmmoAudio;
    AudioSource shotgunAudio;
    AudioSource noAmmoAudio;
    AudioSource reloadAudio;
    AudioSource movementWindAudio;
    AudioSource movementSlideAudio;
    AudioSource footstepAudio;
    internal AudioSource pipeTravelAudio;
    public AudioClip[] footstepSounds;
    public AudioClip footstepLanding;
    public AudioClip[] playerGrunts;
    public AudioClip[] playerHitSounds;
    public AudioClip carryPickUpSound;
    public AudioClip carryThrowSound;
    public AudioMixer audioMixer;

    /// <summary>
    /// These flags are one-frame overrides: hideLaserSight, hideAmmoHud and dontAllowDeath are
    /// cleared at the end of LateUpdate for the real player, disableCollision and
    /// dontSaveCheckpoint for every player.
    /// </summary>
    internal bool hideLaserSight;
    internal bool hideAmmoHud;
    internal float showAmmoHudOverrideTimer;
    /// <summary>
    /// While set, Update forces dead back to false before the death branch is checked.
    /// </summary>
    internal bool dontAllowDeath;
    Transform pickupHUDText;
    GameObject throwHUDText;
    internal bool dontSaveCheckpoint;
    internal bool disableCollision;
    /// <summary>
    /// Aim assist target found this frame, or null; SplitAutoAimer skips it when picking targets
    /// for its extra bullets.
    /// </summary>
    internal AimAssistScript currentTargetedAimAssistScript;

    /// <summary>
    /// Order matters: weaponIcons is indexed by the enum's integer value, so a new weapon must be
    /// added to the enum and the icon list in the same position.
    /// </summary>
    public enum PrimaryWeapon { Pistol, BurstPistol, MachineGun, Bouncer, Penetrator, Flamethrower, Minigun, SpreadPistol, Exploder, Laser, SplinterGun, SplitAutoAimer, DoubleShooter, CloudGun, SplitLaser, HomingBouncer, ZigZagZapper };
    /// <summary>
    /// Single fires once per press, Burst fires up to burstShotsTarget shots per press, FullAuto
    /// fires for as long as fire is held.
    /// </summary>
    public enum BurstMode { Single, Burst, FullAuto };
    internal PrimaryWeapon primaryWeapon;
    /// <summary>
    /// Steps between shots, not shots per second; SetBurstMode sets it and the minigun rewrites it
    /// while firing.
    /// </summary>
    float fireRate = 7f;
    BurstMode burstMode;
    /// <summary>
    /// Shots fired in the current press; reset to 0 on release and, with repeat fire, when its
    /// timer runs out.
    /// </summary>
    int burstShots;
    int burstShotsTarget;
    /// <summary>
    /// Minigun spin-up: reset to 90 on each new press and counted down while firing; fireRate is
    /// clamp(timer / 90 * 10, 2, 10), so the first shots come 10 steps apart and after 45 steps
    /// they come 5 apart, down to 2.
    /// </summary>
    float minigunFireRateTimer;
    /// <summary>
    /// Split laser spread from 0 to 1, growing by 0.2 / 18 per step so it opens fully after 90
    /// steps of holding fire; the two side beams use ±90 times this value.
    /// </summary>
    float splitLaserSplitTimer;
    /// <summary>
    /// Weapons enemy drops may hand out; allowedDroppedWeaponsInRandomOrder is a shuffled copy
    /// consumed like a deck.
    /// </summary>
    internal List<PrimaryWeapon> allowedDroppedWeapons = new List<PrimaryWeapon>();
    List<PrimaryWeapon> allowedDroppedWeaponsInRandomOrder = new List<PrimaryWeapon>();
    ParticleSystem flamethrowerParticles;

    /// <summary>
    /// Builds a new shuffled deck by repeatedly taking a random entry out of a copy of
    /// allowedDroppedWeapons, so each weapon appears once, and restarts drawing at the top; with an
    /// empty list the deck is empty.
    /// </summary>
    public void RandomizeOrderOfAllowedDroppedWeapons ()
    {
        allowedDroppedWeaponsInRandomOrder = new List<PrimaryWeapon>();
        randomWeaponDropNr = 0;

        List<PrimaryWeapon> tempOrg = new List<PrimaryWeapon>(allowedDroppedWeapons);

        while (tempOrg.Count > 0)
        {
            int ranNr = Random.Range(0, tempOrg.Count);
            allowedDroppedWeaponsInRandomOrder.Add(tempOrg[ranNr]);
            tempOrg.RemoveAt(ranNr);
        }
    }
    /// <summary>
    /// Written here only by OnLevelLoad and HurtPlayer, which takes 2 off per hit and never goes
    /// below 0.
    /// </summary>
    internal int weaponSpawnEnemiesKilled = 0;
    int randomWeaponDropNr = 0;
    /// <summary>
    /// Draws the next weapon from the shuffled deck and spawns it as a pickup at pos; returns null
    /// when the deck is empty, when the only option is the weapon already held, or when no prefab
    /// exists for the draw.
    /// </summary>
    public WeaponPickupScript SpawnRandomWeapon (Vector3 pos)
    {
        if (allowedDroppedWeaponsInRandomOrder.Count == 0 || allowedDroppedWeaponsInRandomOrder == null)
        {
            return null;
        }

        // An out-of-range index, such as a deck shortened since the last shuffle, forces a
        // reshuffle before drawing.
        if (randomWeaponDropNr < 0 || randomWeaponDropNr >= allowedDroppedWeaponsInRandomOrder.Count)
        {
            RandomizeOrderOfAllowedDroppedWeapons();
        }
        PrimaryWeapon ranWeapon = allowedDroppedWeaponsInRandomOrder[randomWeaponDropNr];
        randomWeaponDropNr++;
        // Reshuffle as soon as the last card is drawn, so the index is always valid for the next
        // draw.
        if (randomWeaponDropNr >= allowedDroppedWeaponsInRandomOrder.Count)
        {
            RandomizeOrderOfAllowedDroppedWeapons();
        }

        // With a single allowed weapon that is already held there is nothing new to give.
        if (allowedDroppedWeaponsInRandomOrder.Count == 1 && primaryWeapon == ranWeapon)
        {
            return null;
        }
        else if (ranWeapon == primaryWeapon)
        {
            if (allowedDroppedWeaponsInRandomOrder[randomWeaponDropNr] == primaryWeapon)
            {
                randomWeaponDropNr++;
            }

            ranWeapon = allowedDroppedWeaponsInRandomOrder[randomWeaponDropNr];
            randomWeaponDropNr++;
            if (randomWeaponDropNr >= allowedDroppedWeaponsInRandomOrder.Count)
            {
                RandomizeOrderOfAllowedDroppedWeapons();
            }
        }

        // With exactly two allowed weapons, drawing the burst pistol while holding the machine gun
        // also gives nothing.
        if (primaryWeapon == PrimaryWeapon.MachineGun && ranWeapon == PrimaryWeapon.BurstPistol && allowedDroppedWeaponsInRandomOrder.Count == 2)
        {
            return null;
        }

        return SpawnWeaponPickup(ranWeapon, pos);
    }
    /// <summary>
    /// Maps the weapon to its pickup prefab; the pistol has no prefab and gets null back. The
    /// pickup is parented to the level holder, marked as an enemy drop, and announced with a flash
    /// and sparks placed 0.3 units along -z.
    /// </summary>
    public WeaponPickupScript SpawnWeaponPickup(PrimaryWeapon weapon, Vector3 pos)
    {
        GameObject weaponObject = null;
        if (weapon == PrimaryWeapon.BurstPistol)
        {
            weaponObject = burstPistolRef;
        }
        else if (weapon == PrimaryWeapon.MachineGun)
        {
            weaponObject = machineGunRef;
        }
        else if (weapon == PrimaryWeapon.Bouncer)
        {
            weaponObject = bouncerRef;
        }
        else if (weapon == PrimaryWeapon.Penetrator)
        {
            weaponObject = penetratorRef;
        }
        else if (weapon == PrimaryWeapon.Flamethrower)
        {
            weaponObject = flamethrowerRef;
        }
        else if (weapon == PrimaryWeapon.Minigun)
        {
            weaponObject = minigunRef;
        }
        else if (weapon == PrimaryWeapon.SpreadPistol)
        {
            weaponObject = spreadPistolRef;
        }
        else if (weapon == PrimaryWeapon.Exploder)
        {
            weaponObject = exploderRef;
        }
        else if (weapon == PrimaryWeapon.Laser)
        {
            weaponObject = laserRef;
        }
        else if (weapon == PrimaryWeapon.SplinterGun)
        {
            weaponObject = splinterGunRef;
        }
        else if (weapon == PrimaryWeapon.SplitAutoAimer)
        {
            weaponObject = splitAutoAimerRef;
        }
        else if (weapon == PrimaryWeapon.DoubleShooter)
        {
            weaponObject = doubleShooterRef;
        }
        else if (weapon == PrimaryWeapon.CloudGun)
        {
            weaponObject = cloudGunRef;
        }
        else if (weapon == PrimaryWeapon.SplitLaser)
        {
            weaponObject = splitLaserRef;
        }
        else if (weapon == PrimaryWeapon.HomingBouncer)
        {
            weaponObject = homingBouncerRef;
        }
        else if (weapon == PrimaryWeapon.ZigZagZapper)
        {
            weaponObject = zigZagZapperRef;
        }

        if (weaponObject != null)
        {
            WeaponPickupScript weaponPickupScript = Instantiate(weaponObject, pos, Quaternion.Euler(0, 0, 0), LvlBuilderScript.instance.lvlHolder.transform).GetComponent<WeaponPickupScript>();
            weaponPickupScript.droppedByEnemy = true;
            EffectsScript.instance.WhiteFlashBig(pos + Vector3.back * 0.3f, Vector3.up);
            EffectsScript.instance.Sparks(pos + Vector3.back * 0.3f, Vector3.up);
            return weaponPickupScript;
        }

        return null;
    }
    /// <summary>
    /// Switches the held primary weapon and always refills it, even when the weapon does not
    /// change. With doDropAnims the old weapon is shown falling away: a non-pistol gun leaves a
    /// stripped copy in the level, and going back to the pistol also throws the HUD icon and
    /// freezes the frame.
    /// </summary>
    public void SetPrimaryWeapon(PrimaryWeapon weapon, bool doDropAnims = false)
    {
        if (primaryWeapon != weapon)
        {
            // Clears any reload spin left on the old gun, shows the ammo HUD for 60 steps and
            // hides the bounce preview segments that only the Bouncer uses.
            pistol.localRotation = Quaternion.Euler(0, 0, 0);
            showAmmoHudOverrideTimer = 60;
            laserSight2.gameObject.SetActive(false);
            laserSight3.gameObject.SetActive(false);

            flamethrowerParticles.Stop();
            flamethrowerLoopAudio.Stop();
            if (weapon == PrimaryWeapon.Pistol)
            {
                // Only when the icon is visible, the HUD copy gets DroppedWeaponHudScript and the
                // real icon is hidden; the spring starts at 40.
                if (doDropAnims && weaponIconHolder.gameObject.activeSelf)
                {
                    RootScript.FreezeFrame(45f);
                    GameObject instantiatedWeaponIconHolder = Instantiate(weaponIconHolder.gameObject, weaponIconHolder.parent);
                    instantiatedWeaponIconHolder.AddComponent<DroppedWeaponHudScript>();
                }
                weaponIconHolder.gameObject.SetActive(false);
                weaponIconHolderElastic = 40f;
                weaponIconHolderElasticSpeed = 0f;
            }
            else
            {
                // Starts the icon spring at 800, which Update clamps to 400, so the new icon pops
                // large and settles back to 44.
                weaponIconHolderElasticSettled = false;
                weaponIconHolderElastic = 800f;
                weaponIconHolderElasticSpeed = 0f;

                weaponIcon.sprite = weaponIcons[(int)weapon];
                weaponIconHolder.gameObject.SetActive(true);
            }

            if (doDropAnims && primaryWeapon != PrimaryWeapon.Pistol)
            {
                GameObject instPistol = Instantiate(pistol.gameObject, pistol.position + Vector3.back * 0.2f, pistol.rotation, LvlBuilderScript.instance.lvlHolder.transform);

                instPistol.transform.localScale = Vector3.one * 0.5f;
                // The copy keeps only Transform, MeshRenderer and MeshFilter; DestroyImmediate
                // removes the rest at once so no gun logic survives before DroppedWeaponScript is
                // added.
                Component[] components = instPistol.GetComponentsInChildren<Component>(true);
                for (int i = 0; i < components.Length; i++)
                {
                    if (components[i].GetType() != typeof(Transform) && components[i].GetType() != typeof(MeshRenderer) && components[i].GetType() != typeof(MeshFilter))
                    {
                        DestroyImmediate(components[i]);
                    }
                }
                instPistol.AddComponent<DroppedWeaponScript>();
            }
            // Hides the old gun before pistol is pointed at the new one; the branches below set
            // mesh, burst mode, cadence and magazine per weapon.
            pistolMeshRenderer.enabled = false;

            if (weapon == PrimaryWeapon.Pistol)
            {
                pistol = pistolWeapon.transform;
                SetBurstMode(BurstMode.Single, 2);
                maxAmmo = 8;
            }
            else if (weapon == PrimaryWeapon.BurstPistol)
            {
                pistol = burstPistolWeapon.transform;
                SetBurstMode(BurstMode.Burst, 4);
                maxAmmo = 15;
            }
            else if (weapon == PrimaryWeapon.MachineGun)
            {
                pistol = machineGunWeapon.transform;
                SetBurstMode(BurstMode.FullAuto, 5);
                maxAmmo = 20;
            }
            else if (weapon == PrimaryWeapon.Bouncer)
            {
                pistol = bouncerWeapon.transform;
                SetBurstMode(BurstMode.FullAuto, 10);
                maxAmmo = 10;
            }
            else if (weapon == PrimaryWeapon.Penetrator)
            {
                pistol = penetratorWeapon.transform;
                SetBurstMode(BurstMode.Single, 20);
                maxAmmo = 6;
            }
            else if (weapon == PrimaryWeapon.Flamethrower)
            {
                pistol = flamethrowerWeapon.transform;
                SetBurstMode(BurstMode.FullAuto, 5);
                maxAmmo = 20;
            }
            else if (weapon == PrimaryWeapon.Minigun)
            {
                pistol = minigunWeapon.transform;
                SetBurstMode(BurstMode.FullAuto, 10);
                maxAmmo = 60;
            }
            else if (weapon == PrimaryWeapon.SpreadPistol)
            {
                pistol = spreadPistolWeapon.transform;
                SetBurstMode(BurstMode.Single, 10);
                maxAmmo = 8;
            }
            else if (weapon == PrimaryWeapon.Exploder)
            {
                pistol = exploderWeapon.transform;
                SetBurstMode(BurstMode.Single, 20);
                maxAmmo = 6;
            }
            else if (weapon == PrimaryWeapon.Laser)
            {
                pistol = laserWeapon.transform;
                SetBurstMode(BurstMode.FullAuto, 2);
                maxAmmo = 30;
            }
            else if (weapon == PrimaryWeapon.SplinterGun)
            {
                pistol = splinterGunWeapon.transform;
                SetBurstMode(BurstMode.Single, 7);
                maxAmmo = 8;
            }
            else if (weapon == PrimaryWeapon.DoubleShooter)
            {
                pistol = doubleShooterWeapon.transform;
                // Bursts of 6 shots, 5 steps apart.
                SetBurstMode(BurstMode.Burst, 5, 6);
                maxAmmo = 15;
            }
            else if (weapon == PrimaryWeapon.SplitAutoAimer)
            {
                pistol = splitAutoAimerWeapon.transform;
                SetBurstMode(BurstMode.Single, 7);
                maxAmmo = 10;
            }
            else if (weapon == PrimaryWeapon.CloudGun)
            {
                pistol = cloudGunWeapon.transform;
                SetBurstMode(BurstMode.FullAuto, 12);
                maxAmmo = 15;
            }
            else if (weapon == PrimaryWeapon.SplitLaser)
            {
                pistol = splitLaserWeapon.transform;
                SetBurstMode(BurstMode.FullAuto, 3);
                maxAmmo = 30;
            }
            else if (weapon == PrimaryWeapon.HomingBouncer)
            {
                pistol = homingBouncerWeapon.transform;
                SetBurstMode(BurstMode.Single, 5);
                maxAmmo = 8;
            }
            else if (weapon == PrimaryWeapon.ZigZagZapper)
            {
                pistol = zigZagZapperWeapon.transform;
                // Bursts of 4 shots, 6 steps apart.
                SetBurstMode(BurstMode.Burst, 6, 4);
                maxAmmo = 15;
            }
            pistolMeshRenderer = pistol.GetComponent<MeshRenderer>();
            pistolMeshRenderer.enabled = true;

            primaryWeapon = weapon;

            // Rebuilds the primary icons for the new maxAmmo, so it must follow the maxAmmo
            // assignment; the shotgun row is left as is.
            SetUpAmmoHUD(true, false);
        }

        ReloadPrimary();
    }
    /// <summary>
    /// Burst length defaults to 3 and only matters in Burst mode; rateOfFire is the step count
    /// between shots.
    /// </summary>
    public void SetBurstMode(BurstMode mode, float rateOfFire, int nrOfBurstShots = 3)
    {
        burstMode = mode;
        fireRate = rateOfFire;
        burstShotsTarget = nrOfBurstShots;
    }
    /// <summary>
    /// Listener for both level load and entering play mode; clears per-level counters and allows a
    /// fresh initial checkpoint save.
    /// </summary>
    private void OnLevelLoad()
    {
        totalTimeSpentOnGround = 0f;
        initialCheckpointSaveDone = false;
        RatingScreenScript.hurtNrOfTimes = 0;
        weaponSpawnEnemiesKilled = 0;
    }
    /// <summary>
    /// Runs after the checkpoint system restores state: stops a grounded player, sets the first six
    /// gun renderers and the icon from the restored weapon, then forces the pistol without drop
    /// effects, rebuilds both ammo rows and reapplies the game and accessibility options.
    /// </summary>
    void CheckpointLoad()
    {
        if (onGround)
        {
            fakePhysics.speed = Vector3.zero;
        }
        pistolWeapon.enabled = primaryWeapon == PrimaryWeapon.Pistol;
        burstPistolWeapon.enabled = primaryWeapon == PrimaryWeapon.BurstPistol;
        machineGunWeapon.enabled = primaryWeapon == PrimaryWeapon.MachineGun;
        bouncerWeapon.enabled = primaryWeapon == PrimaryWeapon.Bouncer;
        penetratorWeapon.enabled = primaryWeapon == PrimaryWeapon.Penetrator;
        flamethrowerWeapon.enabled = primaryWeapon == PrimaryWeapon.Flamethrower;

        weaponIcon.sprite = weaponIcons[(int)primaryWeapon];

        SetPrimaryWeapon(PrimaryWeapon.Pistol, false);
        SetVisibility(true);
        SetUpAmmoHUD(true, true);
        UpdateAmmoHUD(false);
        UpdateAmmoHUD(true);
        GameOptionsHandler.instance.ApplyAccessibilitySettings();
        GameOptionsHandler.instance.ApplyGameSettings();
        accessibilityJumpGuideCursor.gameObject.SetActive(accessibilityJumpGuide);
    }
    /// <summary>
    /// Returns the player to a clean state at pos: the hat is picked up again, invincibility,
    /// rotation and scale are reset, movement is stopped, aim is pointed right and health is
    /// refilled.
    /// </summary>
    public void ResetPlayer(Vector2 pos)
    {
        if (hatForHealth && HatScript.lastUsedHat != null)
        {
            HatScript.lastUsedHat.PickupHat();
        }

        invincibilityTimer = 0f;
        transform.rotation = Quaternion.Euler(0, 0, 0);
        transform.localScale = Vector3.one;
        Teleport(pos, true);
        aimDir = Vector2.right;
        // A point 5 units to the right makes the next Update face the body right.
        aimPos = (Vector2)transform.position + Vector2.right * 5;

        if (insideSkinnedMeshRenderer != null)
        {
            insideSkinnedMeshRenderer.enabled = true;
        }

        SetUpAmmoHUD(true, true);

        health = healthMax;
    }
    /// <summary>
    /// Moving prevPos along with the position keeps the next collision sweep from casting across
    /// the whole jump and hitting everything in between; resetSpeed also cancels slides and shoot
    /// jumps.
    /// </summary>
    public void Teleport(Vector2 pos, bool resetSpeed)
    {
        transform.position = prevPos = pos;
        if (resetSpeed)
        {
            fakePhysics.speed = Vector2.zero;
            isSliding = false;
            isSlidingPrev = false;
            slideSpeed = 0;
            isShootJumping = false;
            shootJumpingSpeed = 0;
        }
    }
    /// <summary>
    /// Fills the magazine and restores the slowest minigun spin and the narrowest split laser
    /// before redrawing the icons.
    /// </summary>
    public void ReloadPrimary()
    {
        ammo = maxAmmo;
        if (primaryWeapon == PrimaryWeapon.Minigun)
        {
            minigunFireRateTimer = 90;
        }
        if (primaryWeapon == PrimaryWeapon.SplitLaser)
        {
            splitLaserSplitTimer = 0;
        }
        UpdateAmmoHUD(true);
    }
    public void ReloadSecondary()
    {
        altAmmo = maxAltAmmo;
        UpdateAmmoHUD(false);
    }

    /// <summary>
    /// Tutorial copies skip the static instance, the PlayerInput lookup and the prompt objects;
    /// every copy registers itself and its transforms with the checkpoint system and listens for
    /// checkpoint and level loads. The GameObject.Find paths must exist in the scene or these
    /// lookups throw.
    /// </summary>
    void Awake()
    {
        if (!tutorialPlayer)
        {
            instance = this;

            playerInput = GameObject.Find("PlayerInput").GetComponent<PlayerInput>();

            pickupHUDText = GameObject.Find("GameAssets/PickupIndicator").transform;
            pickupHUDText.gameObject.SetActive(false);
            throwHUDText = GameObject.Find("GameAssets/Canvas/ThrowPrompt");
            throwHUDText.SetActive(false);
        }
        hitScript = GetComponent<HitScript>();
        fakePhysics = GetComponent<FakePhysics>();
        theCollider = GetComponent<CircleCollider2D>();

        CheckpointHandlerScript.componentsToHandle.Add(this);
        CheckpointHandlerScript.AddTransformAndChildrenToHandleList(transform);
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoad);

        LvlBuilderScript.levelJustLoaded.AddListener(OnLevelLoad);
        LvlBuilderScript.enterPlayMode.AddListener(OnLevelLoad);
    }

    /// <summary>
    /// Listener for entering edit mode: clears death and pipe scaling and allows a new initial
    /// checkpoint save.
    /// </summary>
    void enterEditMode()
    {
        dead = false;

        center.localScale = Vector3.one;

        initialCheckpointSaveDone = false;
    }
    /// <summary>
    /// Listener for entering play mode: clears any active pipe and the death screen, returns input
    /// to the "Player" map and hides the heart.
    /// </summary>
    void enterPlayMode()
    {
        PipeScript.activePipe = null;
        dead = false;
        deadDoOnce = false;
        deadScreen.SetActive(false);

        playerInput.SwitchCurrentActionMap("Player");

        if (heartForHealth)
        {
            HeartScript.instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the icon rows so that n icons and n + 1 gaps of 2 fill a width of 100. The first
    /// child named "Bullet" is kept as the template; clones carry a "(Clone)" suffix, so Find
    /// always returns the template, and every other child is destroyed.
    /// </summary>
    void SetUpAmmoHUD(bool setUpPrimary, bool setUpSecondary)
    {
        if (primaryAmmoHUD == null)
        {
            if (canvasTransform == null)
            {
                canvasTransform = GameObject.Find("GameAssets/Canvas").transform;
            }
            primaryAmmoHUD = canvasTransform.Find("Ammo/Primary").GetComponent<RectTransform>();
            secondaryAmmoHUD = canvasTransform.Find("Ammo/Secondary").GetComponent<RectTransform>();
        }

        float gap = 2;
        float width;

        if (setUpPrimary)
        {
            // Rounding keeps the array length whole while maxAmmo stays a float.
            primaryAmmoHUDBullet = new RectTransform[Mathf.RoundToInt(maxAmmo)];
            primaryAmmoHUDBullet[0] = primaryAmmoHUD.Find("Bullet").GetComponent<RectTransform>();
            Transform[] transforms = primaryAmmoHUD.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i] != primaryAmmoHUD && transforms[i] != primaryAmmoHUDBullet[0])
                {
                    Destroy(transforms[i].gameObject);
                }
            }

            // For 8 rounds: 100 / 8 - 2 - 2 / 8 = 10.25, and 8 * 10.25 + 9 * 2 = 100. For the
            // minigun's 60 the formula gives about -0.37, so each icon is 1 wide and the row spans
            // 60 + 61 * 2 = 182.
            width = (100f / maxAmmo) - gap - (gap / maxAmmo);

            for (int i = 0; i < primaryAmmoHUDBullet.Length; i++)
            {
                if (i > 0)
                {
                    primaryAmmoHUDBullet[i] = Instantiate(primaryAmmoHUDBullet[0].gameObject, primaryAmmoHUD.transform).GetComponent<RectTransform>();
                }
                // Icon i starts after i + 1 gaps and i widths: for 8 rounds icon 0 sits at 2 and
                // icon 7 at 16 + 71.75 = 87.75.
                primaryAmmoHUDBullet[i].anchoredPosition = new Vector2(gap * (i + 1) + (i * width), primaryAmmoHUDBullet[i].anchoredPosition.y);
                primaryAmmoHUDBullet[i].sizeDelta = new Vector2(Mathf.Max(width, 1), primaryAmmoHUDBullet[i].sizeDelta.y);
            }
        }

        if (setUpSecondary)
        {
            secondaryAmmoHUDBullet = new RectTransform[Mathf.RoundToInt(maxAltAmmo)];
            secondaryAmmoHUDBullet[0] = secondaryAmmoHUD.Find("Bullet").GetComponent<RectTransform>();
            Transform[] transforms = secondaryAmmoHUD.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i] != secondaryAmmoHUD && transforms[i] != secondaryAmmoHUDBullet[0])
                {
                    Destroy(transforms[i].gameObject);
                }
            }

            // For 3 shells: 33.33 - 2 - 0.67 = 30.67 per icon, with no minimum width applied.
            width = (100f / maxAltAmmo) - gap - (gap / maxAltAmmo);

            for (int i = 0; i < secondaryAmmoHUDBullet.Length; i++)
            {
                if (i > 0)
                {
                    secondaryAmmoHUDBullet[i] = Instantiate(secondaryAmmoHUDBullet[0].gameObject, secondaryAmmoHUD.transform).GetComponent<RectTransform>();
                }
                secondaryAmmoHUDBullet[i].anchoredPosition = new Vector2(gap * (i + 1) + (i * width), secondaryAmmoHUDBullet[i].anchoredPosition.y);
                secondaryAmmoHUDBullet[i].sizeDelta = new Vector2(width, secondaryAmmoHUDBullet[i].sizeDelta.y);
            }
        }
    }
    /// <summary>
    /// Shows icon i while i &lt; ammo, so 3 rounds light icons 0 to 2; tutorial copies have no HUD
    /// and return at once.
    /// </summary>
    void UpdateAmmoHUD(bool primaryAmmoUpdate)
    {
        if (!tutorialPlayer)
        {
            if (primaryAmmoUpdate)
            {
                if (primaryAmmoHUDBullet != null && primaryAmmoHUDBullet.Length > 0)
                {
                    for (int i = 0; i < primaryAmmoHUDBullet.Length; i++)
                    {
                        if (primaryAmmoHUDBullet[i] != null)
                        {
                            primaryAmmoHUDBullet[i].gameObject.SetActive(i < ammo);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < secondaryAmmoHUDBullet.Length; i++)
                {
                    if (secondaryAmmoHUDBullet[i] != null)
                    {
                        secondaryAmmoHUDBullet[i].gameObject.SetActive(i < altAmmo);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Adds shells up to maxAltAmmo and, when the HUD is fully visible, pops the shell row to
    /// height 40; Update then shrinks it back to 15.
    /// </summary>
    public void IncreaseSecondaryAmmo(int amount = 1)
    {
        if (altAmmo < maxAltAmmo)
        {
            altAmmo = Mathf.Min(altAmmo + amount, maxAltAmmo);
            if (ammoCanvasGroup.alpha == 1)
            {
                secondaryAmmoHUD.sizeDelta = new Vector2(secondaryAmmoHUD.sizeDelta.x, 40);
            }
        }
        UpdateAmmoHUD(false);
    }

    /// <summary>
    /// Body, gun and shotgun follow isVisible; the inside mesh is left off while the heart is out.
    /// </summary>
    public void SetVisibility(bool isVisible)
    {
        theSkinnedMeshRenderer.enabled = pistolMeshRenderer.enabled = shotgunMeshRenderer.enabled = isVisible;
        if (!heartForHealth || !HeartScript.instance.gameObject.activeSelf)
        {
            insideSkinnedMeshRenderer.enabled = isVisible;
        }
    }
    /// <summary>
    /// Respawns after death: hides the heart, restores the default audio snapshot, clears death,
    /// then loads the checkpoint or, when checkpoint loading is not allowed, reloads the whole
    /// level, and fades in from black.
    /// </summary>
    void TriggerLoadCheckpoint()
    {
        if (heartForHealth)
        {
            HeartScript.instance.gameObject.SetActive(false);
        }
        ActivateDefaultAudioSnapshop();
        dead = false;
        if (CheckpointHandlerScript.instance.allowCheckpointLoad)
        {
            CheckpointHandlerScript.instance.LoadCheckpoint();
        }
        else
        {
            LvlBuilderScript.instance.LoadLevel();
        }
        RootScript.rootInstance.FadeInFromBlack(1f, 1f);
    }
    /// <summary>
    /// Moves the mixer to its "Default" snapshot over 0.2 seconds and resyncs the music tracks.
    /// </summary>
    public void ActivateDefaultAudioSnapshop()
    {
        audioMixer.FindSnapshot("Default").TransitionTo(0.2f);

        MusicMixerScript.instance.SyncTracks();
    }
    /// <summary>
    /// Starts a launch like a shotgun blast without firing: Update moves the player along dir at
    /// speed until dist from the current position is covered or 60 steps pass.
    /// </summary>
    public void ForceShootJump(Vector3 dir, float dist, float speed = 0.7f)
    {
        isShootJumping = true;
        shootJumpingDir = dir;
        shootJumpDist = dist;
        shootJumpTimeFallback = 0;
        shootJumpingSpeed = speed;
        shootJumpPos = transform.position;
    }

    /// <summary>
    /// Linecasts from the body to the muzzle; when a surface lies between them the shot starts 0.1
    /// units before that hit, on the body side, so bullets do not start beyond a wall the gun pokes
    /// through.
    /// </summary>
    private Vector3 PreFireIntersectionCheck(Vector3 firepos)
    {
        RaycastHit2D hit = Physics2D.Linecast(transform.position, firepos, layerMaskLaserSight);

        if (hit)
        {
            return hit.point - (Vector2)(firepos - transform.position).normalized * 0.1f;
        }

        return firepos;
    }

    /// <summary>
    /// Hides the OS cursor, finds the rig, gun, audio and HUD objects by name, and either hooks up
    /// the HUD or, for tutorial copies, hides the laser sight and places the copy and its info
    /// board relative to startPos.
    /// </summary>
    void Start()
    {
        if (RootScript.confineAimCursor)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }
        Cursor.visible = false;

        playerVisuals = transform.Find("PlayerVisuals");
        theAnimator = playerVisuals.GetComponent<Animator>();
        theSkinnedMeshRenderer = playerVisuals.Find("Player").GetComponent<SkinnedMeshRenderer>();
        insideSkinnedMeshRenderer = playerVisuals.Find("PlayerInside").GetComponent<SkinnedMeshRenderer>();

        laserSight = transform.Find("LaserSight");
        laserSight2 = transform.Find("LaserSight2");
        laserSight3 = transform.Find("LaserSight3");

        center = playerVisuals.Find("Armature/Center");
        armUpperL = playerVisuals.Find("Armature/Center/ArmUpper.L");
        armLowerL = armUpperL.Find("ArmLower.L");
        primaryFirePos = armLowerL.Find("FirePos");
        armUpperR = playerVisuals.Find("Armature/Center/ArmUpper.R");
        armLowerR = armUpperR.Find("ArmLower.R");
        shotgun = armLowerR.Find("Shotgun");
        shotgunMeshRenderer = shotgun.GetComponent<MeshRenderer>();
        pistol = armLowerL.Find("Pistol");
        pistolMeshRenderer = pistol.GetComponent<MeshRenderer>();
        secondaryFirePos = shotgun.Find("FirePos");
        head = center.Find("Head");

        pistolWeapon = armLowerL.Find("Pistol").GetComponent<MeshRenderer>();
        burstPistolWeapon = armLowerL.Find("BurstPistol").GetComponent<MeshRenderer>();
        machineGunWeapon = armLowerL.Find("MachineGun").GetComponent<MeshRenderer>();
        bouncerWeapon = armLowerL.Find("Bouncer").GetComponent<MeshRenderer>();
        penetratorWeapon = armLowerL.Find("Penetrator").GetComponent<MeshRenderer>();
        flamethrowerWeapon = armLowerL.Find("Flamethrower").GetComponent<MeshRenderer>();
        minigunWeapon = armLowerL.Find("Minigun").GetComponent<MeshRenderer>();
        spreadPistolWeapon = armLowerL.Find("SpreadPistol").GetComponent<MeshRenderer>();
        exploderWeapon = armLowerL.Find("Exploder").GetComponent<MeshRenderer>();
        laserWeapon = armLowerL.Find("LaserGun").GetComponent<MeshRenderer>();
        // The laser weapon's object is named "LaserGun", unlike its enum entry.
        splinterGunWeapon = armLowerL.Find("SplinterGun").GetComponent<MeshRenderer>();
        splitAutoAimerWeapon = armLowerL.Find("SplitAutoAimer").GetComponent<MeshRenderer>();
        doubleShooterWeapon = armLowerL.Find("DoubleShooter").GetComponent<MeshRenderer>();
        cloudGunWeapon = armLowerL.Find("CloudGun").GetComponent<MeshRenderer>();
        splitLaserWeapon = armLowerL.Find("SplitLaser").GetComponent<MeshRenderer>();
        homingBouncerWeapon = armLowerL.Find("HomingBouncer").GetComponent<MeshRenderer>();
        zigZagZapperWeapon = armLowerL.Find("ZigZagZapper").GetComponent<MeshRenderer>();

        flamethrowerParticles = transform.Find("Flame").GetComponent<ParticleSystem>();

        // The hat is destroyed when hat mode is off, so orgHat is only valid in hat mode.
        orgHat = head.Find("Hat");
        if (hatForHealth)
        {
            orgHatPos = orgHat.localPosition;
            orgHatRot = orgHat.localRotation;
        }
        else
        {
            Destroy(orgHat.gameObject);
        }

        legUpperL = playerVisuals.Find("Armature/Center/LegUpper.L");
        legLowerL = legUpperL.Find("LegLower.L");
        legUpperR = playerVisuals.Find("Armature/Center/LegUpper.R");
        legLowerR = legUpperR.Find("LegLower.R");
        footL = legLowerL.Find("Foot");
        footR = legLowerR.Find("Foot");

        carryPos = center.Find("CarryPos");

        // Created at runtime and registered with the checkpoint system; LateUpdate recreates it if
        // it is ever destroyed.
        followTransform = new GameObject("PlayerFollowTransform").transform;
        followTransform.position = prevFollowTransformPos = transform.position;

        CheckpointHandlerScript.tranformsToHandle.Add(followTransform);

        pistolAudio = transform.Find("Audio/Pistol").GetComponent<AudioSource>();
        lowAmmoAudio = transform.Find("Audio/LowAmmo").GetComponent<AudioSource>();
        shotgunAudio = transform.Find("Audio/Shotgun").GetComponent<AudioSource>();
        noAmmoAudio = transform.Find("Audio/NoAmmo").GetComponent<AudioSource>();
        reloadAudio = transform.Find("Audio/Reload").GetComponent<AudioSource>();
        movementWindAudio = transform.Find("Audio/MovementWind").GetComponent<AudioSource>();
        movementSlideAudio = transform.Find("Audio/MovementSlide").GetComponent<AudioSource>();
        footstepAudio = transform.Find("Audio/Footstep").GetComponent<AudioSource>();
        pipeTravelAudio = transform.Find("Audio/Pipe").GetComponent<AudioSource>();

        if (!tutorialPlayer)
        {
            canvasTransform = GameObject.Find("GameAssets/Canvas").transform;

            blackBars = canvasTransform.Find("BlackBars").gameObject;
            blackBars.SetActive(false);
            hudHurtScreen = canvasTransform.Find("HurtScreen").GetComponent<Image>();
            hudHurtScreenStartColor = hudHurtScreen.color;
            hudHurtScreen.color = new Color(hudHurtScreenStartColor.r, hudHurtScreenStartColor.g, hudHurtScreenStartColor.b, 0);

            deadScreen = canvasTransform.Find("DeadScreen").gameObject;
            deadSpeechAudio = deadScreen.GetComponent<AudioSource>();
            deadScreenTextBubble = deadScreen.transform.Find("TextBubble").gameObject;
            deadScreenText = deadScreenTextBubble.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            deadScreenRestartPrompt = deadScreen.transform.Find("RestartPrompt").gameObject;
            deadSkipPrompt = deadScreen.transform.Find("DeadSkipPrompt").gameObject;
            deadScreen.SetActive(false);
            deadSkipPrompt.SetActive(false);
            mouseCursor = canvasTransform.Find("MouseCursor").GetComponent<RectTransform>();
            accessibilityJumpGuideCursor = canvasTransform.Find("JumpGuide").GetComponent<RectTransform>();
            accessibilityJumpGuideCursor.gameObject.SetActive(false);
            ammoHUD = canvasTransform.Find("Ammo").GetComponent<RectTransform>();
            ammoCanvasGroup = ammoHUD.GetComponent<CanvasGroup>();
            weaponIcon = ammoHUD.Find("Weapon/Icon").GetComponent<Image>();
            weaponIconHolder = weaponIcon.transform.parent.GetComponent<RectTransform>();
            weaponIconHolder.gameObject.SetActive(false);

            SetUpAmmoHUD(true, true);
        }
        else
        {
            laserSight.gameObject.SetActive(false);
            laserSight2.gameObject.SetActive(false);
            laserSight3.gameObject.SetActive(false);

            startPos = transform.position;
            Transform tutInfo = transform.Find("TutorialInfo");
            tutInfo.parent = GameObject.Find("lvlHolder").transform;
            // Jump starts 10 units left of the anchor, ShotgunJump 16 left, and the hover tutorial
            // on the anchor itself.
            if (tutorialType == TutorialType.Jump)
            {
                Teleport(startPos + Vector2.left * 10, true);
                tutInfo.position = new Vector3(startPos.x + 4, startPos.y - 2, -1);
            }
            else if (tutorialType == TutorialType.ShotgunJump)
            {
                Teleport(startPos + Vector2.left * 16, true);
                tutInfo.position = new Vector3(startPos.x, startPos.y - 1, -1);
            }
            else if (tutorialType == TutorialType.ShotgunJumpAndHover)
            {
                Teleport(startPos, true);
                tutInfo.position = new Vector3(startPos.x, startPos.y, -1);
            }
        }

        health = healthMax;

        FaceDir(true);

        // float.MaxValue means no drop-through is in progress.
        disableJumpThroughPlatformCollisionYPos = float.MaxValue;

        // Starting with both fire flags true means a trigger already held on the first frame is
        // not taken as a fresh press; the first frame with fire released clears them.
        fireButtonDoOnce = altFireButtonDoOnce = true;

        // Fixed layer bit masks: the first is used for ceilings, walls, aiming and, while rising,
        // the sweep; the second for the laser sight and the muzzle check.
        layerMaskWithoutJumpThroughPlatform = 9792;
        layerMaskLaserSight = 1216;

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        LvlBuilderScript.enterPlayMode.AddListener(enterPlayMode);
    }

    /// <summary>
    /// Reads input, decides firing, moves the player and handles damage; collision, arm posing and
    /// bullet spawning follow in LateUpdate.
    /// </summary>
    void Update()
    {
        if (dontAllowDeath)
        {
            dead = false;
        }
        if (!tutorialPlayer)
        {
            // The restart action reloads the level at once unless the pause menu, the rating
            // screen or a fade to black is active.
            if (!PauseMenuScript.instance.IsPauseMenuEnabled() && !RatingScreenScript.instance.gameObject.activeSelf && !RootScript.rootInstance.fadeToBlack &&
                playerInput.actions["RestartLevel"].WasPressedThisFrame())
            {
                dead = false;
                SFX.instance.theAudioMixer.FindSnapshot("Default").TransitionTo(1f);
                LvlBuilderScript.instance.LoadLevel();
            }
        }

        // While dead the game stays paused and a timed sequence runs on unscaled time; stage
        // thresholds multiply seconds by RootScript.framerate.
        if (dead)
        {
            if (!deadDoOnce)
            {
                deadSequenceTimer = 0;
                deadSequenceStage = 0;
                CameraScript.instance.ScreenshakeUnscaled(1);
                deadScreenTextBubble.SetActive(false);
                deadScreenRestartPrompt.SetActive(false);
                deadScreenText.text = "";
                deadScreen.SetActive(true);
                deadSpeechAudio.Stop();
                hudHurtScreen.color = new Color(0, 0, 0, 0);
                throwHUDText.SetActive(false);
                SFX.instance.theAudioMixer.FindSnapshot("DeadScreen").TransitionTo(1f);
                mouseCursor.gameObject.SetActive(false);
                accessibilityJumpGuideCursor.gameObject.SetActive(false);
                deadDoOnce = true;
            }

            RootScript.rootInstance.Pause();

            deadSequenceTimer += RootScript.unscaledTimescale;

            ControllerRumbleScript.pauseRumble = true;

            interactButton = playerInput.actions["Interact"].ReadValue<float>() > 0.5f;
            interactButtonThisFrame = playerInput.actions["Interact"].WasPressedThisFrame();

            bool interactTriggered = false;
            // Interact before stage 3 sets the timer to 999, so stages 0 to 3 all pass in the same
            // frame: the first voice line is skipped but the second still plays, and the timer is
            // left at 0 for the restart prompt half a second later.
            if (interactButtonThisFrame && deadSequenceStage < 3)
            {
                deadSequenceTimer = 999;
                interactTriggered = true;
            }

            // Stage 0, after one second: in the main campaign with visual style 0 the checkpoint
            // reloads straight away; otherwise the cinematic zoom starts.
            if (deadSequenceTimer > 1f * RootScript.framerate && deadSequenceStage == 0)
            {
                deadSequenceTimer += -1f * RootScript.framerate;
                deadSequenceStage++;
                HeartScript.instance.gameObject.SetActive(false);
                if (LvlBuilderScript.instance.visualStyle == 0 && CampaignHandler.IsMainCampaignActive())
                {
                    TriggerLoadCheckpoint();
                }
                else
                {
                    CinematicCoordinatorScript.instance.TriggerDeadZoomIn();
                }
            }
            // Stage 1, half a second later: speaks and shows the first line unless the sequence
            // was skipped.
            if (deadSequenceTimer > 0.5f * RootScript.framerate && deadSequenceStage == 1)
            {
                deadSequenceTimer += -0.5f * RootScript.framerate;
                deadSequenceStage++;
                if (!interactTriggered)
                {
                    CinematicCharacterScript.instance.OpenMouthNrOfTimes(1, 0.8f, 0.2f);
                    deadSpeechAudio.clip = deadSpeechAudioClipI;
                    deadSpeechAudio.pitch = Random.Range(0.95f, 1.05f);
                    deadSpeechAudio.Play();
                    deadScreenText.text = LocalizationManager.GetTranslation("gDeathSentence1");
                }
                deadScreenTextBubble.SetActive(true);
            }
            // Stage 2, one second later: speaks the second line and sends the cinematic character
            // back to idle; subtracting only 0.75 seconds leaves a quarter second carried into
            // stage 3.
            if (deadSequenceTimer > 1f * RootScript.framerate && deadSequenceStage == 2)
            {
                deadSequenceTimer += -0.75f * RootScript.framerate;
                deadSequenceStage++;
                CinematicCharacterScript.instance.OpenMouthNrOfTimes(1, 1, 0);
                deadSpeechAudio.clip = deadSpeechAUdioClipDie;
                deadSpeechAudio.pitch = Random.Range(0.95f, 1.05f);
                deadSpeechAudio.Play();
                deadScreenText.text = LocalizationManager.GetTranslation("gDeathSentence2");
                CinematicCharacterScript.instance.theAnimator.SetBool("ReadyGuns", false);
                CinematicCharacterScript.instance.theAnimator.CrossFadeInFixedTime("Idle", 8);
            }
            // Stage 3 sets a sad face after another sixth of a second and resets the timer to 0.
            if (deadSequenceTimer > 1f / 6f * RootScript.framerate && deadSequenceStage == 3)
            {
                deadSequenceTimer = 0f;
                deadSequenceStage++;
                CinematicCharacterScript.instance.sadFace = true;
            }
            // Half a second after the sad face the restart prompt shows; from then on, Interact
            // held down, even from the skip, reloads the checkpoint.
            if (deadSequenceTimer > 0.5f * RootScript.framerate)
            {
                if (deadSequenceStage == 4)
                {
                    deadSequenceStage++;
                    deadSkipPrompt.SetActive(false);
                    deadScreenRestartPrompt.SetActive(true);
                }
                if (interactButton)
                {
                    SFX.instance.theAudioMixer.FindSnapshot("Default").TransitionTo(1f);
                    TriggerLoadCheckpoint();
                    deadSkipPrompt.SetActive(true);
                }
            }
        }
        else
        {
            if (!tutorialPlayer)
            {
                // The menu opens only if at least two frames have passed since it last opened or
                // closed, so the press that closed it cannot reopen it, and never once the rating
                // screen has been triggered.
                if (!PauseMenuScript.instance.IsPauseMenuEnabled() && Time.frameCount - PauseMenuScript.instance.disableOrEnableFrameStamp >= 2 && !RatingScreenScript.instance.beenTriggered && playerInput.actions["Pause"].WasPressedThisFrame())
                {
                    PauseMenuScript.instance.EnablePauseMenu();
                }

                if (!RootScript.rootInstance.paused && !disableAllInput)
                {
                    if (playerInput.currentActionMap.name != "Player")
                    {
                        playerInput.SwitchCurrentActionMap("Player");
                    }

                    gamepad = playerInput.currentControlScheme == "Gamepad";

                    if (!gamepad && !mouseCursor.gameObject.activeSelf)
                    {
                        mouseCursor.gameObject.SetActive(true);
                    }

                    // The guide hides while the right stick is idle or inside a pipe; on
                    // reappearing it snaps to the rounded aim before easing, so it does not glide
                    // in from an old direction.
                    if (accessibilityJumpGuide)
                    {
                        if (!rStickInUse || PipeScript.activePipe != null)
                        {
                            if (accessibilityJumpGuideCursor.gameObject.activeSelf)
                            {
                                accessibilityJumpGuideCursor.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            if (!accessibilityJumpGuideCursor.gameObject.activeSelf)
                            {
                                accessibilityJumpGuideCursor.gameObject.SetActive(true);
                                // Rounding gives one of eight directions: aim (0.7, -0.7) becomes
                                // (1, -1), clamped to (0.707, -0.707), so the cursor sits 12 units
                                // up and to the left.
                                accessibilityJumpGuideSnapAim = Vector2.ClampMagnitude(new Vector2(Mathf.Round(aimDir.x), Mathf.Round(aimDir.y)), 1);
                            }
                            accessibilityJumpGuideSnapAim = Dampen.Damp(accessibilityJumpGuideSnapAim, Vector2.ClampMagnitude(new Vector2(Mathf.Round(aimDir.x), Mathf.Round(aimDir.y)), 1), 0.4f);
                            accessibilityJumpGuideCursor.position = CameraScript.mainCamera.WorldToScreenPoint(transform.position - (Vector3)accessibilityJumpGuideSnapAim * 12f);
                            accessibilityJumpGuideCursor.up = -accessibilityJumpGuideSnapAim;
                        }
                    }

                    lStick = playerInput.actions["Move"].ReadValue<Vector2>();
                    rStick = playerInput.actions["Aim"].ReadValue<Vector2>();

                    prevRTrigger = rTrigger;
                    prevLTrigger = lTrigger;

                    rTrigger = playerInput.actions["Fire"].ReadValue<float>();
                    lTrigger = playerInput.actions["AltFire"].ReadValue<float>();

                    jumpButton = Input.GetButton("Jump");
                    jumpButtonJustPressed = Input.GetButtonDown("Jump");
                    throwButton = playerInput.actions["Throw"].ReadValue<float>() > 0.5f;
                    throwButtonThisFrame = playerInput.actions["Throw"].WasPressedThisFrame();
                    interactButton = playerInput.actions["Interact"].ReadValue<float>() > 0.5f;
                    interactButtonThisFrame = playerInput.actions["Interact"].WasPressedThisFrame();

                    // Once per press, the nearest enabled interactable within its radius is used.
                    if (interactButton && !interactButtonDoOnce)
                    {
                        InteractScript nearest = null;
                        foreach (InteractScript i in InteractScript.allInteractScripts)
                        {
                            float dist = Vector2.Distance(i.transform.position, transform.position);
                            if (i.isActiveAndEnabled && dist < i.interactionRadius && (nearest == null || dist < Vector2.Distance(nearest.transform.position, transform.position)))
                            {
                                nearest = i;
                            }
                        }
                        if (nearest != null)
                        {
                            nearest.isInteracting = true;
                        }
                    }
                    // Holding the previous frame's state here makes the search above run only on
                    // the press edge.
                    interactButtonDoOnce = interactButton;

                    // Fire follows trigger motion: a rise of more than 0.005 presses and queues
                    // one shot, a fall of more than 0.005 releases, and a steady value keeps the
                    // state, so a trigger held at 0.3 stays pressed while 0.3 to 0.29 releases.
                    float difference = prevRTrigger - rTrigger;
                    if (difference < -0.005f)
                    {
                        if (!fireButton)
                        {
                            doDelayedFireButton = true;
                            fireButton = true;
                        }
                    }
                    else if (difference > 0.005f)
                    {
                        fireButton = false;
                    }

                    // The shotgun uses a 0.01 threshold and queues no delayed shot.
                    difference = prevLTrigger - lTrigger;
                    if (difference < -0.01f)
                    {
                        altFireButton = true;
                    }
                    else if (difference > 0.01f)
                    {
                        altFireButton = false;
                    }

                    // If anything showed the OS cursor, it is hidden again with the configured
                    // lock mode.
                    if (Cursor.visible)
                    {
                        if (RootScript.confineAimCursor)
                        {
                            Cursor.lockState = CursorLockMode.Confined;
                        }
                        else
                        {
                            Cursor.lockState = CursorLockMode.None;
                        }
                        Cursor.visible = false;
                    }

                    if (gamepad)
                    {
                        if (!gamepadDoOnce)
                        {
                            mouseCursor.gameObject.SetActive(false);
                            gamepadDoOnce = true;
                        }
                    }
                    else
                    {
                        if (gamepadDoOnce)
                        {
                            mouseCursor.gameObject.SetActive(true);
                            gamepadDoOnce = false;
                        }

                        ControllerRumbleScript.pauseRumble = true;

                        // Confined mode drives a virtual cursor: the aim input scaled by
                        // sensitivity moves it, it is clamped within 10 units of the player, and
                        // rStick becomes its unit direction, so aiming counts as in use whenever
                        // the cursor is off the player.
                        if (RootScript.confineAimCursor)
                        {
                            mousePos += rStick / 30 * RootScript.mouseSensitivity;
                            mousePos = Vector2.ClampMagnitude(mousePos, 10);
                            mouseCursor.position = CameraScript.mainCamera.WorldToScreenPoint(transform.position + (Vector3)mousePos);
                            mouseCursor.localScale = Vector3.one;
                            rStick = mousePos.normalized;
                        }
                        else
                        {
                            // Free mode projects the mouse onto the z = 0 plane and uses the world
                            // offset from the player as rStick, so aiming counts as in use once
                            // the cursor is more than 0.35 units away.
                            Vector3 worldPos = CameraScript.mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -CameraScript.instance.transform.position.z));
                            mouseCursor.position = Input.mousePosition;
                            mouseCursor.localScale = Vector3.one * 2f;
                            rStick = (Vector2)(worldPos - transform.position);
                        }
                    }
                }

                if (disableAllInput || RootScript.rootInstance.paused)
                {
                    if (mouseCursor.gameObject.activeSelf)
                    {
                        mouseCursor.gameObject.SetActive(false);
                    }
                    if (accessibilityJumpGuideCursor.gameObject.activeSelf)
                    {
                        accessibilityJumpGuideCursor.gameObject.SetActive(false);
                    }
                }

                // Input is zeroed after it was read, the queued tap is dropped and the request
                // cleared; the bars stay up while requests keep coming and drop on the first frame
                // without one.
                if (disableAllInput)
                {
                    if (!disableAllInputDoOnce)
                    {
                        blackBars.SetActive(true);
                        disableAllInputDoOnce = true;
                    }
                    lStick = Vector2.zero;
                    rStick = Vector2.zero;
                    prevRTrigger = prevLTrigger = rTrigger = lTrigger = 0;
                    jumpButton = jumpButtonJustPressed = false;
                    throwButton = interactButton = fireButton = altFireButton = false;

                    doDelayedFireButton = false;

                    disableAllInput = false;
                }
                else if (disableAllInputDoOnce)
                {
                    blackBars.SetActive(false);
                    disableAllInputDoOnce = false;
                }

                // Damped spring on unscaled time so it also runs during freeze frames: speed is
                // pushed toward 44, multiplied by 0.75 per step, size clamped to 25..400, and it
                // stops within 0.01 of 44 at near-zero speed.
                if (!weaponIconHolderElasticSettled)
                {
                    weaponIconHolderElasticSpeed += Dampen.DampAddUnscaled(44f, weaponIconHolderElastic, 0.05f);
                    weaponIconHolderElasticSpeed *= Mathf.Pow(0.75f, RootScript.unscaledTimescale);
                    weaponIconHolderElastic += weaponIconHolderElasticSpeed * RootScript.unscaledTimescale;
                    weaponIconHolderElastic = Mathf.Clamp(weaponIconHolderElastic, 25f, 400f);
                    if (Mathf.Abs(weaponIconHolderElastic - 44f) <= 0.01f && Mathf.Abs(weaponIconHolderElasticSpeed) <= 0.01f)
                    {
                        weaponIconHolderElastic = 44f;
                        weaponIconHolderElasticSettled = true;
                    }
                    weaponIconHolder.sizeDelta = Vector2.one * weaponIconHolderElastic;
                }

                // Shrinks the popped shell row by 0.2 plus 10% of its height per step down to 15;
                // x scale follows, from about 1.17 at 40 to 1.0 at 15.
                if (secondaryAmmoHUD.sizeDelta.y > 15f)
                {
                    secondaryAmmoHUD.sizeDelta = new Vector2(secondaryAmmoHUD.sizeDelta.x, Mathf.Max(secondaryAmmoHUD.sizeDelta.y - (0.2f + secondaryAmmoHUD.sizeDelta.y * 0.1f) * RootScript.timescale, 15f));
                    secondaryAmmoHUD.localScale = new Vector3(0.9f + secondaryAmmoHUD.sizeDelta.y / 15f * 0.1f, 1f, 1f);
                }

                if (shakeAmmoHUDTimer > 0f)
                {
                    shakeAmmoHUDTimer = Mathf.Max(shakeAmmoHUDTimer - RootScript.timescale, 0f);
                    // While the HUD is faded the shake is cut to 20 steps; shake strength is timer
                    // / 20, giving up to 8 units of sideways jitter, 15 units of lift and 1.5x
                    // scale.
                    if (ammoCanvasGroup.alpha != 1f && shakeAmmoHUDTimer > 20f)
                    {
                        shakeAmmoHUDTimer = 20f;
                    }
                    float shakeAmount = Mathf.Clamp01(shakeAmmoHUDTimer / 20f);
                    ammoHUD.anchoredPosition = new Vector2(Mathf.Sin(Time.time * 60f) * shakeAmount * 8f, 20f + shakeAmount * 15f);
                    ammoHUD.localScale = Vector3.one * (1f + shakeAmount * 0.5f);
                }
            }
            else
            {
                // Tutorial copies script their input; gamepad is set so the mouse cursor code
                // never runs for them.
                gamepad = true;
                // Jump demo: run right, aim at a point 10 below the anchor while still short of
                // it, then ease the aim right and hold fire past the anchor; passing 20 units
                // beyond it loops back 14 left of the anchor.
                if (tutorialType == TutorialType.Jump)
                {
                    lStick = new Vector2(1, 0);
                    if (transform.position.x < startPos.x && onGround)
                    {
                        rStick = (startPos + Vector2.down * 10 - (Vector2)transform.position).normalized;
                    }
                    else
                    {
                        rStick = Dampen.Damp(Vector2.right, rStick, 0.05f);
                    }
                    fireButton = transform.position.x > startPos.x;

                    if (transform.position.x > startPos.x + 20)
                    {
                        Teleport(startPos + Vector2.left * 14, true);
                    }
                }
                else if (tutorialType == TutorialType.ShotgunJump)
                {
                    // ShotgunJump demo: walk right only on the ground and blast in the 6 units
                    // after the anchor while grounded or falling faster than 0.1; passing 26 units
                    // beyond loops back.
                    if (onGround)
                    {
                        lStick = new Vector2(1, 0);
                    }
                    else
                    {
                        lStick = Vector2.zero;
                    }
                    if (transform.position.x < startPos.x && onGround)
                    {
                        rStick = (startPos + Vector2.down * 10 - (Vector2)transform.position).normalized;
                    }
                    else
                    {
                        rStick = Dampen.Damp(Vector2.left, rStick, 0.2f);
                    }

                    altFireButton = transform.position.x > startPos.x && transform.position.x < startPos.x + 6 && (onGround || !onGround && fakePhysics.speed.y < -0.1f);

                    if (transform.position.x > startPos.x + 26)
                    {
                        Teleport(startPos + Vector2.left * 16, true);
                    }
                }
                else if (tutorialType == TutorialType.ShotgunJumpAndHover)
                {
                    // Hover demo: hold position within 0.5 of the anchor and act only while the
                    // real player is within 20 units horizontally, otherwise hide once grounded.
                    if (transform.position.x < startPos.x - 0.5f)
                    {
                        lStick = Vector2.right;
                    }
                    else if (transform.position.x > startPos.x + 0.5f)
                    {
                        lStick = Vector2.left;
                    }
                    else
                    {
                        lStick = Vector2.zero;
                    }

                    if (Mathf.Abs(instance.transform.position.x - transform.position.x) < 20)
                    {
                        SetVisibility(true);
                        // On the ground the aim eases to nearly straight down and the shotgun
                        // fires once it points below -0.9; in the air it aims down-right and fires
                        // the primary while falling with over 30% ammo, so air shots slow the
                        // fall.
                        if (onGround)
                        {
                            rStick = Dampen.Damp(new Vector2(0.05f, -1f).normalized, rStick, 0.1f);
                            if (rStick.y < -0.9f)
                            {
                                altFireButton = true;
                            }
                        }
                        else
                        {
                            rStick = Dampen.Damp(new Vector2(0.9f, -0.3f).normalized, rStick, 0.1f);
                            altFireButton = false;
                        }
                        fireButton = !onGround && fakePhysics.speed.y < 0 && ammo > maxAmmo * 0.3f;
                    }
                    else if (onGround && theSkinnedMeshRenderer.enabled)
                    {
                        SetVisibility(false);
                    }
                }
            }

            rStickInUse = rStick.magnitude > 0.35f;
            lStickInUse = lStick.magnitude > 0.35f;
            lStickInUseHorizontal = Mathf.Abs(lStick.x) > 0.35f;

            // At fireRate 7 the cooldown drops by 1/7 per step and allows the next shot after 7
            // steps.
            if (fireTimer > 0)
            {
                fireTimer = Mathf.Max(fireTimer - (1f / fireRate) * RootScript.timescale, 0);
            }
            if (altFireTimer > 0)
            {
                altFireTimer = Mathf.Max(altFireTimer - 0.1f * RootScript.timescale, 0);
            }

            // The right stick wins; otherwise the left stick aims, horizontally only unless
            // allowAimingWithLStick; with neither, the last aim is kept.
            if (rStickInUse)
            {
                aimDir = rStick.normalized;
            }
            else if (lStickInUse)
            {
                if (allowAimingWithLStick)
                {
                    aimDir = lStick.normalized;
                }
                else
                {
                    aimDir = new Vector2(lStick.x, 0);
                }
            }
            aimDirStick = aimDir;

            currentTargetedAimAssistScript = null;

            aimAssistTargetLocked = false;
            if (rStickInUse || lStickInUse)
            {
                if (accessibilityAimLock && rStickInUse)
                {
                    accessibilityAimLockTarget = null;
                }

                // A y of -999 in the result means no target was found; otherwise aimPos snaps to
                // the target.
                Vector2 aimAssistPosition = AimAssistScript.GetClosestTarget(armUpperL.position, 45, aimDir, 4, out currentTargetedAimAssistScript);
                if (aimAssistPosition.y != -999)
                {
                    aimAssistTargetLocked = true;
                    aimPos = aimAssistPosition;
                }
                if (!aimAssistTargetLocked)
                {
                    // Without a target, the aim point is the first surface within 45 units, or 45
                    // units along the aim from the body.
                    RaycastHit2D hit = Physics2D.Raycast(armUpperL.position, aimDir, 45, layerMaskWithoutJumpThroughPlatform);

                    if (hit)
                    {
                        aimPos = hit.point;
                    }
                    else
                    {
                        aimPos = transform.position + (Vector3)aimDir * 45;
                    }
                }
                // Aiming from the shoulder to aimPos makes the shot converge on the chosen point.
                aimDir = (aimPos - (Vector2)armUpperL.position).normalized;
            }

            if (accessibilityAimLock)
            {
                if (aimAssistTargetLocked)
                {
                    accessibilityAimLockTarget = currentTargetedAimAssistScript;
                }

                // With no lock and the right stick idle, a wider search that ignores obstructions
                // picks a lock target.
                if (accessibilityAimLockTarget == null && !rStickInUse)
                {
                    AimAssistScript throwAway;
                    AimAssistScript.GetClosestTarget(armUpperL.position, 45, aimDir, 45, out throwAway, ignoreObstructions:true);
                    if (throwAway != null)
                    {
                        accessibilityAimLockTarget = throwAway;
                    }
                }

                // A lock on a disabled or inactive target is dropped; a live one overrides the aim
                // and sets rStickInUse so the arm and laser sight act as if the stick were held.
                if (accessibilityAimLockTarget != null)
                {
                    if (!accessibilityAimLockTarget.enabled || !accessibilityAimLockTarget.gameObject.activeInHierarchy)
                    {
                        accessibilityAimLockTarget = null;
                    }
                    else
                    {
                        aimPos = accessibilityAimLockTarget.GetAimPos();
                        aimDir = (aimPos - (Vector2)armUpperL.position).normalized;
                        aimDirStick = aimDir;
                        rStickInUse = true;
                    }
                }
            }

            timeSinceFire += RootScript.timescale;
            timeSinceAltFire += RootScript.timescale;

            if (fireButton || doDelayedFireButton)
            {
                // Once the repeat-fire timer runs out, a finished burst is reset so the held
                // trigger can fire again.
                if (accessibilityRepeatFire && accessibilityRepeatFireTimer > 0f)
                {
                    accessibilityRepeatFireTimer -= RootScript.timescale;

                    if (accessibilityRepeatFireTimer <= 0f)
                    {
                        if (burstShots >= burstShotsTarget)
                        {
                            burstShots = 0;
                        }
                    }
                }

                // Minigun: a fresh press restarts the spin-up at 90, and the fire cadence follows
                // the timer while fire is held.
                if (primaryWeapon == PrimaryWeapon.Minigun)
                {
                    if (!fireButtonDoOnce)
                    {
                        minigunFireRateTimer = 90f;
                    }
                    fireRate = Mathf.Clamp(Mathf.Clamp01(minigunFireRateTimer / 90) * 10, 2, 10);
                    minigunFireRateTimer = Mathf.Max(minigunFireRateTimer - RootScript.timescale, 0);
                }
                else if (primaryWeapon == PrimaryWeapon.SplitLaser)
                {
                    if (!fireButtonDoOnce)
                    {
                        splitLaserSplitTimer = 0;
                    }

                    splitLaserSplitTimer = Mathf.Clamp01(splitLaserSplitTimer + 0.2f / 18f * RootScript.timescale);
                }



                // A shot may go when the press is new, a tap is queued, a burst is unfinished, the
                // weapon is full-auto or the repeat timer ran out; a burst pistol with target 3
                // fires three shots and then waits for release.
                if (!fireButtonDoOnce || doDelayedFireButton || ((burstMode == BurstMode.Burst && burstShots < burstShotsTarget) || (burstMode == BurstMode.FullAuto || (accessibilityRepeatFire && accessibilityRepeatFireTimer <= 0f))))
                {
                    // The shot also needs the cooldown finished, ammo left and no pipe active.
                    if (fireTimer <= 0
                        && ammo > 0
                        && PipeScript.activePipe == null)
                    {
                        if (!tutorialPlayer && primaryWeapon != PrimaryWeapon.Flamethrower)
                        {
                            if (primaryWeapon == PrimaryWeapon.MachineGun)
                            {
                                pistolAudio.clip = machineGunClips[Random.Range(0, machineGunClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.BurstPistol)
                            {
                                pistolAudio.clip = burstPistolClips[Random.Range(0, burstPistolClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.Penetrator)
                            {
                                pistolAudio.clip = sniperClips[Random.Range(0, sniperClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.Bouncer)
                            {
                                pistolAudio.clip = bounceGunClips[Random.Range(0, bounceGunClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.SpreadPistol)
                            {
                                pistolAudio.clip = spreadPistolClips[Random.Range(0, spreadPistolClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.SplinterGun)
                            {
                                pistolAudio.clip = splinterGunClips[Random.Range(0, splinterGunClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.DoubleShooter)
                            {
                                pistolAudio.clip = doubleShooterClips[Random.Range(0, doubleShooterClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.SplitAutoAimer)
                            {
                                pistolAudio.clip = splitAutoAimerClips[Random.Range(0, splitAutoAimerClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.CloudGun)
                            {
                                pistolAudio.clip = cloudGunClips[Random.Range(0, cloudGunClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.HomingBouncer)
                            {
                                pistolAudio.clip = homingBouncerClips[Random.Range(0, homingBouncerClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.Minigun)
                            {
                                pistolAudio.clip = minigunClips[Random.Range(0, minigunClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.ZigZagZapper)
                            {
                                pistolAudio.clip = zigZagZapperClips[Random.Range(0, zigZagZapperClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.Exploder)
                            {
                                pistolAudio.clip = exploderClips[Random.Range(0, exploderClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.SplitLaser)
                            {
                                pistolAudio.clip = splitLaserClips[Random.Range(0, splitLaserClips.Length)];
                            }
                            else if (primaryWeapon == PrimaryWeapon.Laser)
                            {
                                pistolAudio.clip = laserClips[Random.Range(0, laserClips.Length)];
                            }
                            else
                            {
                                pistolAudio.clip = pistolClips[Random.Range(0, pistolClips.Length)];
                            }
                            // Pitch rises with the ammo fraction and the low-ammo click gets
                            // louder as it falls: with 2 of 8 left the click plays at volume 0.75
                            // and pitch 1.0.
                            pistolAudio.volume = Random.Range(0.85f, 1f);
                            pistolAudio.pitch = Random.Range(0.85f, 0.9f) + Mathf.Clamp01(ammo / maxAmmo) * 0.15f;
                            pistolAudio.Play();

                            lowAmmoAudio.volume = Mathf.Clamp01(1f - ammo / maxAmmo);
                            lowAmmoAudio.pitch = 0.9f + Mathf.Clamp01(ammo / maxAmmo) * 0.4f;
                            lowAmmoAudio.Play();
                        }

                        // Only bookkeeping happens here; doFire hands the actual bullets to
                        // LateUpdate.
                        ammo--;
                        burstShots++;
                        doFire = true;
                        timeSinceFire = 0;

                        if (accessibilityRepeatFire)
                        {
                            accessibilityRepeatFireTimer = 10;
                        }    

                        if (primaryWeapon == PrimaryWeapon.Flamethrower)
                        {
                            if (!flamethrowerLoopAudio.isPlaying)
                            {
                                SFX.Play(flamethrowerStartSound, transform.position, 0.9f, 1.1f, 0.8f, 1.0f, false, 128);
                                flamethrowerLoopAudio.Play();
                            }
                            flamethrowerParticles.Play();
                        }

                        shootIntensity += 0.15f;

                        disableMovementInputUntilOnGround = false;

                        // Sign of the horizontal aim; aiming straight up or down gives 0 / 0 =
                        // NaN, which fails the self-comparison and becomes 0.
                        float wobbleDir = Mathf.Abs(aimDir.x) / aimDir.x;
                        if (wobbleDir != wobbleDir)
                        {
                            wobbleDir = 0;
                        }

                        rotationWobble += wobbleDir * (onGround ? 2 : 6);

                        // In a bubble each shot pushes the player opposite the aim, first halving
                        // speed if already moving toward the aim.
                        if (BubbleScript.activeBubble != null)
                        {
                            theAnimator.Play("AirShoot");
                            if (Vector2.Dot(fakePhysics.speed, aimDir) >= 0)
                            {
                                fakePhysics.speed *= 0.5f;
                            }
                            fakePhysics.speed -= (Vector3)aimDir * 0.05f * RootScript.timescale;
                        }
                        else if (!onGround && fakePhysics.speed.y < 0 && timerSinceOnGround > 10)
                        {
                            theAnimator.Play("AirShoot");
                            if (primaryWeapon == PrimaryWeapon.Penetrator || primaryWeapon == PrimaryWeapon.Exploder || primaryWeapon == PrimaryWeapon.SplitAutoAimer)
                            {
                                fakePhysics.speed.y = 0.1f;
                                fakePhysics.speed.x *= Mathf.Pow(0.3f, RootScript.timescale);
                                fakePhysics.speed.x += wobbleDir * -0.025f - aimDir.x * 0.015f;
                                disableGravityTimer = 9f;
                            }
                            else
                            {
                                fakePhysics.speed.y = 0.04f;
                                fakePhysics.speed.x *= Mathf.Pow(0.3f, RootScript.timescale);
                                fakePhysics.speed.x += wobbleDir * -0.02f - aimDir.x * 0.01f;
                                disableGravityTimer = 6f;
                            }
                        }

                        doDelayedFireButton = false;
                        fireTimer = 1;

                        UpdateAmmoHUD(true);
                    }
                    else if (ammo <= 0 && !tutorialPlayer)
                    {
                        if (primaryWeapon == PrimaryWeapon.Flamethrower)
                        {
                            if (flamethrowerLoopAudio.isPlaying)
                            {
                                SFX.Play(flamethrowerEndSound, transform.position, 0.9f, 1.1f, 0.8f, 1.0f, false, 128);
                                flamethrowerLoopAudio.Stop();
                                flamethrowerParticles.Stop();
                            }
                        }

                        if (!fireButtonDoOnce)
                        {
                            noAmmoAudio.volume = Random.Range(0.7f, 0.8f);
                            noAmmoAudio.pitch = Random.Range(0.95f, 1.05f);
                            noAmmoAudio.Play();
                        }
                        if (!onGround)
                        {
                            shakeAmmoHUDTimer = 40;
                        }
                    }
                    // Set even on a failed attempt, so the arm lifts whenever firing is tried.
                    aimLArmTimer = 90;
                    fireButtonDoOnce = true;
                }
            }
            else if (fireButtonDoOnce)
            {
                if (primaryWeapon == PrimaryWeapon.Flamethrower)
                {
                    SFX.Play(flamethrowerEndSound, transform.position, 0.9f, 1.1f, 0.8f, 1.0f, false, 128);
                    flamethrowerLoopAudio.Stop();
                    flamethrowerParticles.Stop();
                }

                burstShots = 0;
                fireButtonDoOnce = false;
            }

            // While the flame emits, a light 4 units in front flickers with Perlin noise over
            // time.
            if (primaryWeapon == PrimaryWeapon.Flamethrower && flamethrowerParticles.isEmitting)
            {
                EffectsScript.instance.FireLight(flamethrowerParticles.transform.position + flamethrowerParticles.transform.forward * 4f, Mathf.PerlinNoise(10f, Time.time * 10));
            }

            // The shotgun fires once per press, with no burst or repeat mode.
            if (altFireButton)
            {
                if (!altFireButtonDoOnce)
                {
                    if (altFireTimer <= 0
                        && altAmmo > 0
                        && PipeScript.activePipe == null)
                    {
                        if (!tutorialPlayer)
                        {
                            shotgunAudio.volume = Random.Range(0.85f, 1f);
                            shotgunAudio.pitch = Random.Range(0.8f, 0.9f) + Mathf.Clamp01(altAmmo / maxAltAmmo) * 0.15f;
                            shotgunAudio.Play();

                            lowAmmoAudio.volume = Mathf.Clamp01(1f - altAmmo / maxAltAmmo);
                            lowAmmoAudio.pitch = 0.9f + Mathf.Clamp01(altAmmo / maxAltAmmo) * 0.4f;
                            lowAmmoAudio.Play();
                        }

                        altAmmo--;

                        Vector2 aimDirSnapped = aimDirStick;
                        aimDirSnapped.x = Mathf.Clamp(aimDirSnapped.x * 1.1f, -1, 1);
                        aimDirSnapped.y = Mathf.Clamp(aimDirSnapped.y * 1.1f, -1, 1);
                        // Rounding per axis gives eight directions: aim (0.6, -0.8) becomes (1,
                        // -1), clamped to (0.707, -0.707), while (0.4, -0.92) becomes (0, -1).
                        snappedAimDir = Vector2.ClampMagnitude(new Vector2(Mathf.Round(aimDir.x), Mathf.Round(aimDir.y)), 1);
                        aimDirSnapped = Vector2.ClampMagnitude(new Vector2(Mathf.Round(aimDirSnapped.x), Mathf.Round(aimDirSnapped.y)), 1);

                        doAltFire = true;
                        timeSinceAltFire = 0;
                        shootIntensity += 0.25f;
                        if ((Mathf.Abs(snappedAimDir.y) == 1))
                        {
                            theAnimator.Play("AirShootDown");
                        }
                        else
                        {
                            theAnimator.Play("AirShoot");
                        }
                        // Blasts always kick the wobble against the facing direction.
                        rotationWobble += 10 * -faceDirMultiplier;
                        disableJumpThroughPlatformCollisionYPos = float.MaxValue;
                        slideSpeed = 0;

                        AiScript.timeSinceAttemptedToHitPlayer = 0;

                        isShootJumping = true;

                        // The launch goes opposite the snapped aim. When aiming with the right
                        // stick, the left stick steers near-vertical blasts by 0.25 * lStick.x *
                        // clamp01(2|y| - 1): full for straight up or down, about 0.41 of that on
                        // diagonals, none horizontally.
                        if (rStickInUse)
                        {
                            shootJumpingDir = new Vector3(-snappedAimDir.x + lStick.x * 0.25f * Mathf.Clamp01(-1 + Mathf.Abs(snappedAimDir.y) * 2), -snappedAimDir.y, 0);
                            disableMovementInputUntilOnGround = false;
                        }
                        else
                        {
                            // Without the right stick there is no steering, and a blast that is
                            // not straight up or down also locks walking until landing.
                            shootJumpingDir = new Vector3(-snappedAimDir.x, -snappedAimDir.y, 0);
                            disableMovementInputUntilOnGround = Mathf.Abs(snappedAimDir.y) < 1;
                        }
                        // Launch length is 8 from the ground or 6 in the air, plus 1 when there is
                        // any horizontal part, so a grounded diagonal blast covers 9 units.
                        shootJumpDist = onGround ? 8f : 6f;
                        if (Mathf.Abs(shootJumpingDir.x) > 0.05f)
                        {
                            shootJumpDist += 1f;
                        }
                        shootJumpingSpeed = 0.7f;
                        shootJumpPos = transform.position;
                        shootJumpTimeFallback = 0;

                        // Existing momentum is dropped; Update rebuilds speed from the launch
                        // direction every step.
                        fakePhysics.speed = Vector2.zero;

                        // The left arm lets go and the right arm holds the snapped direction for
                        // 60 steps.
                        aimLArmTimer = 0;
                        aimRArmTimer = 60f;
                        aimRArmDir = snappedAimDir;
                        altFireTimer = 1f;

                        UpdateAmmoHUD(false);
                    }
                    else if (altAmmo <= 0 && !tutorialPlayer)
                    {
                        noAmmoAudio.volume = Random.Range(0.7f, 0.8f);
                        noAmmoAudio.pitch = Random.Range(0.95f, 1.05f);
                        noAmmoAudio.Play();
                        if (!onGround)
                        {
                            shakeAmmoHUDTimer = 40;
                        }
                    }
                    altFireButtonDoOnce = true;
                }
            }
            else if (altFireButtonDoOnce)
            {
                altFireButtonDoOnce = false;
            }

            // Decays by 0.006 per step, about 167 steps from 1 to 0.
            if (shootIntensity > 0f)
            {
                shootIntensity = Mathf.Clamp01(shootIntensity - 0.09f / 15f * RootScript.timescale);
            }

            // In a bubble speed fades by 1% per step, the left stick adds only a small push when
            // it opposes the motion or the player is almost still, and gravity stays off.
            if (BubbleScript.activeBubble != null)
            {
                fakePhysics.speed *= Mathf.Pow(0.99f, RootScript.timescale);
                if (lStickInUse)
                {
                    if (Vector2.Dot(fakePhysics.speed, lStick) <= 0 || fakePhysics.speed.magnitude < 0.1f)
                    {
                        fakePhysics.speed += (Vector3)lStick * 0.001f * RootScript.timescale;
                    }
                }
                disableGravityTimer = 5;
            }
            else
            {
                disableWalkingInput = disableMovementInputUntilOnGround;
                if (lStickInUseHorizontal && !disableWalkingInput)
                {
                    // Target walking speed is 0.2 at full tilt and 0.18 at half tilt; the 0.35
                    // dead zone gives at least 0.15.
                    float targetSpeed = Mathf.Abs(lStick.x) / lStick.x * Mathf.Clamp01(0.4f + Mathf.Abs(lStick.x)) * 0.2f;
                    // Below the target the player speeds up quickly on the ground and slowly in
                    // the air; above it, as after a launch, speed eases down gently so momentum
                    // carries.
                    if (targetSpeed > 0 && fakePhysics.speed.x < targetSpeed || targetSpeed <= 0 && fakePhysics.speed.x > targetSpeed)
                    {
                        if (isBeingBlownOnByFan)
                        {
                            fakePhysics.speed.x = Dampen.Damp(targetSpeed, fakePhysics.speed.x, onGround ? 0.05f : 0.05f);
                        }
                        else
                        {
                            fakePhysics.speed.x = Dampen.Damp(targetSpeed, fakePhysics.speed.x, onGround ? 0.5f : 0.05f);
                        }
                    }
                    else if (!isBeingBlownOnByFan)
                    {
                        fakePhysics.speed.x = Dampen.Damp(targetSpeed, fakePhysics.speed.x, onGround ? 0.015f : 0.005f);
                    }
                }
                else if (!isBeingBlownOnByFan)
                {
                    fakePhysics.speed.x = Dampen.Damp(0, fakePhysics.speed.x, onGround ? 0.4f : 0.005f);
                }

                // Slide speed sets a minimum speed in its direction and, once the slide ends,
                // decays by 0.004 per step when the stick holds that direction or 0.0075
                // otherwise.
                if (Mathf.Abs(slideSpeed) > 0)
                {
                    if (slideSpeed > 0)
                    {
                        fakePhysics.speed.x = Mathf.Max(slideSpeed, fakePhysics.speed.x);
                        if (!isSliding)
                        {
                            slideSpeed = Mathf.Max(slideSpeed - ((lStick.x > 0) ? 0.004f : 0.0075f) * RootScript.timescale, 0);
                        }
                    }
                    else
                    {
                        fakePhysics.speed.x = Mathf.Min(slideSpeed, fakePhysics.speed.x);
                        if (!isSliding)
                        {
                            slideSpeed = Mathf.Min(slideSpeed + ((lStick.x < 0) ? 0.004f : 0.0075f) * RootScript.timescale, 0);
                        }
                    }
                }
            }

            // Gravity is 0.02 per step whenever the pause timer has run out.
            if (disableGravityTimer <= 0)
            {
                fakePhysics.speed.y -= 0.02f * RootScript.timescale;
            }
            else
            {
                disableGravityTimer -= RootScript.timescale;
            }

            float baseWindVolume = 0f;

            // Wind rises with speed, capped at 0.5, plus up to 0.2 from sliding, and only after 30
            // steps in the air or while sliding; a fan adds 0.5. It fades in slowly and out
            // faster.
            if (Mathf.Abs(slideSpeed) > 0.01f || timerSinceOnGround > 30)
            {
                baseWindVolume = Mathf.Clamp01(Mathf.Clamp(fakePhysics.speed.magnitude / 0.8f, 0f, 0.5f) + Mathf.Abs(slideSpeed / 0.4f) * 0.2f);
            }
            if (isBeingBlownOnByFan)
            {
                baseWindVolume += 0.5f;
            }

            movementWindAudio.volume = Dampen.Damp(baseWindVolume, movementWindAudio.volume, baseWindVolume > movementWindAudio.volume ? 0.05f : 0.3f);
            movementWindAudio.pitch = 0.8f + baseWindVolume * 0.4f;

            // Slide volume is slideSpeed / 0.4, so a full 0.4 slide is at volume 1, and it is
            // silent in the air.
            float slideVolume = Mathf.Abs(slideSpeed) / 0.4f;
            if (!onGround)
            {
                slideVolume = 0f;
            }

            movementSlideAudio.volume = slideVolume;
            movementSlideAudio.pitch = 0.3f + slideVolume * 0.4f;

            timerSinceOnGround += RootScript.timescale;
            if (onGround)
            {
                timerSinceOnGround = 0f;
                onGroundSinceJump = true;
                disableMovementInputUntilOnGround = false;
            }

            // Reloads start only on ground, in a fan, a bubble or on a grappler. A gun refills
            // after 30 idle steps (60 for the shotgun), or on the landing frame, unless locked on
            // a target with the stick or holding fire; an empty gun always reloads.
            if (onGround
                || isBeingBlownOnByFan
                || BubbleScript.activeBubble != null
                || GrapplerScript.activeGrappler != null)
            {
                if (!reloadingPistol)
                {
                    if (ammo < maxAmmo && (((timeSinceFire > 30) || (!prevOnGround && !isBeingBlownOnByFan && BubbleScript.activeBubble == null && GrapplerScript.activeGrappler == null)) && ((!aimAssistTargetLocked || !rStickInUse) && !fireButton)) || ammo <= 0)
                    {
                        if (!tutorialPlayer)
                        {
                            reloadAudio.Play();
                        }
                        reloadingPistol = true;
                        pistolReloadTimer = 1;
                    }
                }
                if (!reloadingShotgun)
                {
                    if (altAmmo < maxAltAmmo && (((timeSinceAltFire > 60) || (!prevOnGround && !isBeingBlownOnByFan && BubbleScript.activeBubble == null && GrapplerScript.activeGrappler == null)) && ((!aimAssistTargetLocked || !rStickInUse) && !altFireButton)) || altAmmo <= 0)
                    {
                        if (!tutorialPlayer)
                        {
                            reloadAudio.Play();
                        }
                        reloadingShotgun = true;
                        shotgunReloadTimer = 1;
                    }
                }
                // The fan flag is cleared each frame, so it stays true only while something keeps
                // setting it.
                if (isBeingBlownOnByFan)
                {
                    isBeingBlownOnByFan = false;
                }
            }

            // In pistol jump mode the jump button is ignored; pushing down drops through a
            // jump-through platform, needing -0.8 on a gamepad but only -0.2 otherwise.
            if (pistolJumpMode)
            {
                jumpButton = jumpButtonJustPressed = false;
                if (onJumpThroughPlatform)
                {
                    if (lStick.y < (gamepad ? -0.8f : -0.2f))
                    {
                        disableJumpThroughPlatformCollisionYPos = transform.position.y;
                        fakePhysics.speed.y = 0.05f;
                        jumpTimer = 0;
                    }
                }
            }
            // A pistol jump is a shot fired while the stick aim points at least 30 degrees below
            // horizontal.
            bool doPistolJump = pistolJumpMode && aimDirStick.y <= -0.5f && doFire;
            // Jumps need ground contact within the last 10 steps, no jump in progress and a
            // landing since the last jump.
            if (timerSinceOnGround < 10f && !isJumping && onGroundSinceJump && (jumpButtonJustPressed || doPistolJump))
            {
                // Outside pistol jump mode, jump with the stick down drops through the platform
                // instead.
                if (!pistolJumpMode && onJumpThroughPlatform && lStick.y < -0.8f)
                {
                    disableJumpThroughPlatformCollisionYPos = transform.position.y;
                    fakePhysics.speed.y = 0.05f;
                    jumpTimer = 0;
                }
                else
                {
                    if (doPistolJump)
                    {
                        fakePhysics.speed.y = 0.35f;
                    }
                    else
                    {
                        fakePhysics.speed.y = 0.25f;
                    }
                    jumpTimer = 1;
                    onGroundSinceJump = false;
                }
                // Jumping with horizontal input guarantees at least 0.2 of horizontal speed that
                // way.
                if (lStickInUseHorizontal)
                {
                    if (lStick.x < 0 && fakePhysics.speed.x > -0.2f)
                    {
                        fakePhysics.speed.x = -0.2f;
                    }
                    else if (lStick.x > 0 && fakePhysics.speed.x < 0.2f)
                    {
                        fakePhysics.speed.x = 0.2f;
                    }
                }

                AiScript.timeSinceAttemptedToHitPlayer *= 0.75f;

                theAnimator.Play("Jump");
                isJumping = true;
            }

            // Holding jump adds 0.01 * jumpTimer per step while the timer runs down over a second;
            // pistol jumps get no extra because the button is forced off in that mode.
            if (jumpButton && isJumping && jumpTimer > 0)
            {
                fakePhysics.speed.y += 0.01f * jumpTimer * RootScript.timescale;
                jumpTimer -= 1f / RootScript.framerate * RootScript.timescale;
            }
            else
            {
                isJumping = false;
            }

            if (!tutorialPlayer)
            {
                timeSinceHit += RootScript.timescale;
                if (heartForHealth || hatForHealth)
                {
                    // The overlay throbs every 45 steps while the heart is out or the hat lost;
                    // alpha is 0.1 + throb * (0.05 + 0.5 * clamp01(1 - timeSinceHit / 300)), so
                    // amplitude is 0.55 right after a hit and 0.05 after 300 steps.
                    if ((heartForHealth && HeartScript.instance.gameObject.activeSelf) || (hatForHealth && HatScript.activeHat == null))
                    {
                        if (hurtThrobTimer <= 0)
                        {
                            hurtThrobTimer = 1f;
                        }
                        else
                        {
                            hurtThrobTimer -= 1f / 45f * RootScript.timescale;
                        }
                        hudHurtScreen.color = new Color(hudHurtScreenStartColor.r, hudHurtScreenStartColor.g, hudHurtScreenStartColor.b, 0.1f + (hurtThrobTimer * (0.05f + 0.5f * Mathf.Clamp01(1f - timeSinceHit / 300f))));
                    }
                    else if (hudHurtScreen.color.a != 0)
                    {
                        hudHurtScreen.color = new Color(0, 0, 0, 0);
                    }
                }

                if (heartForHealth || hatForHealth)
                {
                    if (invincibilityTimer > 0)
                    {
                        if (!invincibilityDoOnce)
                        {
                            invincibilityDoOnce = true;
                        }
                        invincibilityTimer -= RootScript.timescale;

                        flashTimer += RootScript.timescale;

                        // The body toggles every 3 steps while invincible and is made visible
                        // again when invincibility ends.
                        if (flashTimer > 3)
                        {
                            SetVisibility(!theSkinnedMeshRenderer.enabled);
                            flashTimer = 0;
                        }
                    }
                    else if (invincibilityDoOnce)
                    {
                        SetVisibility(true);
                        invincibilityDoOnce = false;
                    }
                }
                

                // A registered hit knocks the player along the hit direction, wobbles them, hurts
                // with 15 freeze frames and bursts any bubble; clearing the flag keeps one hit
                // from being handled twice.
                if (hitScript.hit)
                {
                    timeSinceHit = 0;
                    fakePhysics.speed += (Vector3)hitScript.hitDirection * 0.1f;

                    rotationWobble += hitScript.hitDirection.x * 10;
                    HurtPlayer(hitScript.hitStrength, 15);
                    SFX.Play(playerHitSounds, transform.position, 0.9f, 1.1f, 0.8f, 1f, false, 128);
                    if (BubbleScript.activeBubble != null)
                    {
                        BubbleScript.activeBubble.BurstBubble();
                    }

                    hitScript.hit = false;
                }

            }

            if (throwButton)
            {
                if (!throwButtonDoOnce)
                {
                    if (!disablePickupAndThrow)
                    {
                        if (PickUpObjectScript.currentlyPickedUp == null)
                        {
                            // Pressing throw picks up the closest enabled object, or, when
                            // carrying, throws it along the aim with an upward hop, recoil and a
                            // spin.
                            if (PickUpObjectScript.closestPickUpObject != null && PickUpObjectScript.closestPickUpObject.enabled && PickUpObjectScript.closestPickUpObject.gameObject.activeSelf)
                            {
                                PickUpObjectScript.closestPickUpObject.PickUp();
                                SFX.Play(carryPickUpSound, transform.position, 0.9f, 1.1f, 0.8f, 1f, false, 128);
                            }
                        }
                        else
                        {
                            PickUpObjectScript.currentlyPickedUp.Throw(aimDir);
                            SFX.Play(carryThrowSound, transform.position, 0.9f, 1.1f, 0.8f, 1f, false, 128);
                            pickupHUDText.gameObject.SetActive(false);
                            fakePhysics.speed.y = 0.2f;
                            fakePhysics.speed.x -= aimDir.x * 0.05f;
                            rotationWobbleSpeed -= faceDirMultiplier * 7;
                            theAnimator.Play("Jump");
                        }
                    }

                    throwButtonDoOnce = true;
                }
            }
            else
            {
                if (throwButtonDoOnce)
                {
                    throwButtonDoOnce = false;
                }
            }
            // One-frame flag: LateUpdate sets it while in a pipe, this Update reads it and then
            // clears it.
            disablePickupAndThrow = false;

            // During a launch the velocity is rebuilt from direction and speed each step; speed
            // falls by 0.02 per step to a floor of 0.5, so 0.7 reaches 0.5 after 10 steps. The
            // collider is shrunk to 0.5 for the launch.
            if (isShootJumping)
            {
                if (!isShootJumpingDoOnce)
                {
                    theCollider.radius = 0.5f;
                    isShootJumpingDoOnce = true;
                }
                fakePhysics.speed = shootJumpingDir * shootJumpingSpeed;
                shootJumpingSpeed = Mathf.Clamp(shootJumpingSpeed - 0.04f / 2f * RootScript.timescale, 0.5f, 1f);

                transform.position += fakePhysics.speed * RootScript.timescale;

                shootJumpTimeFallback += RootScript.timescale;

                // The launch ends after its distance or 60 steps and keeps only 65% of its
                // vertical speed.
                if (Vector3.Distance(transform.position, shootJumpPos) > shootJumpDist || shootJumpTimeFallback > 60)
                {
                    fakePhysics.speed.y *= 0.65f;
                    isShootJumping = false;
                }
            }
            else
            {
                if (isShootJumpingDoOnce)
                {
                    theCollider.radius = 1;
                    isShootJumpingDoOnce = false;
                }
                // max speed (downwards)
                if (fakePhysics.speed.y < -0.7f)
                {
                    fakePhysics.speed.y = -0.7f;
                }

                transform.position += fakePhysics.speed * RootScript.timescale;
            }

            // Jump-through platforms join the sweep only while not rising and more than 2 units
            // from the drop-through height.
            if (fakePhysics.speed.y <= 0 && Mathf.Abs(transform.position.y - disableJumpThroughPlatformCollisionYPos) > 2)
            {
                layerMask = 10048;
            }
            else
            {
                layerMask = layerMaskWithoutJumpThroughPlatform;
            }

            // Wobble is a damped spring toward 0 with 0.8 speed retention per step; a NaN is reset
            // so it cannot freeze the rotation.
            rotationWobbleSpeed += Dampen.DampAdd(0, rotationWobble, 0.15f);
            rotationWobbleSpeed *= Mathf.Pow(0.8f, RootScript.timescale);
            rotationWobble += rotationWobbleSpeed * RootScript.timescale;

            if (float.IsNaN(rotationWobble))
            {
                rotationWobble = 0;
            }
            playerVisuals.localRotation = Quaternion.Euler(0, 0, rotationWobble);



            // FaceDir uses a negative x scale for facing right, so the body turns only when the
            // aim point crosses the player and the scale shows the other side.
            if (aimPos.x < transform.position.x && playerVisuals.localScale.x < 0)
            {
                FaceDir(false);
            }
            else if (aimPos.x > transform.position.x && playerVisuals.localScale.x > 0)
            {
                FaceDir(true);
            }

            // Run speed is |vx| / 0.2, negative when moving against the facing so the animation
            // backpedals, and fades to 0 as slide speed reaches 0.27.
            theAnimator.SetFloat("RunSpeed", Mathf.Abs(fakePhysics.speed.x) / 0.2f * ((fakePhysics.speed.x < 0 && faceDirMultiplier < 0) || (fakePhysics.speed.x > 0 && faceDirMultiplier > 0) ? 1 : -1) * Mathf.Clamp01(1f - Mathf.Abs(slideSpeed) / 0.27f));
            theAnimator.SetBool("OnGround", onGround);
        }
    }
    /// <summary>
    /// Mirrors the visuals by negating the x scale, -0.5 for right and 0.5 for left, and sets the
    /// sign used by arm, wobble and tilt math.
    /// </summary>
    public void FaceDir(bool faceRight)
    {
        if (faceRight)
        {
            playerVisuals.localScale = new Vector3(-0.5f, 0.5f, 0.5f);
            faceDirMultiplier = 1;
        }
        else
        {
            playerVisuals.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            faceDirMultiplier = -1;
        }
    }
    /// <summary>
    /// Ignored while invincible. Any hit drops a non-pistol weapon with drop effects. In heart or
    /// hat mode the first hit pops the heart or knocks off the hat and gives 1.5 seconds of
    /// invincibility, and a hit with neither left kills; otherwise health drops by hurtAmount and
    /// reaching 0 kills.
    /// </summary>
    public void HurtPlayer(float hurtAmount, float nrOfFreezeFrames)
    {
        if (invincibilityTimer <= 0)
        {
            RatingScreenScript.hurtNrOfTimes++;
            weaponSpawnEnemiesKilled = Mathf.Max(weaponSpawnEnemiesKilled - 2, 0);
            if (primaryWeapon != PrimaryWeapon.Pistol)
            {
                SetPrimaryWeapon(PrimaryWeapon.Pistol, true);
            }
            if (heartForHealth || hatForHealth)
            {
                invincibilityTimer = 1.5f * RootScript.framerate;
                flashTimer = 0;

                SFX.Play(playerGrunts, transform.position, 0.9f, 1.1f, 0.5f, 0.7f, false, 128);
                audioMixer.FindSnapshot("Hurt").TransitionTo(2f);

                if (heartForHealth && !HeartScript.instance.gameObject.activeSelf)
                {
                    if (!godMode)
                    {
                        HeartScript.instance.TriggerHitAnim(hitScript.hitDirection);
                    }
                    insideSkinnedMeshRenderer.enabled = false;
                }
                else if (hatForHealth && HatScript.activeHat != null)
                {
                    HatScript.activeHat.RemoveHatFromHead();
                }
                else
                {
                    dead = true;
                }
            }
            else
            {
                reGenDelayTimer = 2 * RootScript.framerate;
                health -= hurtAmount;

                if (health <= 0)
                {
                    dead = true;
                    deadScreen.SetActive(true);
                }
            }
            // Freeze frames and screen shake push away from the hit direction.
            RootScript.FreezeFrame(nrOfFreezeFrames);
            CameraScript.instance.ScreenshakePushback(-hitScript.hitDirection * 3);
            CameraScript.instance.Screenshake(0.65f);
        }
    }

    /// <summary>
    /// Answers from the last LateUpdate sweep, not a new cast: true with that hit's normal when
    /// transformToCheck was among the touched colliders.
    /// </summary>
    public bool IsTransformTouching(Transform transformToCheck, out Vector2 touchNormal)
    {
        touchNormal = Vector2.zero;
        if (!isTouchingAnything)
        {
            return false;
        }
        foreach (RaycastHit2D rayHit in cCast)
        {
            if (rayHit.transform == transformToCheck)
            {
                touchNormal = rayHit.normal;
                return true;
            }
        }
        return false;
    }

    RaycastHit2D[] cCast;
    bool initialCheckpointSaveDone;
    bool aiEngagedSinceCheckpointSave = true;

    internal bool disablePickupAndThrow = false;
    public bool pistolJumpMode = true;

    /// <summary>
    /// Resolves collisions after movement, updates ground state, poses the arms, spawns the shots
    /// decided in Update, animates reloads and drives the laser sight, prompts and checkpoint
    /// saves.
    /// </summary>
    void LateUpdate()
    {
        // Ground flags are cleared and rebuilt by this frame's casts; prevOnGround keeps last
        // frame's value for landing checks.
        prevOnGround = onGround;
        onGround = false;
        onJumpThroughPlatform = false;
        isTouchingAnything = false;

        // In a pipe there is no collision; the body is scaled by the pipe, the travel sound rises,
        // and holding invincibility at least 6 with the flash timer at -6 keeps the body from
        // flashing.
        if (PipeScript.activePipe != null)
        {
            doDelayedFireButton = false;
            disablePickupAndThrow = true;


            center.localScale = Vector3.one * PipeScript.activePipe.playerScaleAmount;
            pipeTravelAudio.pitch = Mathf.Clamp(pipeTravelAudio.pitch + 0.005f * RootScript.timescale, 0, 1.6f);
            pipeTravelAudio.volume = Mathf.Clamp(pipeTravelAudio.volume + 0.005f * RootScript.timescale, 0, 1);

            invincibilityTimer = Mathf.Max(invincibilityTimer, 6f);
            flashTimer = -6f;
        }
        else if (!dead && !disableCollision)
        {
            Vector2 posDiff = (Vector2)(transform.position - (Vector3)prevPos);
            // Sweeps a radius-1 circle from the last position to the current one, catching
            // surfaces passed through in a fast move.
            cCast = Physics2D.CircleCastAll(prevPos, 1, posDiff, posDiff.magnitude, layerMask);
            foreach (RaycastHit2D rayHit in cCast)
            {
                // Layer 8 is the jump-through layer: it is skipped unless the circle bottom, at
                // prevPos.y - 0.99, was at or above the platform top, so it is only landed on from
                // above.
                if (rayHit.transform.gameObject.layer == 8)
                {
                    if (!(prevPos.y - 0.99f >= rayHit.collider.bounds.max.y))
                    {
                        continue;
                    }
                }
                // The offset from the player to the circle's contact position, projected on the
                // normal, gives the push-out; falling onto a floor with contact at y 1 and
                // position 0.6 pushes up 0.4.
                Vector2 dif = rayHit.centroid - (Vector2)transform.position;
                Vector3 proj = Vector3.Project(dif, rayHit.normal);

                if (Vector3.Dot(rayHit.normal, proj) > 0)
                {
                    isTouchingAnything = true;
                    // Layer 10 pushes back only when the offset has a positive component along the
                    // collider's right vector; other layers always push back.
                    if (rayHit.transform.gameObject.layer != 10 || Vector2.Dot(dif, rayHit.transform.right) > 0)
                    {
                        Vector3 collisionCorrection = rayHit.normal * proj.magnitude;
                        // On near-flat ground with normal y above 0.85 the push-out becomes purely
                        // vertical, so gentle slopes do not nudge the player sideways.
                        if (rayHit.normal.y > 0.85f)
                        {
                            collisionCorrection.y += Mathf.Abs(collisionCorrection.x);
                            collisionCorrection.x = 0;
                        }
                        transform.position += collisionCorrection;
                        // A launch ends when it hits a surface nearly head-on, with a dot of at
                        // least 0.5, and shakes the camera by the impact speed.
                        if (isShootJumping && Vector2.Dot(-rayHit.normal, shootJumpingDir) >= 0.5f)
                        {
                            CameraScript.instance.ScreenshakePushback(fakePhysics.speed * 1.5f);
                            CameraScript.instance.Screenshake(fakePhysics.speed.magnitude * 0.3f);
                            isShootJumping = false;
                        }
                        // Horizontal speed scales by |normal.y| per step, so walls stop it and
                        // floors keep it; vertical speed scales by |normal.x| except under
                        // ceilings steeper than -0.65, where only upward speed is cut.
                        fakePhysics.speed.x *= Mathf.Pow(Mathf.Abs(rayHit.normal.y), RootScript.timescale);
                        if (rayHit.normal.y >= -0.65f)
                        {
                            fakePhysics.speed.y *= Mathf.Pow(Mathf.Abs(rayHit.normal.x), RootScript.timescale);
                        }
                        else
                        {
                            if (fakePhysics.speed.y > 0)
                            {
                                fakePhysics.speed.y = 0;
                            }
                        }

                        // Normal y above 0.5 means a slope under 60 degrees, which counts as
                        // ground; landing also clears any drop-through in progress.
                        if (rayHit.normal.y > 0.5f)
                        {
                            onGround = true;
                            if (!disableAllInput)
                            {
                                // Counts real seconds on ground, skipping frames where input is
                                // disabled.
                                totalTimeSpentOnGround += Time.deltaTime;
                            }
                            if (groundTransform != rayHit.transform)
                            {
                                groundTransform = rayHit.transform;
                            }
                            fakePhysics.speed.y = 0;
                            disableJumpThroughPlatformCollisionYPos = float.MaxValue;
                            if (rayHit.transform.gameObject.layer == 8)
                            {
                                onJumpThroughPlatform = true;
                            }
                        }
                    }

                    FakePhysicsCollisionDetectionScript fakePhysicsCollisionDetectionScript = rayHit.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
                    if (fakePhysicsCollisionDetectionScript)
                    {
                        fakePhysicsCollisionDetectionScript.RegisterCollision(fakePhysics, rayHit);
                    }
                }
            }

            RaycastHit2D horizontalRight;
            RaycastHit2D horizontalLeft;

            // Extra side rays catch walls the sweep missed; the side the player moves toward is
            // checked first.
            if (fakePhysics.speed.x > 0)
            {
                horizontalRight = ExtraCollisionCheckRight();
                horizontalLeft = ExtraCollisionCheckLeft();
            }
            else
            {
                horizontalLeft = ExtraCollisionCheckLeft();
                horizontalRight = ExtraCollisionCheckRight();
            }

            // A ray 1 unit up keeps the head under ceilings; layer 10 colliders whose right vector
            // points up are passed through upward.
            RaycastHit2D vertical = Physics2D.Raycast(transform.position, Vector2.up, 1f, layerMaskWithoutJumpThroughPlatform);

            if (vertical)
            {
                if (vertical && (vertical.collider.gameObject.layer == 10 && vertical.collider.transform.right == Vector3.up))
                {
                    vertical = new RaycastHit2D();
                }
                else
                {
                    transform.position = vertical.point + Vector2.down;
                }
            }


            if (horizontalLeft.transform != null)
            {
                FakePhysicsCollisionDetectionScript fakePhysicsCollisionDetectionScript = horizontalLeft.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
                if (fakePhysicsCollisionDetectionScript)
                {
                    fakePhysicsCollisionDetectionScript.RegisterCollision(fakePhysics, horizontalLeft);
                }
            }

            if (horizontalRight.transform != null)
            {
                FakePhysicsCollisionDetectionScript fakePhysicsCollisionDetectionScript = horizontalRight.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
                if (fakePhysicsCollisionDetectionScript)
                {
                    fakePhysicsCollisionDetectionScript.RegisterCollision(fakePhysics, horizontalRight);
                }
            }

            if (vertical.transform != null)
            {
                FakePhysicsCollisionDetectionScript fakePhysicsCollisionDetectionScript = vertical.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
                if (fakePhysicsCollisionDetectionScript)
                {
                    fakePhysicsCollisionDetectionScript.RegisterCollision(fakePhysics, vertical);
                }
            }

            isSlidingPrev = isSliding;
            isSliding = false;
            Vector2 newFaceDir = Vector2.up;

            // Probes 2 units down with its own mask; on solid layer 6, or layer 10 whose right
            // points up, it snaps the player to slopes and ground.
            RaycastHit2D groundSlide = Physics2D.Raycast(transform.position, Vector2.down, 2, 1600);
            if (groundSlide)
            {
                if (groundSlide.collider.gameObject.layer == 6 || (groundSlide.collider.gameObject.layer == 10 && groundSlide.collider.transform.right == Vector3.up))
                {
                    // Snapping needs a sloped surface or one within 1 unit, falling or level
                    // speed, ground contact in the last 5 steps and no launch.
                    if (groundSlide.normal.x != 0 || groundSlide.distance < 1)
                    {
                        if (fakePhysics.speed.y <= 0 && timerSinceOnGround < 5 && !isShootJumping)
                        {
                            RaycastHit2D wide = Physics2D.CircleCast(transform.position, 1, Vector3.down, 0.5f, 1600);
                            if (wide)
                            {
                                if (wide.normal.y > 0)
                                {
                                    newFaceDir = wide.normal;
                                    transform.position = wide.centroid;
                                    onGround = true;
                                    if (groundTransform != wide.transform)
                                    {
                                        groundTransform = wide.transform;
                                    }
                                    // Slopes steeper than normal y 0.85, about 32 degrees, slide
                                    // the player when already sliding, with no horizontal input,
                                    // or when pushing downhill; slide speed starts at the current
                                    // x speed and eases toward 0.4 downhill.
                                    if (wide.normal.y <= 0.85f)
                                    {
                                        if (isSlidingPrev || !lStickInUseHorizontal || (lStickInUseHorizontal && ((wide.normal.x > 0 && lStick.x > 0) || (wide.normal.x < 0 && lStick.x < 0))))
                                        {
                                            float slideDir = wide.normal.x > 0 ? 1 : -1;
                                            if (!isSlidingPrev)
                                            {
                                                slideSpeed = fakePhysics.speed.x;
                                            }

                                            slideSpeed = Dampen.Damp(slideDir * 0.4f, slideSpeed, 0.04f);
                                            isSliding = true;
                                        }
                                    }

                                    FakePhysicsCollisionDetectionScript fakePhysicsCollisionDetectionScript = groundSlide.transform.GetComponent<FakePhysicsCollisionDetectionScript>();
                                    if (fakePhysicsCollisionDetectionScript)
                                    {
                                        fakePhysicsCollisionDetectionScript.RegisterCollision(fakePhysics, groundSlide);
                                    }
                                }
                            }
                        }
                    }

                    // Any ground within 1 unit keeps the center exactly 1 unit above it.
                    if (groundSlide.distance < 1)
                    {
                        transform.position = groundSlide.point + Vector2.up;
                    }
                }
            }

            fakePhysics.onGround = onGround;

            if (!tutorialPlayer)
            {
                // Landing dims the ammo HUD to 0.025 alpha.
                if (onGround && !prevOnGround)
                {
                    ammoCanvasGroup.alpha = 0.025f;
                }
            }

            if (onGround)
            {
                onGroundTimer += RootScript.timescale;
                inAirTimer = 0;
            }
            else
            {
                onGroundTimer = 0;
                inAirTimer += RootScript.timescale;

                // Death by falling: below y -10 for 4 seconds in the air, or below 60 tiles down
                // for 2 seconds.
                if ((transform.position.y < -10 && inAirTimer > 4 * RootScript.framerate)
                    || (transform.position.y < -60 * LvlBuilderScript.tileSize && inAirTimer > 2 * RootScript.framerate))

                {
                    RatingScreenScript.hurtNrOfTimes++;
                    dead = true;
                }
            }

            // Crushing is checked only after 3 frames past a checkpoint load: both sides within 1
            // unit, or both floor and ceiling, with at least one of the two colliders not static;
            // side hits must also have different parents or sit directly under the level holder.
            if (CheckpointHandlerScript.framesSinceCheckpointLoad > 3)
            {
                bool squished = false;
                if (horizontalRight && horizontalLeft)
                {
                    if (horizontalRight.distance < 1 && horizontalLeft.distance < 1)
                    {
                        if (horizontalLeft.transform.parent == LvlBuilderScript.instance.lvlHolder || horizontalLeft.transform.parent != horizontalRight.transform.parent)
                        {
                            if (!horizontalLeft.transform.gameObject.isStatic || !horizontalRight.transform.gameObject.isStatic)
                            {
                                if (RootScript.rootInstance.debugMode)
                                {
                                    print("Squished right and left");
                                }
                                squished = true;
                            }
                        }
                    }
                }

                if (vertical && groundSlide)
                {
                    if (vertical.distance < 1 && groundSlide.distance < 1)
                    {
                        if (!vertical.transform.gameObject.isStatic || !groundSlide.transform.gameObject.isStatic)
                        {
                            if (RootScript.rootInstance.debugMode)
                            {
                                print("Squished up and down " + vertical.distance + "    " + groundSlide.distance);
                            }
                            squished = true;
                        }
                    }
                }

                if (squished)
                {
                    RatingScreenScript.hurtNrOfTimes++;
                    dead = true;
                }
            }


            // Tilt follows sway and speed in a bubble (up to 80 degrees), horizontal speed in the
            // air (up to 25), and the slope normal on ground.
            if (BubbleScript.activeBubble != null)
            {
                tiltSmoothed = Dampen.Damp(Mathf.Clamp(fakePhysics.speed.x * 80 + Mathf.Sin(Time.time * 0.5f) * 30, -80, 80), tiltSmoothed, 0.1f);
            }
            else if (!onGround)
            {
                tiltSmoothed = Dampen.Damp(Mathf.Clamp(fakePhysics.speed.x * 60, -25, 25), tiltSmoothed, 0.45f);
            }
            else
            {
                tiltSmoothed = Dampen.Damp(Mathf.Atan2(newFaceDir.x, newFaceDir.y) * Mathf.Rad2Deg, tiltSmoothed, 0.5f);
            }
            // Multiplies onto the center's current rotation, mirrored by the facing direction.
            center.localRotation *= Quaternion.Euler(0, 0, tiltSmoothed * faceDirMultiplier);
        }
        disableCollision = false;

        // armLAimStretch is clamp01(|rStick| * (1 - aimRArmTimer / 10) + aimLArmTimer / 15); right
        // after a shot the timer is 90, so the arm snaps fully to the aim.
        float armLAimStretch = 0;
        bool hasAimLeftArm = false;
        // The left arm aims after a shot attempt, or with the stick while the right arm is not
        // busy holding the shotgun.
        if (aimLArmTimer > 0 || (rStickInUse && aimRArmTimer <= 10))
        {
            Quaternion targetAim = Quaternion.Euler(0, 0, Mathf.Atan2(aimDir.y, aimDir.x) * Mathf.Rad2Deg - 90);
            armLAimStretch = Mathf.Clamp01(rStick.magnitude * (1f - aimRArmTimer / 10) + aimLArmTimer / 15);
            armUpperL.rotation = Quaternion.Slerp(armUpperL.rotation, targetAim, armLAimStretch);
            armLowerL.rotation = Quaternion.Slerp(armLowerL.rotation, targetAim, armLAimStretch);

            if (armLAimStretch >= 1)
            {
                hasAimLeftArm = true;
            }

            // Flame particles sit at the muzzle, or on the body when a surface lies between, and
            // point along the aim; clearing doFire means no bullets, muzzle flash or camera shake
            // for the flamethrower.
            if (primaryWeapon == PrimaryWeapon.Flamethrower)
            {
                Vector3 flameThrowerPos = primaryFirePos.position + Vector3.forward * 0.05f;
                if (Physics2D.Linecast(transform.position, flameThrowerPos, layerMaskLaserSight))
                {
                    flamethrowerParticles.transform.position = transform.position;
                }
                else
                {
                    flamethrowerParticles.transform.position = flameThrowerPos;
                }
                flamethrowerParticles.transform.forward = aimDir;
                doFire = false;
            }

            if (doFire)
            {
                if (!tutorialPlayer)
                {
                    Vector3 intersectionCheckPos = PreFireIntersectionCheck(primaryFirePos.position);


                    BulletScript bulletFired = null;
                    if (primaryWeapon == PrimaryWeapon.Penetrator)
                    {
                        // Only the penetrator sets forcePenetrate and a width of 5.
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 8, 4, 20, 45);
                        bulletFired.bulletWidth = 5;
                        bulletFired.forcePenetrate = true;
                    }
                    else if (primaryWeapon == PrimaryWeapon.SpreadPistol)
                    {
                        for (int a = 0; a < 4; a++)
                        {
                            // Four shots: the first is the main one; for a = 1, 2 and 3 the last
                            // argument is -5, 0 and 5, each plus up to ±3.
                            bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 5, 2, Random.Range(8f, 12f), Random.Range(40f, 45f), a == 0 ? 0 : ((-10 + ((float)a / (float)4) * 20f) + Random.Range(-3f, 3f)));
                            bulletFired.isMainBullet = a == 0;
                        }
                    }
                    else if (primaryWeapon == PrimaryWeapon.Laser)
                    {
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 20, 2, 45, 45);
                        bulletFired.bulletWidth = Random.Range(1f, 12f);
                    }
                    else if (primaryWeapon == PrimaryWeapon.Minigun)
                    {
                        float intensity = 1 - minigunFireRateTimer / 90;
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 5 + intensity * 2, 2, 15 + intensity * 15, 45, Random.Range(-1 - intensity*4, 1 + intensity * 4));
                        bulletFired.bulletWidth = 1 + intensity;
                    }
                    else if (primaryWeapon == PrimaryWeapon.SplinterGun)
                    {
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 8, 1, 15, 45);
                        bulletFired.bulletWidth = 3;
                        bulletFired.splinterOnImpact = true;
                    }
                    else if (primaryWeapon == PrimaryWeapon.DoubleShooter)
                    {
                        // The cross product gives the sideways vector to the aim, so two bullets
                        // fire 0.4 units to each side.
                        Vector3 posOffset = Vector3.Cross(aimDir, Vector3.forward);
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos + posOffset * 0.4f, aimDir, Random.Range(4f, 6f), 1, 15, 45, Random.Range(-1f, 1f));
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos + posOffset * -0.4f, aimDir, Random.Range(4f, 6f), 1, 15, 45, Random.Range(-1f, 1f));
                    }
                    else if (primaryWeapon == PrimaryWeapon.SplitAutoAimer)
                    {
                        // A main shot plus two extras: each extra goes to the nearest other aim
                        // assist target, skipping the current one and any already chosen; extras
                        // without a target fire along the aim with last argument -4 and +4 times
                        // the rounds left.
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 5, 1, 15, 45, Random.Range(-1f, 1f));

                        int nrOfExtraBullets = 2;
                        List<AimAssistScript> ignoredAimAssistScripts = new List<AimAssistScript>();
                        ignoredAimAssistScripts.Add(currentTargetedAimAssistScript);
                        AimAssistScript aimAssist;
                        Vector2 invidividualAim = AimAssistScript.GetClosestTarget(armUpperL.position, 45, aimDir, 20, out aimAssist, ignoredAimAssistScripts, true);
                        if (aimAssist != null)
                        {
                            bulletFired = BulletScript.FireBullet(intersectionCheckPos, (invidividualAim - (Vector2)intersectionCheckPos).normalized, Random.Range(4f, 6f), 1, 15, 45, Random.Range(-1f, 1f));
                            bulletFired.isSecondaryBullet = true;
                            ignoredAimAssistScripts.Add(aimAssist);
                            nrOfExtraBullets--;
                            invidividualAim = AimAssistScript.GetClosestTarget(armUpperL.position, 45, aimDir, 20, out aimAssist, ignoredAimAssistScripts, true);
                            if (aimAssist != null)
                            {
                                bulletFired = BulletScript.FireBullet(intersectionCheckPos, (invidividualAim - (Vector2)intersectionCheckPos).normalized, Random.Range(4f, 6f), 1, 15, 45, Random.Range(-1f, 1f));
                                bulletFired.isSecondaryBullet = true;
                                nrOfExtraBullets--;
                            }
                        }

                        while (nrOfExtraBullets > 0)
                        {
                            bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 5, 1, 15, 8, (nrOfExtraBullets > 1 ? -4 : 4) * ammo);
                            bulletFired.isSecondaryBullet = true;
                            nrOfExtraBullets--;
                        }
                    }
                    else if (primaryWeapon == PrimaryWeapon.SplitLaser)
                    {
                        // The center beam fires only when the rounds left divide by 3; the side
                        // beams use ±90 * spread and thin from width 2 to 0.8 as the spread opens.
                        if (ammo % 3 == 0)
                        {
                            bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 20, 1, 45, 45);
                            bulletFired.bulletWidth = 4 - splitLaserSplitTimer * 1;
                        }
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 20, 1, 45, 45, splitLaserSplitTimer * 90);
                        bulletFired.bulletWidth = 2 - splitLaserSplitTimer * 1.2f;
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 20, 1, 45, 45, splitLaserSplitTimer * -90);
                        bulletFired.bulletWidth = 2 - splitLaserSplitTimer * 1.2f;
                    }
                    else if (primaryWeapon == PrimaryWeapon.HomingBouncer)
                    {
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 5, 1, 45, 45, -10 + Random.Range(-1f, 1f));
                        bulletFired.bulletWidth = 2;
                        bulletFired.nrOfHomingEnemyBounces = 6;
                        bulletFired.zigZagDist = 2;
                        bulletFired.zigZagAngle = 20;
                    }
                    else if (primaryWeapon == PrimaryWeapon.ZigZagZapper)
                    {
                        // burstShots was already counted for this shot, so the center bolt fires
                        // only on the first shot of a burst; two side bolts 0.3 units out use -30
                        // and 30 with opposite zigzag angles.
                        if (burstShots <= 1)
                        {
                            bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 4, 1, 20, 45);
                            bulletFired.bulletWidth = 4;
                        }
                        Vector3 posOffset = Vector3.Cross(aimDir, Vector3.forward);
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos + posOffset * -0.3f, aimDir, 0.5f, 3, 20, 45, -30);
                        bulletFired.bulletWidth = 3;
                        bulletFired.zigZagAngle = 60;
                        bulletFired.zigZagDist = 3;
                        bulletFired.isSecondaryBullet = true;
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos + posOffset * 0.3f, aimDir, 0.5f, 3, 20, 45, 30);
                        bulletFired.bulletWidth = 3;
                        bulletFired.zigZagAngle = -60;
                        bulletFired.zigZagDist = 3;
                        bulletFired.isSecondaryBullet = true;
                    }
                    else
                    {
                        bulletFired = BulletScript.FireBullet(intersectionCheckPos, aimDir, 5, 1, 15, 45, Random.Range(-1f, 1f));
                    }

                    if (primaryWeapon == PrimaryWeapon.CloudGun)
                    {
                        // Adds 8 cloud pellets whose last argument runs from -90 in 22.5 steps to
                        // 67.5.
                        for (int a = 0; a < 8f; a++)
                        {
                            BulletScript cloudBullet = BulletScript.FireBullet(intersectionCheckPos, aimDir, 0.3f, 1, 0.5f, 25, -90 + (a * (360f / 16f)));
                            cloudBullet.bulletWidth = 3;
                            cloudBullet.isSecondaryBullet = true;
                        }
                    }


                    // Bouncer and exploder modifiers apply to the last bullet spawned.
                    if (primaryWeapon == PrimaryWeapon.Bouncer)
                    {
                        bulletFired.bounceOnImpact = true;
                    }
                    if (primaryWeapon == PrimaryWeapon.Exploder)
                    {
                        bulletFired.explodeOnImpact = true;
                        bulletFired.bulletWidth = 3;
                    }

                    if (!onGround)
                    {
                        ammoCanvasGroup.alpha = 1f;
                    }
                }

                // Shake, flash and light run for tutorial copies too, which fire no real bullets.
                CameraScript.instance.ScreenshakePushback(-aimDir * 0.1f);
                CameraScript.instance.Screenshake(0.15f);

                EffectsScript.instance.MuzzleFlash(primaryFirePos.position, aimDir);
                EffectsScript.instance.FireLight(primaryFirePos.position, Random.Range(0.5f, 0.7f));
                doFire = false;
            }

            // Recoil bends the lower arm by fireTimer * 45 degrees, fading as the cooldown runs
            // out.
            if (fireTimer > 0 && primaryWeapon != PrimaryWeapon.Flamethrower)
            {
                armLowerL.rotation *= Quaternion.Euler(0, 0, fireTimer * 45 * faceDirMultiplier);
            }

            aimLArmTimer = Mathf.Max(aimLArmTimer - RootScript.timescale, 0);
        }

        // Right arm: reloading caps the hold at 10 steps; dir is Lerp(aimDir, aimRArmDir, -0.5 +
        // 1.5 * clamp01(timer / 60)), full snapped direction at 60 and plain aim from 20 down,
        // since Vector2.Lerp clamps t.
        if (aimRArmTimer > 0)
        {
            if (reloadingShotgun && aimRArmTimer > 10)
            {
                aimRArmTimer = 10;
            }
            Vector2 dir = Vector2.Lerp(aimDir, aimRArmDir, -0.5f + (Mathf.Clamp01(aimRArmTimer / 60) * (1 + 0.5f)));
            Quaternion targetAim = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90);
            // The upper arm reaches the aim fully at 15 steps and lets go below 5; the lower arm
            // is fully aimed at 10.
            float rArmUpperAimStretch = Mathf.Clamp01(-0.5f + aimRArmTimer / 10);
            float rArmLowerAimStretch = Mathf.Clamp01(aimRArmTimer / 10);
            armUpperR.rotation = Quaternion.Slerp(armUpperR.rotation, targetAim, rArmUpperAimStretch);
            armLowerR.rotation = Quaternion.Slerp(armLowerR.rotation, targetAim, rArmLowerAimStretch);

            if (doAltFire)
            {
                EffectsScript.instance.MuzzleFlashBig(secondaryFirePos.position, aimDir);
                EffectsScript.instance.FireLight(secondaryFirePos.position, Random.Range(0.9f, 1.1f));

                if (!tutorialPlayer)
                {
                    Vector3 intersectionCheckPos = PreFireIntersectionCheck(secondaryFirePos.position);

                    // Eight pellets along the snapped direction; the first is main and the rest
                    // use -30 + a / 8 * 60 plus up to ±5, -22.5 for a = 1 up to 22.5 for a = 7.
                    for (int a = 0; a < 8; a++)
                    {
                        BulletScript bulletFired = BulletScript.FireBullet(intersectionCheckPos, snappedAimDir, 2, 3, 10, Random.Range(10f, 12f), a == 0 ? 0 : ((-30 + ((float)a / (float)8) * 60f) + Random.Range(-5f, 5f)), false, true, false);
                        bulletFired.isMainBullet = a == 0;
                        bulletFired.hardPushSlideBlocks = true;
                    }
                    // A blast during a launch shakes along the aim and shows the ammo HUD when
                    // rising or airborne; otherwise it shakes against the aim.
                    if (isShootJumping)
                    {
                        CameraScript.instance.ScreenshakePushback(aimDir * 0.4f);
                        CameraScript.instance.Screenshake(0.3f);
                        if (fakePhysics.speed.y > 0 || timerSinceOnGround > 10)
                        {
                            ammoCanvasGroup.alpha = 1f;
                        }
                    }
                    else
                    {
                        CameraScript.instance.ScreenshakePushback(-aimDir * 0.8f);
                        CameraScript.instance.Screenshake(0.35f);
                    }
                }

                doAltFire = false;
            }

            if (altFireTimer > 0)
            {
                armLowerR.rotation *= Quaternion.Euler(0, 0, altFireTimer * 10 * faceDirMultiplier);

            }

            // The shotgun is mirrored while the arm points opposite the facing.
            if ((dir.x > 0 && faceDirMultiplier < 0) || (dir.x < 0 && faceDirMultiplier > 0))
            {
                shotgun.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                shotgun.localScale = new Vector3(-1, 1, 1);
            }

            aimRArmTimer -= RootScript.timescale;
        }
        else
        {
            shotgun.localScale = new Vector3(1, 1, 1);
        }

        // Reload animations: spin 720 degrees over 25 steps for machine gun, exploder, bouncer and
        // laser; a 120 degree arc over 30 steps for penetrator, flamethrower and spread pistol; a
        // -90 arc for the minigun; otherwise spin over 15 steps.
        if (reloadingPistol)
        {
            if (primaryWeapon == PrimaryWeapon.MachineGun || primaryWeapon == PrimaryWeapon.Exploder || primaryWeapon == PrimaryWeapon.Bouncer || primaryWeapon == PrimaryWeapon.Laser)
            {
                pistolReloadTimer = Mathf.Clamp01(pistolReloadTimer - 1.2f / 30f * RootScript.timescale);
                pistol.localRotation = Quaternion.Euler(0, 0, pistolReloadTimer * 720);
            }
            else if (primaryWeapon == PrimaryWeapon.Penetrator || primaryWeapon == PrimaryWeapon.Flamethrower || primaryWeapon == PrimaryWeapon.SpreadPistol)
            {
                pistolReloadTimer = Mathf.Clamp01(pistolReloadTimer - 1 / 30f * RootScript.timescale);
                pistol.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(pistolReloadTimer * 3.1415926f) * 120 * pistol.localScale.x);
            }
            else if (primaryWeapon == PrimaryWeapon.Minigun)
            {
                pistolReloadTimer = Mathf.Clamp01(pistolReloadTimer - 1 / 30f * RootScript.timescale);
                pistol.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(pistolReloadTimer * 3.1415926f) * -90 * pistol.localScale.x);
            }
            else
            {
                pistolReloadTimer = Mathf.Clamp01(pistolReloadTimer - 1 / 15f * RootScript.timescale);
                pistol.localRotation = Quaternion.Euler(0, 0, pistolReloadTimer * -980);
            }
            // On finishing the gun is refilled and any queued tap dropped.
            if (pistolReloadTimer <= 0)
            {
                ReloadPrimary();
                doDelayedFireButton = false;
                reloadingPistol = false;
            }
        }

        if (shotgunReloadTimer > 0)
        {
            // Swings the shotgun through a -210 degree arc over 25 steps.
            shotgunReloadTimer = Mathf.Clamp01(shotgunReloadTimer - 1.2f / 30f * RootScript.timescale);
            shotgun.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(shotgunReloadTimer * 3.1415926f) * -210 * shotgun.localScale.x);
            if (shotgunReloadTimer <= 10 && reloadingShotgun)
            {
                ReloadSecondary();
                reloadingShotgun = false;
            }
        }

        if (!tutorialPlayer)
        {
            // Shown with the right stick, or always when the left stick may aim; hidden while
            // paused or on request.
            bool laserSightOn = (allowAimingWithLStick || rStickInUse) && !RootScript.rootInstance.paused && !hideLaserSight;

            // Until the arm is fully aimed the sight starts 1.5 units out from the shoulder, then
            // from the muzzle.
            if (!hasAimLeftArm)
            {
                laserSight.position = armUpperL.position + (Vector3)aimDir * 1.5f;
            }
            else
            {
                laserSight.position = primaryFirePos.position;
            }


            if (laserSightOn)
            {
                if (!laserSight.gameObject.activeSelf)
                {
                    laserSight.gameObject.SetActive(true);
                }
                laserSight.up = aimDir;
                bool isAimingTowardsPipe;
                RaycastHit2D hit = laserSightLogic(hasAimLeftArm ? primaryFirePos.position : armUpperL.position, aimDir, 45, out isAimingTowardsPipe);

                if (hit)
                {
                    // The Bouncer previews up to two bounces within a total of 45 units; layer 7
                    // hits stop the preview.
                    if (primaryWeapon == PrimaryWeapon.Bouncer)
                    {
                        if (hit.collider.gameObject.layer == 7)
                        {
                            if (laserSight2.gameObject.activeSelf)
                            {
                                laserSight2.gameObject.SetActive(false);
                            }
                            if (laserSight3.gameObject.activeSelf)
                            {
                                laserSight3.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            if (!laserSight2.gameObject.activeSelf)
                            {
                                laserSight2.gameObject.SetActive(true);
                            }


                            Vector2 reflectAng = Vector2.Reflect(aimDir, hit.normal);
                            laserSight2.position = hit.point + reflectAng * 0.01f;
                            laserSight2.up = reflectAng;

                            float leftoverDist = 45 - hit.distance;
                            bool isAimingTowardsPipe2;
                            RaycastHit2D hit2 = laserSightLogic(laserSight2.position, reflectAng, leftoverDist, out isAimingTowardsPipe2);

                            // Aiming into a pipe entrance shows the bounce segment at zero length.
                            if (isAimingTowardsPipe)
                            {
                                if (laserSight3.gameObject.activeSelf)
                                {
                                    laserSight3.gameObject.SetActive(false);
                                }
                                laserSight2.localScale = new Vector3(laserSight.localScale.x * 0.3f, 0, laserSight.localScale.z);
                            }
                            else if (hit2)
                            {
                                laserSight2.localScale = new Vector3(laserSight.localScale.x * 0.3f, hit2.distance, laserSight.localScale.z);
                                if (!isAimingTowardsPipe2)
                                {
                                    leftoverDist -= hit2.distance;
                                    if (leftoverDist > 0)
                                    {
                                        if (!laserSight3.gameObject.activeSelf)
                                        {
                                            laserSight3.gameObject.SetActive(true);
                                        }
                                        Vector2 reflectAng2 = Vector2.Reflect(reflectAng, hit2.normal);
                                        laserSight3.position = hit2.point + reflectAng2 * 0.01f;
                                        laserSight3.up = reflectAng2;

                                        RaycastHit2D hit3 = laserSightLogic(laserSight3.position, reflectAng2, leftoverDist, out isAimingTowardsPipe2);

                                        if (hit3)
                                        {
                                            // The third segment is capped at 4 units.
                                            laserSight3.localScale = new Vector3(laserSight.localScale.x * 0.3f, Mathf.Min(hit3.distance, 4f), laserSight.localScale.z);
                                        }
                                        else
                                        {
                                            laserSight3.localScale = new Vector3(laserSight.localScale.x * 0.3f, 4, laserSight.localScale.z);
                                        }
                                    }
                                    else
                                    {
                                        if (laserSight3.gameObject.activeSelf)
                                        {
                                            laserSight3.gameObject.SetActive(false);
                                        }
                                    }
                                }
                                else
                                {
                                    if (laserSight3.gameObject.activeSelf)
                                    {
                                        laserSight3.gameObject.SetActive(false);
                                    }
                                }
                            }
                            else
                            {
                                if (laserSight3.gameObject.activeSelf)
                                {
                                    laserSight3.gameObject.SetActive(false);
                                }
                                laserSight2.localScale = new Vector3(laserSight.localScale.x * 0.3f, leftoverDist, laserSight.localScale.z);
                            }
                        }
                    }

                    // Length is the hit distance, less the 1.5 unit offset when drawn from the
                    // shoulder.
                    laserSight.localScale = new Vector3(hasAimLeftArm ? 1 : 0.25f, hit.distance - (hasAimLeftArm ? 0 : 1.5f), 1);
                }
                else
                {
                    if (laserSight2.gameObject.activeSelf)
                    {
                        laserSight2.gameObject.SetActive(false);
                    }
                    if (laserSight3.gameObject.activeSelf)
                    {
                        laserSight3.gameObject.SetActive(false);
                    }
                    laserSight.localScale = new Vector3(hasAimLeftArm ? 1 : 0.25f, 45, 1);
                }
            }
            else
            {
                if (laserSight.gameObject.activeSelf)
                {
                    laserSight.gameObject.SetActive(false);
                    laserSight2.gameObject.SetActive(false);
                    laserSight3.gameObject.SetActive(false);
                }
            }

            // The override keeps the HUD visible, but pause, hide requests and trailer mode still
            // hide it.
            if (showAmmoHudOverrideTimer > 0)
            {
                ammoCanvasGroup.alpha = 1;
                showAmmoHudOverrideTimer -= RootScript.timescale;
            }

            if (RootScript.rootInstance.paused || hideAmmoHud || RootScript.trailerMode)
            {
                ammoCanvasGroup.alpha = 0f;
            }

            // Clears the one-frame overrides; callers must set them again each frame.
            hideLaserSight = false;
            hideAmmoHud = false;
            dontAllowDeath = false;
        }

        // Fast slides reset both feet so steps trigger again after.
        if (Mathf.Abs(slideSpeed) > 0.25f)
        {
            footstepLDoOnce = false;
            footstepRDoOnce = false;
        }
        if (onGround)
        {
            // A foot below -1.51 in the center's space counts as a step; the flag keeps one step
            // per dip, silent while sliding.
            if (center.InverseTransformPoint(footL.position).y < -1.51f)
            {
                if (!footstepLDoOnce)
                {
                    EffectsScript.instance.FootSplash(footL.position, footL.forward);
                    if (!tutorialPlayer && !isSliding && Mathf.Abs(slideSpeed) < 0.05f)
                    {
                        footstepAudio.clip = footstepSounds[Random.Range(0, footstepSounds.Length)];
                        footstepAudio.pitch = Random.Range(0.9f, 1.3f);
                        footstepAudio.volume = Random.Range(0.7f, 0.9f);
                        footstepAudio.Play();
                    }

                    footstepLDoOnce = true;
                }
            }
            else
            {
                footstepLDoOnce = false;
            }
            if (center.InverseTransformPoint(footR.position).y < -1.51f)
            {
                if (!footstepRDoOnce)
                {
                    EffectsScript.instance.FootSplash(footR.position, footR.forward);
                    if (!tutorialPlayer && !isSliding && Mathf.Abs(slideSpeed) < 0.05f)
                    {
                        footstepAudio.clip = footstepSounds[Random.Range(0, footstepSounds.Length)];
                        footstepAudio.pitch = Random.Range(0.9f, 1.3f);
                        footstepAudio.volume = Random.Range(0.7f, 0.9f);
                        footstepAudio.Play();
                    }

                    footstepRDoOnce = true;
                }
            }
            else
            {
                footstepRDoOnce = false;
            }
        }
        else
        {
            footstepLDoOnce = false;
            footstepRDoOnce = false;
        }

        if (!tutorialPlayer)
        {
            if (onGround && !prevOnGround)
            {
                footstepAudio.clip = footstepLanding;
                footstepAudio.pitch = Random.Range(0.9f, 1.4f);
                // Landing volume is the last nonzero fall speed over 0.7, so landing at the 0.7
                // speed cap plays at 1.
                footstepAudio.volume = Mathf.Clamp01(-fakePhysics.prevSpeedThatWasntZero.y / 0.7f);
                footstepAudio.Play();
            }
        }

        if (followTransform == null)
        {
            followTransform = new GameObject("PlayerFollowTransform").transform;
            followTransform.position = prevFollowTransformPos;
            CheckpointHandlerScript.tranformsToHandle.Add(followTransform);
        }

        // On ground the follow object rides the ground transform; how far it moved since last
        // frame is added to the player.
        if (!onGround)
        {
            followTransform.parent = null;
        }
        else
        {
            if (groundTransform != null)
            {
                followTransform.parent = groundTransform;
            }
            Vector3 followTransformOffset = new Vector3(followTransform.position.x - prevFollowTransformPos.x, followTransform.position.y - prevFollowTransformPos.y);
            transform.position += followTransformOffset;
            
        }
        followTransform.position = transform.position;
        prevFollowTransformPos = followTransform.position;

        // Saving the final position sets where the next sweep starts.
        prevPos = transform.position;

        if (!tutorialPlayer)
        {
            // The pickup prompt floats 2.6 units above the closest object while nothing is
            // carried.
            if (!disablePickupAndThrow && PickUpObjectScript.currentlyPickedUp == null && PickUpObjectScript.closestPickUpObject != null && PickUpObjectScript.closestPickUpObject.enabled && PickUpObjectScript.closestPickUpObject.gameObject.activeSelf)
            {
                if (!pickupHUDText.gameObject.activeSelf)
                {
                    if (!RootScript.trailerMode)
                    {
                        pickupHUDText.gameObject.SetActive(true);
                    }
                }
                pickupHUDText.position = PickUpObjectScript.closestPickUpObject.transform.position + new Vector3(0, 2.6f, -0.5f);
            }
            else if (pickupHUDText.gameObject.activeSelf)
            {
                pickupHUDText.gameObject.SetActive(false);
            }

            if (PickUpObjectScript.currentlyPickedUp != null && !throwHUDText.activeSelf)
            {
                if (!dead && !RootScript.trailerMode)
                {
                    throwHUDText.SetActive(true);
                }
            }
            else if (PickUpObjectScript.currentlyPickedUp == null && throwHUDText.activeSelf)
            {
                throwHUDText.SetActive(false);
            }


            // Saves once on entering edit mode; otherwise after more than 8 steps grounded, not
            // sliding, not invincible and with no AI engaged, only once AI has engaged since the
            // last save or no first save exists.
            if (!dontSaveCheckpoint)
            {
                if (AiScript.nrOfAiEngagedWithPlayer > 0)
                {
                    aiEngagedSinceCheckpointSave = true;
                }
                if (ModeSelectorScript.instance.activeMode == ModeSelectorScript.ActiveMode.EditMode && !initialCheckpointSaveDone || 
                    (onGround && onGroundTimer > 8f && !isSliding && invincibilityTimer <= 0 && AiScript.nrOfAiEngagedWithPlayer <= 0 &&
                    ( aiEngagedSinceCheckpointSave || !initialCheckpointSaveDone) ) )
                {
                    initialCheckpointSaveDone = true;
                    aiEngagedSinceCheckpointSave = false;
                    CheckpointHandlerScript.instance.SaveCheckpoint();
                }
            }
        }
        dontSaveCheckpoint = false;
    }

    /// <summary>
    /// Ray 1 unit left from the center, then from 0.7 higher; a hit snaps the player 1 unit right
    /// of it, and the upper hit also ends a launch. Layer 10 colliders facing left are returned as
    /// no hit after the snap.
    /// </summary>
    RaycastHit2D ExtraCollisionCheckLeft()
    {
        RaycastHit2D horizontal = Physics2D.Raycast(transform.position, Vector2.left, 1f, layerMaskWithoutJumpThroughPlatform);

        if (horizontal)
        {
            transform.position = horizontal.point + Vector2.right;

        }
        else
        {
            horizontal = Physics2D.Raycast(transform.position + Vector3.up * 0.7f, Vector2.left, 1f, layerMaskWithoutJumpThroughPlatform);
            if (horizontal)
            {
                transform.position = horizontal.point + Vector2.right + Vector2.down * 0.7f;
                isShootJumping = false;
            }
        }

        if (horizontal && (horizontal.collider.gameObject.layer == 10 && horizontal.collider.transform.right == Vector3.left))
        {
            horizontal = new RaycastHit2D();
        }

        return horizontal;
    }
    /// <summary>
    /// Mirrors the left check: a hit snaps the player 1 unit left of it, and layer 10 colliders
    /// facing right are returned as no hit.
    /// </summary>
    RaycastHit2D ExtraCollisionCheckRight()
    {
        RaycastHit2D horizontal = Physics2D.Raycast(transform.position, Vector2.right, 1f, layerMaskWithoutJumpThroughPlatform);

        if (horizontal)
        {
            transform.position = horizontal.point - Vector2.right;

        }
        else
        {
            horizontal = Physics2D.Raycast(transform.position + Vector3.up * 0.7f, Vector2.right, 1f, layerMaskWithoutJumpThroughPlatform);
            if (horizontal)
            {
                transform.position = horizontal.point - Vector2.right + Vector2.down * 0.7f;
                isShootJumping = false;
            }
        }

        if (horizontal && (horizontal.collider.gameObject.layer == 10 && horizontal.collider.transform.right == Vector3.right))
        {
            horizontal = new RaycastHit2D();
        }

        return horizontal;
    }

    /// <summary>
    /// Returns the first hit, in RaycastAll order, whose HitScript is absent or accepts the
    /// direction; sets the pipe flag when that collider's pipe accepts entry from the hit normal,
    /// and returns an empty hit if none qualify.
    /// </summary>
    RaycastHit2D laserSightLogic(Vector3 aimFrom, Vector3 aimDir, float dist, out bool isAimingToEnterPipe)
    {
        isAimingToEnterPipe = false;
        RaycastHit2D[] hits = Physics2D.RaycastAll(aimFrom, aimDir, dist, layerMaskLaserSight);

        foreach (RaycastHit2D hit in hits)
        {
            HitScript hitScript = hit.collider.GetComponent<HitScript>();

            if (hitScript == null || hitScript.IsHitAllowedFromDirection(aimDir))
            {
                if (hitScript != null && hitScript.associatedPipeScript != null)
                {
                    if (hitScript.associatedPipeScript.IsDirAllowedToEnter(hit.normal))
                    {
                        isAimingToEnterPipe = true;
                    }
                }
                return hit;
            }
        }
        return new RaycastHit2D();
    }
}
