using static TestSupport;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Level objects in play: each test opens the level editor on the host's scene, writes its pieces and their settings
/// into the level as the editor does (tile "type.RRV1V2...", SetOptionValue), presses the editor's play key and steps.
/// </summary>
public class LevelObjectsTests
{
    static LvlBuilderScript Builder => LvlBuilderScript.instance;
    static int nextType;

    /// <summary>
    /// Boots into the level editor on an empty w x h level with a floor row at y = 0 and the start point at (sx, 1).
    /// </summary>
    internal static void Editor(int w, int h, int sx)
    {
        TestSupport.NewDataDir();
        Scene.Build();
        Steps(2);
        ModeSelectorScript.instance.ActivateLevelEditor("Level1");
        Steps(1);
        Builder.lvl = new string[w, h];
        for (int x = 0; x < w; x++) Builder.lvl[x, 0] = "1";
        Builder.lvl[sx, 1] = "12";
        nextType = 100;
    }

    /// <summary>
    /// A piece type of the builder's list: a prefab (an asset) with the components and children given, paths ("" is
    /// the piece) each followed by its components; setup then sets the prefab's fields.
    /// </summary>
    internal static int Type(string name, Action<GameObject> setup, params object[] spec)
    {
        var piece = new GameObject(name);
        piece.SetActive(false);
        Transform last = piece.transform;
        foreach (object o in spec)
        {
            if (o is string path) last = path == "" ? piece.transform : Child(piece.transform, path);
            else last.gameObject.AddComponent((Type)o);
        }
        setup?.Invoke(piece);
        Scene.Fill(piece);
        Resources.StandInRegister("LvlPieces/" + name, piece);
        piece.SetActive(true);
        var info = new LvlBuilderScript.LvlPieceInfo { id = nextType++, name = name, refObj = piece };
        Builder.lvlPieces = Builder.lvlPieces.Append(info).ToArray();
        return info.id;
    }

    static Transform Child(Transform parent, string path)
    {
        foreach (string part in path.Split('/'))
        {
            Transform next = parent.Find(part);
            if (next == null)
            {
                next = new GameObject(part).transform;
                next.SetParent(parent, false);
            }
            parent = next;
        }
        return parent;
    }

    /// <summary>Places a piece at (x, y) with settings given as id, value pairs, as the editor writes them.</summary>
    internal static void Place(int type, int x, int y, params int[] settings)
    {
        Builder.lvl[x, y] = type.ToString();
        for (int i = 0; i < settings.Length; i += 2) Builder.SetOptionValue(new Vector2(x, y), settings[i], settings[i + 1]);
    }

    /// <summary>The editor's play key: the level is built in play mode, which it enters at the end of the next frame.</summary>
    internal static void Play()
    {
        Press("<Keyboard>/p", 0);
        Steps(1);
    }

