using static TestSupport;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemies, spawns, the boss arena and the boss fights, in play on the host's scene: each test builds the enemy or
/// boss as its level piece would be (its components, the children and fields its code looks up, its settings in
/// the level data), a floor, and steps the loop with the player in it.
/// </summary>
public class EnemyBossTests
{
    /// <summary>Steps until the condition holds (at most max frames); false if it never did.</summary>
    static bool StepUntil(Func<bool> done, int max)
    {
        for (int i = 0; i < max; i++)
        {
            if (done()) return true;
            StandInPlayerLoop.Step();
        }
        return done();
    }

    /// <summary>
    /// Boots to the main menu; the pieces built next are there when the level starts, as a level's own are. The
    /// random rolls start over, so a fight does not depend on the tests run before it.
    /// </summary>
    static void Boot()
    {
        TestSupport.NewDataDir();
        UnityEngine.Random.InitState(0);
        settings.Clear();
        Scene.Build();
        Steps(3);
    }

    /// <summary>
    /// Starts a level as the campaign does (the pieces hear it enter play mode) and stands the player on a floor at
    /// pos. The level's data is loaded afresh, so the pieces' settings are written into it again. The test's pieces
    /// are the level: Level1's own (its walls and floor, the solid fill around it, its start point, which would move
    /// the player) are put away before they start.
    /// </summary>
    static PlayerScript Play(Vector2 pos)
    {
        ModeSelectorScript.instance.ActivateGame("Level1");
        foreach (Transform piece in LvlBuilderScript.instance.lvlHolder.transform) piece.gameObject.SetActive(false);
        foreach (var (tile, value) in settings) LvlBuilderScript.instance.lvl[tile % 10, tile / 10] = value;
        Floor(pos.x, pos.y - 2, 120, 2);
        PlayerScript player = PlayerScript.instance;
        player.ResetPlayer(pos);
        // What the level's start point allows the enemies to drop.
        player.allowedDroppedWeapons = new List<PlayerScript.PrimaryWeapon> { PlayerScript.PrimaryWeapon.MachineGun };
        player.RandomizeOrderOfAllowedDroppedWeapons();
        return player;
    }

    static readonly List<(int tile, string value)> settings = new List<(int, string)>();

    /// <summary>Solid terrain (layer 6): a box whose top edge is at top.</summary>
    static GameObject Floor(float x, float top, float width, float height)
    {
        var go = new GameObject("Floor", typeof(BoxCollider2D)) { layer = 6, isStatic = true };
        go.transform.position = new Vector3(x, top - height / 2, 0);
        go.GetComponent<BoxCollider2D>().size = new Vector2(width, height);
        return go;
    }

    /// <summary>
    /// A level piece: paths ("" is the piece itself) each followed by its components, built inactive, its empty
    /// serialized fields filled and its audio sources given clips as the host's scene does, then woken at pos.
    /// Without a pos the piece is a type of the level builder's table instead, an asset of the type its settings are
    /// written under (99), that the builder builds at its tile.
    /// </summary>
    static GameObject Piece(string name, Vector2? pos, int layer, Action<GameObject> setup, params object[] spec)
    {
        GameObject root = Build(name, pos ?? Vector2.zero, layer, setup, spec);
        if (pos == null)
        {
            Resources.StandInRegister("Test/" + name, root);
            LvlBuilderScript.instance.lvlPieces = LvlBuilderScript.instance.lvlPieces.Append(new LvlBuilderScript.LvlPieceInfo { id = 99, name = name, refObj = root }).ToArray();
        }
        root.SetActive(true);
        return root;
    }

    /// <summary>The piece as a prefab: built the same way, registered as an asset that the level builder instantiates.</summary>
    static GameObject Prefab(string name, Action<GameObject> setup, params object[] spec)
    {
        GameObject root = Build(name, Vector2.zero, 7, setup, spec);
        Resources.StandInRegister("Test/" + name, root);
        root.SetActive(true);
        return root;
    }

    static GameObject Build(string name, Vector2 pos, int layer, Action<GameObject> setup, object[] spec)
    {
        var root = new GameObject(name) { layer = layer };
        root.SetActive(false);
        root.transform.position = pos;
        Transform last = root.transform;
        foreach (object o in spec)
        {
            if (o is string path) last = path == "" ? root.transform : Child(root.transform, path);
            else if (last.GetComponent((Type)o) == null) last.gameObject.AddComponent((Type)o);
        }
        foreach (AudioSource source in root.GetComponentsInChildren<AudioSource>(true)) source.clip = Resources.Load<AudioClip>(source.name);
        setup?.Invoke(root);
        Scene.Fill(root);
        return root;
    }

    static Transform Child(Transform parent, string path)
    {
        foreach (string part in path.Split('/'))
        {
            Transform next = parent.Find(part);
            if (next == null)
            {
                next = new GameObject(part) { layer = parent.gameObject.layer }.transform;
                next.SetParent(parent, false);
            }
            parent = next;
        }
        return parent;
    }

    /// <summary>
    /// The piece's settings as the level stores them: "type.RRV1V2..." at a tile of the loaded level (tile n is at
    /// n % 10, n / 10), two digits a setting by id (slot 0 is the rotation); ObjSettingsScript reads them from there.
    /// </summary>
    static void Settings(GameObject piece, int tile, params (int id, int value)[] values)
    {
        int slots = values.Length == 0 ? 1 : values.Max(v => v.id) + 1;
        var digits = new char[slots * 2];
        for (int i = 0; i < digits.Length; i++) digits[i] = '0';
        foreach (var (id, value) in values)
        {
            digits[id * 2] = (char)('0' + value / 10);
            digits[id * 2 + 1] = (char)('0' + value % 10);
        }
        settings.Add((tile, "99." + new string(digits)));
        // Before the level is loaded Play writes it.
        if (LvlBuilderScript.instance.lvl.Length > 1) LvlBuilderScript.instance.lvl[tile % 10, tile / 10] = settings[settings.Count - 1].value;
        piece.GetComponent<ObjSettingsScript>().pos = new Vector2(tile % 10, tile / 10);
    }

    /// <summary>A bullet of the player's pistol (unfriendly: it hits enemies) from the player toward a point, flown until it is spent.</summary>
    static void Shoot(Vector3 at, float strength = 1)
    {
        Vector3 from = PlayerScript.instance.transform.position;
        BulletScript bullet = BulletScript.FireBullet(from, at - from, 5, strength, 15, 60, 0, false, true);
        StepUntil(() => !bullet.gameObject.activeSelf, 60);
    }

    /// <summary>A hit as a player's bullet gives it (unfriendly, from the player's side), then the frames of the hit's cooldown.</summary>
    static void Hit(HitScript target, float strength = 1)
    {
        Vector3 dir = (target.transform.position - PlayerScript.instance.transform.position).normalized;
        target.DoHit(false, true, strength, dir, -dir, target.transform.position);
        Steps(6);
    }

    /// <summary>The ground enemy as its prefab has it: AI, hits, physics, aim assist, pick-up, rig with pistol, gibs.</summary>
    static EnemyScript Enemy(Vector2 pos, EnemyScript.EnemyType type, EnemyScript.Weapon weapon = EnemyScript.Weapon.Pistol, bool prefab = false)
    {
        const string arm = "EnemyVisuals/Armature/Center/";
        Action<GameObject> setup = g =>
            {
                var e = g.GetComponent<EnemyScript>();
                e.enemyType = type;
                e.weapon = weapon;
                var fp = g.GetComponent<FakePhysics>();
                fp.layerMask = (int)LayerMasks.solid;
                fp.doRaycastTerrainChecks = true;
                g.GetComponent<CircleCollider2D>().radius = 1;
                foreach (FakePhysics gib in g.transform.Find("Gibs").GetComponentsInChildren<FakePhysics>(true)) gib.layerMask = (int)LayerMasks.solid;
            };
        object[] spec = {
            "", typeof(FakePhysics), typeof(CircleCollider2D), typeof(HitScript), typeof(AimAssistScript), typeof(PickUpObjectScript), typeof(EnemyScript),
            "EnemyVisuals", typeof(Animator), typeof(AudioSource), "EnemyVisuals/Enemy", typeof(SkinnedMeshRenderer), "EnemyVisuals/Buzzing", typeof(AudioSource),
            arm + "ArmUpper.L/ArmLower.L/Pistol/FirePos", arm + "ArmUpper.R/ArmLower.R", arm + "LegUpper.L/LegLower.L/Foot", arm + "LegUpper.R/LegLower.R/Foot",
            arm + "Head", arm + "Wing_L", arm + "Wing_R", arm + "Enemy_BodyPiece_0", arm + "Enemy_BodyPiece_1", arm + "Enemy_BodyPiece_2", arm + "Enemy_BodyPiece_3",
            "Gibs/Gib1", typeof(FakePhysics), "Gibs/Gib2", typeof(FakePhysics) };
        GameObject go = prefab ? Prefab("Enemy" + type, setup, spec) : Piece("Enemy", pos, 7, setup, spec);
        go.transform.Find("Gibs").gameObject.SetActive(false);
        return go.GetComponent<EnemyScript>();
    }

