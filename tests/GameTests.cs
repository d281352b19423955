/*
 * Integration tests that start an operator world and zero or more phone worlds with Game.Start,
 * drive them with key presses, SendMessage calls and direct method calls, and step them in frames
 * of 1/60 s before asserting on what each world holds. Every test here calls Game.Start, which
 * resets all worlds, so no state carries over from one test to the next. The private helpers at
 * the end read that state: Registered polls a GameManager's player count, Previews turns the
 * selection slots into skin names, PlayerOf picks a player by owner id, and Note records a value
 * only when it changes.
 */
using System.Collections.Generic;
using System.Linq;
using DorneTix.CameraTools;
using DorneTix.Networking;
using EllaTo.EasterSquad;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

// Jobs 4 to 9: character selection, game start, story, train, cameras, music.
public class GameTests
{
    /// <summary>
    /// Owner ids follow join order in these tests: the operator is 1 and Game.Phone(1) is 2. That
    /// is why slot index 1 of the previews belongs to this phone.
    /// </summary>
    [Fact]
    public void PlayersPickTheirCharacterAndSkinWaveAndLeaveTheSelection()
    {
        Game.Start(phones: 2);
        var phone = Game.Phone(1);
        // The operator plus two phones makes three players. RunUntil gives up after 600 frames and
        // returns false rather than throwing, so the assert is what fails the test.
        Assert.True(Game.RunUntil(() => Registered(phone, 3), 10));
        Assert.Equal(new[] { "Bunny_White", "Bunny_Brown", "Bunny_Black", "", "" }, Previews(phone));
        // Alpha2 changes the second player's character and LeftShift+Alpha2 its skin. Each
        // Run(0.1f) steps 6 frames, so a change can reach the other worlds before the next step;
        // after both presses slot 1 reads Chick_Brown.
        Game.Operator.Press(KeyCode.Alpha2);
        Game.Run(0.1f);
        Game.Operator.Press(KeyCode.LeftShift, KeyCode.Alpha2);
        Game.Run(0.1f);
        Assert.Equal("Chick_Brown", Previews(phone)[1]);
        // The phone's own buttons move it on from Chick_Brown to Lamb_Brown. The check reads the
        // operator's previews, so the change must have crossed to the other device.
        Send(phone, "SelectionCanvas", "OnClickChangePlayer");
        Game.Run(0.1f);
        Send(phone, "SelectionCanvas", "OnClickChangeSkin");
        Game.Run(0.1f);
        Assert.Equal(new[] { "Bunny_White", "Lamb_Brown", "Bunny_Black", "", "" }, Previews(Game.Operator));
        phone.Press(KeyCode.Mouse0);
        Game.Run(0.1f);
        var items = Game.Operator.Find<CharacterSelectionController>().characterSelectionItems;
        // The check walks every entry in slot 1's characterAnimators, inactive previews included,
        // while one animator of slot 0 must not wave.
        Assert.All(items[1].characterAnimators, c => Assert.True(c.characterAnimator.GetComponent<Animator>().GetBool("Wave")));
        Assert.False(items[0].characterAnimators[3].characterAnimator.GetComponent<Animator>().GetBool("Wave"));
        // Disconnecting inside the phone's world drops the player count from 3 to 2 on the
        // operator within 30 frames.
        phone.In(() => PhotonNetwork.Disconnect());
        Game.Run(0.5f);
        Assert.Equal(2, Game.Operator.Find<GameManager>().Players.Count);
        // The later player moves down into the leaver's slot, where its own choices then show.
        Assert.Equal(new[] { "Bunny_White", "Bunny_Black", "", "", "" }, Previews(Game.Operator));
        // Game.Phone(2) now owns slot 1, so its change-player click turns that slot from
        // Bunny_Black into a Chick.
        Send(Game.Phone(2), "SelectionCanvas", "OnClickChangePlayer");
        Game.Run(0.1f);
        Assert.Equal(new[] { "Bunny_White", "Chick_White", "", "", "" }, Previews(Game.Operator));
    }