    static void Near(Vector3 expected, Vector3 actual, float within = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) < within, $"expected {expected}, was {actual}");

    static GameObject At(int x, int y) => Builder.lvlGameObjectRef[x, y];

    /// <summary>The option ids of the piece's (first, or index-th) IOScript.</summary>
    static IOScript Io(GameObject piece, int input, int output, int index = 0)
    {
        var io = piece.GetComponents<IOScript>()[index];
        io.inputChannelOptionId = input;
        io.outputChannelOptionId = output;
        return io;
    }

    static bool On(int x, int y, string child) => At(x, y).transform.Find(child).gameObject.activeSelf;
    static float Angle(int x, int y, string child) => At(x, y).transform.Find(child).localRotation.eulerAngles.z;

    /// <summary>A logic gate: its main IOScript reads options 1 and writes option 3, the second one reads option 2.</summary>
    static void Gate(GameObject p, bool or)
    {
        IOScript[] io = p.GetComponents<IOScript>();
        Io(p, 1, 3, 0);
        Io(p, 2, -1, 1);
        var gate = p.GetComponent<LogicGateScript>();
        (gate.mainIO, gate.secondaryIO, gate.isOrGate) = (io[0], io[1], or);
    }

    /// <summary>Steps until the condition holds, at most max frames; returns the frames stepped.</summary>
    static int StepUntil(Func<bool> done, int max)
    {
        int n = 0;
        for (; n < max && !done(); n++) StandInPlayerLoop.Step();
        Assert.True(done(), "not reached in " + max + " frames");
        return n;
    }

    /// <summary>Puts the player at pos, healed, as a respawn does, and steps until they are hurt (at most max frames).</summary>
    static void HurtAt(Vector2 pos, int max)
    {
        int before = RatingScreenScript.hurtNrOfTimes;
        PlayerScript.instance.ResetPlayer(pos);
        StepUntil(() => RatingScreenScript.hurtNrOfTimes > before, max);
    }

    [Fact]
    public void SwitchesZonesTimersAndGatesDriveTheChannelsThatDoorsLasersSawsAndStoppersFollow()
    {
        Editor(24, 8, 2);
        int button = Type("Button", p => Io(p, -1, 1), typeof(InteractScript), typeof(IOScript), typeof(ButtonScript), typeof(ObjSettingsScript));
        int floorSwitch = Type("ButtonSwitch", p => Io(p, -1, 1), "Flipper", "", typeof(BoxCollider2D), typeof(HitScript), typeof(AimAssistScript),
            typeof(IOScript), typeof(ButtonSwitchScript), typeof(ObjSettingsScript));
        int zone = Type("TriggerZone", p => Io(p, -1, 3), "Icon", "Zone", typeof(SpriteRenderer), "", typeof(IOScript), typeof(TriggerZoneScript), typeof(ObjSettingsScript));
        int noCheckpoint = Type("NoCheckpointZone", null, "Icon", "Zone", typeof(SpriteRenderer), "", typeof(IOScript), typeof(NoCheckpointZoneScript), typeof(ObjSettingsScript));
        int timer = Type("TimerGate", p => Io(p, -1, 1), "Icon", "", typeof(IOScript), typeof(TimerGateScript), typeof(ObjSettingsScript));
        int and = Type("AndGate", p => Gate(p, false), "Icon", "", typeof(IOScript), typeof(IOScript), typeof(LogicGateScript), typeof(ObjSettingsScript));
        int or = Type("OrGate", p => Gate(p, true), "Icon", "", typeof(IOScript), typeof(IOScript), typeof(LogicGateScript), typeof(ObjSettingsScript));
        int door = Type("Door", p => Io(p, 1, -1), typeof(MeshFilter), typeof(BoxCollider2D), typeof(IOScript), typeof(DoorScript), typeof(ObjSettingsScript));
        int turret = Type("LaserTurret", p => Io(p, 2, -1), "Turret/Beam", "", typeof(MeshFilter), typeof(IOScript), typeof(LaserTurretScript), typeof(ObjSettingsScript));
        int rotatingLaser = Type("LaserRotating", p =>
        {
            var laser = p.GetComponent<LaserRotatingScript>();
            laser.ioScriptRotation = Io(p, 4, -1, 0);
            laser.ioScriptLaser = Io(p, 5, -1, 1);
        }, "LaserBase/LaserBeam", "LaserBase", typeof(MeshFilter), "", typeof(IOScript), typeof(IOScript), typeof(LaserRotatingScript), typeof(ObjSettingsScript));
        int saw = Type("SawBladeRotating", p => Io(p, 1, -1), "SawHolder", "", typeof(IOScript), typeof(SawBladeRotatingScript), typeof(ObjSettingsScript));
        int stopper = Type("SpeechStopper", p => Io(p, 1, -1), "Icon", "", typeof(IOScript), typeof(SpeechStopperScript), typeof(ObjSettingsScript));
        int oneWay = Type("OneWayDoor", p => p.layer = 6, typeof(BoxCollider2D), typeof(HitScript), typeof(OneWayDoorScript), typeof(ObjSettingsScript));

        Place(button, 1, 6, 1, 1);                              // channel 1
        Place(floorSwitch, 6, 1, 1, 2);                         // channel 2
        Place(zone, 10, 1, 3, 3, 4, 0, 5, 0, 6, 50, 7, 50);    // channel 3 while the player is in its tile
        Place(timer, 2, 6, 1, 4, 3, 5, 4, 5);                   // channel 4: on 0.5 s, off 0.5 s
        Place(and, 3, 6, 1, 1, 2, 2, 3, 5);                     // 1 AND 2 -> 5
        Place(or, 4, 6, 1, 3, 2, 4, 3, 6);                      // 3 OR 4 -> 6
        Place(noCheckpoint, 2, 3, 4, 0, 5, 0, 6, 50, 7, 48);    // the start tile, always on
        Place(door, 8, 5, 1, 5);
        Place(turret, 9, 5, 1, 50, 2, 6);
        Place(rotatingLaser, 10, 5, 2, 60, 3, 50, 4, 4, 5, 3);  // turns on 4, fires on 3
        Place(saw, 11, 5, 1, 2, 2, 60, 3, 50);
        Place(stopper, 13, 5, 1, 3);
        Place(oneWay, 16, 1);
        Play();
        int saves = 0;
        CheckpointHandlerScript.CheckpointSaved.AddListener(() => saves++);
        Steps(10);
        Transform player = PlayerScript.instance.transform;
        Assert.Equal(new Vector3(4, 2, 0), player.position);
        Assert.True(On(9, 5, "Turret/Beam"));                   // the timer's on time, through the OR gate
        float angle = Angle(10, 5, "LaserBase");
        Steps(30);
        Assert.False(On(9, 5, "Turret/Beam"));
        Assert.NotEqual(angle, Angle(10, 5, "LaserBase"));
        angle = Angle(10, 5, "LaserBase");
        Steps(2);
        Assert.Equal(angle, Angle(10, 5, "LaserBase"));         // paused with the timer
        Assert.Equal(0, saves);                                 // no checkpoint saved in the zone

        // The button toggles when the player uses it: the interact key next to it.
        PlayerScript.instance.Teleport(At(1, 6).transform.position, true);
        Press("<Keyboard>/e", 0);
        PlayerScript.instance.Teleport(new Vector2(4, 2), true);
        SpeechScript.instance.Speak("Hi");
        Steps(3);
        Assert.True(At(8, 5).GetComponent<BoxCollider2D>().enabled);   // the AND gate waits for the switch
        Assert.Equal(0f, Angle(11, 5, "SawHolder"));
        Assert.True(SpeechScript.instance.activated);

        PlayerScript.instance.Teleport(new Vector2(13.5f, 2.5f), true);   // on the switch's right half
        Steps(3);
        Assert.Equal(1, saves);
        Assert.False(At(8, 5).GetComponent<BoxCollider2D>().enabled);
        Assert.True(At(8, 5).transform.position.z > 0);                    // sliding open
        Assert.NotEqual(0f, Angle(11, 5, "SawHolder"));
        Assert.False(On(10, 5, "LaserBase/LaserBeam"));

        PlayerScript.instance.Teleport(new Vector2(20, 2.5f), true);      // into the trigger zone
        Steps(3);
        Assert.True(On(9, 5, "Turret/Beam"));
        Assert.True(On(10, 5, "LaserBase/LaserBeam"));
        Assert.False(SpeechScript.instance.activated);

        InputAction.StandInSet("<Keyboard>/d", true);           // through the one-way door from its front
        StepUntil(() => player.position.x > 36, 90);
        InputAction.StandInSet("<Keyboard>/d", false);
        InputAction.StandInSet("<Keyboard>/a", true);           // and not back
        Steps(40);
        InputAction.StandInSet("<Keyboard>/a", false);
        Assert.Equal(33.5f, player.position.x, 1);
        Assert.True(At(16, 1).GetComponent<BoxCollider2D>().enabled);
    }

    [Fact]
    public void MovingSlidingFollowingSpreadingBlocksAndABoulderMove()
    {
        Editor(24, 10, 2);
        int moving = Type("MovingBlock", p =>
        {
            p.layer = 6;
            p.GetComponent<MovingBlockScript>().animCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0), new Keyframe(2, 1), new Keyframe(3, 1), new Keyframe(4, 0));
        }, typeof(BoxCollider2D), typeof(AudioSource), typeof(IOScript), typeof(MovingBlockScript), typeof(ObjSettingsScript), "Cog", typeof(MovingBlockCogScript));
        int slide = Type("SlideBlock", p => p.layer = 6, typeof(BoxCollider2D), typeof(AudioSource), typeof(SlideBlockScript), typeof(ObjSettingsScript));
        int spread = Type("SpreadBlock", p => { p.layer = 6; p.GetComponent<SpreadBlockScript>().refObj = p; },
            "Visuals", "", typeof(BoxCollider2D), typeof(HitScript), typeof(SpreadBlockScript), typeof(ObjSettingsScript));
        int follow = Type("FollowBlock", p =>
        {
            p.layer = 7;
            var physics = p.GetComponent<FakePhysics>();
            (physics.invokeEventOnCollision, physics.gravity) = (true, 0);
            p.GetComponent<AudioSource>().clip = Resources.Load<AudioClip>("FollowBlockLoop");
        }, "SpikesU", "SpikesR", "SpikesD", "SpikesL", "", typeof(BoxCollider2D), typeof(AudioSource), typeof(AiScript), typeof(HitScript), typeof(FakePhysics),
            typeof(FollowBlockScript), typeof(ObjSettingsScript));
        // Two connected tiles, 3 tiles right (50 + 3) after a 0.5 s pause, moving for 1 s.
        Place(moving, 4, 5, 1, 53, 2, 50, 4, 5, 5, 10, 6, 5, 7, 10);
        Place(moving, 5, 5, 1, 53, 2, 50, 4, 5, 5, 10, 6, 5, 7, 10);
        Place(slide, 10, 1);
        Place(slide, 11, 1);
        Place(slide, 11, 2);
        Place(spread, 18, 8);
        Place(follow, 5, 2);
        Play();
        // A boulder as the final boss drops it, above the level's floor.
        var boulder = new GameObject("Boulder", typeof(BoulderScript)).GetComponent<BoulderScript>();
        boulder.transform.parent = Builder.lvlHolder.transform;
        boulder.transform.position = new Vector3(30, 14, 0);
        boulder.floorYPos = 2;
        for (int i = 0; i < 3; i++) new GameObject("Piece" + i).transform.SetParent(boulder.transform, false);

        Steps(25);
        Near(new Vector3(8, 10, 0), At(4, 5).transform.position);   // the start pause
        Assert.Equal(At(4, 5).transform, At(5, 5).transform.parent);
        Assert.True(boulder.transform.position.y < 14 && boulder.transform.position.y > 2);
        Assert.NotEqual(Quaternion.identity, boulder.transform.rotation);
        BulletScript.FireBullet(new Vector3(14, 2.5f, 0), Vector3.right, 5, 1, 15, 60);
        Steps(30);
        Near(new Vector3(22, 2, 0), At(10, 1).transform.position);  // the group moved one tile away from the shot
        Near(new Vector3(24, 4, 0), At(11, 2).transform.position);
        Steps(50);
        Near(new Vector3(14, 10, 0), At(4, 5).transform.position);
        Near(new Vector3(16, 10, 0), At(5, 5).transform.position);
        Assert.Equal(240f, At(4, 5).transform.Find("Cog").rotation.eulerAngles.z, 1);   // rolled 40 degrees a unit
        Assert.False(boulder.gameObject.activeSelf);             // broke on the floor, its pieces fell out of sight

        // The follow block charges the player and hurts them on contact.
        StepUntil(() => RatingScreenScript.hurtNrOfTimes > 0, 120);
        Assert.True(Vector2.Distance(At(5, 2).transform.position, PlayerScript.instance.transform.position) < 2.5f);
        // The spread block fills free neighbouring tiles with copies of itself.
        StepUntil(() => Builder.lvlHolder.GetComponentsInChildren<SpreadBlockScript>().Length > 2, 150);
        Assert.All(Builder.lvlHolder.GetComponentsInChildren<SpreadBlockScript>(),
            b => Assert.Equal((Vector2)b.transform.position, LvlBuilderScript.GetGridSnappedPosition(b.transform.position)));
    }

    [Fact]
    public void ThePlayerAndBulletsTravelThroughAPipeNetworkToItsOtherEnd()
    {
        Editor(16, 10, 2);
        Action<GameObject> pipe = p => { p.layer = 6; p.GetComponent<BoxCollider2D>().size = new Vector2(2, 2); };
        int straight = Type("Pipe", pipe, "ArrowUp", "ArrowDown", "", typeof(BoxCollider2D), typeof(PipeScript), typeof(ObjSettingsScript));
        int turn = Type("PipeTurn", p => { pipe(p); p.GetComponent<PipeScript>().isTurn = true; },
            "ArrowUp", "ArrowDown", "", typeof(BoxCollider2D), typeof(PipeScript), typeof(ObjSettingsScript));
        // Along the floor from x = 16 to 20 (turned a quarter), a turn at 22 (turned half), then up to y = 6.
        for (int x = 8; x <= 10; x++) Place(straight, x, 1, 0, 1);
        Place(turn, 11, 1, 0, 2);
        Place(straight, 11, 2);
        Place(straight, 11, 3);
        Play();
        Transform player = PlayerScript.instance.transform;
        InputAction.StandInSet("<Keyboard>/d", true);
        StepUntil(() => PipeScript.activePipe != null, 60);
        InputAction.StandInSet("<Keyboard>/d", false);
        Assert.Equal(At(8, 1).GetComponent<PipeScript>(), PipeScript.activePipe);
        var path = new System.Collections.Generic.List<Vector3>();
        for (int i = 0; i < 60 && PipeScript.activePipe != null; i++)
        {
            Steps(1);
            path.Add(player.position);
        }
        // Along the pipes (y = 2 to the turn, then x = 22), through the turn, and out of the top end.
        Assert.All(path, p => Assert.True(Mathf.Abs(p.y - 2) < 0.1f || Mathf.Abs(p.x - 22) < 0.01f, p.ToString()));
        Assert.Contains(path, p => Vector3.Distance(p, new Vector3(22, 2, 0)) < 0.01f);
        Assert.Null(PipeScript.activePipe);
        Assert.True(player.position.y > 8);
        Assert.True(PlayerScript.instance.fakePhysics.speed.y > 0);

        // A shot down into the top end comes out of the end on the floor, going left.
        var target = new GameObject("Target", typeof(BoxCollider2D), typeof(HitScript)) { layer = 7 };
        target.transform.position = new Vector3(8, 6, 0);
        target.GetComponent<BoxCollider2D>().size = new Vector2(1, 10);
        BulletScript.FireBullet(new Vector3(22, 14, 0), Vector3.down, 5, 1, 15, 60);
        Steps(6);
        Assert.True(target.GetComponent<HitScript>().hit);
        Near(Vector3.left, target.GetComponent<HitScript>().hitDirection);
    }

    [Fact]
    public void LaserBeamsHurtAndLaunchersCannonsAndBombEmittersFireOnTheirSchedule()
    {
        Editor(40, 6, 2);
        for (int x = 0; x < 40; x++) Builder.lvl[x, 4] = "1";
        for (int y = 1; y < 4; y++) Builder.lvl[0, y] = Builder.lvl[39, y] = "1";
        int turret = Type("LaserTurret", p =>
        {
            Transform beam = p.transform.Find("Turret/Beam");
            beam.gameObject.layer = 9;
            beam.GetComponent<BoxCollider2D>().offset = new Vector2(0, 0.5f);   // from the turret to where the beam is scaled to end
        }, "Turret/Beam", typeof(BoxCollider2D), typeof(FakePhysicsCollisionDetectionScript), typeof(LaserBeamScript), "Turret/Beam/LaserAudio", typeof(AudioSource),
            "", typeof(MeshFilter), typeof(IOScript), typeof(LaserTurretScript), typeof(ObjSettingsScript));
        int launcher = Type("MissileLauncher", p =>
        {
            Transform missile = p.transform.Find("Missile");
            var physics = missile.GetComponent<FakePhysics>();
            (physics.invokeEventOnCollision, physics.layerMask, physics.sizeRadius) = (true, 64, 0.5f);
            missile.GetComponent<HomingMissileScript>().isBossMissile = false;
            p.GetComponent<MissileLauncherScript>().homingMissile = missile.GetComponent<HomingMissileScript>();
        }, "AI", typeof(AiScript), "Cannon1/Cannon2", "Missile", typeof(CircleCollider2D), typeof(AudioSource), typeof(HitScript), typeof(AimAssistScript),
            typeof(FakePhysics), typeof(HomingMissileScript), "Missile/Particle System", typeof(ParticleSystem), "", typeof(MissileLauncherScript), typeof(ObjSettingsScript));
        int cannon = Type("SlowBulletCannon", null, "Gun", "", typeof(IOScript), typeof(SlowBulletCannonScript), typeof(ObjSettingsScript));
        Type("Bomb", p =>
        {
            p.layer = 7;
            var physics = p.GetComponent<FakePhysics>();
            (physics.layerMask, physics.enableAirResistance) = (64, true);
        }, typeof(CircleCollider2D), typeof(AudioSource), typeof(HitScript), typeof(FakePhysics), typeof(PickUpObjectScript), typeof(BombScript),
            "Shine", "Fuse", "FuseTip/Particles", typeof(ParticleSystem));
        int emitter = Type("BombEmitter", p => p.GetComponent<BombEmitterScript>().bombPrefab = Builder.lvlPieces.Last().refObj,
            "Aperture", "Line0", "Line1", "Line2", "Line3", "Line4", "Line5", "", typeof(IOScript), typeof(BombEmitterScript), typeof(ObjSettingsScript));
        Place(turret, 6, 3, 0, 2, 1, 50);                 // on the ceiling, turned to point down
        Place(cannon, 8, 1, 1, 3, 2, 2, 3, 10);           // up: 3 bullets 0.2 s apart, then a 1 s pause
        Place(emitter, 22, 2);
        Place(launcher, 34, 1);
        Play();
        var target = new GameObject("Target", typeof(BoxCollider2D), typeof(HitScript)) { layer = 7 };   // under the beam
        target.transform.position = new Vector3(12, 1.25f, 0);
        target.GetComponent<BoxCollider2D>().size = new Vector2(1, 0.5f);
        Transform holder = GameObject.Find("GameAssets/BulletHolder").transform;
        var shots = new System.Collections.Generic.List<int>();
        int frame = 0, flying = 0;
        Action count = () =>
        {
            int now = holder.Cast<Transform>().Count(t => t.name.StartsWith("SlowBullet") && t.gameObject.activeSelf);
            if (now > flying) shots.Add(frame);
            (flying, frame) = (now, frame + 1);
        };

        InputAction.StandInSet("<Keyboard>/d", true);   // into the beam
        StepUntil(() => { count(); return RatingScreenScript.hurtNrOfTimes > 0; }, 40);
        InputAction.StandInSet("<Keyboard>/d", false);
        Assert.Equal(1, PlayerScript.instance.health);    // 3 less the beam's 2
        Assert.True(target.GetComponent<HitScript>().hit);

        BombScript bomb = null;
        StepUntil(() => { count(); bomb = Builder.lvlHolder.GetComponentInChildren<BombScript>(); return bomb != null && bomb.transform.position.y < 2.1f; }, 90);   // landed
        BulletScript.FireBullet(new Vector3(36, 2, 0), Vector3.right, 5, 1, 15, 60);   // lights it
        Steps(2);
        Assert.Equal(180f, bomb.timer, 2f);
        int fuse = StepUntil(() => { count(); return !bomb.gameObject.activeSelf; }, 200);
        Assert.InRange(fuse, 170, 180);
        StepUntil(() => bomb.gameObject.activeSelf, 60);   // the emitter opens again and drops a new one
        Assert.Equal(600f, bomb.timer);

        // After the first burst of play: bursts of 3, 0.2 s (12 frames) apart, every 1.6 s (96 frames).
        int[] later = shots.Where(f => f > 3).ToArray();
        Assert.True(later.Length >= 6, string.Join(",", shots));
        Assert.Equal(new[] { 0, 12, 23, 96, 108, 119 }, later.Take(6).Select(f => f - later[0]));

        PlayerScript.instance.Teleport(new Vector2(62, 2), true);   // in sight of the launcher
        HomingMissileScript missile = At(34, 1).GetComponent<MissileLauncherScript>().homingMissile;
        StepUntil(() => missile.gameObject.activeSelf, 80);
        Assert.True(missile.fakePhysics.speed.y > 0);                 // thrown up first
        StepUntil(() => !missile.gameObject.activeSelf, 120);          // then homes in and blows up by the player
        Assert.True(Vector2.Distance(missile.transform.position, PlayerScript.instance.transform.position) < 3.5f);
        StepUntil(() => PlayerScript.instance.dead, 20);               // the blast reaches the player
    }

    [Fact]
    public void SpikesSawsTogglingDangersBallsAndFlamesHurtThePlayerAndBlocksBreak()
    {
        Editor(48, 8, 2);
        for (int y = 1; y < 8; y++) Builder.lvl[0, y] = Builder.lvl[47, y] = "1";
        int spike = Type("Spike", p => p.layer = 6,
            typeof(BoxCollider2D), typeof(AudioSource), typeof(FakePhysicsCollisionDetectionScript), typeof(SpikeScript), typeof(ObjSettingsScript));
        int saw = Type("SawBlade", p => p.layer = 9,
            typeof(CircleCollider2D), typeof(AudioSource), typeof(FakePhysicsCollisionDetectionScript), typeof(SawBladeScript), typeof(ObjSettingsScript), "Blade");
        int rotatingSaw = Type("SawBladeRotating", p =>
        {
            Transform blade = p.transform.Find("SawHolder/Saw");
            (blade.localPosition, blade.gameObject.layer) = (new Vector3(0, 3, 0), 9);
        }, "SawHolder/Saw", typeof(CircleCollider2D), typeof(AudioSource), typeof(FakePhysicsCollisionDetectionScript), typeof(SawBladeScript), "SawHolder/Saw/Blade",
            "", typeof(IOScript), typeof(SawBladeRotatingScript), typeof(ObjSettingsScript));
        int toggle = Type("ToggleDanger", p =>
        {
            p.layer = 6;
            p.GetComponent<ToggleDangerScript>().allThorns = new[] { p.transform.Find("Thorn1"), p.transform.Find("Thorn2") };
        }, "Thorn1", "Thorn2", "", typeof(BoxCollider2D), typeof(HitScript), typeof(FakePhysicsCollisionDetectionScript), typeof(ToggleDangerScript), typeof(ObjSettingsScript));
        int ball = Type("BallOnWall", p =>
        {
            var physics = p.GetComponent<FakePhysics>();
            (physics.invokeEventOnCollision, physics.layerMask, physics.gravity, physics.enableAirResistance) = (true, 64, 0, true);
        }, "Ball", "", typeof(AudioSource), typeof(FakePhysics), typeof(BallOnWallScript), typeof(ObjSettingsScript));
        int breakable = Type("BreakableBlock", p => p.layer = 6, "Piece1", "Piece2", "", typeof(BoxCollider2D), typeof(HitScript), typeof(BreakableBlockScript), typeof(ObjSettingsScript));
        int explosive = Type("ExplosiveBlock", p => p.layer = 6, typeof(BoxCollider2D), typeof(HitScript), typeof(BlockExplosiveScript), typeof(ObjSettingsScript));
        Place(spike, 4, 1);
        Place(saw, 10, 1);
        Place(rotatingSaw, 18, 1, 2, 20, 3, 50);   // 300 degrees a second, the blade 3 units out
        Place(toggle, 24, 0);                       // a floor tile
        Place(breakable, 28, 1);
        Place(breakable, 29, 1);
        Place(explosive, 30, 1);
        Place(breakable, 31, 1);
        Place(ball, 45, 1);
        Play();
        PlayerScript player = PlayerScript.instance;

        HurtAt(new Vector2(8, 6), 40);              // dropped onto the spike
        InputAction.StandInSet("<Keyboard>/d", true);
        HurtAt(new Vector2(16, 2), 40);             // walking into the saw
        InputAction.StandInSet("<Keyboard>/d", false);
        Steps(1);
        Assert.True(player.fakePhysics.speed.x < 0);                 // knocked back
        HurtAt(new Vector2(32.5f, 2), 80);          // in the rotating blade's circle

        var flame = new GameObject("Flame", typeof(ParticleSystem), typeof(FlamethrowerParticleScript));
        flame.transform.position = new Vector3(68, 2, 0);
        flame.transform.rotation = Quaternion.Euler(0, 90, 0);     // pointing right
        ParticleSystem.MainModule main = flame.GetComponent<ParticleSystem>().main;
        main.startSpeed = 20;
        flame.GetComponent<ParticleSystem>().Play();
        HurtAt(new Vector2(74, 2), 40);
        flame.GetComponent<ParticleSystem>().Stop();

        player.ResetPlayer(new Vector2(48, 2));     // on the toggling danger, harmless at first
        int hurts = RatingScreenScript.hurtNrOfTimes;
        Steps(30);
        Assert.Equal(hurts, RatingScreenScript.hurtNrOfTimes);
        BulletScript.FireBullet(new Vector3(48, 6, 0), Vector3.down, 5, 1, 15, 60);   // a shot makes it dangerous
        StepUntil(() => RatingScreenScript.hurtNrOfTimes > hurts, 20);

        player.ResetPlayer(new Vector2(48, 2));
        hurts = RatingScreenScript.hurtNrOfTimes;
        BulletScript.FireBullet(new Vector3(52, 2, 0), Vector3.right, 5, 1, 15, 60);
        StepUntil(() => !At(28, 1).GetComponent<BoxCollider2D>().enabled, 20);
        Assert.True(At(29, 1).GetComponent<BoxCollider2D>().enabled);   // the shot stopped at the first block
        BulletScript.FireBullet(new Vector3(60, 6, 0), Vector3.down, 5, 1, 15, 60);
        StepUntil(() => !At(30, 1).activeSelf, 20);                      // the explosive one blows up
        StepUntil(() => !At(29, 1).GetComponent<BoxCollider2D>().enabled && !At(31, 1).GetComponent<BoxCollider2D>().enabled, 20);   // and breaks its neighbours
        Assert.Equal(hurts, RatingScreenScript.hurtNrOfTimes);           // out of the player's reach

        float ballX = At(45, 1).transform.position.x;
        Assert.True(ballX < 90);                    // crawling left along the floor
        HurtAt(new Vector2(ballX - 4, 2), 90);      // up to the player
        Assert.True(At(45, 1).transform.position.x < ballX);
    }

    [Fact]
    public void BouncePadsLaunchFansBlowAndBubblesCarryThePlayerAndPop()
    {
        Editor(40, 10, 2);
        Action<FakePhysics> bubblePhysics = f => (f.gravity, f.handleLogicExternally, f.deliverPushMultiplier, f.recievePushMultiplier) = (0, true, Vector2.zero, Vector2.zero);
        int pad = Type("BouncePad", p => p.layer = 6, "Top", "", typeof(BoxCollider2D), typeof(HitScript), typeof(FakePhysicsCollisionDetectionScript), typeof(BouncePadScript),
            typeof(ObjSettingsScript));
        int fan = Type("Fan", null, "Fan", "Particles", typeof(ParticleSystem), "", typeof(IOScript), typeof(FanScript), typeof(ObjSettingsScript));
        int bubble = Type("Bubble", p => bubblePhysics(p.GetComponent<FakePhysics>()), "Outside", "Inside", "", typeof(FakePhysics), typeof(BubbleScript), typeof(ObjSettingsScript));
        int emitter = Type("BubbleEmitter", p =>
        {
            Transform own = p.transform.Find("Bubble");   // its one bubble, waiting hidden
            own.gameObject.SetActive(false);
            bubblePhysics(own.GetComponent<FakePhysics>());
            p.GetComponent<BubbleEmitterScript>().bubble = own.GetComponent<BubbleScript>();
        }, "Bubble", typeof(FakePhysics), typeof(BubbleScript), "Bubble/Outside", "Bubble/Inside", "", typeof(BubbleEmitterScript), typeof(ObjSettingsScript));
        Place(pad, 4, 0, 1, 49);                    // a floor tile, strength 0.2 + 49/99
        Place(fan, 10, 1, 0, 3, 1, 10);             // turned to blow right, 10 units far
        Place(bubble, 20, 3);
        Place(emitter, 30, 1);
        Play();
        BubbleScript spawned = At(30, 1).GetComponent<BubbleEmitterScript>().bubble;
        Assert.False(spawned.gameObject.activeSelf);

        var crate = new GameObject("Crate", typeof(CircleCollider2D), typeof(FakePhysics)) { layer = 7 };
        var crateBody = crate.GetComponent<FakePhysics>();
        (crateBody.layerMask, crateBody.enableFakeCollisionDetection) = (64, true);
        crate.transform.position = new Vector3(8, 6, 0);           // dropped onto the pad
        StepUntil(() => crateBody.speed.y > 0, 40);
        Assert.InRange(crateBody.speed.y, 0.2f + 49 / 99f - 0.021f, 0.2f + 49 / 99f);   // launched at the strength, less a frame of gravity

        PlayerScript player = PlayerScript.instance;
        player.ResetPlayer(new Vector2(24, 2));                     // in front of the fan
        Steps(30);
        Assert.True(player.transform.position.x > 26 && player.isBeingBlownOnByFan);

        player.ResetPlayer(new Vector2(40, 5));                     // falling into the bubble
        StepUntil(() => BubbleScript.activeBubble == At(20, 3).GetComponent<BubbleScript>(), 10);
        Steps(30);
        Assert.InRange(player.fakePhysics.speed.y, -0.02f, 0);      // floating, without gravity
        Assert.True(Vector2.Distance(At(20, 3).transform.position, player.transform.position) < 0.5f);   // the bubble goes with the player
        BulletScript.FireBullet(player.transform.position + Vector3.left * 3, Vector3.right, 1, 1, 1, 10, 0, true, false);   // a shot at the player
        StepUntil(() => !At(20, 3).activeSelf, 10);                 // pops it
        Assert.Null(BubbleScript.activeBubble);

        StepUntil(() => !spawned.isSpawning && spawned.gameObject.activeSelf, 120);   // the emitter's bubble grows out of it
        Assert.True(spawned.transform.position.y > 3 && spawned.scale.x > 0.9f);
    }

    [Fact]
    public void TheLevelSettingsApplyInPlayAndAFullStrengthPadLaunchesThePlayerWhateverOrderTheirScriptsAreIn()
    {
        Editor(12, 40, 2);
        int pad = Type("BouncePad", p => p.layer = 6, "", typeof(ObjSettingsScript), typeof(BouncePadScript), typeof(FakePhysicsCollisionDetectionScript),
            typeof(HitScript), typeof(BoxCollider2D), "Top");
        Place(12, 2, 1, 1, 1, 4, 15, 6, 99);       // the level's settings: style 1, 30 s to beat, machine guns dropped
        Place(pad, 8, 0, 1, 99);                    // a floor tile at full strength
        Play();
        Assert.Equal(30f, RootScript.levelTimeToBeat);
        Assert.Equal(new[] { PlayerScript.PrimaryWeapon.MachineGun }, PlayerScript.instance.allowedDroppedWeapons);

        PlayerScript.instance.ResetPlayer(new Vector2(16, 4));      // dropped onto the pad
        Steps(60);
        Assert.True(PlayerScript.instance.transform.position.y > 20);
    }

    [Fact]
    public void ASpeechTriggerTypesItsTextOutAndClosesAndASpeechStopperEndsIt()
    {
        Editor(24, 8, 2);
        int zone = Type("TriggerZone", p => Io(p, -1, 3), "Icon", "Zone", typeof(SpriteRenderer), "", typeof(IOScript), typeof(TriggerZoneScript), typeof(ObjSettingsScript));
        int speech = Type("SpeechTrigger", p =>
        {
            Io(p, 1, -1);
            p.GetComponent<SpeechTriggerScript>().speechText = new[] { "Hi, you.", "Second line here." };
        }, "Icon", "", typeof(IOScript), typeof(SpeechTriggerScript), typeof(ObjSettingsScript));
        int stopper = Type("SpeechStopper", p => Io(p, 1, -1), "Icon", "", typeof(IOScript), typeof(SpeechStopperScript), typeof(ObjSettingsScript));
        for (int channel = 1; channel <= 3; channel++) Place(zone, 2 + channel * 4, 1, 3, channel, 6, 50, 7, 50);   // one tile each, at x = 12, 20, 28
        Place(speech, 6, 5, 1, 1, 2, 0);            // on channel 1, the first text
        Place(speech, 10, 5, 1, 2, 2, 1);           // on channel 2, the second
        Place(stopper, 14, 5, 1, 3);
        Play();
        SpeechScript box = SpeechScript.instance;
        var text = box.transform.Find("Background/Mask/Text").GetComponent<TMPro.TextMeshProUGUI>();
        Func<string> shown = () => text.text.Split("<color=black>")[0];   // the rest is typed in black, unseen

        PlayerScript.instance.Teleport(new Vector2(12, 2.5f), true);
        StepUntil(() => box.activated, 3);
        var typed = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 16; i++)
        {
            Steps(1);
            typed.Add(shown());
        }
        // A letter a frame; 4 frames after a comma, 3 after a space.
        Assert.Equal(new[] { "H", "Hi", "Hi,", "Hi,", "Hi,", "Hi,", "Hi, ", "Hi, ", "Hi, ", "Hi, y", "Hi, yo", "Hi, you", "Hi, you.", "Hi, you.", "Hi, you.", "Hi, you." }, typed);
        Assert.True(GameObject.Find("GameAssets/Canvas/Speech/Background") != null);
        Press("<Keyboard>/e", 0);                      // the interact key closes the finished speech
        Assert.False(box.activated);
        Steps(20);
        Assert.Null(GameObject.Find("GameAssets/Canvas/Speech/Background"));

        PlayerScript.instance.Teleport(new Vector2(20, 2.5f), true);
        StepUntil(() => shown() == "Second", 10);
        PlayerScript.instance.Teleport(new Vector2(28, 2.5f), true);   // the stopper's channel
        Steps(2);
        Assert.False(box.activated);
        Assert.StartsWith("Second", shown());
        PlayerScript.instance.Teleport(new Vector2(12, 2.5f), true);   // a trigger speaks once a play
        Steps(3);
        Assert.False(box.activated);
    }

    [Fact]
    public void TheCinematicCoordinatorPlaysACloseUpAndTheSocialMediaRigPlaysItsScript()
    {
        Editor(24, 8, 2);
        int speech = Type("SpeechTrigger", p =>
        {
            Io(p, -1, -1);
            p.GetComponent<SpeechTriggerScript>().speechText = new[] { "Look at me." };
        }, "Icon", "", typeof(IOScript), typeof(SpeechTriggerScript), typeof(ObjSettingsScript));
        Place(speech, 6, 5, 2, 0, 3, 60);           // always on, zooming in
        Play();
        Transform cinematic = CinematicCoordinatorScript.instance.transform;
        CinematicCharacterScript character = CinematicCharacterScript.instance;
        Renderer playerMesh = PlayerScript.instance.transform.Find("PlayerVisuals/Player").GetComponent<SkinnedMeshRenderer>();
        Transform head = character.transform.Find("Armature/Body/Head");
        StepUntil(() => cinematic.Find("HighResPlayer").gameObject.activeSelf, 10);   // halfway in, the close-up model takes over
        Assert.True(cinematic.Find("CinematicPlayerCamera").gameObject.activeSelf);
        Assert.False(playerMesh.enabled);
        Assert.True(character.theAnimator.GetBool("ReadyGuns"));
        Quaternion before = head.localRotation;
        Steps(10);
        Assert.True(RootScript.rootInstance.paused);                 // play waits while it is shown
        Assert.NotEqual(before, head.localRotation);                 // the head moves as it talks
        Assert.True(cinematic.Find("Audio/Start").GetComponent<AudioSource>().volume > 0);
        var line = SpeechScript.instance.transform.Find("Background/Mask/Text").GetComponent<TMPro.TextMeshProUGUI>();
        StepUntil(() => line.text == "Look at me.<color=black>", 30);   // typed out
        Press("<Keyboard>/e", 0);                                       // closing the speech zooms back out
        StepUntil(() => CinematicCoordinatorScript.instance.zoomTransition == 0, 12);
        Assert.False(cinematic.Find("HighResPlayer").gameObject.activeSelf);
        Assert.True(playerMesh.enabled);
        Assert.False(RootScript.rootInstance.paused);

        // The social-media rig is a scene of its own: the script text, a camera, the presenter and his devil.
        TestSupport.NewDataDir();
        string script = System.IO.Path.Combine(Application.dataPath, "speech.txt");
        System.IO.File.WriteAllText(script, "Hello §there §friend.|Bye §now.");
        try
        {
            var canvas = new GameObject("Canvas");
            foreach (string name in new[] { "Text", "CheatText" }) new GameObject(name, typeof(TMPro.TextMeshProUGUI)).transform.SetParent(canvas.transform, false);
            var rig = new GameObject("Rig");
            rig.SetActive(false);
            foreach (string name in new[] { "O", "E", "A", "M", "Start" }) Child(rig.transform, "Audio/" + name).gameObject.AddComponent<AudioSource>();
            Child(rig.transform, "Sirens1");
            Child(rig.transform, "Sirens2");
            foreach (string name in new[] { "Presenter", "Devil" })
            {
                Transform body = Child(rig.transform, name);
                body.gameObject.AddComponent<Animator>();
                var presenter = body.gameObject.AddComponent<CinematicCharacterForSocialMediaScript>();
                presenter.isSatan = name == "Devil";
                Child(body, "Head").gameObject.AddComponent<SkinnedMeshRenderer>();
                foreach (string path in new[] { "Armature/Body/Head", "Armature/Body/ArmUpper_L/ArmLower_L/Hand_L/Shotgun", "Armature/Body/ArmUpper_R/ArmLower_R/Hand_R/Pistol",
                    "Armature/Body/HighResSatan_Line_L", "Armature/Body/HighResSatan_Line_R" }) Child(body, path);
            }
            rig.transform.Find("Devil").GetComponent<CinematicCharacterForSocialMediaScript>().textColor = Color.red;
            var camera = new GameObject("Camera", typeof(Camera), typeof(SocialMediaCameraScript));
            Scene.Fill(rig);                                 // its sound clips
            rig.SetActive(true);
            var text = canvas.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("Hello there friend.", text.text);
            Assert.Equal("Hello there friend.\nBye now.", canvas.transform.Find("CheatText").GetComponent<TMPro.TextMeshProUGUI>().text);
            Steps(1);
            var shown = new System.Collections.Generic.List<int> { text.maxVisibleCharacters };
            for (int i = 0; i < 4; i++)
            {
                Press("<Keyboard>/leftShift", 0);              // the next word
                shown.Add(text.maxVisibleCharacters);
            }
            Assert.Equal(new[] { 0, 6, 12, 19, 4 }, shown);
            Assert.Equal("Bye now.", text.text);
            Press("<Keyboard>/f6", 0);                          // the devil takes over
            Assert.False(rig.transform.Find("Presenter").gameObject.activeSelf);
            Assert.True(rig.transform.Find("Devil").gameObject.activeSelf);
            Assert.Equal(Color.red, text.color);

            InputAction.StandInSet("<Gamepad>/start", true);   // the arms are let go, the gamepad flies the camera
            Steps(1);
            InputAction.StandInSet("<Gamepad>/start", false);
            InputAction.StandInSet("<Gamepad>/leftStick", new Vector2(0, 1));
            Steps(30);
            InputAction.StandInSet("<Gamepad>/leftStick", Vector2.zero);
            Assert.True(camera.transform.position.z > 0.4f);
            Press("<Gamepad>/buttonEast", 0);                   // and B puts it back
            Assert.Equal(Vector3.zero, camera.transform.position);
        }
        finally
        {
            System.IO.File.Delete(script);
        }
    }

    [Fact]
    public void WobbleSlowRotationColourCopyLineCircleAndDigitsShowWhatTheyAreSetTo()
    {
        Editor(16, 8, 2);
        Play();
        // A kill counter: four one-digit displays of seven segments each.
        var counter = new GameObject("KillCounter", typeof(KillCounterScript));
        Child(counter.transform, "Flash");
        foreach (string display in new[] { "KillNrLeft", "KillNrRight", "TotalNrLeft", "TotalNrRight" })
        {
            Child(counter.transform, display).gameObject.AddComponent<DigitalNumberScript>();
            for (int i = 1; i <= 7; i++) Child(counter.transform, display + "/" + i);
        }
        Steps(1);
        // The seven segments of a display, top, top right, bottom right, bottom, bottom left, top left, middle: shown or not.
        Func<string, string> segments = display => string.Concat(Enumerable.Range(1, 7).Select(i => counter.transform.Find(display + "/" + i).localScale.z > 0 ? "1" : "0"));
        Assert.Equal("0000000", segments("KillNrLeft"));
        Assert.Equal("1111110", segments("KillNrRight"));      // 0
        RootScript.nrOfSpawnedEnemies = 12;
        RootScript.nrOfSpawnedEnemiesKilled = 7;
        Steps(1);
        Assert.Equal("0000000", segments("KillNrLeft"));       // one digit: the left display stays dark
        Assert.Equal("1110000", segments("KillNrRight"));      // 7
        Assert.Equal("0110000", segments("TotalNrLeft"));      // 1
        Assert.Equal("1101101", segments("TotalNrRight"));     // 2
        Assert.Equal(Vector3.zero, counter.transform.Find("Flash").localPosition);   // a kill flashes
        Steps(6);
        Assert.Equal(Vector3.forward, counter.transform.Find("Flash").localPosition);

        var anchor = new GameObject("Anchor");
        var hat = new GameObject("Hat", typeof(WobbleScript));
        hat.transform.SetParent(anchor.transform, false);
        Steps(1);
        anchor.transform.position = new Vector3(2, 0, 0);        // the anchor jumps right: the hat lags behind, leaning
        Steps(2);
        Assert.True(hat.transform.localPosition.x < 0);
        Assert.NotEqual(Quaternion.identity, hat.transform.localRotation);
        StepUntil(() => hat.transform.localPosition.magnitude < 0.01f, 120);   // and settles back

        var rock = new GameObject("BackgroundRock", typeof(MeshRenderer), typeof(SlowRotationScript));
        Steps(2);
        Quaternion turned = rock.transform.rotation;
        Steps(10);
        Assert.NotEqual(turned, rock.transform.rotation);        // turning slowly
        Assert.True(rock.GetComponent<MeshRenderer>().bounds.min.z >= 5.999f);   // and kept behind the play plane

        var button = new GameObject("Button", typeof(RectTransform), typeof(UnityEngine.UI.Button));
        UnityEngine.UI.ColorBlock colors = button.GetComponent<UnityEngine.UI.Button>().colors;
        colors.selectedColor = Color.red;
        button.GetComponent<UnityEngine.UI.Button>().colors = colors;
        var label = new GameObject("Label", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(CopyColorFromParentScript));
        label.transform.SetParent(button.transform, false);
        label.GetComponent<TMPro.TextMeshProUGUI>().color = Color.blue;
        Steps(1);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button);
        Steps(1);
        Assert.Equal(Color.red, label.GetComponent<TMPro.TextMeshProUGUI>().color);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        Steps(1);
        Assert.Equal(Color.blue, label.GetComponent<TMPro.TextMeshProUGUI>().color);

        var ring = new GameObject("Circle", typeof(ConsistentLineCircleScript));
        new GameObject("Line").transform.SetParent(ring.transform, false);
        ring.GetComponent<ConsistentLineCircleScript>().sizeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
        ring.GetComponent<ConsistentLineCircleScript>().expand = true;
        Steps(1);
        Assert.False(ring.activeSelf);                           // made its 32 pieces and waits hidden
        ring.GetComponent<ConsistentLineCircleScript>().TriggerCircle(5, 30);   // as a knock-back shows it
        Steps(9);                                                // 5 + 1.3 a frame: nearly half way
        Transform[] pieces = ring.GetComponentsInChildren<Transform>().Where(t => t != ring.transform).ToArray();
        Assert.Equal(32, pieces.Length);
        Assert.All(pieces, piece => Assert.Equal(5 + 9 * 1.3f, piece.localPosition.magnitude, 2));
        Assert.All(pieces, piece => Assert.InRange(piece.localScale.x, 0.35f, 0.4f));
        Steps(12);
        Assert.False(ring.activeSelf);                           // gone once past 30
    }

    [Fact]
    public void InvertedInputsConnectedDoorTilesAndTurnedPiecesFollowTheBuildersRules()
    {
        Editor(16, 8, 2);
        int zone = Type("TriggerZone", p => Io(p, -1, 3), "Icon", "Zone", typeof(SpriteRenderer), "", typeof(IOScript), typeof(TriggerZoneScript), typeof(ObjSettingsScript));
        int door = Type("Door", p => Io(p, 1, -1).invertInputOptionId = 2,
            typeof(MeshFilter), typeof(BoxCollider2D), typeof(IOScript), typeof(DoorScript), typeof(ObjSettingsScript));
        int wide = Type("Wide", p => p.GetComponent<ObjSettingsScript>().occupyExtraTiles = new[] { new Vector2(1, 0) }, typeof(ObjSettingsScript));
        Place(zone, 6, 1, 3, 1, 6, 50, 7, 50);
        foreach ((int x, int y) in new[] { (10, 1), (10, 2), (11, 2) }) Place(door, x, y, 1, 1, 2, 60);   // an L of three tiles, inverted
        Place(wide, 4, 4, 0, 6);                    // flipped and turned a quarter: its extra tile (1, 0) lands at (0, -1)
        Play();
        Assert.Equal(At(10, 1).transform, At(11, 2).transform.parent);   // the first tile built leads the group
        Assert.False(At(11, 2).GetComponent<IOScript>().enabled);
        Steps(10);
        Assert.All(new[] { At(10, 1), At(10, 2), At(11, 2) }, tile => Assert.False(tile.GetComponent<BoxCollider2D>().enabled));   // open while channel 1 is off
        PlayerScript.instance.Teleport(new Vector2(12, 2.5f), true);
        Steps(10);
        Assert.All(new[] { At(10, 1), At(10, 2), At(11, 2) }, tile => Assert.True(tile.GetComponent<BoxCollider2D>().enabled));    // and shut while it is on

        Assert.Equal(-1f, At(4, 4).transform.localScale.x);
        Assert.Equal(90f, At(4, 4).transform.rotation.eulerAngles.z, 2);
        Assert.Equal("4x4", Builder.lvl[4, 3]);
        Assert.Equal(wide, Builder.GetTileTypeAsInt(4, 3));
    }
}
