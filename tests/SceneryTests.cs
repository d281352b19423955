/*
 * Checks scenery and presentation behaviour, mostly in the operator's world and sometimes mirrored
 * on a phone. The areas are remote-transform smoothing, the title and credits, the splash and
 * loading scenes, props that react to hits or blasts, the camera rig, the car, the object pool,
 * physics contacts and the boss Bozo. Each test starts a fresh game, then moves objects or presses
 * keys on a world. It advances time in fixed steps and asserts positions, rotations, alphas, audio
 * clips and scene indexes. The static helpers at the end build the shared setups: a joined phone,
 * the showdown's two Bozo copies, a projectile object, and a world's active scene index.
 */
using System.Collections.Generic;
using System.Linq;
using DorneTix.Networking;
using DorneTix.Pooling;
using EllaTo.EasterSquad;
using EllaTo.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Vehicles.Car;
using Xunit;

// Jobs 18 (its rules) to 25: network transform rules, title, splash and loading, scenery, rig helpers,
// the car, the pool despawner, the boss.
public class SceneryTests
{
    // Late data buffered: 0.2 s later it slides between two states; none late: a third of the way to the
    // newest state each frame; past snapPosThreshold it jumps, on either branch.
    [Theory]
    [InlineData(0.2, 0.9f, 0.15f)]
    [InlineData(0, 0.9f, 0.3f)]
    [InlineData(0.2, 5, 5)]
    [InlineData(0, 5, 5)]
    public void ARemoteCopyInterpolatesOrSnapsToAMovedOwner(double delay, float move, float firstStep)
    {
        Game.Start(phones: 1);
        Assert.True(Game.RunUntil(() => Game.Phone(1).Find<GameManager>() != null, 10));
        var mutant = Game.Operator.In(() => PhotonNetwork.Instantiate("Mutant_Mid", Vector3.zero, Quaternion.identity, 0));
        // The owner is marked player controlled before it is moved, and the interpolation checks
        // rely on that setup.
        mutant.GetComponent<NetworkCharacterControllerBase>().playerControlled = true;
        Game.Run(1);
        var id = mutant.GetComponent<PhotonView>().viewID;
        var copy = Game.Phone(1).FindAll<NetworkCharacterControllerBase>().Single(m => m.photonView.viewID == id);
        // The delay is set on the phone's copy, since only the receiving side smooths.
        copy.interpolationDelay = delay;
        // Half a second lets the copy settle at the owner's resting position before the jump.
        Game.Run(0.5f);
        var start = mutant.transform.position.x;
        mutant.transform.position += new Vector3(move, 0, 0);
        // Thirty frames of 1/60 s record half a second of the copy's x offset from where the owner
        // started.
        var offsets = Enumerable.Range(0, 30).Select(_ => { Game.Run(1f / 60); return copy.transform.position.x - start; }).ToArray();
        int moved = System.Array.FindIndex(offsets, x => x > 0.001f);
        // The frame of the first visible move, turned into seconds, must fall near the delay: for
        // 0.2 that is between 0.19 and 0.32 s, and for 0 it is within the first 0.12 s.
        Assert.InRange((moved + 1) / 60.0, delay - 0.01, delay + 0.12);
        // Worked case: with no delay and a move of 0.9, a third of the gap gives a first step of
        // 0.3; with a move of 5 the step is the whole 5.
        Assert.Equal(firstStep, offsets[moved], 2);
        // Whatever the branch, the copy has reached the full move by the last frame.
        Assert.Equal(move, offsets.Last(), 2);
    }

    [Fact]
    public void TheTitleShowsLogoAndCreditsThenFadesOutWhenThePlayerRegisters()
    {
        Game.Start();
        var ui = Game.Operator.Find<UIManager>();
        Game.Run(4.5f);
        // After 4.5 s both the logo and the credits are fully faded in.
        Assert.True(ui.gameLogo.alpha > 0.95f && ui.creditsLabel.alpha > 0.95f);
        Assert.Equal("Programming by the team", ui.creditsLabel.text);
        // The operator's own player registering with the GameManager is what starts the fade-out.
        Assert.True(Game.RunUntil(() => Game.Operator.Find<GameManager>()?.Players.Count == 1, 5));
        Game.Run(4);
        // Four seconds later the logo, the credits and the instructions have all faded away.
        Assert.True(ui.gameLogo.alpha < 0.05f && ui.creditsLabel.alpha < 0.05f && ui.instructionLabel.alpha < 0.05f);
    }