    /// <summary>
    /// The three rows start the game by the P key, by the OnClickStartGame button, or by waiting.
    /// The time is taken when the operator alone is registered, so only the auto row may take more
    /// than 10 s from there.
    /// </summary>
    [Theory]
    [InlineData("P")]
    [InlineData("button")]
    [InlineData("auto")]
    public void TheGameStartsWithPlayersConfiguredAndSeatedOnTheTrain(string how)
    {
        Game.Start(phones: 1);
        var phone = Game.Phone(1);
        Assert.True(Game.RunUntil(() => Registered(Game.Operator, 1), 10));
        var first = Time.time;
        Assert.True(Game.RunUntil(() => Registered(phone, 2), 5));
        Game.Run(2);
        if (how == "P") Game.Operator.Press(KeyCode.P);
        if (how == "button") Send(Game.Operator, "SelectionCanvas", "OnClickStartGame");
        var story = Game.Operator.Find<StoryManager>();
        Assert.True(Game.RunUntil(() => story.currentGameAct == StoryManager.GameAct.Act1_Village, 10));
        Assert.Equal(how == "auto", Time.time - first > 10);
        // Owner 2 is the phone's player. On the phone it carries the head camera that the bird
        // controller uses, and its shot clip matches the default Bunny character.
        var mine = PlayerOf(phone, 2);
        var head = mine.GetComponentInChildren<Camera>();
        Assert.Same(head, phone.Find<lb_BirdController>().currentCamera);
        Assert.False(head.GetComponent<PostProcessingBehaviour>().enabled);
        Assert.Equal("Bunny_Shot", mine.GetComponent<NetworkProjectileEmitter>().emitterAudio.clip.name);
        // On the operator, the same player has no camera and renders with Bunny_Brown, the second
        // Bunny skin, just as in the selection previews.
        var remote = PlayerOf(Game.Operator, 2);
        Assert.Null(remote.GetComponentInChildren<Camera>());
        Assert.Equal("Bunny_Brown", remote.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);
        // Every device seats the phone's player in the first seat and shows its score on the first display.
        foreach (var (world, player) in new[] { (Game.Operator, remote), (phone, mine) })
        {
            var train = world.Find<TrainController>();
            Assert.Same(train.playerAnchors[0], player.transform.parent);
            Assert.Same(world.Find<GameManager>().Players[1], train.playerScoreUI[0].playerData);
        }
        // The room closes however the game starts, and the other player's timer does not start it again.
        Assert.False(Game.Operator.In(() => PhotonNetwork.room.IsOpen || PhotonNetwork.room.IsVisible));
        // After 600 more frames the head camera is still the same object, so the phone's player
        // was not replaced.
        Game.Run(10);
        Assert.Same(head, mine.GetComponentInChildren<Camera>());
    }

    // A whole game: acts 3 to 5 come from the triggers the train passes on the track.
    [Fact]
    public void TheStoryRunsActsOneToSixIntoTheVictoryScreen()
    {
        // Game.Start() with no phones gives a Host operator whose own player is the only one. The
        // run is capped at 300 s, which is 18000 frames.
        Game.Start();
        var story = Game.Operator.Find<StoryManager>();
        var cameras = Game.Operator.Find<CameraManager>();
        var bozos = Game.Operator.Objects.Select(o => o.GetComponent<BozoAnimator>()).Where(b => b != null).ToArray();
        var acts = new List<StoryManager.GameAct>();
        var shots = new List<string>();
        var music = new List<MusicManager.GameMusicMode>();
        var lines = new HashSet<string>();
        var innerDoor = story.act3_factory_door_inner.transform;
        float innerDoorOpen = 0;
        Game.Run(0.1f);
        // Each frame records the act, the active camera and the music mode through Note, so the
        // lists hold their transitions in order. It also collects the story clips any Bozo is
        // playing and keeps the inner door's highest y.
        Assert.True(Game.RunUntil(() =>
        {
            Note(acts, story.currentGameAct);
            Note(shots, cameras.ActiveCamera.name);
            Note(music, story.musicManager.gameMusicMode);
            lines.UnionWith(bozos.Where(b => b.audioSource.isPlaying).Select(b => b.audioSource.clip.name).Where(n => n.EndsWith("_Story")));
            innerDoorOpen = Mathf.Max(innerDoorOpen, innerDoor.localPosition.y);
            return story.victoryScene.activeSelf;
        }, 300));
        // A list of changes, not a set, is needed because music passes through NONE twice.
        Assert.Equal(new[] { "NONE", "Act1_Village", "Act2_Forest", "Act3_FactoryEntrance", "Act4_FactoryTunnels", "Act5_ShowDown", "Act6_BozoDefeated" }, acts.Select(a => a.ToString()));
        // Twelve shots are expected in order: CameraVillage, CameraSelect, then Cinematic0 through
        // Cinematic9.
        Assert.Equal(new[] { "CameraVillage", "CameraSelect" }.Concat(Enumerable.Range(0, 10).Select(i => "Cinematic" + i)), shots);
        Assert.Equal(new[] { "Village", "CharacterSelection", "Act1_Village", "NONE", "Act2a_Forest", "Act2b_Ruins", "Act3_FactoryEntrance", "Act4_FactoryTunnels", "Act5_ShowDown", "NONE", "Victory" }, music.Select(m => m.ToString()));
        Assert.Equal(new[] { "Bozo_Intro_Story", "Bozo_Story", "Bozo_Factory_Story", "Bozo_Showdown_Story" }.OrderBy(n => n), lines.OrderBy(n => n));
        // The outer door must end at local y 4, to three decimals. The inner door must have risen
        // above 3.9 at some frame and be back below 0.01 at the end.
        Assert.Equal(4, story.act3_factory_door_outer.transform.localPosition.y, 3);
        Assert.True(innerDoorOpen > 3.9f && innerDoor.localPosition.y < 0.01f);
        Assert.True(story.laserController.enabled);
        var final = story.victoryScene.GetComponent<VictoryScreen>().gameOverCanvas;
        Assert.True(final.activeSelf);
        // Players[0] is the only player here, so the final canvas must show that player's score.
        Assert.Same(Game.Operator.Find<GameManager>().Players[0], final.GetComponent<ScoreDisplay>().playerData);
    }