    /// <summary>The game's list of enabled enemies.</summary>
    static EnemyScript[] Alive() => EnemyScript.allEnemyScripts.ToArray();

    /// <summary>The weapons dropped so far (they hide after 10 s), from where the game puts them: the level holder.</summary>
    static WeaponPickupScript[] Drops() => LvlBuilderScript.instance.lvlHolder.GetComponentsInChildren<WeaponPickupScript>(true).Where(w => w.droppedByEnemy).ToArray();

    [Fact]
    public void AGroundEnemySeesThePlayerChasesShootsAndDiesToTwoHitsCountingTowardTheWeaponDrop()
    {
        Boot();
        EnemyScript enemy = Enemy(new Vector2(18, 1), EnemyScript.EnemyType.Regular);
        PlayerScript player = Play(new Vector2(0, 1));
        Steps(1);
        Assert.Equal(1, RootScript.nrOfEnemies);

        // On screen it activates, sees the player, walks in to keep 8 units away and opens fire.
        Assert.True(StepUntil(() => enemy.ai.canSeePlayer, 60));
        Assert.True(StepUntil(() => enemy.transform.position.x < 10, 200));
        Assert.True(StepUntil(() => player.health < 3, 300));
        Assert.True(enemy.transform.position.x > 7);

        // Two pistol hits kill it: it falls out of the level, counts as killed and, as more than a third of the
        // level's enemies are dead (1 > 1 / 3), a weapon drops where it fell and the counter starts over.
        player.ResetPlayer(new Vector2(0, 1));
        Shoot(enemy.transform.position);
        Assert.False(enemy.dead);
        Assert.Equal(1f, enemy.health);
        Steps(40);
        Shoot(enemy.transform.position);
        Assert.True(enemy.dead);
        Assert.Equal(1, RootScript.nrOfEnemiesKilled);
        Assert.Equal(0, player.weaponSpawnEnemiesKilled);
        WeaponPickupScript drop = Drops().Single();
        Assert.Equal(PlayerScript.PrimaryWeapon.MachineGun, drop.weapon);
        Steps(60);
        Assert.True(enemy.transform.position.y < -5);
    }

    [Fact]
    public void FlyingSplitJumpShootingAndSwarmingEnemiesAttackInTheirOwnWayAndDie()
    {
        Boot();
        EnemyScript flyer = Enemy(new Vector2(24, 10), EnemyScript.EnemyType.Flying);
        EnemyScript split = Enemy(new Vector2(-12, 1), EnemyScript.EnemyType.Split);
        JumpShooterScript jumper = Piece("JumpShooter", new Vector2(6, 1), 7, g => g.GetComponent<FakePhysics>().layerMask = (int)LayerMasks.solid,
            "", typeof(FakePhysics), typeof(CircleCollider2D), typeof(HitScript), typeof(AimAssistScript), typeof(JumpShooterScript),
            "Visuals", typeof(Animator), "Visuals/Armature/Body/CannonL", "Visuals/Armature/Body/CannonR").GetComponent<JumpShooterScript>();
        SwarmScript swarm = Piece("Swarm", new Vector2(-20, 8), 7, g => g.GetComponent<FakePhysics>().layerMask = (int)LayerMasks.solid,
            "", typeof(FakePhysics), typeof(CircleCollider2D), typeof(HitScript), typeof(AudioSource), typeof(AiScript), typeof(SwarmScript),
            "Swarmer", typeof(CircleCollider2D), typeof(HitScript), typeof(SwarmerScript)).GetComponent<SwarmScript>();
        swarm.GetComponent<FakePhysics>().gravity = 0;
        PlayerScript player = Play(new Vector2(0, 1));
        Collider2D splitCollider = split.GetComponent<Collider2D>();
        Vector3 splitStart = split.transform.position;

        // The flyer comes down to hover short of the player; the split enemy scatters (it cannot be hit) and gathers
        // again elsewhere; the jump shooter hops and fires both ways; the swarm closes in and its knives cut.
        bool scattered = false, gathered = false, jumped = false;
        float lowestHealth = 3;
        for (int i = 0; i < 400; i++)
        {
            Steps(1);
            scattered |= !splitCollider.enabled;
            gathered |= scattered && splitCollider.enabled;
            jumped |= jumper.transform.position.y > 5;
            lowestHealth = Mathf.Min(lowestHealth, player.health);
            player.health = 3;
        }
        Assert.InRange(Vector2.Distance(flyer.transform.position, player.transform.position), 6, 14);
        Assert.True(flyer.transform.position.y > player.transform.position.y + 2);
        Assert.True(gathered);
        Assert.NotEqual(splitStart, split.transform.position);
        Assert.True(jumped);
        Assert.True(lowestHealth < 3);
        Assert.True(swarm.playerInRange);

        // Hits: two down the flyer, a strong one the split enemy once gathered, three the jump shooter, and each hit
        // on the swarm's body cuts down one of its 51 swarmers; with none left the swarm dies. The enemies count
        // as killed, the jump shooter is not counted.
        player.hitScript.allowHit = false;
        Hit(flyer.hitScript);
        Hit(flyer.hitScript);
        Assert.True(flyer.dead);
        Assert.True(StepUntil(() => splitCollider.enabled, 200));
        Hit(split.hitScript, 2);
        Assert.True(split.dead);
        for (int i = 0; i < 3; i++) Hit(jumper.GetComponent<HitScript>());
        Assert.False(jumper.GetComponent<Collider2D>().enabled);
        for (int i = 0; i < 51; i++) Hit(swarm.hitScript);
        Assert.True(swarm.dead);
        Assert.Equal(3, RootScript.nrOfEnemiesKilled);
        Assert.True(StepUntil(() => !swarm.gameObject.activeSelf, 100));
    }

    [Fact]
    public void AWeaponDropsOnlyOnceMoreThanAThirdOfTheEnemiesAreDeadAndTheKillIsInTheOpen()
    {
        Boot();
        EnemyScript first = Enemy(new Vector2(-10, 1), EnemyScript.EnemyType.Regular);
        EnemyScript walledOff = Enemy(new Vector2(14, 1), EnemyScript.EnemyType.Regular);
        EnemyScript third = Enemy(new Vector2(-14, 1), EnemyScript.EnemyType.Regular);
        Enemy(new Vector2(-20, 1), EnemyScript.EnemyType.Regular);
        Floor(8, 5, 2, 6);
        PlayerScript player = Play(new Vector2(0, 1));
        player.hitScript.allowHit = false;
        Steps(2);
        Assert.Equal(4, RootScript.nrOfEnemies);

        // With the pistol the rule is more than 4 / 3 (so 2) kills since the last drop.
        Hit(first.hitScript, 2);
        Assert.Equal(1, player.weaponSpawnEnemiesKilled);
        Assert.Empty(Drops());
        // The second kill is behind a wall from the player: no drop, and the count goes on.
        Hit(walledOff.hitScript, 2);
        Assert.True(walledOff.dead);
        Assert.Equal(2, player.weaponSpawnEnemiesKilled);
        Assert.Empty(Drops());
        // The next kill in the open drops one where it died and starts the count over.
        Hit(third.hitScript, 2);
        Assert.Single(Drops());
        Assert.Equal(0, player.weaponSpawnEnemiesKilled);
        Assert.Equal(3, RootScript.nrOfEnemiesKilled);
    }