    // A server registers no player of its own: the credits go on, each fading in and out, round and round.
    [Fact]
    public void TheCreditsCycleInOrderAndWrapWhileNobodyJoins()
    {
        Game.Start(NetworkManager.NetworkMode.Server);
        var ui = Game.Operator.Find<UIManager>();
        var alphas = new float[24];
        var output = Game.Output(() =>
        {
            for (int second = 0; second < 24; second++)
            {
                Game.Run(1);
                // Each sample is taken after that whole second has run, so index 5 holds the alpha
                // at six seconds.
                alphas[second] = ui.creditsLabel.alpha;
            }
        });
        var credits = output.Split('\n').Where(line => line.Contains("text Credits")).ToArray();
        // Four changes in 24 s show three credits in turn, then the first again.
        Assert.Equal(new[] { "Programming", "Art", "Music", "Programming" }, credits.Select(line => line.Split(' ')[3]));
        // At six seconds a credit is fully shown, by eight it has mostly faded, and at thirteen
        // the next is fully shown.
        Assert.True(alphas[5] > 0.99f && alphas[7] < 0.2f && alphas[12] > 0.99f);
        Assert.True(ui.gameLogo.alpha > 0.99f);
    }

    [Fact]
    public void JoiningTheLobbyFadesTheTitleOut()
    {
        // Lobby mode joins no room, yet the title still fades out.
        Game.Start(NetworkManager.NetworkMode.Lobby);
        var ui = Game.Operator.Find<UIManager>();
        Game.Run(10);
        Assert.True(ui.gameLogo.alpha < 0.05f && ui.creditsLabel.alpha < 0.05f && ui.instructionLabel.alpha < 0.05f);
    }

    [Fact]
    public void TheSplashFadesAndLoadsTheLoadingSceneWhichLoadsTheGame()
    {
        World.Reset();
        Scenes.Register();
        // Started directly instead of through Game.Start, so the splash scene at build index 0
        // runs first.
        var world = Program.Start("operator", NetworkManager.NetworkMode.Host, false);
        var splash = world.Find<LoadSceneAfterTime>();
        var jingle = splash.audioSources[0];
        Game.Run(0.5f);
        Assert.True(jingle.isPlaying);
        // Half a second in, the splash canvas is half faded in.
        Assert.Equal(0.5f, splash.canvasToFadeInOut.alpha, 1);
        Game.Run(4);
        // At 4.5 s it is on its way out again, and the jingle's volume has dropped with it.
        Assert.Equal(0.5f, splash.canvasToFadeInOut.alpha, 1);
        Assert.Equal(0.5f, jingle.volume, 1);
        Game.Run(0.6f);
        // At 5.1 s the jingle has stopped and its volume is back to 1, but the scene has not
        // changed yet; the load follows within a second.
        Assert.False(jingle.isPlaying);
        Assert.Equal(1, jingle.volume);
        Assert.Equal(0, SceneIndex(world));
        Assert.True(Game.RunUntil(() => SceneIndex(world) == 1, 1));
        var loader = world.Find<LevelLoader>();
        var wheel = loader.loadingWheel.transform;
        // The load takes its time: the bar rises and the wheel turns while the messages change.
        var output = Game.Output(() => Game.Run(1.5f));
        // After 1.5 s of loading the bar stands near half, the wheel has turned, and scene 1 is
        // still active.
        Assert.InRange(loader.scrollBar.size, 0.4f, 0.6f);
        Assert.NotEqual(0f, wheel.eulerAngles.z);
        Assert.Equal(1, SceneIndex(world));
        // Output from both runs is joined, so a loading message logged at any point counts.
        output += Game.Output(() => Game.RunUntil(() => SceneIndex(world) == 2, 1.6f));
        Assert.Contains("operator: text LoadingMessage: ", output);
        Assert.Equal(2, SceneIndex(world));
    }

