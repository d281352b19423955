// The game scene, built in code: everything the game's files look up or have wired. The village
// station is at the origin; the track is a loop A(0,-20) B(0,20) C(20,20) D(20,-20) that the train
// runs from A towards B; the factory with the boss laser lies inside the loop near D.
using System.Collections.Generic;
using DorneTix.CameraTools;
using DorneTix.Networking;
using DorneTix.PathFinding;
using DorneTix.Pooling;
using EllaTo.EasterSquad;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The four character names drive the player configs, emitter configs, game-manager settings
    /// and selection previews below. Each name must also be a key in the fire table in Player, or
    /// that lookup throws.
    /// </summary>
    static readonly string[] Characters = { "Bunny", "Chick", "Lamb", "Robot" };
    /// <summary>
    /// Each character gets one material per skin, named character_skin, which makes 4 × 3 = 12
    /// materials in MasterObjects, for example "Lamb_Black".
    /// </summary>
    static readonly string[] Skins = { "White", "Brown", "Black" };
    /// <summary>
    /// Shared effect and pointer prefabs, filled at the start of Game. Mutant, Egg, Projectile and
    /// the selection, lobby and victory screens read them, so these fields must be set before those
    /// builders run, or the builders pick up null.
    /// </summary>
    static GameObject impact, eggPop, mutantDeath, gvrPointer;
    /// <summary>
    /// Prefab and pool-size pairs collected by Pooled during the whole build. They are turned into
    /// SmartPools only by the loop at the end of Game, so a prefab registered after that loop would
    /// get no pool.
    /// </summary>
    static readonly List<(GameObject prefab, int size)> pooled = new List<(GameObject, int)>();

    /// <summary>
    /// Builds the scene in a fixed order. Effects come first, then the train, which yields the lead
    /// car, and the cameras that follow it. Music, paths, mutants and character selection follow,
    /// then the network prefabs, UI, story and scenery, and finally one pool per registered prefab.
    /// </summary>
    static void Game()
    {
        // Shared static state is reset first, so a second build does not keep the previous build's
        // pool list.
        sceneViewId = 0;
        pooled.Clear();
        var device = World.Current.Service<Device>();
        prefabs = Go("Prefabs").transform;
        // The Prefabs holder is switched off here, before anything is built.
        prefabs.gameObject.SetActive(false);
        // The ground is centred at x 10, the middle of the loop's x range 0 to 20, half a unit
        // below zero, and Box is given 80, 1 and 80.
        var ground = Go("Ground", null, 10, -0.5f, 0);
        Box(ground, 80, 1, 80);
        var error = Go("ErrorMarker");
        error.tag = "ERROR";
        error.AddComponent<MeshRenderer>().enabled = false;

        // Pointer prefab shared by the character selection, the lobby and the victory screen, all
        // of which are built later in Game.
        gvrPointer = Prefab("GvrPointer");
        // Every projectile made by Projectile points at impact, so impact must exist before
        // Mutants and Player run; 30 impacts are pooled.
        impact = Pooled(Effect("Impact", 1), 30);
        // One pop for each egg that can pop: Egg_Blue, Egg_Gold and FactoryEgg (8 + 8 + 10).
        eggPop = Pooled(Effect("EggPop", 1), 26);
        // The death effect for every mutant built by Mutant. It is given 2 seconds, where impact
        // and pop get 1.
        mutantDeath = Pooled(Effect("MutantDeath", 2), 10);
        // The sound is a child of the death effect, so each pooled death carries its own
        // AudioSource with this clip.
        Go("Fart", mutantDeath).AddComponent<AudioSource>().clip = Clip("Fart", 1);
        var network = Go("NetworkManager", null, -4, 0, 0);
        var manager = network.AddComponent<NetworkManager>();
        // Mode and offline flag come straight from the Device service looked up above.
        manager.networkMode = device.mode;
        manager.offlineMode = device.offline;
        manager.autoConnect = manager.autoConnectRetry = manager.autoSpawnPlayer = true;
        manager.allowMasterClientSwitch = false;
        manager.roomName = RoomName;
        // The connector sits on the same object under which the pools are created at the end of
        // Game.
        network.AddComponent<PunPoolConnector>();

        // The train must be built first, because its lead car is the follow target for the cameras
        // and the distance-check transform for the paths.
        var train = Train(out var leadCar);
        var cameras = Cameras(leadCar);
        var music = Music();
        var paths = Paths(leadCar);
        Mutants();
        // Character selection needs the select camera made by Cameras, so it comes after it.
        var selection = CharacterSelection(cameras);
        // The player, game manager and spawn-point prefabs are registered for pooling here and
        // handed to the network manager. The last two are master-client scene objects with a pool
        // of one each.
        manager.playerPrefab = Pooled(Player(), 6);
        manager.masterClientSceneObjects.Add(Pooled(MasterObjects(), 1));
        manager.masterClientSceneObjects.Add(Pooled(SpawnPoints(), 1));
        Scene<NetworkSpawner>(Go("NetworkSpawner"));

        var ui = Go("UI").AddComponent<UIManager>();
        ui.networkManager = manager;
        ui.uiCamera = Go("UICamera", ui.gameObject).AddComponent<Camera>();
        ui.gameLogo = Go("Logo", ui.gameObject).AddComponent<UITexture>();
        // Logo and credits start at alpha 0, fully transparent, and only the instruction label
        // gets text.
        ui.gameLogo.alpha = 0;
        ui.creditsLabel = Go("Credits", ui.gameObject).AddComponent<UILabel>();
        ui.creditsLabel.alpha = 0;
        ui.instructionLabel = Go("Instructions", ui.gameObject).AddComponent<UILabel>();
        ui.instructionLabel.text = "Press C to connect";
        ui.credits.AddRange(new[] { "Programming by the team", "Art by the team", "Music by the team" });
        // Lobby and Story both hang objects off camera objects made in Cameras. Story also takes
        // the train, music, paths and selection built above.
        Lobby(cameras);
        Story(cameras, train, music, paths, selection);
        Scenery();
        Go("HardReset").AddComponent<GameHardReset>();
        Go("Settings").AddComponent<THSOptions>();
        // Spare free camera at (-6, 3, -16). Its Camera is disabled, and both the mover and the
        // controller rotation act on its own transform.
        var free = Go("FreeCamera", null, -6, 3, -16);
        free.AddComponent<Camera>().enabled = false;
        free.AddComponent<CameraMover>().cameraObject = free.transform;
        Go("OVRController", free).AddComponent<OVRControllerRotation>().controllerTransform = free.transform;
        // One prepared pool per network prefab and effect, under the NetworkManager's PunPoolConnector.
        foreach (var (prefab, size) in pooled)
        {
            // Pools are named Pool_ plus the prefab name and parented to the network object, each
            // with the size given to Pooled.
            var pool = Go("Pool_" + prefab.name, network).AddComponent<SmartPool>();
            pool.prefab = prefab;
            pool.size = size;
        }
    }

    /// <summary>
    /// Registers a prefab for pooling and returns it unchanged, so a call can wrap a builder
    /// inline. Calling it twice with one prefab adds two entries and so two pools.
    /// </summary>
    static GameObject Pooled(GameObject prefab, int size)
    {
        pooled.Add((prefab, size));
        return prefab;
    }

    /// <summary>
    /// Builds an effect prefab whose despawner is given the seconds passed in, with a particle
    /// child and an audio source.
    /// </summary>
    static GameObject Effect(string name, float seconds)
    {
        var effect = Prefab(name);
        effect.AddComponent<PoolObjectDespawner>().deSpawnTime = seconds;
        Go("Particles", effect).AddComponent<ParticleSystem>();
        Audio(effect, 1);
        return effect;
    }

    /// <summary>
    /// Builds three cars on one track list, four seats, four score displays, two HQ screens and the
    /// HQ clips, plus the story triggers laid along the loop. The first car comes back through
    /// leadCar.
    /// </summary>
    static TrainController Train(out GameObject leadCar)
    {
        var root = Go("Train");
        var train = Scene<TrainController>(root);
        train.travelSpeedMax = 4;
        train.audioWheels = Audio(Go("WheelsAudio", root), 4);
        train.audioWheels.loop = train.audioWheels.playOnAwake = true;
        train.audioWhistle = Audio(Go("Whistle", root), 2);
        // The four loop corners at height 0.5, in the order A, B, C, D. The same list object is
        // assigned to every car.
        var track = new List<Vector3> { new Vector3(0, 0.5f, -20), new Vector3(0, 0.5f, 20), new Vector3(20, 0.5f, 20), new Vector3(20, 0.5f, -20) };
        // An out parameter must be assigned on every path; the loop sets it when i is 1.
        leadCar = null;
        for (int i = 1; i <= 3; i++)
        {
            var car = Go("Car" + i, root);
            var spline = car.AddComponent<SplineController>();
            spline.track = track;
            train.cars.Add(spline);
            Go("Wheels", car).AddComponent<Animator>();
            // Car 1 is the lead car: it gets a box and the StoryEventReceiver but no seats, and
            // continue skips the seat loop.
            if (i == 1)
            {
                leadCar = car;
                Box(car, 2, 2, 3, true);
                car.AddComponent<StoryEventReceiver>();
                continue;
            }
            // Cars 2 and 3 get two seats each, at x -0.5 and 0.5 (s - 0.5 for s of 0 and 1). Names
            // come from the running anchor count, so they run Seat1 to Seat4 across both cars.
            for (int s = 0; s < 2; s++)
                train.playerAnchors.Add(Go("Seat" + (train.playerAnchors.Count + 1), car, s - 0.5f, 0, 0).transform);
        }
        // One score display per seat, numbered 1 to 4 and filled with placeholder text. The number
        // suffix keeps the labels apart from the Final set built in Story.
        for (int i = 1; i <= 4; i++)
        {
            var display = Go("ScoreDisplay" + i, root).AddComponent<ScoreDisplay>();
            ScoreTexts(display, i.ToString());
            display.textScore.text = "000000";
            foreach (var text in new[] { display.textMutantsLargeCarrier, display.textMutantsLargeThrower, display.textMutantsMediumCarrier, display.textMutantsSmall, display.textEggsSaved })
                text.text = "X 00000";
            train.playerScoreUI.Add(display);
        }
        // Two HQ screens, each with an audio source, start switched off.
        for (int i = 1; i <= 2; i++)
        {
            var screen = Go("HQScreen" + i, root);
            screen.AddComponent<AudioSource>();
            screen.SetActive(false);
            train.playerScreens.Add(screen);
        }
        // Clips land in hqAudio in this order, so positions 0 to 3 hold Intro, Forest, Tunnels and
        // Showdown.
        foreach (var (name, seconds) in new[] { ("HQ_Intro", 9f), ("HQ_Forest", 7f), ("HQ_Tunnels", 5f), ("HQ_Showdown", 6f) })
            train.hqAudio.Add(Clip(name, seconds));
        // Story triggers along the track, as the train passes them.
        Trigger(0, 0, StoryEventTrigger.TriggerActionType.TrainWhistle);
        // Triggers at x 0 sit on the A to B leg, those at z 20 on the B to C leg and those at x 20
        // on the C to D leg. The train therefore meets them in the order written: whistle, near
        // miss, music, acts 3 and 4, HQ audio, camera off, slow down, act 5.
        Trigger(0, 6, StoryEventTrigger.TriggerActionType.DoNearMiss);
        Trigger(0, 10, StoryEventTrigger.TriggerActionType.TriggerMusicChange).musicMode = MusicManager.GameMusicMode.Act2b_Ruins;
        Trigger(0, 14, StoryEventTrigger.TriggerActionType.StartAct).gameAct = StoryManager.GameAct.Act3_FactoryEntrance;
        Trigger(10, 20, StoryEventTrigger.TriggerActionType.StartAct).gameAct = StoryManager.GameAct.Act4_FactoryTunnels;
        // Value 2 is the third entry filled into hqAudio above, HQ_Tunnels.
        Trigger(15, 20, StoryEventTrigger.TriggerActionType.TriggerHQAudio).hqAudio = 2;
        Trigger(20, 12, StoryEventTrigger.TriggerActionType.DisableTrainCamera);
        // Drops the train from its travelSpeedMax of 4 to 1.5 just before the showdown trigger at
        // (20, 0).
        Trigger(20, 6, StoryEventTrigger.TriggerActionType.SetTrainSpeed).trainSpeed = 1.5f;
        Trigger(20, 0, StoryEventTrigger.TriggerActionType.StartAct).gameAct = StoryManager.GameAct.Act5_ShowDown;
        return train;
    }

    /// <summary>
    /// Places a trigger object with a 3 × 3 × 3 box at (x, 0.5, z), the height of the track points.
    /// It returns the new action so the caller can set the one extra field its type uses.
    /// </summary>
    static StoryEventTrigger.TriggerAction Trigger(float x, float z, StoryEventTrigger.TriggerActionType type)
    {
        var go = Go("Trigger_" + type, null, x, 0.5f, z);
        Box(go, 3, 3, 3, true);
        var trigger = go.AddComponent<StoryEventTrigger>();
        trigger.triggerAction = new StoryEventTrigger.TriggerAction { actionType = type };
        return trigger.triggerAction;
    }

    /// <summary>
    /// Adds the six score labels to a display. The suffix keeps the names apart: "1" to "4" on the
    /// train and "Final" on the game-over canvas.
    /// </summary>
    static void ScoreTexts(ScoreDisplay display, string suffix)
    {
        var go = display.gameObject;
        display.textScore = Label("Score" + suffix, go);
        display.textMutantsLargeCarrier = Label("LargeCarriers" + suffix, go);
        display.textMutantsLargeThrower = Label("LargeThrowers" + suffix, go);
        display.textMutantsMediumCarrier = Label("MediumCarriers" + suffix, go);
        display.textMutantsSmall = Label("Crawlers" + suffix, go);
        display.textEggsSaved = Label("EggsSaved" + suffix, go);
    }

    /// <summary>
    /// Builds the fader prefab and the village, train, select and lobby cameras. It adds four
    /// dollies aimed along the lead car, ten cinematic shots, two battle cameras and the birds.
    /// </summary>
    static CameraManager Cameras(GameObject leadCar)
    {
        var root = Go("Cameras");
        var cameras = Scene<CameraManager>(root);
        var fader = Prefab("CameraFader");
        fader.AddComponent<CameraFader>();
        fader.AddComponent<MeshRenderer>().sharedMaterial = new Material("Fade");
        cameras.cameraFaderPrefab = fader;
        var village = Cam("CameraVillage", root, -6, 4, -14, new Vector3(0, 0, -8));
        village.gameObject.AddComponent<PostProcessingBehaviour>();
        cameras.cameraVillage = village.gameObject;
        // The train camera is made a child of the lead car, so it moves with the train.
        cameras.cameraTrain = Cam("CameraTrain", leadCar, 0, 3, -6, leadCar.transform.position).gameObject;
        cameras.cameraSelect = Cam("CameraSelect", root, -20, 2, 24, new Vector3(-20, 1, 30)).gameObject;
        // The lobby is an empty holder with its camera as a child, and it is switched off; Lobby
        // later puts its canvas under it.
        cameras.cameraLobby = Go("CameraLobby", root, -30, 2, 0);
        Cam("LobbyCamera", cameras.cameraLobby, 0, 0, 0, new Vector3(-30, 2, 5));
        cameras.cameraLobby.SetActive(false);
        cameras.dollyTarget = leadCar;
        // Dollies sit outside the four loop corners, 4 units out in x and 2 in z; for example,
        // corner A (0, -20) gives (-4, 3, -22).
        foreach (var (x, z) in new[] { (-4f, -22f), (-4f, 22f), (24f, 22f), (24f, -22f) })
        {
            var dolly = Cam("Dolly" + (cameras.cameraDollies.Count + 1), root, x, 3, z, Vector3.zero);
            dolly.gameObject.AddComponent<DollyCamera>();
            cameras.cameraDollies.Add(dolly.gameObject);
        }
        // Ten shot points, one per cinematic, where entries 3 and 4, and entries 6 and 8, repeat
        // the same point.
        var shots = new[] { new Vector3(6, 0, -4), new Vector3(0, 0, -8), new Vector3(8, 0, 14), new Vector3(5, 0, 22), new Vector3(5, 0, 22),
            new Vector3(16, 0, -12), new Vector3(10, 0, -4), new Vector3(13, 6, -2), new Vector3(10, 0, -4), new Vector3(14, 0, -8) };
        for (int i = 0; i < shots.Length; i++)
        {
            var group = Go("Cinematics" + i, root);
            var rig = Go("Rig" + i, group);
            // Each cinematic camera gets coordinates 4 back in x and z from its shot at height 2,
            // with the shot itself as the last argument. For example, shot 0 at (6, 0, -4) gives
            // (2, 2, -8), and the list index is the shot number.
            cameras.cameraCinematics.Add(Cam("Cinematic" + i, rig, shots[i].x - 4, 2, shots[i].z - 4, shots[i]).gameObject);
            // The group is switched off after its camera is added, so every cinematic starts
            // inactive.
            group.SetActive(false);
        }
        for (int i = 1; i <= 2; i++)
            cameras.cameraFinalBattle.Add(Cam("BattleCam" + i, root, 6 + 8 * i, 3, -14, new Vector3(13, 2, -6)).gameObject);
        var birds = Go("Birds").AddComponent<lb_BirdController>();
        cameras.birdController = birds;
        return cameras;
    }

    /// <summary>
    /// Fills one music state per enum value, in enum order. Every mode but NONE gets a Music_ clip
    /// built with 60 that loops, except Victory, which plays once.
    /// </summary>
    static MusicManager Music()
    {
        var root = Go("Music");
        var music = Scene<MusicManager>(root);
        // NONE is silence: a state with no clip.
        foreach (MusicManager.GameMusicMode mode in System.Enum.GetValues(typeof(MusicManager.GameMusicMode)))
            music.musicStates.Add(mode == MusicManager.GameMusicMode.NONE ? new MusicManager.MusicState { musicMode = mode, maxVolume = 0 }
                : new MusicManager.MusicState { musicMode = mode, musicClip = Clip("Music_" + mode, 60), loop = mode != MusicManager.GameMusicMode.Victory });
        // Two channels, A and B, each holding only an AudioSource.
        foreach (var channel in new[] { "MusicChannelA", "MusicChannelB" })
            music.musicChannels.Add(new MusicManager.MusicChannel { audioSource = Go(channel, root).AddComponent<AudioSource>() });
        return music;
    }

    // Paths in groups 0 to 4, each from a bush towards the track, where the train is in that act.
    static PathManager Paths(GameObject leadCar)
    {
        var root = Go("Paths");
        var paths = root.AddComponent<PathManager>();
        // Paths measure their distance from the lead car.
        paths.distanceCheckTransform = leadCar.transform;
        // Each route is (group, start x, start z, end x, end z). Groups 0 to 2 run from x 12
        // towards the x 0 leg, and groups 3 and 4 from x 8 or 10 towards the x 20 leg.
        var routes = new[]
        {
            (0, 12f, -11.3f, 1.5f, -11.3f), (0, 12f, -9.5f, 1.5f, -9.5f), (0, 12f, -7f, 1.5f, -7f),
            (1, 12f, 0f, 1.5f, 0f), (1, 12f, 5f, 1.5f, 5f), (1, 12f, 10f, 1.5f, 10f),
            (2, 12f, 15f, 1.5f, 15f), (2, 12f, 18f, 1.5f, 18f), (2, 5f, 27f, 3f, 21.5f),
            (3, 8f, 16f, 18.5f, 16f), (3, 8f, 10f, 18.5f, 10f), (3, 8f, 4f, 18.5f, 4f),
            (4, 8f, -2f, 18.5f, -2f), (4, 8f, -6f, 18.5f, -6f), (4, 10f, -10f, 18.5f, -9f)
        };
        foreach (var (group, x0, z0, x1, z1) in routes)
        {
            // The name uses the child count of Paths before this path is added, and points are
            // parented to the path rather than the root. Names therefore run from Path0 to Path14.
            var go = Go("Path" + root.transform.childCount, root, x0, 0, z0);
            var path = go.AddComponent<Path>();
            path.pathGroup = group;
            var start = new Vector3(x0, 0, z0);
            var end = new Vector3(x1, 0, z1);
            // Three points at t of 0, 0.5 and 1; the first route gives x 12, 6.75 and 1.5, all at
            // z -11.3.
            for (int i = 0; i < 3; i++)
            {
                // Each point is created unparented, placed in world space, then parented with its
                // world position kept. It therefore stays on the route even though the path object
                // itself sits at the start.
                var point = Go("Point" + i);
                point.transform.position = Vector3.Lerp(start, end, i / 2f);
                point.transform.SetParent(go.transform, true);
                path.pathPoints.Add(point.transform);
            }
            // One bush goes half a unit in +x from the start and another one unit beyond the end
            // along the route's x direction: 1.5 - 1 = 0.5 for groups 0 to 2, and 18.5 + 1 = 19.5
            // for groups 3 and 4.
            Bush(start + new Vector3(0.5f, 0, 0));
            Bush(end + new Vector3(x1 > x0 ? 1 : -1, 0, 0));
        }
        return paths;
    }

    /// <summary>
    /// A bush is a Bush scene object with an audio source at the given world position.
    /// </summary>
    static void Bush(Vector3 position)
    {
        var bush = Go("Bush", null, position.x, position.y, position.z);
        Scene<Bush>(bush);
        Audio(bush, 1);
    }

    /// <summary>
    /// Builds every enemy-side prefab and registers each one for pooling. Mini must exist before
    /// the large carrier that spawns it, and chocolate before the thrower that fires it.
    /// </summary>
    static void Mutants()
    {
        // Chocolate flies at speed 6 on layer 0 and uses the impact effect.
        var chocolate = Pooled(Projectile("Chocolate", 6, 0), 10);
        Pooled(Egg("Egg_Blue"), 8);
        Pooled(Egg("Egg_Gold"), 8);
        // The mini gets null as its end, so it uses the simple controller, despawns itself and
        // carries no eggs; 18 are pooled.
        var mini = Pooled(Mutant("Mutant_Mini", MutantCollision.MutantType.Crawler, null), 18);
        // The factory egg is built by hand rather than with Egg. It goes on the Eggs layer, uses
        // FactoryEggDeSpawner with the pop effect, and has a larger 0.3 collider.
        var factoryEgg = Prefab("FactoryEgg");
        factoryEgg.layer = LayerMask.NameToLayer("Eggs");
        View(factoryEgg, false);
        var despawner = factoryEgg.AddComponent<FactoryEggDeSpawner>();
        despawner.despawnEffect = eggPop;
        factoryEgg.AddComponent<Rigidbody>();
        factoryEgg.AddComponent<SphereCollider>().radius = 0.3f;
        Pooled(factoryEgg, 10);
        // The large carrier returns to its path start at the end and spawns the mini as its
        // crawler.
        var large = Mutant("Mutant_Large", MutantCollision.MutantType.LargeCarrier, PathEnd.ReturnToStart);
        large.GetComponent<MutantCollision>().spawnMiniMutant = true;
        large.GetComponent<MutantCollision>().miniMutantPrefab = mini;
        var thrower = Mutant("Mutant_Large_Thrower", MutantCollision.MutantType.LargeThrower, PathEnd.ReturnToStart);
        // One emitter config with an empty character name, firing the chocolate projectile at rate
        // 1.
        var emitter = thrower.AddComponent<NetworkProjectileEmitter>();
        emitter.emitterConfigs.Add(new NetworkProjectileEmitter.ProjectileEmitterConfig { characterName = "", prefabProjectile = chocolate, fireRate = 1 });
        emitter.emitterAudio = Audio(Go("ThrowAudio", thrower), 1);
        // The hand point sits under a gun anchor at (0, 1.5, 0.8) on the thrower.
        Go("Hand", Go("GunAnchor", thrower, 0, 1.5f, 0.8f)).AddComponent<NetworkProjectileEmitterPoint>();
        // This GetComponent finds the controller because Mutant adds the thrower subclass for the
        // LargeThrower type.
        thrower.GetComponent<NetworkCharacterControllerAIPathThrower>().projectileEmitter = emitter;
        // The throw clip's animation event.
        thrower.GetComponent<Animator>().events.Add(new KeyValuePair<string, string>("Throw", "ThrowBall"));
        // Factory mutants despawn at their path end and do not snap to the path start.
        var factory = Mutant("Mutant_Large_Factory", MutantCollision.MutantType.LargeCarrier, PathEnd.DeSpawn);
        // The medium carrier is built inline in the loop below. Pool sizes are 4 for the thrower,
        // 20 for the factory mutant and 6 each for the medium and large carriers.
        factory.GetComponent<NetworkCharacterControllerAIPath>().snapToPathStart = false;
        // Up to 14 factory mutants were out at once in whole games measured in Host and Server mode.
        foreach (var mutant in new[] { Mutant("Mutant_Mid", MutantCollision.MutantType.MediumCarrier, PathEnd.DeSpawn), large, thrower, factory })
            Pooled(mutant, mutant == thrower ? 4 : mutant == factory ? 20 : 6);
    }

    /// <summary>
    /// Mutant casts this to NetworkCharacterControllerAIPath.PathEndBehaviour by numeric value, so
    /// ReturnToStart (0) and DeSpawn (1) must stay in the same order as that enum.
    /// </summary>
    enum PathEnd { ReturnToStart, DeSpawn }

    // A mutant: path follower (or the simple walker when end is null), its collision, eggs, hats and voice.
    static GameObject Mutant(string name, MutantCollision.MutantType type, PathEnd? end)
    {
        // Every mutant gets the Enemies tag and the Enemy layer.
        var mutant = Prefab(name);
        mutant.tag = "Enemies";
        mutant.layer = LayerMask.NameToLayer("Enemy");
        View(mutant, false);
        var body = mutant.AddComponent<CharacterController>();
        body.center = new Vector3(0, 1, 0);
        mutant.AddComponent<Animator>();
        NetworkCharacterControllerBase controller;
        // A null end picks the simple controller. Otherwise the LargeThrower type gets the thrower
        // subclass and every other type the plain path controller, and the pathEndBehaviour field
        // is set on whichever one was added.
        if (end == null) controller = mutant.AddComponent<NetworkCharacterControllerAISimple>();
        else
        {
            var path = type == MutantCollision.MutantType.LargeThrower ? mutant.AddComponent<NetworkCharacterControllerAIPathThrower>() : mutant.AddComponent<NetworkCharacterControllerAIPath>();
            path.pathEndBehaviour = (NetworkCharacterControllerAIPath.PathEndBehaviour)end.Value;
            controller = path;
        }
        // All controllers share these flags and the top speed of 1.5, whichever type was added.
        controller.trackPosition = controller.trackRotation = controller.snapPosition = true;
        controller.animatorLocomotion = controller.canJump = true;
        controller.moveSpeedMax = 1.5f;
        // The jump's lift must exceed gravity (9.81) to leave the ground.
        controller.jumpStrength = 15;
        controller.jumpAudio = Audio(Go("JumpAudio", mutant), 1);
        var collision = mutant.AddComponent<MutantCollision>();
        collision.mutantType = type;
        collision.deathEffectPrefab = mutantDeath;
        // autoDespawn is true only for the simple walker, whose end is null.
        collision.autoDespawn = end == null;
        if (end != null)
        {
            // Only path followers carry eggs: a blue and a gold child under Eggs, at height 1.
            var eggs = Go("Eggs", mutant, 0, 1, 0);
            collision.eggSelector = eggs.AddComponent<EggSelector>();
            collision.eggSelector.eggs.Add(Go("Egg_Blue", eggs));
            collision.eggSelector.eggs.Add(Go("Egg_Gold", eggs));
        }
        // Every mutant gets two hats and a voice clip named after itself, for example
        // Mutant_Mid_Grunt.
        var hats = Go("Hats", mutant, 0, 2, 0).AddComponent<MutantHat>();
        hats.hats.Add(Go("TopHat", hats.gameObject));
        hats.hats.Add(Go("BunnyEars", hats.gameObject));
        var voice = mutant.AddComponent<MutantSFX>();
        voice.audioSource = Go("Voice", mutant).AddComponent<AudioSource>();
        voice.clips.Add(Clip(name + "_Grunt", 1));
        return mutant;
    }

    /// <summary>
    /// Projectile with the given speed and layer, the shared impact effect, a kinematic rigidbody
    /// and a 0.15 collider, used for both chocolate and player shots.
    /// </summary>
    static GameObject Projectile(string name, float speed, int layer)
    {
        var projectile = Prefab(name);
        projectile.layer = layer;
        var p = projectile.AddComponent<NetworkProjectile>();
        p.speed = speed;
        p.impactPrefab = impact;
        projectile.AddComponent<Rigidbody>().isKinematic = true;
        projectile.AddComponent<SphereCollider>().radius = 0.15f;
        return projectile;
    }

    /// <summary>
    /// Egg with physics and a 0.2 collider, plus a despawner that removes it after 3 seconds with
    /// the pop effect.
    /// </summary>
    static GameObject Egg(string name)
    {
        var egg = Prefab(name);
        egg.AddComponent<Rigidbody>();
        egg.AddComponent<SphereCollider>().radius = 0.2f;
        var despawner = egg.AddComponent<PoolObjectDespawner>();
        despawner.deSpawnTime = 3;
        despawner.despawnEffect = eggPop;
        return egg;
    }

    /// <summary>
    /// The game manager gets one player setting per character, each with three skin materials in
    /// Skins order.
    /// </summary>
    static GameObject MasterObjects()
    {
        var prefab = Prefab("GameManager");
        View(prefab, false);
        var game = prefab.AddComponent<GameManager>();
        foreach (var character in Characters)
        {
            var setting = new GameManager.PlayerSettings { characterName = character, skinVariants = new List<Material>() };
            foreach (var skin in Skins) setting.skinVariants.Add(new Material(character + "_" + skin));
            game.playerSettings.Add(setting);
        }
        return prefab;
    }

    /// <summary>
    /// Four spawn points under the manager, at local z 0, 2, 4 and 6.
    /// </summary>
    static GameObject SpawnPoints()
    {
        var prefab = Prefab("NetworkSpawnPointManager");
        View(prefab, false);
        var manager = prefab.AddComponent<NetworkSpawnPointManager>();
        for (int i = 0; i < 4; i++) manager.networkSpawnPoints.Add(Go("SpawnPoint" + i, prefab, 0, 0, 2 * i).AddComponent<NetworkSpawnPoint>());
        return prefab;
    }

    // The player: one local child per character (camera, gun) and one remote child (skinned body).
    static GameObject Player()
    {
        var player = Prefab("Player");
        player.tag = "Player";
        View(player, false);
        var controller = player.AddComponent<NetworkPlayerController>();
        var emitter = player.AddComponent<NetworkProjectileEmitter>();
        emitter.emitterAudio = Audio(Go("GunAudio", player), 0.5f);
        player.AddComponent<PlayerInput>();
        // The bridge ID "gun" must match the NetworkTransformSource in LocalChild and the
        // NetworkTransformTarget in RemoteChild, so renaming one means renaming all three.
        var bridge = player.AddComponent<NetworkTransformBridge>();
        bridge.bridgeID = "gun";
        bridge.trackRotation = true;
        // One pooled player projectile, speed 20 on the Projectile layer, shared by all four
        // characters' configs; 60 are pooled.
        var projectile = Pooled(Projectile("Projectile", 20, LayerMask.NameToLayer("Projectile")), 60);
        // Per-character fire rate, burst count, spread and burst interval. For example, Lamb fires
        // 5 shots with spread 6 and no interval, while Bunny fires a single shot.
        var fire = new Dictionary<string, (float rate, int burst, float spread, float interval)>
        {
            { "Bunny", (0.25f, 1, 1, 0.25f) }, { "Chick", (0.6f, 3, 2, 0.1f) }, { "Lamb", (0.8f, 5, 6, 0) }, { "Robot", (0.4f, 1, 0, 0.25f) }
        };
        foreach (var character in Characters)
        {
            // The same local child serves as both the editor and the mobile prefab.
            var local = LocalChild(character);
            controller.networkPlayerConfigs.Add(new NetworkPlayerController.NetworkPlayerConfig
            {
                characterName = character, prefabChildLocalEditor = local, prefabChildLocalMobile = local, prefabChildRemote = RemoteChild(character)
            });
            // The table is looked up by name, so a character missing from it throws here.
            var f = fire[character];
            // Spread is set equally on X and Y, and each character gets its own shot clip, for
            // example Chick_Shot.
            emitter.emitterConfigs.Add(new NetworkProjectileEmitter.ProjectileEmitterConfig
            {
                characterName = character, prefabProjectile = projectile, fireRate = f.rate, burstAmount = f.burst,
                bulletSpreadXRange = f.spread, bulletSpreadYRange = f.spread, burstInterval = f.interval, audioClip = Clip(character + "_Shot", 0.3f)
            });
        }
        return player;
    }

    /// <summary>
    /// The local view has a head at height 1.6 with camera, listener, post-processing and a fader,
    /// and a body turned by the head's Y rotation. Its gun sits at (0.3, 1.2, 0.3), with the muzzle
    /// 0.5 ahead.
    /// </summary>
    static GameObject LocalChild(string character)
    {
        var local = Prefab("Local_" + character);
        var head = Go("Head", local, 0, 1.6f, 0);
        head.AddComponent<Camera>();
        head.AddComponent<AudioListener>();
        head.AddComponent<PostProcessingBehaviour>();
        var fader = Go("CameraFader", head);
        fader.AddComponent<CameraFader>();
        fader.AddComponent<MeshRenderer>().sharedMaterial = new Material("Fade");
        var body = Go("Body", local);
        var sync = head.AddComponent<RotationSync>();
        sync.syncY = true;
        sync.target = body.transform;
        var gun = Go("Gun", local, 0.3f, 1.2f, 0.3f);
        // Robot gets PlayerAI on its gun; the other characters get DayDreamRotation.
        if (character == "Robot") gun.AddComponent<PlayerAI>();
        else gun.AddComponent<DayDreamRotation>();
        gun.AddComponent<NetworkTransformSource>().bridgeID = "gun";
        Go("Muzzle", Go("GunAnchor", gun), 0, 0, 0.5f).AddComponent<NetworkProjectileEmitterPoint>();
        return local;
    }

    /// <summary>
    /// The remote view has a skinned body and eyes, and a gun placed as in LocalChild that follows
    /// the bridged X and Y rotation. IK puts both hands on the gun grips and aims the neck at the
    /// gun.
    /// </summary>
    static GameObject RemoteChild(string character)
    {
        var remote = Prefab("Remote_" + character);
        var body = Go("Body", remote);
        body.AddComponent<SkinnedMeshRenderer>();
        // Eyes carry the ignore_material tag, the same as in the selection previews.
        Go("Eyes", body).AddComponent<SkinnedMeshRenderer>().tag = "ignore_material";
        body.AddComponent<Animator>();
        var gun = Go("Gun", remote, 0.3f, 1.2f, 0.3f);
        Go("Muzzle", Go("GunAnchor", gun), 0, 0, 0.5f).AddComponent<NetworkProjectileEmitterPoint>();
        var target = gun.AddComponent<NetworkTransformTarget>();
        target.bridgeID = "gun";
        target.rotationX = target.rotationY = true;
        var hands = body.AddComponent<IKHandController>();
        hands.controlHandHoldRight = hands.controlHandHoldLeft = true;
        hands.headLookState = IKHandController.HeadLookState.HandHoldRight;
        // Grips sit 0.1 to the right, and 0.1 to the left and 0.3 forward, on the gun.
        Set(hands, "handHoldRight", Go("GripRight", gun, 0.1f, 0, 0).transform);
        Set(hands, "handHoldLeft", Go("GripLeft", gun, -0.1f, 0, 0.3f).transform);
        Go("Neck", body, 0, 1.5f, 0).AddComponent<IKBoneController>().sourceTransform = gun.transform;
        return remote;
    }

    /// <summary>
    /// Builds five selection items placed around (-20, 0, 30), the point the select camera at (-20,
    /// 2, 24) looks towards, plus a selection canvas that starts switched off.
    /// </summary>
    static GameObject CharacterSelection(CameraManager cameras)
    {
        var root = Go("CharacterSelection", null, -20, 0, 30);
        var controller = root.AddComponent<CharacterSelectionController>();
        controller.cameraSelect = cameras.cameraSelect;
        controller.gvrPointerPrefab = gvrPointer;
        controller.parentObject = Go("PointerAnchor", cameras.cameraSelect);
        var canvas = Go("SelectionCanvas", root);
        var ui = canvas.AddComponent<CharacterSelectionUI>();
        ui.infoPanel = Go("InfoPanel", canvas);
        ui.startGameButton = Go("StartGameButton", canvas);
        canvas.SetActive(false);
        controller.selectionCanvas = canvas;
        for (int i = 0; i < 5; i++)
        {
            // Item i sits at local x 2i - 4, so item 0 is at -4 and item 4 at 4.
            var item = Go("Item" + i, root, 2 * i - 4, 0, 0).AddComponent<CharacterSelectionItem>();
            item.particleEffect = Go("Sparkles", item.gameObject);
            item.particleEffect.SetActive(false);
            // Every item holds one inactive preview per character, each with an Idle animator, a
            // skinned body and eyes, and a look-at to the select camera.
            foreach (var character in Characters)
            {
                var preview = Go(character, item.gameObject);
                var previewAnimator = preview.AddComponent<Animator>();
                previewAnimator.Play("Idle");
                previewAnimator.printTriggers = true;
                preview.AddComponent<SkinnedMeshRenderer>();
                Go("Eyes", preview).AddComponent<SkinnedMeshRenderer>().tag = "ignore_material";
                var animator = preview.AddComponent<CharacterSelectionAnimator>();
                animator.lookAtCamera = cameras.cameraSelect.GetComponent<Camera>();
                item.characterAnimators.Add(new CharacterSelectionItem.CharacterVisualiser { characterName = character, characterAnimator = animator });
                preview.SetActive(false);
            }
            controller.characterSelectionItems.Add(item);
        }
        return root;
    }

    /// <summary>
    /// The lobby canvas hangs under the lobby holder made in Cameras, which is switched off, so the
    /// lobby starts hidden.
    /// </summary>
    static void Lobby(CameraManager cameras)
    {
        var canvas = Go("LobbyCanvas", cameras.cameraLobby);
        var lobby = canvas.AddComponent<LobbyCanvasManager>();
        var listing = Prefab("LobbyRoomListing");
        // Room listing prefab with its name label; it becomes the listing prefab, and RoomList
        // becomes the layout parent for listings.
        listing.AddComponent<LobbyRoomListing>().roomNameText = Label("RoomName", listing);
        lobby.lobbyRoomListingPrefab = listing;
        lobby.roomLayoutGroup = Go("RoomList", canvas).transform;
        lobby.noGamesText = Label("NoGames", canvas);
        lobby.noGamesText.text = "No games yet";
        lobby.roomNameText = Label("RoomNameText", canvas);
        lobby.errorText = Label("ErrorText", canvas);
        lobby.gvrPointerPrefab = gvrPointer;
        lobby.parentObject = cameras.cameraLobby;
    }

    /// <summary>
    /// A Bozo is an Idle animator with an audio source, three shared taunts and one story clip
    /// named after it. Ragdoll adds four bones with rigidbodies and 0.2 colliders, all at (0, 1,
    /// 0).
    /// </summary>
    static BozoAnimator Bozo(string name, GameObject parent, float x, float z, bool ragdoll = false)
    {
        var bozo = Go(name, parent, x, 0, z);
        var animator = Scene<BozoAnimator>(bozo);
        var bozoAnimator = bozo.AddComponent<Animator>();
        bozoAnimator.Play("Idle");
        bozoAnimator.printTriggers = true;
        animator.audioSource = Audio(bozo, 1);
        animator.audioTaunts = new List<AudioClip> { Clip("Taunt_Hoho", 2), Clip("Taunt_Eggs", 3), Clip("Taunt_Train", 2) };
        animator.audioStory = new List<AudioClip> { Clip(name + "_Story", 5) };
        if (ragdoll)
            foreach (var bone in new[] { "Head", "Belly", "LeftArm", "RightArm" })
            {
                var go = Go(bone, bozo, 0, 1, 0);
                go.AddComponent<Rigidbody>();
                go.AddComponent<SphereCollider>().radius = 0.2f;
            }
        return animator;
    }

    /// <summary>
    /// Switches an object off and returns it, so a builder can be wrapped inline.
    /// </summary>
    static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Wires the story manager to the other managers and builds every act's objects, most of which
    /// start switched off through Inactive.
    /// </summary>
    static void Story(CameraManager cameras, TrainController train, MusicManager music, PathManager paths, GameObject selection)
    {
        var root = Go("Story");
        var story = Scene<StoryManager>(root);
        story.cameraManager = cameras;
        story.trainController = train;
        story.musicManager = music;
        story.pathManager = paths;
        story.characterSelection = selection;
        story.act1_bozo_intro = Inactive(Bozo("Bozo_Intro", root, 6, -4).gameObject);
        // Departure is a holder with a Bozo child at its origin, and the holder is switched off
        // only after the child is added.
        story.act1_bozo_departure = Go("Bozo_Departure", root, 6, 4);
        Bozo("Bozo", story.act1_bozo_departure, 0, 0);
        Inactive(story.act1_bozo_departure);
        story.act1_minecart_empty = Go("Minecart", root, 2, 0, -4);
        story.act1_nearmiss = Inactive(Go("NearMiss", root, 0, 0, 6));
        // Outer door near the factory entrance at (5, 22) and inner door at (16, -12), both built
        // by Door.
        story.act3_factory_door_outer = Door("FactoryDoorOuter", root, 5, 22);
        story.act3_factory_door_inner = Door("FactoryDoorInner", root, 16, -12);
        story.act3_bozo = Inactive(Bozo("Bozo_Factory", root, 8, 24).gameObject);
        story.act5_bozo = Inactive(Bozo("Bozo_Showdown", root, 10, -4, true).gameObject);
        story.act3_sideDoorA = Go("SideDoorA", root, 3, 0, 23);
        story.act3_sideDoorB = Go("SideDoorB", root, 7, 0, 23);
        story.act5_railing = Go("Railing", root, 12, 2, -4).AddComponent<TweenRotation>();
        story.bozoExplosion = Inactive(Go("BozoExplosion", root, 10, 1, -4));
        story.bozoSplash = Inactive(Go("BozoSplash", root, 10, 0, -4));
        // The birds come from the controller built in Cameras.
        story.birdsController = cameras.birdController.gameObject;
        // Five anchors along x 19, at z -1 to -5, beside the factory floor.
        for (int i = 0; i < 5; i++) story.playerFactoryAnchors.Add(Go("FactoryAnchor" + (i + 1), root, 19, 1, -1 - i).transform);
        story.laserController = Laser(root);
        // The victory scene sits at (0, 0, -8), the same point the village camera was given.
        var victory = Go("VictoryScene", root, 0, 0, -8);
        var screen = victory.AddComponent<VictoryScreen>();
        screen.victoryParticles = Prefab("VictoryParticles");
        screen.victoryParticles.AddComponent<ParticleSystem>();
        screen.victoryParticles.AddComponent<PoolObjectDespawner>();
        screen.gvrPointerPrefab = gvrPointer;
        screen.parentObject = victory;
        // The game-over canvas starts off and gets the Final score display.
        screen.gameOverCanvas = Inactive(Go("GameOverCanvas", victory));
        ScoreTexts(screen.gameOverCanvas.AddComponent<ScoreDisplay>(), "Final");
        // The victory scene is switched off last, after all its children are in place.
        story.victoryScene = Inactive(victory);
    }

    /// <summary>
    /// A door that slides up 4 units over 3 seconds from its local start position, with an audio
    /// source and its tween disabled at build.
    /// </summary>
    static GameObject Door(string name, GameObject parent, float x, float z)
    {
        var door = Go(name, parent, x, 0, z);
        Audio(door, 3);
        var tween = door.AddComponent<TweenPosition>();
        tween.from = door.transform.localPosition;
        tween.to = tween.from + new Vector3(0, 4, 0);
        tween.duration = 3;
        tween.enabled = false;
        return door;
    }

    // The boss laser over the factory floor, pitched down so its beam sweeps the eggs that fall there.
    static LaserController Laser(GameObject root)
    {
        // Floor centred at (13, -0.5, -8) on the FactoryFloor layer, with Box given 14, 1 and 10.
        var floor = Go("FactoryFloor", root, 13, -0.5f, -8);
        floor.layer = LayerMask.NameToLayer("FactoryFloor");
        Box(floor, 14, 1, 10);
        var mount = Go("LaserMount", root, 13, 7, -2);
        // Euler (50, 180, 0) turns the mount to face -z and tilts it 50 degrees down, towards the
        // floor at z -8.
        mount.transform.rotation = Quaternion.Euler(50, 180, 0);
        var go = Go("Laser", mount);
        Box(go, 1, 1, 1);
        var body = go.AddComponent<Rigidbody>();
        // Kinematic and without gravity, so the laser stays where the mount holds it.
        body.isKinematic = true;
        body.useGravity = false;
        var laser = Scene<LaserController>(go);
        // The laser controller starts disabled.
        laser.enabled = false;
        laser.audioSource = Audio(go, 1);
        // The beam launches from one unit ahead of the laser, along its tilted forward.
        laser.beamLaunchTransform = Go("BeamLaunch", go, 0, 0, 1).transform;
        laser.beamStartPrefab = Prefab("BeamStart");
        laser.beamEndPrefab = Prefab("BeamEnd");
        laser.beamLinePrefab = Prefab("BeamLine");
        laser.beamLinePrefab.AddComponent<LineRenderer>().sharedMaterial = new Material("Beam");
        // Egg spawns at x 9, 11, 13, 15 and 17, height 5, z -8, above the middle of the floor.
        for (int i = 0; i < 5; i++) laser.eggSpawnPoints.Add(Go("EggSpawn" + i, root, 9 + 2 * i, 5, -8).transform);
        // This string must equal the name given to Prefab for the factory egg in Mutants.
        laser.eggPrefabNames.Add("FactoryEgg");
        // Sparks, explosion and crash audio start switched off, and the crash audio object gets a
        // source built with 2.
        laser.sparks = Inactive(Go("Sparks", go));
        laser.explosion = Inactive(Go("Explosion", go));
        laser.crashAudio = Inactive(Go("CrashAudio", go));
        Audio(laser.crashAudio, 2);
        return laser;
    }

    /// <summary>
    /// Places the interactive props: bunny, mushroom, butterfly, barn door, crates, car and two
    /// bomb barrels.
    /// </summary>
    static void Scenery()
    {
        var bunny = Go("Bunny", null, -2, 0, -15);
        bunny.AddComponent<Animator>().Play("rabbit_idle");
        Audio(bunny, 1);
        Box(bunny, 0.6f, 0.6f, 0.6f);
        var b = bunny.AddComponent<Bunny>();
        b.audioStretch = Clip("Stretch", 1);
        b.bangPrefab = Prefab("Bang");
        b.bangPrefab.AddComponent<PoolObjectDespawner>();
        var mushroom = Go("Mushroom", null, 5, 0.5f, -14.5f);
        Audio(mushroom, 1);
        Box(mushroom, 0.6f, 1, 0.6f);
        mushroom.AddComponent<Mushroom>();
        Go("Butterfly", null, -2, 1.5f, 5).AddComponent<butterfly>();
        var door = Go("BarnDoor", null, 7, 0, 5);
        Box(door, 2, 3, 2, true);
        Audio(door, 1);
        var controller = door.AddComponent<DoorController>();
        controller.doorObject = Go("DoorLeaf", door);
        controller.doorOpen = Clip("DoorOpen", 1);
        controller.doorClose = Clip("DoorClose", 1);
        // Three crates, at (14, -4), (-3, 10) and (17, 22).
        foreach (var (x, z) in new[] { (14f, -4f), (-3f, 10f), (17f, 22f) }) Go("Crate", null, x, 0, z).AddComponent<ExplodeReact>();
        Go("Car", null, -10, 0, -10).AddComponent<UnityStandardAssets.Vehicles.Car.CarUserControl>();
        // Pool size 2 matches the two barrels below.
        var explosion = Pooled(Effect("BarrelExplosion", 2), 2);
        foreach (var z in new[] { -11.3f, -14f })
        {
            // Barrels stand at x 10, z -11.3 and -14, at height 0.5, and each wick starts switched
            // off.
            var barrel = Go("BombBarrel", null, 10, 0.5f, z);
            Box(barrel, 1, 1, 1);
            Audio(barrel, 1);
            var bomb = Scene<Bomb_Barrel>(barrel);
            bomb.deathEffectPrefab = explosion;
            bomb.Wick = Inactive(Go("Wick", barrel, 0, 0.6f, 0));
        }
    }
}