    /// <summary>
    /// The X press alone jumps to Act5_ShowDown within 6 frames. It also moves the path group to 4
    /// and puts HQ_Showdown on the first player screen.
    /// </summary>
    [Fact]
    public void XStartsTheShowdown()
    {
        Game.Start();
        var story = Game.Operator.Find<StoryManager>();
        Assert.True(Game.RunUntil(() => Registered(Game.Operator, 1), 10));
        Game.Operator.Press(KeyCode.X);
        Game.Run(0.1f);
        Assert.Equal(StoryManager.GameAct.Act5_ShowDown, story.currentGameAct);
        Assert.Equal(4, story.pathManager.pathGroup);
        Assert.Equal("HQ_Showdown", story.trainController.playerScreens[0].GetComponent<AudioSource>().clip.name);
    }

    /// <summary>
    /// Keys are pressed only on the operator, and nearly every check reads the phone's copy of the
    /// train, so each effect must reach the other device.
    /// </summary>
    [Fact]
    public void OperatorKeysDriveTheTrainOnEveryDevice()
    {
        Game.Start(phones: 1);
        var phone = Game.Phone(1);
        Assert.True(Game.RunUntil(() => Registered(phone, 2), 10));
        var train = Game.Operator.Find<TrainController>();
        var copy = phone.Find<TrainController>();
        // SetSpeed runs on the operator's train. After the F1 whistle sounds and 120 more frames,
        // the phone's lead car must run between 1.9 and 2, with its wheel animators and wheel
        // audio at 0.7 to 0.75.
        Game.Operator.In(() => train.SetSpeed(2));
        Game.Operator.Press(KeyCode.F1);
        Assert.True(Game.RunUntil(() => copy.audioWhistle.isPlaying, 5));
        Game.Run(2);
        Assert.InRange(copy.cars[0].Speed, 1.9f, 2f);
        Assert.All(copy.GetComponentsInChildren<Animator>(), wheels => Assert.InRange(wheels.speed, 0.7f, 0.75f));
        Assert.InRange(copy.audioWheels.volume, 0.7f, 0.75f);
        Game.Operator.Press(KeyCode.F2);
        Game.Run(4);
        Assert.InRange(copy.cars[0].Speed, 0, 0.01f);
        Assert.InRange(copy.audioWheels.volume, 0, 0.01f);
        // The phone's lead car is moved to 0.5 by hand, so F3 has a gap to close; afterwards it
        // must equal the operator's car to four places.
        phone.In(() => copy.cars[0].AbsolutePosition = 0.5f);
        Game.Operator.Press(KeyCode.F3);
        Game.Run(0.1f);
        Assert.Equal(train.cars[0].AbsolutePosition, copy.cars[0].AbsolutePosition, 4);
        Game.Operator.Press(KeyCode.F5);
        Game.Run(0.1f);
        // After F5 the three cars sit at 0.1, 0.085 and 0.07, each 0.015 behind the one before.
        // They are rounded to four places so float noise cannot fail the compare.
        Assert.Equal(new[] { 0.1f, 0.085f, 0.07f }, copy.cars.Select(c => (float)System.Math.Round(c.AbsolutePosition, 4)));
        Game.Operator.Press(KeyCode.F4, KeyCode.H);
        Game.Run(0.1f);
        Assert.Same(train.playerAnchors[0], PlayerOf(Game.Operator, 2).transform.parent);
        Assert.True(copy.playerScreens.All(s => s.activeSelf) && copy.playerScoreUI.All(d => !d.gameObject.activeSelf));
    }