    [Fact]
    public void AMushroomHitByAProjectileJigglesAndSqueaks()
    {
        Game.Start();
        var mushroom = Game.Operator.Find<Mushroom>();
        Game.Run(0.1f);
        var rest = mushroom.transform.rotation;
        // A bare collider on the Projectile layer, kinematic so it stays where it is put, is
        // enough to count as a hit.
        Game.Operator.In(() =>
        {
            var projectile = new GameObject("Projectile");
            projectile.layer = LayerMask.NameToLayer("Projectile");
            projectile.AddComponent<SphereCollider>().radius = 0.1f;
            projectile.AddComponent<Rigidbody>().isKinematic = true;
            projectile.transform.position = mushroom.transform.position;
        });
        Game.Run(0.1f);
        Assert.True(mushroom.GetComponent<AudioSource>().isPlaying);
        Assert.NotEqual(rest, mushroom.transform.rotation);
        Game.Run(1);
        // One second later the jiggle has died away, leaving the mushroom within a degree of its
        // rest rotation.
        Assert.True(Quaternion.Angle(rest, mushroom.transform.rotation) < 1f);
    }

    [Fact]
    public void ABunnyHitTwentyFiveTimesStretchesAndBangs()
    {
        Game.Start();
        var bunny = Game.Operator.Find<Bunny>();
        var audio = bunny.GetComponent<AudioSource>();
        var projectile = Projectile(Game.Operator, Vector3.one * 50);
        for (int hit = 1; hit <= 25; hit++)
        {
            projectile.transform.position = bunny.transform.position;
            Game.Run(0.05f);
            projectile.transform.position = Vector3.one * 50;
            Game.Run(0.05f);
            // Each hit scales the bunny by 1.05: after 24 hits that is 1.05^24, about 3.225.
            if (hit == 24) Assert.Equal(System.Math.Pow(1.05, 24), bunny.transform.localScale.x, 3);
        }
        Assert.Equal("Stretch", audio.clip.name);
        // The 25th hit brings the scale to about 3.386 and plays the Stretch clip.
        Assert.True(audio.isPlaying && bunny.transform.localScale.x > 3.3f);
        var spot = bunny.transform.position;
        Game.Run(1);
        // A second later the bunny is destroyed, and a Bang effect stands where it was.
        Assert.True(bunny == null);
        Assert.Equal(spot, Game.Operator.Named("Bang(Clone)").transform.position);
    }

    [Fact]
    public void AButterflyWandersWithinItsRangeOfWhereItStarted()
    {
        Game.Start();
        var butterfly = Game.Operator.Find<butterfly>();
        var origin = butterfly.transform.position;
        // 300 steps of 1/30 s watch the butterfly for ten seconds, keeping its greatest distance
        // from the start.
        var farthest = Enumerable.Range(0, 300).Max(_ =>
        {
            Game.Run(1f / 30);
            return Vector3.Distance(origin, butterfly.transform.position);
        });
        // It must travel at least 0.3 but never beyond wanderRange, with a tiny tolerance for
        // rounding.
        Assert.InRange(farthest, 0.3f, butterfly.wanderRange + 1e-4f);
    }