    /// <summary>A logic piece listening on a channel: its input is on while something outputs on that channel.</summary>
    static IOScript Listener(int tileX, int channel)
    {
        GameObject go = Piece("Listener", Vector2.zero, 0, g => g.GetComponent<IOScript>().inputChannelOptionId = 1, "", typeof(IOScript), typeof(ObjSettingsScript));
        Settings(go, tileX, (1, channel));
        return go.GetComponent<IOScript>();
    }

    /// <summary>A trigger zone over the tiles around it, output on channel (its IO reads the channel from setting 2).</summary>
    static GameObject TriggerZone(Vector2 pos, int tileX, int channel, int widthTiles, int heightTiles)
    {
        GameObject go = Piece("TriggerZone", pos, 0, g => g.GetComponent<IOScript>().outputChannelOptionId = 2,
            "", typeof(IOScript), typeof(TriggerZoneScript), typeof(ObjSettingsScript), "Zone", typeof(SpriteRenderer), "Icon");
        Settings(go, tileX, (1, 0), (2, channel), (4, widthTiles - 1), (5, heightTiles - 1), (6, 50), (7, 50));
        return go;
    }

    [Fact]
    public void ASpawnerReleasesItsWaveAtItsPointsWhenTheTriggerFiresAndReportsWhenAllAreDead()
    {
        // The pieces are in the level's grid, built as play starts, as a saved level's are (tile x is at 2x).
        LevelObjectsTests.Editor(40, 10, 2);
        UnityEngine.Random.InitState(0);
        LvlBuilderScript builder = LvlBuilderScript.instance;
        builder.lvlPieces = builder.lvlPieces.Append(new LvlBuilderScript.LvlPieceInfo { name = "Enemy", id = 40, category = LvlBuilderScript.LvlPieceInfo.Category.Enemy,
            refObj = Enemy(Vector2.zero, EnemyScript.EnemyType.Regular, prefab: true).gameObject }).ToArray();
        int spawner = LevelObjectsTests.Type("EnemySpawner", g => { var io = g.GetComponent<IOScript>(); io.inputChannelOptionId = 3; io.outputChannelOptionId = 7; },
            "", typeof(ObjSettingsScript), typeof(MeshRenderer), typeof(IOScript), typeof(EnemySpawnHandlerScript));
        int point = LevelObjectsTests.Type("EnemySpawnPoint", null, "", typeof(ObjSettingsScript), typeof(MeshRenderer), typeof(EnemySpawnPointScript),
            "SpawnParticles", typeof(ParticleSystem));
        int listener = LevelObjectsTests.Type("Listener", g => g.GetComponent<IOScript>().inputChannelOptionId = 1, "", typeof(IOScript), typeof(ObjSettingsScript));
        int zone = LevelObjectsTests.Type("TriggerZone", g => g.GetComponent<IOScript>().outputChannelOptionId = 2,
            "", typeof(IOScript), typeof(TriggerZoneScript), typeof(ObjSettingsScript), "Zone", typeof(SpriteRenderer), "Icon");
        // Wave: enemy kind 0, group 1, 3 enemies, no delay, at most 2 at once; in on channel 5, out on channel 6.
        LevelObjectsTests.Place(spawner, 2, 6, 1, 0, 2, 1, 3, 5, 4, 3, 5, 0, 6, 2, 7, 6);
        LevelObjectsTests.Place(point, 32, 1, 1, 1);
        LevelObjectsTests.Place(point, 8, 1, 1, 1);
        LevelObjectsTests.Place(point, 36, 1, 1, 2);
        LevelObjectsTests.Place(listener, 5, 6, 1, 6);
        LevelObjectsTests.Place(zone, 20, 1, 1, 0, 2, 5, 4, 2, 5, 2, 6, 50, 7, 50);
        Transform counter = KillCounter();
        LevelObjectsTests.Play();
        IOScript allDead = builder.lvlGameObjectRef[5, 6].GetComponent<IOScript>();
        PlayerScript player = PlayerScript.instance;

        // Nothing spawns until the player walks into the zone (channel 5); then two of the three come, from the
        // group's points only.
        Steps(60);
        Assert.Empty(Alive());
        Assert.Equal(3, RootScript.nrOfSpawnedEnemies);
        player.ResetPlayer(new Vector2(42, 2));
        Assert.True(StepUntil(() => Alive().Length == 2, 60));
        Assert.All(Alive(), e => Assert.True(e.spawnedFromEnemySpawnPoint && Math.Min(Math.Abs(e.transform.position.x - 64), Math.Abs(e.transform.position.x - 16)) < 2));
        Steps(100);
        Assert.Equal(2, Alive().Length);

        // Killing them lets the third come; once it is dead too the spawner outputs on channel 6.
        player.hitScript.allowHit = false;
        foreach (EnemyScript e in Alive()) Hit(e.hitScript, 2);
        Assert.False(allDead.IsInputActive());
        Assert.True(StepUntil(() => Alive().Count(e => !e.dead) == 1, 200));
        Steps(2);
        Assert.False(allDead.IsInputActive());
        Hit(Alive().Single(e => !e.dead).hitScript, 2);
        Assert.True(StepUntil(() => allDead.IsInputActive(), 5));
        Assert.Equal(3, RootScript.nrOfSpawnedEnemiesKilled);
        // The kill counter shows " 3" killed of " 3": a blank left digit and a 3.
        foreach (string number in new[] { "Kill", "Total" })
        {
            Assert.Equal("0000000", Segments(counter.Find(number + "NrLeft")));
            Assert.Equal("1111001", Segments(counter.Find(number + "NrRight")));
        }
    }

    /// <summary>A kill counter with its four seven-segment digits.</summary>
    static Transform KillCounter()
    {
        var counter = new GameObject("KillCounter");
        counter.SetActive(false);
        counter.AddComponent<KillCounterScript>();
        new GameObject("Flash").transform.parent = counter.transform;
        foreach (string name in new[] { "KillNrLeft", "KillNrRight", "TotalNrLeft", "TotalNrRight" })
        {
            var digit = new GameObject(name);
            digit.transform.parent = counter.transform;
            for (int i = 1; i <= 7; i++) new GameObject(i.ToString()).transform.parent = digit.transform;
            digit.AddComponent<DigitalNumberScript>();
        }
        counter.SetActive(true);
        return counter.transform;
    }

    /// <summary>Segments 1 to 7 of a digit, 1 where shown.</summary>
    static string Segments(Transform digit) => string.Concat(Enumerable.Range(1, 7).Select(i => digit.Find(i.ToString()).localScale.z > 0 ? '1' : '0'));

    /// <summary>
    /// A boss piece: its own parts plus what every boss has, the logic IO (input channel in setting 1, output in
    /// setting 2) and the arena (setting 3-6: tiles left, right, up and down of the piece).
    /// </summary>
    static GameObject Boss(string name, Vector2 pos, int tileX, int inChannel, int outChannel, (int left, int right, int up, int down) arena,
        Action<GameObject> setup, params object[] spec)
        => Boss(name, pos, tileX, inChannel, outChannel, arena, true, setup, spec);

    /// <summary>A boss piece that marks out its own arena from the same settings instead of a BossAreaScript (withArea false).</summary>
    static GameObject Boss(string name, Vector2? pos, int tileX, int inChannel, int outChannel, (int left, int right, int up, int down) arena, bool withArea,
        Action<GameObject> setup, params object[] spec)
    {
        object[] all = new object[] { "", typeof(ObjSettingsScript), typeof(IOScript) }.Concat(withArea ? new object[] { typeof(BossAreaScript) } : new object[0]).Concat(spec)
            .Concat(new object[] { "AreaMarker", typeof(SpriteRenderer) }).ToArray();
        GameObject go = Piece(name, pos, 0, g =>
        {
            var io = g.GetComponent<IOScript>();
            io.inputChannelOptionId = 1;
            io.outputChannelOptionId = 2;
            setup?.Invoke(g);
        }, all);
        Settings(go, tileX, (1, inChannel), (2, outChannel), (3, arena.left), (4, arena.right), (5, arena.up), (6, arena.down));
        return go;
    }

    static GameObject BoxBoss(Vector2 pos)
    {
        var parts = new List<object> { "", typeof(AudioSource), typeof(BoxBossScript), "Eye", typeof(CircleCollider2D), typeof(HitScript), "Eye/Iris" };
        foreach (string part in new[] { "BTR", "BBR", "BBL", "BTL", "FVTR", "FHTR", "FHBR", "FVBR", "FVBL", "FHBL", "FHTL", "FVTL", "CVR", "CVL", "CHT", "CHB" }) parts.Add(part);
        return Boss("BoxBoss", pos, 8, 3, 4, (10, 10, 8, 0), null, parts.ToArray());
    }