    /// <summary>
    /// Clip 0 keeps the screen open 9 s, and clip 2 gives the 7.5 s floor named in the test. The
    /// allowed window of ±0.05 s is three frames at 60 fps.
    /// </summary>
    [Theory]
    [InlineData(0, 9f)]
    [InlineData(2, 7.5f)]
    public void TheHQScreenClosesWhenItsClipEndsAndNotBeforeSevenAndAHalfSeconds(int clip, float seconds)
    {
        Game.Start();
        Assert.True(Game.RunUntil(() => Registered(Game.Operator, 1), 10));
        var train = Game.Operator.Find<TrainController>();
        Game.Operator.In(() => train.ShowHQScreen(clip));
        Assert.True(Game.RunUntil(() => train.playerScreens[0].activeSelf, 1));
        // The start time is taken on the first frame the screen is active, which must come within
        // 60 frames of ShowHQScreen.
        var shown = Time.time;
        Assert.True(Game.RunUntil(() => !train.playerScreens[0].activeSelf, 12));
        Assert.InRange(Time.time - shown, seconds - 0.05f, seconds + 0.05f);
        // Once the screen closes, every player score display is shown again.
        Assert.True(train.playerScoreUI.All(d => d.gameObject.activeSelf));
    }

    // The handlers nothing registers: OnEventJoinedRoom acts on a Host only.
    [Theory]
    [InlineData(NetworkManager.NetworkMode.Host, false, true)]
    [InlineData(NetworkManager.NetworkMode.Server, false, false)]
    [InlineData(NetworkManager.NetworkMode.Server, true, true)]
    public void AJoinOrANewPlayerRefreshesTheTrainFiveSecondsLater(NetworkManager.NetworkMode mode, bool playerConnected, bool refreshes)
    {
        // In Server mode only one player registers, the phone's, so the operator adds no player of
        // its own.
        Game.Start(mode, phones: 1);
        Assert.True(Game.RunUntil(() => Registered(Game.Phone(1), mode == NetworkManager.NetworkMode.Host ? 2 : 1), 10));
        var train = Game.Operator.Find<TrainController>();
        var player = PlayerOf(Game.Operator, 2);
        Game.Operator.In(() =>
        {
            // The handler is called directly inside the operator's world. OnEventPlayerConnected
            // gets null as its argument.
            if (playerConnected) train.OnEventPlayerConnected(null);
            else train.OnEventJoinedRoom();
        });
        // At 294 frames the player must not yet be seated. By 324 frames it is seated, and the
        // lead car is faster than 0.5, exactly in the rows that expect a refresh.
        Game.Run(4.9f);
        Assert.NotSame(train.playerAnchors[0], player.transform.parent);
        Game.Run(0.5f);
        Assert.Equal(refreshes, player.transform.parent == train.playerAnchors[0]);
        Assert.Equal(refreshes, train.cars[0].Speed > 0.5f);
    }