    [Fact]
    public void TheBarnDoorOpensForAnEnemyOnlyAndClosesThreeSecondsAfterItsLastVisit()
    {
        Game.Start();
        var door = Game.Operator.Find<DoorController>();
        var audio = door.GetComponent<AudioSource>();
        var visitor = Projectile(Game.Operator, door.transform.position);
        Game.Run(1);
        // A projectile standing in the doorway for a second leaves the door shut.
        Assert.Equal(0, door.doorObject.transform.localEulerAngles.y, 3);
        // The visitor leaves, changes to the Enemy layer and comes back, so its new layer enters
        // as a fresh visit.
        visitor.transform.position = Vector3.one * 50;
        visitor.layer = LayerMask.NameToLayer("Enemy");
        Game.Run(0.1f);
        visitor.transform.position = door.transform.position;
        Game.Run(2);
        Assert.Equal(110, door.doorObject.transform.localEulerAngles.y, 0);
        Assert.Equal("DoorOpen", audio.clip.name);
        visitor.transform.position = Vector3.one * 50;
        // A second visit about 2.1 s after the first restarts the three-second count.
        Game.Run(0.1f);
        visitor.transform.position = door.transform.position;
        Game.Run(2.5f);
        // 2.5 s after that last visit the door is still open, although more than three seconds
        // have passed since the first.
        Assert.Equal(110, door.doorObject.transform.localEulerAngles.y, 0);
        Game.Run(2.5f);
        Assert.Equal("DoorClose", audio.clip.name);
        // Five seconds after the last visit the door has closed, playing DoorClose.
        Assert.True(door.doorObject.transform.localEulerAngles.y < 5);
    }

    // A blast (barrel, laser or story) shakes a crate about where it stands; a second blast mid-shake keeps that spot.
    [Fact]
    public void ACrateJigglesAfterABlastAndSettlesWhereItStood()
    {
        Game.Start();
        var crate = Game.Operator.Find<ExplodeReact>();
        var rest = crate.transform.localPosition;
        crate.ReactToExplosion();
        Game.Run(0.3f);
        var shaken = crate.transform.localPosition;
        // Each axis may move by up to 0.35, so the largest offset is the diagonal 0.35 × √3, about
        // 0.61.
        Assert.InRange(Vector3.Distance(rest, shaken), 0.05f, 0.35f * Mathf.Sqrt(3));
        crate.ReactToExplosion(0.2f);
        Game.Run(0.5f);
        // After the second blast settles, the crate is within 0.02 of its first rest spot.
        Assert.True(Vector3.Distance(rest, crate.transform.localPosition) < 0.02f);
    }

    [Fact]
    public void ABushShakenByAMutantLeavingItJigglesOnEveryDevice()
    {
        Game.Start(phones: 1);
        Assert.True(Game.RunUntil(() => Game.Phone(1).Find<GameManager>() != null, 10));
        // F5 on the operator is what sends a mutant through the bushes.
        Game.Operator.Press(KeyCode.F5);
        Game.Run(0.3f);
        // For each world, gathers the view ids of bushes whose audio is playing. The test treats
        // index 0 as the operator and index 1 as the phone.
        var shaken = World.All.Select(world => world.FindAll<Bush>().Where(b => b.GetComponent<AudioSource>().isPlaying)
            .Select(b => b.photonView.viewID).ToArray()).ToArray();
        Assert.NotEmpty(shaken[0]);
        // The same bushes shake on both devices.
        Assert.Equal(shaken[0], shaken[1]);
        var bush = Game.Phone(1).FindAll<Bush>().First(b => b.photonView.viewID == shaken[0][0]);
        Assert.True(Quaternion.Angle(Quaternion.identity, bush.transform.rotation) > 0.1f);
        Game.Run(1);
        // A bush at rest is expected at the identity rotation, so a second later it has swung back
        // to within half a degree.
        Assert.True(Quaternion.Angle(Quaternion.identity, bush.transform.rotation) < 0.5f);
    }