    /// <summary>An arena: walls and a ceiling (solid) around the boss's area, on the test floor.</summary>
    static void Walls(float left, float right, float floorTop, float height)
    {
        Floor(left - 1, floorTop + height, 2, height);
        Floor(right + 1, floorTop + height, 2, height);
        Floor((left + right) / 2, floorTop + height + 2, right - left + 4, 2);
    }

    /// <summary>A boss's current move (its private state: -2 dormant, -1 intro, then its moves).</summary>
    static int Move(MonoBehaviour boss) => (int)boss.GetType().GetField("curMove", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(boss);

    /// <summary>
    /// Steps the fight: every `every` frames the target takes a hit of the given strength, as a player's bullet gives
    /// it. Returns the moves the boss went through, in order, once done holds (or after max frames). The first time
    /// the boss hurts the player, playerHurt is set and the player takes no more hits, so the fight goes on.
    /// </summary>
    static List<int> Fight(MonoBehaviour boss, Func<HitScript> target, float strength, int every, Func<bool> done, int max)
    {
        PlayerScript player = PlayerScript.instance;
        playerHurt = false;
        var moves = new List<int> { Move(boss) };
        for (int i = 1; i <= max && !done(); i++)
        {
            if (i % every == 0 && target() != null) target().DoHit(false, true, strength, Vector3.right, Vector3.left, target().transform.position);
            Steps(1);
            if (Move(boss) != moves[moves.Count - 1]) moves.Add(Move(boss));
            if (!playerHurt && player.health < player.healthMax)
            {
                playerHurt = true;
                player.hitScript.allowHit = false;
            }
        }
        return moves;
    }

    static bool playerHurt;

    /// <summary>The box boss's arena: 21 units each side of the piece at (0, 1), walled, its trigger zone at x -10.</summary>
    static BoxBossScript BoxBossArena(out PlayerScript player, out IOScript output)
    {
        Boot();
        Walls(-21, 21, -1, 20);
        GameObject boss = BoxBoss(new Vector2(0, 1));
        output = Listener(5, 4);
        TriggerZone(new Vector2(-10, 0), 6, 3, 2, 3);
        player = Play(new Vector2(-16, 1));
        return boss.GetComponent<BoxBossScript>();
    }

    [Fact]
    public void EnteringTheBossArenaStartsTheFightAndTheHealthBarShowsTheBossAndEmptiesWithEachHit()
    {
        BoxBossScript boss = BoxBossArena(out PlayerScript player, out _);
        HitScript eye = boss.transform.Find("Eye").GetComponent<HitScript>();
        BossHealthBarScript bar = BossHealthBarScript.instance;
        Transform healthBar = bar.transform.Find("HealthBar");

        // Outside the zone the boss lies dormant: no bar, and a hit is used up without damage.
        Steps(60);
        Hit(eye, 4);
        Assert.Equal(-2, Move(boss));
        Assert.False(bar.gameObject.activeSelf);
        float cameraX = CameraScript.instance.transform.position.x;
        Assert.InRange(cameraX, -17, -15);

        // Walking in wakes it: the bar opens to full width with its name, and the camera looks toward the arena.
        player.ResetPlayer(new Vector2(-10, 1));
        Steps(70);
        Assert.Equal(-1, Move(boss));
        Assert.True(bar.gameObject.activeSelf && bar.activated);
        Assert.Equal("gBoss8", bar.transform.Find("Name/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Equal(400, ((RectTransform)bar.transform).sizeDelta.x);
        Assert.Equal(1, healthBar.localScale.x);
        Assert.InRange(CameraScript.instance.transform.position.x, -6, -4);

        // Each hit takes its strength off the boss's 260 and the bar follows.
        Hit(eye, 4);
        Assert.Equal(256f / 260, healthBar.localScale.x, 5);
        Hit(eye, 2);
        Assert.Equal(254f / 260, healthBar.localScale.x, 5);
    }

    [Fact]
    public void TheBoxBossStretchesToTheWallsChasesSwoopsDropsWeaponsAndDiesFiringItsOutput()
    {
        BoxBossScript boss = BoxBossArena(out PlayerScript player, out IOScript output);
        HitScript eye = boss.transform.Find("Eye").GetComponent<HitScript>();
        Transform bottomBar = boss.transform.Find("CHB");
        player.ResetPlayer(new Vector2(-10, 1));
        Assert.True(StepUntil(() => Move(boss) == 0, 200));
        // Its bars reach across the arena (42 wide) and touching them hurts.
        Assert.True(StepUntil(() => player.health < 3, 600));
        player.hitScript.allowHit = false;
        Steps(60);
        Assert.Equal(42, bottomBar.localScale.y, 1);

        // 65 hits of 4 (one every half second) take its 260: it drops a weapon at each third, swoops after its
        // attempts at the player, and dies. After its death throes it fires its output and is gone.
        List<int> moves = Fight(boss, () => eye, 4, 30, () => !boss.gameObject.activeSelf, 2500);
        Assert.Equal(new[] { 0, 1, 0 }, moves);
        Assert.False(boss.gameObject.activeSelf);
        Assert.True(output.IsInputActive());
        Assert.Equal(3, Drops().Length);
        Assert.Equal(1, RootScript.nrOfEnemiesKilled);
        Assert.Contains(13, RootScript.rootInstance.triggerAchivementsOnLevelComplete);
        Assert.False(BossHealthBarScript.instance.activated);
    }


    /// <summary>The boss went through these moves first (when it dies after them depends on where the hits fall).</summary>
    static void AssertMoves(int[] first, List<int> moves) => Assert.Equal(first, moves.Take(first.Length));

    /// <summary>The boss fought to its end: gone, its output fired, counted as killed, its three weapons dropped.</summary>
    static void AssertDefeated(MonoBehaviour boss, IOScript output, int drops = 3)
    {
        Assert.False(boss.gameObject.activeSelf);
        Assert.True(output.IsInputActive());
        Assert.Equal(1, RootScript.nrOfEnemiesKilled);
        Assert.Equal(drops, Drops().Length);
        Assert.False(BossHealthBarScript.instance.activated);
    }

    /// <summary>Boots with a walled arena around (0, 0) (floor top at -1); the boss is woken on channel 3 and reports on channel 4.</summary>
    static IOScript Arena(float half = 25, float height = 26)
    {
        Boot();
        Walls(-half, half, -1, height);
        return Listener(5, 4);
    }

    /// <summary>Wakes the boss after a while dormant: a trigger zone on channel 3 where the player stands.</summary>
    static void WakeBoss(MonoBehaviour boss)
    {
        Steps(30);
        Assert.Equal(-2, Move(boss));
        TriggerZone(PlayerScript.instance.transform.position, 6, 3, 3, 3);
        Assert.True(StepUntil(() => Move(boss) == -1, 5));
    }

    /// <summary>The inflate boss (the final boss's variant hides itself until the final boss brings it up, and has no output).</summary>
    static GameObject InflateBoss(Vector2 pos, int tileX, bool finalBoss = false)
        => Boss("InflateBoss", pos, tileX, 3, finalBoss ? 0 : 4, (12, 12, 12, 0), g =>
            {
                var b = g.GetComponent<InflateBossScript>();
                b.mainCollider = g.transform.Find("Body").GetComponent<CircleCollider2D>();
                b.finalBoss = finalBoss;
            },
            "", typeof(AudioSource), typeof(InflateBossScript), "Body", typeof(AudioSource), typeof(HitScript), typeof(CircleCollider2D),
            "Body/CheekR/ArmFollowPos", "Body/CheekR/LegFollowPos", "Body/CheekR_outline1", "Body/CheekR_outline2", "Body/CheekL", "Body/CheekL_outline1",
            "Body/CheekL_outline2", "Body/ArmR", "Body/ArmL", "Body/LegR", "Body/LegL", "Body/Eye", "Body/Mouth/MouthVisual", "Body/Mouth/AirLine");

    /// <summary>The saw boss with its eye and the wall hugger it copies.</summary>
    static GameObject SawBoss(Vector2 pos, int tileX, bool finalBoss = false)
        => Boss("SawBoss", pos, tileX, 3, finalBoss ? 0 : 4, (12, 12, 6, 4), g => g.GetComponent<SawBossScript>().finalBoss = finalBoss,
            "", typeof(AudioSource), typeof(HitScript), typeof(CircleCollider2D), typeof(SawBossScript), "Blade", "SmallBlade", "SmallerBlade", "SmallestBlade",
            "Eye", typeof(SawBossEyeScript), "Eye/Iris", "WallHugger", typeof(SawBossWallHuggerScript));

    [Fact]
    public void TheInflateBossInhalesBurstsIntoBulletRingsLeapsBlowsAndDiesFiringItsOutput()
    {
        IOScript output = Arena();
        GameObject go = InflateBoss(new Vector2(0, 1), 8);
        var boss = go.GetComponent<InflateBossScript>();
        Transform body = go.transform.Find("Body");
        PlayerScript player = Play(new Vector2(-16, 1));
        WakeBoss(boss);

        // Inhaling, it pulls the player in and hurts on touch; it swells (its collider grows with it).
        Assert.True(StepUntil(() => player.health < 3, 300));
        Assert.True(player.transform.position.x > -10);
        player.hitScript.allowHit = false;
        Assert.True(StepUntil(() => boss.mainCollider.radius > 4, 400));

        // Hits of 2 every 25 frames: it bursts up into the air firing rings of slow bullets and leaps to a wall,
        // inhales again, blows the player away, and inhales again, dropping three weapons before it dies.
        float highest = 0;
        List<int> moves = Fight(boss, () => body.GetComponent<HitScript>(), 2, 25, () =>
        {
            highest = Mathf.Max(highest, body.position.y);
            return !go.activeSelf;
        }, 2500);
        AssertMoves(new[] { 0, 2, 0, 1, 0 }, moves);
        Assert.True(highest > 12);
        AssertDefeated(boss, output);
        Assert.Contains(17, RootScript.rootInstance.triggerAchivementsOnLevelComplete);
    }

    [Fact]
    public void TheOrbBossThrowsItsOrbSinksReappearsSweepsLasersAndDiesFiringItsOutput()
    {
        IOScript output = Arena();
        var parts = new List<object> { "", typeof(AudioSource), typeof(OrbBossScript), "Body/Bottom", "Body/Middle", "Body/Top", typeof(HitScript), typeof(BoxCollider2D),
            "Body/Top/Eye", "Body/Top/TopParticles", typeof(ParticleSystem), "RobeParticlesBack", typeof(ParticleSystem), "RobeParticlesFront", typeof(ParticleSystem),
            "Orb", typeof(HitScript), typeof(CircleCollider2D), typeof(FakePhysics), "Orb/Lasers/LaserBeam1", "Orb/Lasers/LaserBeam2", "Orb/Lasers/LaserBeam3", "Orb/Lasers/LaserBeam4" };
        foreach (string side in new[] { "R", "L" })
            for (int i = 1; i <= 5; i++) parts.Add("Body/Top/Sleeve" + side + "/Hand/Finger" + i + "/Tip");
        GameObject go = Boss("OrbBoss", new Vector2(0, 0), 8, 3, 4, (12, 12, 12, 0), g => g.transform.Find("Orb").GetComponent<FakePhysics>().layerMask = (int)LayerMasks.solid,
            parts.ToArray());
        var boss = go.GetComponent<OrbBossScript>();
        Transform top = go.transform.Find("Body/Top"), orb = go.transform.Find("Orb"), lasers = orb.Find("Lasers");
        PlayerScript player = Play(new Vector2(-16, 1));
        WakeBoss(boss);
        player.hitScript.allowHit = false;

        // Hits of 3 every 25 frames, which only count while its body is up: it throws the orb at the player (it
        // bounces off the walls), sinks and comes up elsewhere, then sinks in the middle while the orb sweeps the
        // arena with lasers, and throws again until it dies.
        bool orbThrown = false, laserSweep = false, movedAway = false;
        List<int> moves = Fight(boss, () => top.GetComponent<HitScript>(), 3, 25, () =>
        {
            orbThrown |= orb.position.x < -12;
            laserSweep |= lasers.gameObject.activeSelf && !top.gameObject.activeSelf;
            movedAway |= Math.Abs(go.transform.position.x) > 6;
            return !go.activeSelf;
        }, 3500);
        AssertMoves(new[] { -1, 0, 1, 0, 2, 0 }, moves);
        Assert.True(orbThrown && laserSweep && movedAway);
        AssertDefeated(boss, output);
        Assert.Contains(14, RootScript.rootInstance.triggerAchivementsOnLevelComplete);
    }

    [Fact]
    public void TheSawBossChasesSweepsItsBladesStompsOutWallHuggersAndDiesFiringItsOutput()
    {
        IOScript output = Arena();
        GameObject go = SawBoss(new Vector2(0, 8), 8);
        var boss = go.GetComponent<SawBossScript>();
        Transform hugger = go.transform.Find("WallHugger"), outerBlade = go.transform.Find("SmallestBlade"), iris = go.transform.Find("Eye/Iris");
        PlayerScript player = Play(new Vector2(-16, 1));
        WakeBoss(boss);

        // Hits of 2 every 20 frames: it circles, goes for the player and cuts, sweeps the arena with its blades out
        // on an arm 12 long, stomps down a wall hugger that runs along the walls and ceiling, and dies; the
        // huggers go with it. Its eye looks about all along.
        bool bladesOut = false, huggerOnCeiling = false, eyeMoved = false;
        List<int> moves = Fight(boss, () => boss.GetComponent<HitScript>(), 2, 20, () =>
        {
            bladesOut |= outerBlade.gameObject.activeSelf && outerBlade.localPosition.magnitude > 12;
            huggerOnCeiling |= hugger.gameObject.activeSelf && hugger.position.y > 20;
            eyeMoved |= iris.localPosition != Vector3.zero;
            return !go.activeSelf;
        }, 3000);
        AssertMoves(new[] { -1, 0, 1, 0, 3, 0, 2 }, moves);
        Assert.True(playerHurt && bladesOut && huggerOnCeiling && eyeMoved);
        Assert.False(hugger.gameObject.activeSelf);
        AssertDefeated(boss, output);
    }

    [Fact]
    public void TheSkeletonBossTauntsJumpsThrowsItsSwordsSendsItsSwarmingHeadAndDiesFiringItsOutput()
    {
        IOScript output = Arena();
        // A level piece, as every boss is: the level builder builds it at its tile (0, 0), 1 above the floor.
        Boss("SkeletonBoss", null, 0, 3, 4, (12, 12, 8, 0), false, g =>
            {
                var b = g.GetComponent<SkeletonBossScript>();
                b.swordR = g.transform.Find("SkullBoss/SwordR");
                b.swordL = g.transform.Find("SkullBoss/SwordL");
                b.bossHead = g.transform.Find("SkullBoss/Neck/Head").GetComponent<SwarmScript>();
                b.bossHead.isBoss = true;
                b.bossHead.GetComponent<FakePhysics>().layerMask = (int)LayerMasks.solid;
                b.bossHead.GetComponent<FakePhysics>().gravity = 0;
                // Its neck is up on its body. A head at its feet would rest on the floor, and once the boss lands a hair
                // low (sin of pi in floats) the head's casts would start inside the floor and hold it there.
                g.transform.Find("SkullBoss/Neck").localPosition = new Vector3(0, 3, 0);
            },
            "", typeof(SkeletonBossScript), "SkullBoss", typeof(Animator), "SkullBoss/SwordR", "SkullBoss/SwordL",
            "SkullBoss/Neck/Head", typeof(AudioSource), typeof(CircleCollider2D), typeof(HitScript), typeof(AiScript), typeof(SwarmScript), typeof(FakePhysics),
            "SkullBoss/Neck/Head/Swarmer", typeof(CircleCollider2D), typeof(HitScript), typeof(SwarmerScript));
        PlayerScript player = Play(new Vector2(-8, 1));
        // The level is built again with the boss's settings in it; Level1's own pieces are put away again.
        LvlBuilderScript builder = LvlBuilderScript.instance;
        builder.BuildLevel();
        GameObject go = builder.lvlGameObjectRef[0, 0];
        foreach (Transform piece in builder.lvlHolder.transform) piece.gameObject.SetActive(piece.gameObject == go);
        var boss = go.GetComponent<SkeletonBossScript>();
        SwarmScript head = boss.bossHead;
        WakeBoss(boss);

        // Its moves follow its animations' progress. Hits of 2 on its head every 20 frames: it jumps onto the
        // player, throws its swords to the arena's ends, and once under 65% its head flies off with its swarm and
        // comes back; it dies with the head.
        bool jumped = false, swordsOut = false, headOff = false;
        List<int> moves = Fight(boss, () => head.hitScript, 2, 20, () =>
        {
            jumped |= boss.transform.position.y > 10;
            swordsOut |= boss.swordR.position.x > 20 && boss.swordL.position.x < -20;
            headOff |= head.transform.parent == builder.lvlHolder.transform && Vector2.Distance(head.transform.position, boss.transform.position) > 5;
            return !go.activeSelf;
        }, 3000);
        AssertMoves(new[] { -1, 0, 1, 0, 2, 0, 3, 0 }, moves);
        Assert.True(playerHurt && jumped && swordsOut && headOff);
        Assert.True(head.dead);
        AssertDefeated(boss, output);
    }

    [Fact]
    public void TheSpawnBossSpawnsMinionsGathersABodyDashesAndDiesFiringItsOutput()
    {
        IOScript output = Arena();
        var parts = new List<object> { "", typeof(AudioSource), typeof(SpawnBossScript), "Face", typeof(HitScript), typeof(CircleCollider2D),
            "Face/FaceL", "Face/FaceR", "Face/FaceB", "Face/HornL", "Face/HornR", "Torso", typeof(Animator), "Torso/FaceTarget", "BodyParticles", typeof(ParticleSystem) };
        foreach (string limb in new[] { "", "ArmUpperR/", "ArmUpperR/ArmLowerL/", "LegR/", "LegR/LegLowerL/", "ArmUpperL/", "ArmUpperL/ArmLowerL/", "LegL/", "LegL/LegLowerL/" })
            parts.AddRange(new object[] { "Torso/" + limb + "Pieces", "Torso/" + limb + "Pieces/Piece1", typeof(HitScript), typeof(BoxCollider2D), "Torso/" + limb + "Pieces/Piece2" });
        GameObject normal = Enemy(Vector2.zero, EnemyScript.EnemyType.Regular, prefab: true).gameObject;
        GameObject flying = Enemy(Vector2.zero, EnemyScript.EnemyType.Flying, prefab: true).gameObject;
        GameObject go = Boss("SpawnBoss", new Vector2(0, 1), 8, 3, 4, (12, 12, 10, 0), g =>
            {
                var b = g.GetComponent<SpawnBossScript>();
                b.enemyNormal = normal;
                b.enemyFlying = flying;
                b.faceColliders = new Collider2D[] { g.transform.Find("Face").GetComponent<Collider2D>() };
                g.transform.Find("Face").localPosition = new Vector3(0, 8, 0);
                g.transform.Find("Torso/FaceTarget").localPosition = new Vector3(0, 6, 0);
            }, parts.ToArray());
        var boss = go.GetComponent<SpawnBossScript>();
        Transform face = go.transform.Find("Face");
        BoxCollider2D bodyCollider = go.transform.Find("Torso/Pieces/Piece1").GetComponent<BoxCollider2D>();
        PlayerScript player = Play(new Vector2(-16, 1));
        WakeBoss(boss);

        // Hits of 2 on its face every 20 frames, and its minions shot down as they come: its face flies about, then
        // spreads (it cannot be hit) while it spawns a wave; once the wave is dead it gathers a body that can be
        // hit, and dashes across the arena, twice under half health, into the player.
        int frame = 0, minions = 0;
        bool bodyUp = false;
        List<int> moves = Fight(boss, () => face.GetComponent<HitScript>(), 2, 20, () =>
        {
            if (++frame % 10 == 0)
                foreach (EnemyScript e in Alive().Where(e => !e.dead && e.hitScript != null))
                    e.hitScript.DoHit(false, true, 2, Vector3.right, Vector3.left, e.transform.position);
            minions = Math.Max(minions, Alive().Length);
            bodyUp |= bodyCollider.enabled;
            return !go.activeSelf;
        }, 3000);
        AssertMoves(new[] { -1, 0, 1, 0, 2, 3 }, moves);
        Assert.True(minions >= 4 && bodyUp && playerHurt);
        Assert.True(Alive().All(e => e.dead));
        Assert.False(go.activeSelf);
        Assert.True(output.IsInputActive());
        Assert.Equal(minions + 1, RootScript.nrOfEnemiesKilled);
        Assert.Equal(3, Drops().Length);
    }

    [Fact]
    public void TheStompBossStompsAfterThePlayerFiresItsLaserLaunchesHomingMissilesAndDiesFiringItsOutput()
    {
        IOScript output = Arena();
        GameObject missile = Prefab("HomingMissile", g =>
            {
                var fp = g.GetComponent<FakePhysics>();
                fp.layerMask = (int)LayerMasks.solid;
                fp.invokeEventOnCollision = true;
            }, "", typeof(AudioSource), typeof(HitScript), typeof(AimAssistScript), typeof(HomingMissileScript), typeof(FakePhysics), "Particle System", typeof(ParticleSystem));
        GameObject go = Boss("StompBoss", new Vector2(0, 1), 8, 3, 4, (12, 12, 10, 0), g => g.GetComponent<StompBossScript>().homingMissileRef = missile,
            "", typeof(AudioSource), typeof(StompBossScript), "Body", typeof(HitScript), typeof(CircleCollider2D), "Body/LegR/Lower/Foot", "Body/LegL/Lower/Foot",
            "Body/ArmR/Lower", "Body/ArmL/Lower", "Body/BootyR", "Body/BootyL", "Body/Nipples", "Body/LaserBeam", "HeadHolder/Head/Eye");
        var boss = go.GetComponent<StompBossScript>();
        Transform body = go.transform.Find("Body"), laser = body.Find("LaserBeam");
        PlayerScript player = Play(new Vector2(-16, 1));
        WakeBoss(boss);
        HomingMissileScript[] missiles = LvlBuilderScript.instance.lvlHolder.GetComponentsInChildren<HomingMissileScript>(true);
        Assert.Equal(4, missiles.Length);

        // Hits of 2 every 20 frames: it jumps after the player and lands on it, hovers firing its laser, coughs
        // up its four missiles that home in on the player and blow up there, and dies; its output fires.
        bool laserFired = false, missilesOut = false;
        List<int> moves = Fight(boss, () => body.GetComponent<HitScript>(), 2, 20, () =>
        {
            laserFired |= laser.gameObject.activeSelf;
            missilesOut |= missiles.Count(m => m.gameObject.activeSelf) >= 2;
            return !go.activeSelf;
        }, 3000);
        AssertMoves(new[] { -1, 0, 1, 0, 2, 0, 3, 0 }, moves);
        Assert.True(playerHurt && laserFired && missilesOut);
        Assert.True(missiles.All(m => !m.gameObject.activeSelf));
        AssertDefeated(boss, output);
    }

    [Fact]
    public void TheWallClimbBossRollsAlongTheWallsShootsSweepsItsLasersAndDiesFiringItsOutput()
    {
        IOScript output = Arena();
        GameObject go = Boss("WallClimbBoss", new Vector2(0, 1), 8, 3, 4, (12, 12, 12, 0), null,
            "", typeof(WallClimbBossScript), "Body", typeof(AudioSource), typeof(HitScript), typeof(BoxCollider2D), "Body/ConnectorR", "Body/ConnectorL",
            "Body/GunR/Tip", "Body/GunL/Tip", "Body/LaserBallR", "Body/BeamR", "Body/LaserBallL", "Body/BeamL", "WheelR", "WheelL");
        var boss = go.GetComponent<WallClimbBossScript>();
        Transform body = go.transform.Find("Body"), wheelR = go.transform.Find("WheelR"), beam = body.Find("BeamR");
        PlayerScript player = Play(new Vector2(-16, 1));
        WakeBoss(boss);

        // Hits of 2 every 25 frames: its wheels hold to the walls and ceiling (2 off them); it shoots slow bullets
        // from the right wall, rolls over the ceiling shooting down, sweeps its lasers, and dies; its body and
        // wheels go with it.
        bool onRightWall = false, onCeiling = false, lasers = false, shots = false;
        Transform bullets = GameObject.Find("GameAssets/BulletHolder").transform;
        List<int> moves = Fight(boss, () => body.GetComponent<HitScript>(), 2, 25, () =>
        {
            onRightWall |= Math.Abs(wheelR.position.x - 23) < 0.1f;
            onCeiling |= Math.Abs(wheelR.position.y - 23) < 0.1f && Math.Abs(wheelR.position.x) < 10;
            lasers |= beam.gameObject.activeSelf;
            shots |= bullets.GetComponentsInChildren<BulletScript>().Any(b => b.isSlowBullet);
            return !go.activeSelf;
        }, 3000);
        AssertMoves(new[] { -1, 2, 0, 3, 0, 1 }, moves);
        Assert.True(shots && onRightWall && onCeiling && lasers);
        Assert.False(body.gameObject.activeSelf || wheelR.gameObject.activeSelf);
        AssertDefeated(boss, output);
    }

    [Fact]
    public void SatanIsCarriedInByHisFlyersSpeaksAfterThePlayerAndIsCarriedOff()
    {
        Boot();
        GameObject go = Satan(new Vector2(0, 1), 8, 3, false);
        TriggerZone(new Vector2(-8, 0), 6, 3, 2, 3);
        PlayerScript player = Play(new Vector2(-16, 1));
        Transform satan = go.transform.Find("Satan"), flyer = go.transform.Find("SatanFlyer1");
        var speech = SpeechScript.instance.transform.Find("Background/Mask/Text").GetComponent<TMPro.TextMeshProUGUI>();

        // Hidden until the player walks into the zone; then the flyers carry him in from beyond the right edge of
        // the screen while the player stands frozen.
        Steps(30);
        Assert.False(satan.gameObject.activeSelf || flyer.gameObject.activeSelf);
        player.ResetPlayer(new Vector2(-8, 1));
        Steps(2);
        Assert.True(satan.gameObject.activeSelf && flyer.gameObject.activeSelf);
        Assert.True(satan.position.x > CameraScript.mainCamera.ViewportToWorldPoint(new Vector3(1, 1, 30)).x);
        Assert.True(StepUntil(() => SpeechScript.instance.activated, 400));
        Assert.True(player.disableAllInput);
        Assert.InRange(satan.localPosition.x, -1, 1);

        // The player speaks first (the line of the level's style; the texts are the terms, as the language file has
        // none), in close-up: play pauses. Interact ends the line once written out; then he speaks, and again.
        Assert.True(StepUntil(() => CinematicCoordinatorScript.instance.zoomTransition >= 1, 30));
        Assert.Equal(0, RootScript.timescale);
        Assert.True(StepUntil(() => speech.text.StartsWith("pSpeech1<"), 60));
        Press("<Keyboard>/e");
        Assert.True(StepUntil(() => speech.text.StartsWith("satanSpeech1<"), 60));
        Assert.True(SpeechScript.instance.activated);
        Press("<Keyboard>/e");

        // Then his flyers carry him off to the right and the piece is done; the player moves again.
        Assert.True(StepUntil(() => !go.activeSelf, 600));
        Assert.True(flyer.position.x > 20);
        Steps(2);
        Assert.False(player.disableAllInput);
        Assert.False(SpeechScript.instance.activated);
    }

    [Fact]
    public void SatansFinalBossVariantSpeaksWithoutFlyersThenCastsHisBloodMagicAndFiresItsOutput()
    {
        Boot();
        GameObject satan = Satan(new Vector2(0, 1), 8, 3, true);
        IOScript output = Listener(5, 4);
        TriggerZone(new Vector2(-8, 0), 6, 3, 2, 3);
        PlayerScript player = Play(new Vector2(-16, 1));
        var speech = SpeechScript.instance.transform.Find("Background/Mask/Text").GetComponent<TMPro.TextMeshProUGUI>();
        Steps(2);
        Assert.Null(satan.transform.Find("SatanFlyer1"));

        // He needs no flyers: walking in, the player speaks at once (after the usual wait), then he does.
        player.ResetPlayer(new Vector2(-8, 1));
        Assert.True(StepUntil(() => speech.text.StartsWith("pSpeech10<"), 100));
        Assert.True(player.disableAllInput);
        Press("<Keyboard>/e");
        Assert.True(StepUntil(() => speech.text.StartsWith("satanSpeech1<"), 60));
        Press("<Keyboard>/e");

        // Out of the close-up his blood magic flies; two seconds on he fires his output and is gone.
        Assert.True(StepUntil(() => BloodMagicScript.instance.gameObject.activeSelf, 100));
        Assert.False(output.IsInputActive());
        Assert.True(StepUntil(() => !satan.activeSelf, 200));
        Assert.True(output.IsInputActive());
        Steps(2);
        Assert.False(player.disableAllInput);
    }

    /// <summary>Satan's entrance: the figure and his two flyers (option 2 over 50: the final boss's variant).</summary>
    static GameObject Satan(Vector2 pos, int tile, int inChannel, bool finalBoss)
    {
        var spec = new List<object> { "", typeof(IOScript), typeof(SatanScript), typeof(ObjSettingsScript), "Satan", typeof(Animator),
            "Satan/Armature/Center/LegUpper.L/LegLower.L", "Satan/Armature/Center/LegUpper.R/LegLower.R", "Satan/Armature/Center/ArmUpper.L/ArmLower.L/SatanFinger" };
        foreach (string f in new[] { "SatanFlyer1", "SatanFlyer2" })
            spec.AddRange(new object[] { f, typeof(AudioSource), typeof(FakeFlyingEnemyForSatanScript), typeof(FakePhysics), f + "/Line",
                f + "/Armature/Center/ArmUpper.L/ArmLower.L", f + "/Armature/Center/ArmUpper.R/ArmLower.R", f + "/Armature/Center/LegUpper.L/LegLower.L",
                f + "/Armature/Center/LegUpper.R/LegLower.R", f + "/Armature/Center/Wing_L", f + "/Armature/Center/Wing_R" });
        GameObject go = Piece("Satan", pos, 0, g =>
            {
                var io = g.GetComponent<IOScript>();
                io.inputChannelOptionId = 1;
                io.outputChannelOptionId = 3;
                g.transform.Find("SatanFlyer1").localPosition = new Vector3(-3, 6, 0);
                g.transform.Find("SatanFlyer2").localPosition = new Vector3(3, 6.5f, 0);
                foreach (FakeFlyingEnemyForSatanScript f in g.GetComponentsInChildren<FakeFlyingEnemyForSatanScript>(true))
                {
                    f.lineTarget = g.transform.Find("Satan");
                    f.buzzingSoundSource = f.GetComponent<AudioSource>();
                    f.GetComponent<FakePhysics>().gravity = 0;
                }
            }, spec.ToArray());
        // Option 4 (the ending's variant) stays off.
        Settings(go, tile, (1, inChannel), (2, finalBoss ? 99 : 0), (3, inChannel + 1), (4, 0));
        return go;
    }

    static GameObject FinalBoss(Vector2 pos, GameObject[] vomitBosses, GameObject enemy, GameObject bomb)
    {
        const string skull = "Skulll_HighRes_Background/";
        GameObject go = Boss("FinalBoss", pos, 8, 3, 4, (14, 14, 14, 0), g =>
            {
                var b = g.GetComponent<FinalBossScript>();
                Transform t = g.transform;
                b.io = g.GetComponent<IOScript>();
                b.startedDyingIOScript = t.Find("DyingOutput").GetComponent<IOScript>();
                b.startedDyingIOScript.outputChannelOptionId = 1;
                b.eyeGlow = t.Find(skull + "EyeGlow");
                b.jaw = t.Find(skull + "Jaw");
                b.jawGlow = t.Find(skull + "Jaw/JawGlow");
                b.faceLight = t.Find(skull + "FaceLight").GetComponent<Light>();
                b.sprinklePos = t.Find(skull + "SprinklePos");
                b.sprinklePosL = t.Find(skull + "SprinklePosL");
                b.generalMovementAudioTransforms = new[] { t.Find(skull + "Head"), t.Find(skull + "ArmL"), t.Find(skull + "ArmR") };
                b.vomitBosses = vomitBosses;
                b.enemyRefs = new List<GameObject> { enemy };
                b.bombRef = bomb;
                t.Find(skull + "Head").localPosition = new Vector3(0, 12, 0);
                t.Find(skull + "Head").GetComponent<BoxCollider2D>().size = new Vector2(8, 8);
                t.Find(skull + "SprinklePos").localPosition = new Vector3(0, 20, 0);
                t.Find(skull + "SprinklePosL").localPosition = new Vector3(-10, 20, 0);
                Transform arm = t.Find(skull + "ArmL");
                arm.localPosition = new Vector3(-12, -1, 0);
                arm.localScale = new Vector3(4, 4, 4);
            },
            "", typeof(AudioSource), typeof(FinalBossScript), "Skulll_HighRes_Background", typeof(Animator), typeof(FinalBossAnimationFunctionsScript),
            skull + "Head", typeof(HitScript), typeof(BoxCollider2D), skull + "EyeGlow", skull + "Jaw/JawGlow", skull + "FaceLight", typeof(Light),
            skull + "SprinklePos", skull + "SprinklePosL", skull + "ArmL", typeof(FinalBossHurtPlayerZoneScript), skull + "ArmR", typeof(FinalBossHurtPlayerZoneScript),
            "MouthRoarAudio", typeof(AudioSource), "SprinkleAudio", typeof(AudioSource), "Boulder", typeof(BoulderScript), "Boulder/Piece1", "Boulder/Piece2",
            "DyingOutput", typeof(IOScript), typeof(ObjSettingsScript));
        Settings(go.transform.Find("DyingOutput").gameObject, 7, (1, 5));
        return go;
    }

    /// <summary>
    /// The final boss's animation events, as its clips call them on its animation functions: (state, event, at what part
    /// of the clip). Each fires once each time its state plays.
    /// </summary>
    static readonly (string state, string call, float at)[] finalBossEvents =
    {
        ("MakeItRain", "MakeItRain", 0.2f), ("SpawnEnemies", "SpawnEnemies", 0.2f), ("Vomit", "Vomit", 0.2f),
        ("FingerGun", "FingerGun", 0.1f), ("FingerGun", "FingerGun", 0.2f), ("FingerGun", "FingerGun", 0.3f), ("FingerGun", "FingerGun", 0.4f),
        ("Sprinkle", "StartSprinkle", 0.05f), ("Sprinkle", "StopSprinkle", 0.45f), ("Sprinkle_Inverted", "StartSprinkle", 0.05f),
        ("Sprinkle_Inverted", "StopSprinkle", 0.45f), ("Dying", "FullyDead", 0.9f),
    };

    /// <summary>Calls the final boss's animation events due in its current state (once each per time the state plays).</summary>
    static void FinalBossAnimationEvents(Animator anim, HashSet<int> fired, ref string playing)
    {
        AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
        string state = finalBossEvents.Select(e => e.state).FirstOrDefault(n => info.IsName(n));
        if (state != playing)
        {
            fired.Clear();
            playing = state;
        }
        var functions = anim.GetComponent<FinalBossAnimationFunctionsScript>();
        for (int k = 0; k < finalBossEvents.Length; k++)
        {
            if (finalBossEvents[k].state == state && info.normalizedTime >= finalBossEvents[k].at && fired.Add(k))
                typeof(FinalBossAnimationFunctionsScript).GetMethod(finalBossEvents[k].call).Invoke(functions, null);
        }
    }

    [Fact]
    public void TheFinalBossWakesRunsItsAttacksWithItsAnimationEventsBringsUpBossesAndDiesFiringItsOutputs()
    {
        IOScript output = Arena(30, 30);
        GameObject saw = SawBoss(new Vector2(0, 8), 9, true), inflate = InflateBoss(new Vector2(0, 1), 10, true);
        GameObject enemy = Enemy(Vector2.zero, EnemyScript.EnemyType.Regular, prefab: true).gameObject;
        GameObject bomb = Prefab("Bomb", g => g.GetComponent<FakePhysics>().layerMask = (int)LayerMasks.solid, "", typeof(CircleCollider2D), typeof(AudioSource), typeof(HitScript),
            typeof(PickUpObjectScript), typeof(BombScript), typeof(FakePhysics), "Shine", "Fuse", "FuseTip/Particles", typeof(ParticleSystem));
        GameObject go = FinalBoss(new Vector2(0, 1), new[] { saw, inflate }, enemy, bomb);
        var boss = go.GetComponent<FinalBossScript>();
        IOScript dying = Listener(11, 5);
        Animator anim = go.transform.Find("Skulll_HighRes_Background").GetComponent<Animator>();
        HitScript head = go.transform.Find("Skulll_HighRes_Background/Head").GetComponent<HitScript>();
        PlayerScript player = Play(new Vector2(-16, 1));
        Transform bullets = GameObject.Find("GameAssets/BulletHolder").transform;

        // A checkpoint saved and loaded before it wakes (the player respawning) leaves it asleep and the player where they were.
        Steps(30);
        CheckpointHandlerScript.instance.SaveCheckpoint();
        CheckpointHandlerScript.instance.LoadCheckpoint();
        Steps(1);
        Assert.Equal(-2, Move(boss));
        Assert.Equal(-16, player.transform.position.x, 0.5f);

        WakeBoss(boss);
        Assert.Equal(1, BossHealthBarScript.instance.transform.Find("HealthBar").localScale.x);

        // Its arm's hurt zone hurts the player who stands in it.
        player.ResetPlayer(new Vector2(-12, 1));
        Assert.True(StepUntil(() => player.health < 3, 10));
        player.hitScript.allowHit = false;
        player.ResetPlayer(new Vector2(-16, 1));

        // Hits of 3 on its head every 20 frames, except while a boss it brought up is out (its animation keeps the
        // head out of reach then), and the bosses and enemies it brings are shot down as they come. It goes through
        // its attacks in turn: arms, face, rain of boulders, a ring of enemies, bringing up a boss below 77% (another
        // below 7%), bullet sprinkles and rings from its finger gun.
        var fired = new HashSet<int>();
        string playing = null;
        int frame = 0, boulders = 0, enemies = 0, ringBullets = 0;
        bool sawUp = false;
        List<int> moves = Fight(boss, () => saw.activeSelf || inflate.activeSelf ? null : head, 3, 20, () =>
        {
            FinalBossAnimationEvents(anim, fired, ref playing);
            if (++frame % 10 == 0)
            {
                foreach (EnemyScript e in Alive().Where(e => !e.dead && e.hitScript != null)) e.hitScript.DoHit(false, true, 2, Vector3.right, Vector3.left, e.transform.position);
                foreach (GameObject b in new[] { saw, inflate }.Where(b => b.activeSelf))
                    foreach (HitScript h in b.GetComponentsInChildren<HitScript>()) h.DoHit(false, true, 2, Vector3.right, Vector3.left, h.transform.position);
            }
            boulders = Math.Max(boulders, LvlBuilderScript.instance.lvlHolder.GetComponentsInChildren<BoulderScript>().Length);
            enemies = Math.Max(enemies, Alive().Count(e => !e.dead));
            ringBullets = Math.Max(ringBullets, bullets.GetComponentsInChildren<BulletScript>().Count(b => b.isSlowBullet));
            sawUp |= saw.activeSelf;
            return dying.IsInputActive();
        }, 4000);
        AssertMoves(new[] { -1, 0, 1, 2, 0, 3, 0, 4, 0, 5, 0, 9, 0 }, moves);
        Assert.Contains(7, moves);
        Assert.Contains(8, moves);
        Assert.True(boulders >= 8 && enemies == 8 && ringBullets >= 12 && sawUp);
        Assert.False(saw.activeSelf);

        // Its death: the dying output fires at once, every enemy of the level counts as killed, and once its dying
        // animation has called for the blood magic and that has played out, its output fires.
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Dying"));
        Assert.Equal(RootScript.nrOfEnemies, RootScript.nrOfEnemiesKilled);
        Assert.Contains(19, RootScript.rootInstance.triggerAchivementsOnLevelComplete);
        Assert.False(output.IsInputActive());
        Assert.True(StepUntil(() =>
        {
            FinalBossAnimationEvents(anim, fired, ref playing);
            return output.IsInputActive();
        }, 400));
        Assert.True(boss.fullyDead && BloodMagicScript.instance.finishedAnim);
    }


}