    /// <summary>
    /// The Server-mode operator changes cameras by itself: Dolly1 within 40 s, then CameraTrain
    /// within 30 s after that.
    /// </summary>
    [Fact]
    public void TheServersCamerasSwitchWithFadesAndKeys()
    {
        Game.Start(NetworkManager.NetworkMode.Server, phones: 1);
        var cameras = Game.Operator.Find<CameraManager>();
        Game.Run(0.1f);
        Assert.True(Game.RunUntil(() => cameras.ActiveCamera.name == "Dolly1", 40));
        Assert.True(Game.RunUntil(() => cameras.ActiveCamera.name == "CameraTrain", 30));
        Game.Run(1.1f);
        // After 30 frames each key has not switched yet: the old camera is still active with its
        // fader near half alpha. 96 frames later the named camera has taken over.
        foreach (var (key, shot) in new[] { (KeyCode.V, "CameraVillage"), (KeyCode.L, "CameraSelect"), (KeyCode.D, "Dolly1") })
        {
            var before = cameras.ActiveCamera;
            Game.Operator.Press(key);
            Game.Run(0.5f);
            Assert.Same(before, cameras.ActiveCamera);
            Assert.InRange(Fade(before), 0.4f, 0.6f);
            Game.Run(1.6f);
            Assert.Equal(shot, cameras.ActiveCamera.name);
        }
        // F1 brings Dolly2, and F2 with T brings back CameraTrain within 120 frames.
        Game.Operator.Press(KeyCode.F1);
        Assert.True(Game.RunUntil(() => cameras.ActiveCamera.name == "Dolly2", 10));
        Game.Operator.Press(KeyCode.F2, KeyCode.T);
        Assert.True(Game.RunUntil(() => cameras.ActiveCamera.name == "CameraTrain", 2));
        // B fades the phone player's head camera, read in the phone's world, before a BattleCam
        // becomes active about 66 frames after the press.
        var head = PlayerOf(Game.Phone(1), 2).GetComponentInChildren<Camera>();
        Game.Operator.Press(KeyCode.B);
        Game.Run(0.5f);
        Assert.InRange(Fade(head), 0.4f, 0.6f);
        Game.Run(0.6f);
        Assert.StartsWith("BattleCam", cameras.ActiveCamera.name);
    }