    // The operator's rig: the free camera and its controller, the shader LOD option, the dollies on the lead car.
    [Fact]
    public void TheFreeCameraFliesWhileMouse0IsHeldAndTheDolliesWatchTheTrain()
    {
        Game.Start();
        // Zeroed first, so the later 1001 and 1000 can only come from the shader LOD option.
        Shader.globalMaximumLOD = 0;
        var free = Game.Operator.Find<CameraMover>().transform;
        var controller = Game.Operator.Find<OVRControllerRotation>().transform;
        controller.localRotation = Quaternion.Euler(0, 40, 0);
        var start = free.position;
        Game.Operator.Hold(KeyCode.Mouse0);
        Game.Run(1);
        Game.Operator.Release(KeyCode.Mouse0);
        Game.Run(0.5f);
        // One second with Mouse0 held moves the camera 5 units forward, and the extra half second
        // shows it stops once released.
        Assert.True(Vector3.Distance(start + free.forward * 5, free.position) < 0.01f);
        Assert.True(Quaternion.Angle(free.rotation, controller.rotation) < 0.01f);
        // The shadows setting changes the global LOD from 1001 to 1000.
        Assert.Equal(1001, Shader.globalMaximumLOD);
        Game.Operator.Find<THSOptions>().noShadowsMode = true;
        Game.Run(0.1f);
        Assert.Equal(1000, Shader.globalMaximumLOD);
        var cameras = Game.Operator.Find<CameraManager>();
        foreach (var dolly in cameras.cameraDollies.Select(d => d.transform))
            Assert.True(Vector3.Angle(dolly.forward, cameras.dollyTarget.transform.position - dolly.position) < 7);
    }

    // The phone's gun follows its controller, turned by its seat (here as at a bend) and rotationYFix; its head
    // turns its body's yaw only; its copy on the operator takes pitch and yaw only, and the copy's hands and neck
    // follow that gun.
    [Fact]
    public void APhonesGunAimReachesItsCopyThroughTheBridgeAndItsHandsAndNeckFollow()
    {
        var phone = StartWithAPhone();
        var gun = phone.Find<DayDreamRotation>();
        var head = phone.Find<RotationSync>();
        phone.In(() => GvrControllerInput.Orientation = Quaternion.Euler(10, 20, 30));
        gun.parent.rotation = Quaternion.Euler(0, 30, 0);
        head.transform.rotation = Quaternion.Euler(25, 50, 0);
        Game.Run(1);
        // Yaw 140 is the controller's 20, plus the seat's 30, plus a further 90 that the test
        // expects from rotationYFix; pitch and roll pass through.
        Assert.True(Quaternion.Angle(Quaternion.Euler(10, 140, 30), gun.transform.rotation) < 0.1f);
        // From the head's (25, 50, 0) the target keeps yaw 50 only.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 50, 0), head.target.rotation) < 0.1f);
        // The operator's copy of the gun owned by player 2, the phone.
        var copy = Game.Operator.FindAll<NetworkTransformTarget>().Single(t => t.GetComponentInParent<PhotonView>().ownerId == 2).transform;
        // The copy drops the roll of 30 and keeps pitch 10 and yaw 140.
        Assert.True(Quaternion.Angle(Quaternion.Euler(10, 140, 0), copy.rotation) < 0.1f);
        var animator = copy.parent.GetComponentInChildren<Animator>();
        var grips = copy.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Grip")).ToArray();
        // The first grip drives the right hand's IK goal and the second the left's, with the left
        // weighted fully.
        Assert.Equal(grips[0].position, animator.GetIKPosition(AvatarIKGoal.RightHand));
        Assert.Equal(grips[1].position, animator.GetIKPosition(AvatarIKGoal.LeftHand));
        Assert.Equal(1, animator.GetIKPositionWeight(AvatarIKGoal.LeftHand));
        // The neck bone's rotation matches the copy's aim.
        Assert.True(Quaternion.Angle(copy.rotation, copy.parent.GetComponentInChildren<IKBoneController>().transform.rotation) < 0.1f);
    }

    [Fact]
    public void TheCarTurnsWithTheRightArrowAndDrivesWithTheUpArrow()
    {
        Game.Start();
        var car = Game.Operator.Find<CarUserControl>();
        var start = car.transform.position;
        Game.Operator.Hold(KeyCode.RightArrow);
        Game.Run(0.5f);
        Assert.True(car.transform.eulerAngles.y > 10);
        // Half a second of right arrow turns the car more than 10 degrees without moving it.
        Assert.Equal(start, car.transform.position);
        Game.Operator.Release(KeyCode.RightArrow);
        Game.Operator.Hold(KeyCode.UpArrow);
        // The heading is taken after the turn, so the drive is measured along the new forward
        // direction.
        var heading = car.transform.forward;
        Game.Run(1);
        Assert.True(Vector3.Dot(car.transform.position - start, heading) > 1);
    }

