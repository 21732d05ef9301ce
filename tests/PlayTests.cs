/*
 * Drives the game frame by frame to check movement, aiming, firing, pickups, throwing, health and
 * the camera. Each test calls Play to build the scene, start the level and place the player. It
 * then adds blocks, enemies and props through Thing and its wrappers, all parented under the level
 * holder. Time only moves through StandInPlayerLoop.Step, and a control value set by Hold stays in
 * force until another Hold or StandInSet replaces it. Assertions read public fields of the player,
 * the hit targets, the pooled bullets and the HUD objects found by path.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Play jobs: the booted scene enters play in the first main level as the game does, the player is put
/// at x 500 away from that level, and each test builds there the few objects the job needs, as the level
/// would hold them. Input goes through the stand-in gamepad and the Player action map.
/// </summary>
public class PlayTests
{
    /// <summary>
    /// Builds a fresh scene and returns the player placed at pos in the running Level1. setUp runs
    /// on the player before any frame and before ActivateGame, so flags it sets are already in
    /// place when the level starts. One frame is stepped after activation before Teleport moves the
    /// player.
    /// </summary>
    static PlayerScript Play(Vector2 pos, Action<PlayerScript> setUp = null)
    {
        TestSupport.NewDataDir();
        Scene.Build();
        setUp?.Invoke(PlayerScript.instance);
        StandInPlayerLoop.Step();
        ModeSelectorScript.instance.ActivateGame("Level1");
        StandInPlayerLoop.Step();
        PlayerScript.instance.Teleport(pos, true);
        return PlayerScript.instance;
    }

    /// <summary>An inactive level object with the given components; the caller sets fields and activates it.</summary>
    static T Thing<T>(string name, int layer, Vector2 pos, params Type[] components) where T : Component
    {
        var go = new GameObject(name);
        // Made inactive before any component is added, so Unity runs none of their Awake or
        // OnEnable until the caller activates it after setting fields.
        go.SetActive(false);
        go.layer = layer;
        go.transform.parent = LvlBuilderScript.instance.lvlHolder.transform;
        go.transform.position = pos;
        // The result is the first component of type T on the object, so T must be among the added
        // types or Unity's GetComponent gives null.
        foreach (Type t in components) go.AddComponent(t);
        return go.GetComponent<T>();
    }

    /// <summary>A static box: layer 6 is solid ground and walls, 8 a jump-through platform.</summary>
    static void Block(int layer, float x, float y, float width, float height)
    {
        var box = Thing<BoxCollider2D>("Block", layer, new Vector2(x, y), typeof(BoxCollider2D));
        box.size = new Vector2(width, height);
        box.gameObject.isStatic = true;
        box.gameObject.SetActive(true);
    }

    /// <summary>
    /// A 2 by 2 box on layer 7 carrying HitScript, whose hit, hitStrength, hitDirection and
    /// hitByExplosion fields the tests read to see what struck it.
    /// </summary>
    static HitScript Enemy(float x, float y)
    {
        var enemy = Thing<HitScript>("Enemy", 7, new Vector2(x, y), typeof(BoxCollider2D), typeof(HitScript));
        enemy.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
        enemy.gameObject.SetActive(true);
        return enemy;
    }

    /// <summary>
    /// Each Step is one game frame, so every count in these tests is in frames.
    /// </summary>
    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++) StandInPlayerLoop.Step();
    }

    /// <summary>
    /// The value stays set after the frames run, which is why tests release a trigger with a Hold
    /// of 0f.
    /// </summary>
    static void Hold(string control, object value, int frames)
    {
        InputAction.StandInSet(control, value);
        Run(frames);
    }

    /// <summary>A fresh press of a gamepad button or trigger, one frame long.</summary>
    static void Press(string control)
    {
        // Two frames pass in all, so a following press starts from a released control.
        Hold(control, 1f, 1);
        Hold(control, 0f, 1);
    }

    /// <summary>
    /// Only bullets in flight count: by default GetComponentsInChildren skips inactive children, so
    /// idle pooled bullets are left out.
    /// </summary>
    static BulletScript[] Flying() => GameObject.Find("GameAssets/BulletHolder").GetComponentsInChildren<BulletScript>();

    /// <summary>
    /// GetComponentsInChildren also returns Primary's own RectTransform, hence the minus one; the
    /// rest are the active ammo bars.
    /// </summary>
    static int AmmoBars() => GameObject.Find("GameAssets/Canvas/Ammo/Primary").GetComponentsInChildren<RectTransform>().Length - 1;

    [Fact]
    public void PlayerFallsLandsDropsThroughAPlatformRunsAndIsStoppedByWalls()
    {
        PlayerScript p = Play(new Vector2(500, 8));
        // Ground top at y 0 from x 480 to 520; a layer 8 platform from 3.75 to 4.25 under the
        // start; a left wall whose right face is at 491.
        Block(6, 500, -1, 40, 2);
        Block(8, 500, 4, 6, 0.5f);
        Block(6, 490, 4, 2, 6);
        // A wall standing 0.3 above the player's centre: only the upper probe meets it.
        Block(6, 510, 4.3f, 2, 6);

        // The drop is 0.02 × (1 + 2 + … + 10) = 0.02 × 55 = 1.1, so y is 6.9: each frame's step
        // grows by 0.02.
        Run(10);
        Assert.Equal(8 - 0.02f * 55, p.transform.position.y, 3);
        // Where the player's swept circle stops it (landings, the left wall), it rests the shape cast's contact
        // offset (0.01) off the surface; the probes (ground snap, the upper wall probe) put it right against it.
        Run(30);
        // The platform top is 4 + 0.5 / 2 = 4.25, and 5.26 adds 1 from the player's centre to its
        // bottom plus the 0.01 offset.
        Assert.True(p.onGround);
        Assert.Equal(5.26f, p.transform.position.y, 3);

        // Holding down drops through the layer 8 platform onto the ground: 0 + 1 + 0.01 = 1.01.
        Hold("<Gamepad>/leftStick", Vector2.down, 40);
        Assert.True(p.onGround);
        Assert.Equal(1.01f, p.transform.position.y, 3);

        // The ground snap puts y at exactly 1. The right wall's bottom is 4.3 − 3 = 1.3, above the
        // centre, so the upper probe stops the centre at face 509 − 1 = 508.
        Hold("<Gamepad>/leftStick", Vector2.right, 60);
        Assert.Equal(508f, p.transform.position.x, 3);
        Assert.Equal(1f, p.transform.position.y, 3);
        Assert.True(p.onGround);

        Hold("<Gamepad>/leftStick", Vector2.left, 120);
        // The left face at 491 stops the swept circle at 491 + 1 + 0.01 = 492.01; 120 frames leave
        // time to cross from 508.
        Assert.Equal(492.01f, p.transform.position.x, 3);
    }

    [Fact]
    public void AimFollowsTheStickSnapsToATargetAndAPistolShotDownwardLaunchesThePlayer()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        Block(6, 500, -1, 40, 2);
        // Five frames with the right stick held right settle aimDir on (1, 0) before any target
        // exists.
        Hold("<Gamepad>/rightStick", Vector2.right, 5);
        Assert.Equal(1f, p.aimDir.x, 3);

        // The target sits 10 right and 2 up of the player at (500, 1). One frame later the aim
        // snaps to it, so aimDir.y is (10, 2).normalized.y, about 0.196.
        var target = Thing<AimAssistScript>("Target", 7, new Vector2(510, 3), typeof(AimAssistScript));
        target.gameObject.SetActive(true);
        Run(1);
        Assert.Same(target, p.currentTargetedAimAssistScript);
        Assert.Equal(new Vector2(10, 2).normalized.y, p.aimDir.y, 3);

        // A level pistol shot does not move the player: after the press and 5 more frames y is
        // still 1.
        Press("<Gamepad>/rightTrigger");
        Run(5);
        Assert.Equal(1f, p.transform.position.y, 3);

        // Aimed straight down, a pistol shot lifts the player above y 4, more than 3 over where it
        // stood, within 15 frames.
        Hold("<Gamepad>/rightStick", Vector2.down, 1);
        Press("<Gamepad>/rightTrigger");
        Run(15);
        Assert.True(p.transform.position.y > 4);
    }

    [Fact]
    public void FireSendsAPooledBulletThatRegistersItsHitAndEachWeaponSetsItsBullets()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        Block(6, 500, -1, 80, 2);
        Block(6, 530, 5, 2, 10);
        HitScript enemy = Enemy(510, 1);
        Hold("<Gamepad>/rightStick", Vector2.right, 2);
        // One frame of trigger puts the pistol bullet in the pool holder, and Assert.Single proves
        // it is the only one.
        Hold("<Gamepad>/rightTrigger", 1f, 1);
        BulletScript bullet = Assert.Single(Flying());
        Assert.True(bullet.travelDir.x > 0.99f);
        // Three frames later the enemy 10 ahead records strength 1 and the bullet's own travel
        // direction.
        Run(3);
        Assert.True(enemy.hit);
        Assert.Equal(1f, enemy.hitStrength);
        Assert.Equal(bullet.travelDir, enemy.hitDirection);

        UnityEngine.Object.Destroy(enemy.gameObject);
        // There is one entry per PrimaryWeapon, looked up by the enum's integer value, so the enum
        // must hold these 17 values in this order. Each entry is the number of bullets one pull
        // puts in flight, then the flags seen on any of them; "0" means no bullet appears.
        string[] expected = { "1", "1", "1", "1 bounce", "1 pierce", "0", "1", "4", "1 explode", "1", "1 splinter", "3", "2", "9", "2", "1 home zigzag", "3 zigzag" };
        foreach (PlayerScript.PrimaryWeapon weapon in Enum.GetValues(typeof(PlayerScript.PrimaryWeapon)))
        {
            // A hundred released frames before each switch make the next frame of 1f a fresh pull.
            Hold("<Gamepad>/rightTrigger", 0f, 100);
            p.SetPrimaryWeapon(weapon);
            Hold("<Gamepad>/rightTrigger", 1f, 1);
            BulletScript[] b = Flying();
            string seen = b.Length + (b.Any(x => x.bounceOnImpact) ? " bounce" : "") + (b.Any(x => x.forcePenetrate) ? " pierce" : "")
                + (b.Any(x => x.explodeOnImpact) ? " explode" : "") + (b.Any(x => x.splinterOnImpact) ? " splinter" : "")
                + (b.Any(x => x.nrOfHomingEnemyBounces > 0) ? " home" : "") + (b.Any(x => x.zigZagDist > 0) ? " zigzag" : "");
            // Both sides carry the weapon name, so a mismatch reports which weapon failed.
            Assert.Equal(weapon + ": " + expected[(int)weapon], weapon + ": " + seen);
        }
    }

    [Fact]
    public void BulletsPierceEnemiesBounceOffWallsAndExplodeOrSplinterOnImpact()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        Block(6, 500, -1, 80, 2);
        Block(6, 510, 5, 2, 10);
        // first and second lie on the line of fire at 504 and 507. beside is at (509, 5), on the
        // wall's face at 509 and up off that line.
        HitScript first = Enemy(504, 1), second = Enemy(507, 1), beside = Enemy(509, 5);
        Hold("<Gamepad>/rightStick", Vector2.right, 2);

        p.SetPrimaryWeapon(PlayerScript.PrimaryWeapon.Penetrator);
        // Within three held frames both enemies are hit, the nearer not keeping the fire from the
        // farther.
        Hold("<Gamepad>/rightTrigger", 1f, 3);
        Assert.True(first.hit && second.hit);
        UnityEngine.Object.Destroy(first.gameObject);
        UnityEngine.Object.Destroy(second.gameObject);

        p.SetPrimaryWeapon(PlayerScript.PrimaryWeapon.Bouncer);
        Hold("<Gamepad>/rightTrigger", 0f, 60);
        Hold("<Gamepad>/rightTrigger", 1f, 3);
        // A Bouncer bullet meets the wall face at 509 and comes back with negative x travel and
        // haveBounced set.
        Assert.Contains(Flying(), b => b.haveBounced && b.travelDir.x < 0);

        p.SetPrimaryWeapon(PlayerScript.PrimaryWeapon.Exploder);
        Hold("<Gamepad>/rightTrigger", 0f, 60);
        // beside stays untouched through the wait and is only hit once the Exploder fire reaches
        // the wall, marked as an explosion hit.
        Assert.False(beside.hit);
        Hold("<Gamepad>/rightTrigger", 1f, 3);
        Assert.True(beside.hit && beside.hitByExplosion);

        p.SetPrimaryWeapon(PlayerScript.PrimaryWeapon.SplinterGun);
        Hold("<Gamepad>/rightTrigger", 0f, 60);
        Hold("<Gamepad>/rightTrigger", 1f, 3);
        // Nine secondary bullets leave the impact heading back or sideways, with travelDir.x below
        // 0.5.
        Assert.Equal(9, Flying().Count(b => b.isSecondaryBullet && b.travelDir.x < 0.5f));
    }

    [Fact]
    public void PickupsChangeTheWeaponAndRefillAmmoAndAHitDropsTheWeaponOffTheHud()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        Block(6, 500, -1, 80, 2);
        // A machine gun pickup from the player's own prefab reference, 3 to the right; two frames
        // pass before the shoulder press takes it.
        UnityEngine.Object.Instantiate(p.machineGunRef, new Vector3(503, 1, 0), Quaternion.identity, LvlBuilderScript.instance.lvlHolder.transform);
        Run(2);
        Press("<Gamepad>/rightShoulder");
        Assert.Equal(PlayerScript.PrimaryWeapon.MachineGun, p.primaryWeapon);
        Assert.Same(p.weaponIcons[(int)PlayerScript.PrimaryWeapon.MachineGun], GameObject.Find("GameAssets/Canvas/Ammo/Weapon/Icon").GetComponent<UnityEngine.UI.Image>().sprite);
        // The machine gun shows 20 bars, against the pistol's 8 later on.
        Assert.Equal(20, AmmoBars());

        p.hitScript.DoHit(true, true, 1, Vector3.left, Vector3.right, p.transform.position);
        Run(1);
        // One hit returns the player to the pistol with 8 bars. GameObject.Find sees only active
        // objects, so the Weapon HUD entry is no longer active. One dropped weapon lies in the
        // level with one HUD marker, and the marker is gone after 150 frames.
        Assert.Equal(PlayerScript.PrimaryWeapon.Pistol, p.primaryWeapon);
        Assert.Equal(8, AmmoBars());
        Assert.Null(GameObject.Find("GameAssets/Canvas/Ammo/Weapon"));
        Assert.Single(GameObject.Find("GameAssets/Canvas/Ammo").GetComponentsInChildren<DroppedWeaponHudScript>());
        Assert.Single(LvlBuilderScript.instance.lvlHolder.GetComponentsInChildren<DroppedWeaponScript>());
        Run(150);
        Assert.Empty(GameObject.Find("GameAssets/Canvas/Ammo").GetComponentsInChildren<DroppedWeaponHudScript>());

        // In the air nothing reloads, so only the pickup refills the magazine.
        p.Teleport(new Vector2(500, 40), true);
        // Set without Hold, so no frame passes; the three presses take six frames and bring the
        // bars from 8 to 5.
        InputAction.StandInSet("<Gamepad>/rightStick", Vector2.right);
        for (int i = 0; i < 3; i++) Press("<Gamepad>/rightTrigger");
        Assert.Equal(5, AmmoBars());
        // Placed 2 below the falling player; one frame later the bars are back at 8.
        var ammo = Thing<AmmoPickupScript>("Ammo", 0, p.transform.position + Vector3.down * 2, typeof(MeshRenderer), typeof(AmmoPickupScript));
        ammo.gameObject.SetActive(true);
        Run(1);
        Assert.Equal(8, AmmoBars());
    }

    [Fact]
    public void EnemyDropsGoThroughTheAllowedWeaponsOnceAPassAndSkipTheOneHeld()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        // Three allowed weapons, shuffled once. Each pass of three SpawnRandomWeapon calls must
        // yield all three, so drops cycle through the list by passes.
        p.allowedDroppedWeapons.AddRange(new[] { PlayerScript.PrimaryWeapon.BurstPistol, PlayerScript.PrimaryWeapon.MachineGun, PlayerScript.PrimaryWeapon.Bouncer });
        p.RandomizeOrderOfAllowedDroppedWeapons();
        for (int pass = 0; pass < 3; pass++)
        {
            var drops = Enumerable.Range(0, 3).Select(i => p.SpawnRandomWeapon(new Vector3(500, 5, 0))).ToList();
            Assert.All(drops, d => Assert.True(d.droppedByEnemy));
            Assert.Equal(3, drops.Select(d => d.weapon).Distinct().Count());
        }

        // With Bouncer held, eight drops share only the other two, 4 each.
        p.SetPrimaryWeapon(PlayerScript.PrimaryWeapon.Bouncer);
        var held = Enumerable.Range(0, 8).Select(i => p.SpawnRandomWeapon(new Vector3(500, 5, 0)).weapon).ToList();
        Assert.Equal(4, held.Count(w => w == PlayerScript.PrimaryWeapon.BurstPistol));
        Assert.Equal(4, held.Count(w => w == PlayerScript.PrimaryWeapon.MachineGun));
    }

    [Fact]
    public void ThrownObjectsHitWhatTheyMeetAndTheBoomerangComesBackOrOpensAKeyhole()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        Block(6, 500, -1, 80, 2);
        HitScript enemy = Enemy(505, 1);
        // The crate is 2 right of the player and the enemy 5 right; five frames pass before the
        // pickup press.
        FakePhysics crate = Carryable("Crate", new Vector2(502, 1));
        Run(5);
        Press("<Gamepad>/rightShoulder");
        Assert.Same(crate.GetComponent<PickUpObjectScript>(), PickUpObjectScript.currentlyPickedUp);
        Hold("<Gamepad>/rightStick", Vector2.right, 1);
        // Aimed right, the second press throws. Within four frames the crate hits the enemy moving
        // right and rebounds up and to the left.
        Press("<Gamepad>/rightShoulder");
        Run(4);
        Assert.True(enemy.hit);
        Assert.Equal(Vector3.right, enemy.hitDirection);
        Assert.True(crate.speed.x < 0 && crate.speed.y > 0);
        UnityEngine.Object.Destroy(enemy.gameObject);
        UnityEngine.Object.Destroy(crate.gameObject);

        // Out, back to the thrower, then out again to a keyhole, which it holds open.
        FakePhysics boomerang = Carryable("Boomerang", new Vector2(502, 1), typeof(AudioSource), typeof(BoomerangScript));
        Run(2);
        Press("<Gamepad>/rightShoulder");
        // The first press picks it up; the second throws along the right stick, still held right
        // from the crate throw.
        Press("<Gamepad>/rightShoulder");
        float farthest = 0;
        // The greatest x over 80 frames must pass 512, 10 beyond the start, and the boomerang must
        // end within 3 of the player.
        for (int i = 0; i < 80; i++)
        {
            Run(1);
            farthest = Math.Max(farthest, boomerang.transform.position.x);
        }
        Assert.True(farthest > 512);
        Assert.True(Math.Abs(boomerang.transform.position.x - p.transform.position.x) < 3);

        var keyHole = Thing<BoomerangKeyHoleScript>("KeyHole", 0, new Vector2(515, 6), typeof(AudioSource), typeof(ObjSettingsScript), typeof(IOScript), typeof(BoomerangKeyHoleScript));
        // A LockLoop child is placed at the keyhole's centre so its rise can be measured once the
        // keyhole opens.
        new GameObject("LockLoop").transform.parent = keyHole.transform;
        keyHole.transform.Find("LockLoop").localPosition = Vector3.zero;
        keyHole.gameObject.SetActive(true);
        // The throws hop the player back; it steps up to the boomerang again.
        p.Teleport(boomerang.transform.position + Vector3.left * 2, true);
        // Sixty frames pass before the pickup and throw.
        Run(60);
        Press("<Gamepad>/rightShoulder");
        Press("<Gamepad>/rightShoulder");
        Run(150);
        // Held open: LockLoop sits at local y 2, and the boomerang stays within 0.5 of (516, 5),
        // one right of and one below the keyhole.
        Assert.Equal(2f, keyHole.transform.Find("LockLoop").localPosition.y, 3);
        Assert.True(Vector2.Distance(boomerang.transform.position, keyHole.transform.position + new Vector3(1, -1)) < 0.5f);
    }

    /// <summary>A carryable object as a level piece holds it: small, with air resistance, thrown against ground and enemies.</summary>
    static FakePhysics Carryable(string name, Vector2 pos, params Type[] more)
    {
        // The carry components come first, then any extra types from more.
        FakePhysics f = Thing<FakePhysics>(name, 7, pos, new[] { typeof(CircleCollider2D), typeof(FakePhysics), typeof(PickUpObjectScript) }.Concat(more).ToArray());
        // Read as layer bits, 64 is layer 6, the solid blocks. The throw mask 64 | 128 adds layer
        // 7, where Enemy and these objects sit.
        f.layerMask = 64;
        f.sizeRadius = 0.5f;
        f.enableAirResistance = true;
        f.invokeEventOnCollision = true;
        f.GetComponent<PickUpObjectScript>().throwLayerMask = 64 | 128;
        if (f.GetComponent<BoomerangScript>() != null) f.GetComponent<BoomerangScript>().layerMask = 64;
        f.gameObject.SetActive(true);
        return f;
    }

    [Fact]
    public void HitsCostHealthAndDeathRespawnsAtTheCheckpointWithItsState()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        Block(6, 500, -1, 80, 2);
        LvlBuilderScript.instance.visualStyle = 0;
        Run(20);
        // Walking right then standing leaves the player more than 4 from its start, so a respawn
        // there can be told apart.
        Hold("<Gamepad>/leftStick", Vector2.right, 20);
        Hold("<Gamepad>/leftStick", Vector2.zero, 20);
        Assert.True(p.transform.position.x > 504);

        // Strength 1 takes health from 3 to 2; strength 2 then kills.
        p.hitScript.DoHit(true, true, 1, Vector3.right, Vector3.left, p.transform.position);
        Run(20);
        Assert.Equal(2f, p.health);
        Assert.False(p.dead);
        p.hitScript.DoHit(true, true, 2, Vector3.right, Vector3.left, p.transform.position);
        Run(1);
        Assert.True(p.dead);

        // Within 65 frames of dying the player is back at (500, 1), where Play placed it, with
        // health 3.
        Run(65);
        Assert.False(p.dead);
        Assert.Equal(new Vector3(500, 1, 0), p.transform.position, new Vector3Near());
        Assert.Equal(3f, p.health);
    }

    [Fact]
    public void TheHeartOrTheHatIsOneExtraLife()
    {
        // heartForHealth is set through setUp, so it holds before the level starts.
        PlayerScript p = Play(new Vector2(500, 1), q => q.heartForHealth = true);
        Block(6, 500, -1, 80, 2);
        Run(20);
        p.hitScript.DoHit(true, true, 1, Vector3.right, Vector3.left, p.transform.position);
        Run(2);
        // The first hit shows the heart, the second leaves the player alive, and after 120 more
        // frames a third kills.
        Assert.True(HeartScript.instance.gameObject.activeSelf);
        p.hitScript.DoHit(true, true, 1, Vector3.right, Vector3.left, p.transform.position);
        Run(2);
        Assert.False(p.dead);
        Run(120);
        p.hitScript.DoHit(true, true, 1, Vector3.right, Vector3.left, p.transform.position);
        Run(2);
        Assert.True(p.dead);

        // A second Play builds a new scene and data directory for the hat case.
        p = Play(new Vector2(500, 1), q => q.hatForHealth = true);
        Block(6, 500, -1, 80, 2);
        // The hat falls against layer 6; its two highlighter children are added before activation.
        var hat = Thing<HatScript>("Hat", 0, new Vector2(501, 1), typeof(FakePhysics), typeof(HatScript));
        hat.GetComponent<FakePhysics>().layerMask = 64;
        new GameObject("HatHighlighter").transform.parent = hat.transform;
        new GameObject("HatHighlighterOutline").transform.parent = hat.transform;
        hat.gameObject.SetActive(true);
        Run(5);
        // Five frames after appearing one unit right of the player, the hat is parented to p.head.
        Assert.Same(p.head, hat.transform.parent);
        p.hitScript.DoHit(true, true, 1, Vector3.right, Vector3.left, p.transform.position);
        Run(2);
        Assert.Null(HatScript.activeHat);
        Assert.Null(hat.transform.parent);
        Assert.False(p.dead);
        // The player is moved 19 right of where the hat lay before the last hit, which then kills.
        p.Teleport(new Vector2(520, 1), true);
        Run(120);
        p.hitScript.DoHit(true, true, 1, Vector3.right, Vector3.left, p.transform.position);
        Run(2);
        Assert.True(p.dead);
    }

    [Fact]
    public void TheShotgunRecoilAndAShotKnockBackPadPushThePlayer()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        Block(6, 500, -1, 200, 2);
        // Aimed down, holding the left trigger lifts the player above y 11 within 30 frames.
        Hold("<Gamepad>/rightStick", Vector2.down, 5);
        Hold("<Gamepad>/leftTrigger", 1f, 30);
        Assert.True(p.transform.position.y > 11);
        Hold("<Gamepad>/leftTrigger", 0f, 60);
        Assert.Equal(1.01f, p.transform.position.y, 3);    // landed, the contact offset above the floor

        // A pad at (510, 2) with a Ring child and two circles, each with a Line child, all set
        // before activation.
        var pad = Thing<KnockBackScript>("KnockBack", 7, new Vector2(510, 2), typeof(CircleCollider2D), typeof(HitScript), typeof(KnockBackScript));
        new GameObject("Ring").transform.parent = pad.transform;
        pad.circle = new GameObject("Circle", typeof(ConsistentLineCircleScript)).GetComponent<ConsistentLineCircleScript>();
        pad.circle2 = new GameObject("Circle2", typeof(ConsistentLineCircleScript)).GetComponent<ConsistentLineCircleScript>();
        new GameObject("Line").transform.parent = pad.circle.transform;
        new GameObject("Line").transform.parent = pad.circle2.transform;
        pad.gameObject.SetActive(true);
        // Aimed right and slightly up, 60 frames of fire toward the pad push the player left past
        // 481, more than 19 from its start.
        Hold("<Gamepad>/rightStick", new Vector2(1, 0.1f), 1);
        Hold("<Gamepad>/rightTrigger", 1f, 60);
        Assert.True(p.transform.position.x < 481);
    }

    [Fact]
    public void EffectsComeFromThePoolsExplosionsHurtInTheirRadiusAndTheCameraShakesFollowsAndPans()
    {
        PlayerScript p = Play(new Vector2(500, 1));
        Block(6, 500, -1, 200, 2);
        GameOption.SetOptionValue("GameScreenshake", 50);
        GameOption.SetOptionValue("GameBloodAndGore", 1);
        // Both options take effect through ApplyGameSettings, called after both are set.
        GameOptionsHandler.instance.ApplyGameSettings();
        HitScript near = Enemy(510, 1), far = Enemy(520, 1);
        Run(60);
        CameraScript camera = CameraScript.instance;
        // After 60 frames the camera is over the player at z −30.
        Assert.Equal(new Vector3(500, 1, -30), camera.transform.position, new Vector3Near());

        // The blast at 507 has 6 as its last argument. near, 3 away, is hit, and far, 13 away, is
        // not. The hit lands after the first frame and within the sixth.
        EffectsScript.instance.Explosion(new Vector3(507, 1, 0), Vector3.up, true, 6);
        Assert.Equal(0.75f, camera.shakeAmount, 3);
        // Within the call itself, a ParticleSystem named Explosion under Root is already playing
        // at the blast point.
        Assert.Contains(GameObject.Find("Root").GetComponentsInChildren<ParticleSystem>(), e => e.name == "Explosion" && e.isPlaying && e.transform.position == new Vector3(507, 1, 0));
        Run(1);
        Assert.False(near.hit);
        Run(5);
        Assert.True(near.hit);
        Assert.False(far.hit);
        // The 0.75 shake set by the blast falls below 0.5 within six frames.
        Assert.True(camera.shakeAmount < 0.5f);

        EffectsScript.instance.Blood(new Vector3(505, 2, 0), Vector3.up);
        Assert.Contains(GameObject.Find("Root").GetComponentsInChildren<ParticleSystem>(), e => e.name == "Blood" && e.transform.position == new Vector3(505, 2, 0));
        // After 30 frames walking right and 60 standing, the camera's x matches the player's to
        // two decimals.
        Hold("<Gamepad>/leftStick", Vector2.right, 30);
        Hold("<Gamepad>/leftStick", Vector2.zero, 60);
        Assert.Equal(p.transform.position.x, camera.transform.position.x, 2);

        // A door pan: gameplay stops while the camera goes to the door, waits and comes back.
        Vector3 stood = p.transform.position;
        camera.FreezeGameplayAndPan(new Vector3(530, 10, 0), 15, 25, 30, 25);
        // During the pan the held stick does not move the player. After 50 frames the camera has
        // reached x 530 and the player is where it stood.
        Hold("<Gamepad>/leftStick", Vector2.right, 50);
        Assert.True(camera.freezePanReachedTarget);
        Assert.Equal(530f, camera.transform.position.x, 3);
        Assert.Equal(stood, p.transform.position, new Vector3Near());
        // The stick is still held right, so once panning ends within 50 more frames the player
        // walks on past stood.
        Run(50);
        Assert.False(camera.freezePanning);
        Assert.True(p.transform.position.x > stood.x);
    }

    /// <summary>
    /// Vectors within 0.1 count as equal. GetHashCode returns 0 for all, so Equals alone decides,
    /// which is what Assert.Equal uses with this comparer.
    /// </summary>
    class Vector3Near : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.1f;
        public int GetHashCode(Vector3 v) => 0;
    }
}