    /// <summary>
    /// In Host mode, each of these keys leaves every world on CameraSelect, with the train camera
    /// still feeding the bird controller.
    /// </summary>
    [Theory]
    [InlineData(KeyCode.T)]
    [InlineData(KeyCode.D)]
    [InlineData(KeyCode.B)]
    public void TrainDollyAndBattleCamerasAreRefusedOutsideServerMode(KeyCode key)
    {
        Game.Start(phones: 1);
        Assert.True(Game.RunUntil(() => Registered(Game.Phone(1), 2), 10));
        Game.Run(2);
        Game.Operator.Press(key);
        Game.Run(2);
        foreach (var world in World.All)
        {
            var cameras = world.Find<CameraManager>();
            Assert.Equal("CameraSelect", cameras.ActiveCamera.name);
            Assert.Same(cameras.cameraTrain.GetComponent<Camera>(), cameras.birdController.currentCamera);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EveryDevicePlaysTheOperatorsMusicUnlessClientsAreSilenced(bool allowMusicOnClient)
    {
        // The flag is set on the phone's MusicManager before its players register. Only sources
        // louder than 0.49 and playing count, so a faded-out channel is ignored.
        Game.Start(phones: 1);
        var phone = Game.Phone(1);
        phone.Find<MusicManager>().allowMusicOnClient = allowMusicOnClient;
        Assert.True(Game.RunUntil(() => Registered(phone, 2), 10));
        Game.Run(3);
        Assert.Equal(MusicManager.GameMusicMode.CharacterSelection, Game.Operator.Find<MusicManager>().gameMusicMode);
        var playing = phone.Find<MusicManager>().musicChannels.Select(c => c.audioSource).Where(s => s.isPlaying && s.volume > 0.49f);
        Assert.Equal(allowMusicOnClient ? new[] { "Music_CharacterSelection" } : new string[0], playing.Select(s => s.clip.name));
    }

    /// <summary>
    /// Channels a and b are indices 0 and 1 of the operator's MusicManager. Volumes go through
    /// Round to two places, and 0.5 is the settled level the checks expect.
    /// </summary>
    [Fact]
    public void ANewMusicModeFadesInOnTheOtherChannelAsTheOldFadesOut()
    {
        Game.Start();
        var music = Game.Operator.Find<MusicManager>();
        var a = music.musicChannels[0].audioSource;
        var b = music.musicChannels[1].audioSource;
        Game.Run(3);
        Assert.Equal(("Music_Village", 0.5f, 0f), (a.clip.name, Round(a.volume), Round(b.volume)));
        Assert.True(Game.RunUntil(() => music.gameMusicMode == MusicManager.GameMusicMode.CharacterSelection, 10));
        Game.Run(0.5f);
        Assert.Equal("Music_CharacterSelection", b.clip.name);
        // Half a second into the change, both channels sit between 0.1 and 0.4, so the change is a
        // crossfade and not a cut.
        Assert.InRange(a.volume, 0.1f, 0.4f);
        Assert.InRange(b.volume, 0.1f, 0.4f);
        Game.Run(3);
        Assert.Equal((0f, 0.5f), (Round(a.volume), Round(b.volume)));
        Game.Operator.Press(KeyCode.V);
        Game.Run(3);
        Assert.Equal(("Music_Village", 0.5f, 0f), (a.clip.name, Round(a.volume), Round(b.volume)));
        Game.Operator.In(() => music.SetMusicMode(MusicManager.GameMusicMode.NONE));
        Game.Run(3);
        Assert.Equal((0f, 0f), (Round(a.volume), Round(b.volume)));
    }

    // Four Bunnies take skins 0, 1, 2 and wrap to 0; a cycled character takes the skin after the others'.
    [Fact]
    public void ASkinIsPickedPastTheOtherPlayersSkinsOfThatCharacter()
    {
        // Alpha4 gives player 4 the first Chick skin, Chick_White. When Alpha1 then cycles player
        // 1, White is taken, so player 1 gets Chick_Brown.
        Game.Start(phones: 3);
        Assert.True(Game.RunUntil(() => Registered(Game.Operator, 4), 10));
        Assert.Equal(new[] { "Bunny_White", "Bunny_Brown", "Bunny_Black", "Bunny_White", "" }, Previews(Game.Operator));
        Game.Operator.Press(KeyCode.Alpha4);
        Game.Run(0.1f);
        Game.Operator.Press(KeyCode.Alpha1);
        Game.Run(0.1f);
        Assert.Equal(new[] { "Chick_Brown", "Bunny_Brown", "Bunny_Black", "Chick_White", "" }, Previews(Game.Operator));
    }

    /// <summary>
    /// Only the operator is registered, so players 2 and 3 do not exist. Both cycles print their
    /// messages, which Game.Output captures, and slot 0 keeps Bunny_White.
    /// </summary>
    [Fact]
    public void CyclingAPlayerWhoIsNotThereIsLoggedAndIgnored()
    {
        Game.Start();
        Assert.True(Game.RunUntil(() => Registered(Game.Operator, 1), 10));
        var output = Game.Output(() =>
        {
            Game.Operator.Press(KeyCode.Alpha2);
            Game.Run(0.1f);
            Game.Operator.Press(KeyCode.LeftShift, KeyCode.Alpha3);
            Game.Run(0.1f);
        });
        Assert.Contains("CyclePlayerCharacter: Out Of Bounds!", output);
        Assert.Contains("CyclePlayerSkin: Out Of Bounds!", output);
        Assert.Equal(new[] { "Bunny_White", "", "", "", "" }, Previews(Game.Operator));
    }

    /// <summary>
    /// The GameManager can be missing while a world loads, so a missing one returns false instead
    /// of throwing.
    /// </summary>
    static bool Registered(World world, int players)
    {
        var game = world.Find<GameManager>();
        return game != null && game.Players.Count == players;
    }

    /// <summary>
    /// Each selection slot becomes the material names of its active animators, joined by commas. A
    /// slot with none active gives the empty strings seen in the expected arrays.
    /// </summary>
    static string[] Previews(World world)
    {
        return world.Find<CharacterSelectionController>().characterSelectionItems.Select(item => string.Join(",", item.characterAnimators
            .Where(c => c.characterAnimator.gameObject.activeSelf)
            .Select(c => c.characterAnimator.GetComponent<SkinnedMeshRenderer>().sharedMaterial.name))).ToArray();
    }

    /// <summary>
    /// Single throws if the world holds no player, or more than one, with that owner id.
    /// </summary>
    static NetworkPlayerController PlayerOf(World world, int owner)
    {
        return world.FindAll<NetworkPlayerController>().Single(p => p.photonView.ownerId == owner);
    }

    /// <summary>
    /// GameObject.Find runs inside the world, so it searches that world's scene. It finds active
    /// objects only.
    /// </summary>
    static void Send(World world, string target, string method)
    {
        world.In(() => GameObject.Find(target).SendMessage(method));
    }

    /// <summary>
    /// The fader's material alpha is read: 0 when clear, and about 0.5 halfway through a fade as
    /// the camera tests expect.
    /// </summary>
    static float Fade(Camera camera)
    {
        return camera.GetComponentInChildren<CameraFader>().GetComponent<MeshRenderer>().material.color.a;
    }

    static float Round(float value)
    {
        return (float)System.Math.Round(value, 2);
    }

    static void Note<T>(List<T> seen, T value)
    {
        // A value is added only when it differs from the last one kept, so A, A, B, A gives A, B,
        // A.
        if (seen.Count == 0 || !EqualityComparer<T>.Default.Equals(seen[seen.Count - 1], value)) seen.Add(value);
    }
}