    [Fact]
    public void APooledObjectGoesBackAfterItsTimeLeavingItsEffect()
    {
        Game.Start();
        // The test first runs six seconds before spawning; the physics test below does the same.
        Game.Run(6);
        var egg = Game.Operator.In(() => SmartPool.Spawn("Egg_Blue"));
        // Gravity is off so the egg stays at (3, 2, 1) and its pop can be checked there.
        egg.GetComponent<Rigidbody>().useGravity = false;
        egg.transform.position = new Vector3(3, 2, 1);
        Game.Run(2.9f);
        Assert.True(egg.activeSelf);
        Game.Run(0.2f);
        // Alive at 2.9 s and gone by 3.1 s, so the egg returns to the pool at about three seconds.
        Assert.False(egg.activeSelf);
        var pop = Game.Operator.FindAll<PoolObjectDespawner>().Single(d => d.name == "EggPop");
        Assert.Equal(new Vector3(3, 2, 1), pop.transform.position);
    }

    // A body stops on a static collider on the side it came from, even one it passed the middle of in a step,
    // and loses its speed into it; friction brings it to rest on the ground; a trigger does not stop it. An egg
    // dropped so pops on the ground.
    [Fact]
    public void ABodyStopsOnAStaticColliderOnTheSideItCameFromAndComesToRestOnTheGround()
    {
        Game.Start();
        Game.Run(6);
        var egg = Game.Operator.In(() =>
        {
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(5, 1, 1);
            wall.AddComponent<BoxCollider>().size = new Vector3(0.2f, 2, 2);
            var mist = new GameObject("Mist");
            mist.transform.position = new Vector3(4, 1, 1);
            var trigger = mist.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            // The Mist trigger sits at x 4, in the egg's path, and the wall's near face is at x
            // 4.9.
            return SmartPool.Spawn("Egg_Blue");
        });
        var body = egg.GetComponent<Rigidbody>();
        egg.transform.position = new Vector3(3, 1, 1);
        body.velocity = new Vector3(35, 0, 0);
        // At 35 units/s one 0.1 s step would carry the egg from x 3 to 6.5, through the trigger
        // and past the wall's middle at 5.
        Game.Operator.Step(0.1f);
        // It stops at 4.7 instead: the wall's face at 4.9 less the egg's 0.2, the same 0.2 it
        // rests at above the ground.
        Assert.Equal(4.7f, egg.transform.position.x, 3);
        Assert.Equal(0, body.velocity.x);
        // The x speed is gone while gravity already pulls it down.
        Assert.True(body.velocity.y < 0);
        body.velocity = new Vector3(0, 0, -1);
        Game.Run(1);
        Assert.Equal(0.2f, egg.transform.position.y, 3);
        Assert.Equal(Vector3.zero, body.velocity);
        // Started at z 1 moving at −1 per second, friction stops it before it reaches 0.
        Assert.InRange(egg.transform.position.z, 0, 1);
        Assert.True(Game.RunUntil(() => !egg.activeSelf, 2.5f));
        var pop = Game.Operator.FindAll<PoolObjectDespawner>().Single(d => d.name == "EggPop");
        Assert.Equal(0.2f, pop.transform.position.y, 3);
    }

    // With taunts made certain whenever Bozo may taunt, he first tells his story line whole, then taunts: each
    // clip chosen on the master and heard alike on every device.
    [Fact]
    public void BozoTellsHisStoryThenTauntsAlikeOnEveryDeviceAndFallsAsARagdollOnR()
    {
        var bozos = ShowdownBozos();
        var heard = new[] { new List<string>(), new List<string>() };
        var playing = new bool[2];
        foreach (var bozo in bozos) bozo.playActionChance = 1;
        // 18 × 60 frames of 1/60 s give the showdown 18 seconds.
        for (int frame = 0; frame < 18 * 60; frame++)
        {
            Game.Run(1f / 60);
            for (int i = 0; i < 2; i++)
            {
                // A clip is recorded when playback starts, so a long clip counts once.
                if (bozos[i].audioSource.isPlaying && !playing[i]) heard[i].Add(bozos[i].audioSource.clip.name);
                playing[i] = bozos[i].audioSource.isPlaying;
            }
        }
        Assert.Equal(heard[0], heard[1]);
        Assert.Equal("Bozo_Showdown_Story", heard[0][0]);
        // At least three clips: the story, then only taunts; the message lists what was heard if
        // this fails.
        Assert.True(heard[0].Count >= 3 && heard[0].Skip(1).All(clip => clip.StartsWith("Taunt")), string.Join(" ", heard[0]));
        var bones = bozos[0].GetComponentsInChildren<Rigidbody>();
        // Before R the ragdoll bones are held by the animation: kinematic and without gravity.
        Assert.All(bones, b => Assert.True(b.isKinematic && !b.useGravity));
        Game.Operator.Press(KeyCode.R);
        Game.Run(0.5f);
        Assert.False(bozos[0].GetComponent<Animator>().enabled);
        Assert.All(bones, b => Assert.True(!b.isKinematic && b.useGravity && b.transform.localPosition != Vector3.up));
    }

    // Scared, dying, story lines and taunts come from the master only: a phone asking, or rolling a certain taunt
    // while the master rolls none, changes nothing anywhere.
    [Fact]
    public void OnlyTheMasterMakesBozoScaredDieSpeakOrTaunt()
    {
        var bozos = ShowdownBozos();
        bozos[0].playActionChance = 0;
        bozos[1].playActionChance = 1;
        // The master may taunt but, with chance 0, never does; the phone's copy has chance 1.
        Game.Operator.In(() => bozos[0].SetCanTaunt(true));
        // The phone is tried first, so its calls are checked before the master's calls set
        // anything.
        foreach (var (world, bozo, expected) in new[] { (Game.Phone(1), bozos[1], false), (Game.Operator, bozos[0], true) })
        {
            world.In(() => { bozo.GoScared(); bozo.Die(); bozo.TriggerStoryAudio(0); });
            Game.Run(0.1f);
            foreach (var b in bozos)
            {
                var animator = b.GetComponent<Animator>();
                // After the phone's calls nothing is set on either copy; after the master's,
                // Frightened, Die and audio are all set on both.
                Assert.Equal(new[] { expected, expected, expected }, new[] { animator.GetBool("Frightened"), animator.GetBool("Die"), b.audioSource.isPlaying });
            }
        }
    }

    static World StartWithAPhone()
    {
        // Waits for both players to be registered, then presses P on the operator and runs a
        // second before the gun tests.
        Game.Start(phones: 1);
        Assert.True(Game.RunUntil(() => Game.Phone(1).Find<GameManager>()?.Players.Count == 2, 10));
        Game.Operator.Press(KeyCode.P);
        Game.Run(1);
        return Game.Phone(1);
    }

    // The operator's X starts the showdown: Bozo appears 3 s later on every device.
    static BozoAnimator[] ShowdownBozos()
    {
        Game.Start(phones: 1);
        Assert.True(Game.RunUntil(() => Game.Phone(1).Find<GameManager>()?.Players.Count == 2, 10));
        Game.Operator.Press(KeyCode.X);
        Game.Run(3.5f);
        // One Bozo per world; the tests treat index 0 as the operator's and index 1 as the
        // phone's.
        return World.All.Select(world => world.Find<BozoAnimator>()).ToArray();
    }

    static int SceneIndex(World world)
    {
        return world.In(() => SceneManager.GetActiveScene().buildIndex);
    }

    static GameObject Projectile(World world, Vector3 position)
    {
        // The same bare kinematic collider on the Projectile layer as the mushroom test builds,
        // here returned so tests can move it.
        return world.In(() =>
        {
            var projectile = new GameObject("Projectile");
            projectile.layer = LayerMask.NameToLayer("Projectile");
            projectile.AddComponent<SphereCollider>().radius = 0.1f;
            projectile.AddComponent<Rigidbody>().isKinematic = true;
            projectile.transform.position = position;
            return projectile;
        });
    }
}
