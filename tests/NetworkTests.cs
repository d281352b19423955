/*
 * Runs an operator and, in most tests, one phone as separate worlds, and checks the networking end
 * to end. It covers room creation and joining, master-client rights, spawn positions, how far a
 * remote transform lags behind, lobby listings and lobby errors. Each test starts its own game
 * with Game.Start and advances it with Game.Run or Game.RunUntil. It then reads state through a
 * world's Find, FindAll, Named or In; the tests use In to read PhotonNetwork state as that
 * particular device sees it.
 */
using System.Collections.Generic;
using System.Linq;
using DorneTix.Networking;
using EllaTo.EasterSquad;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 1, 2, 3 and 18: connecting and rooms, the lobby, master-client objects and spawning, network transforms.
public class NetworkTests
{
    [Fact]
    public void HostCreatesTheRoomAndAPhoneJoinsAndSpawnsAtTheNextSpawnPoint()
    {
        Game.Start(phones: 1);
        var phone = Game.Phone(1);
        // Every world must hold two player controllers, its own and the other device's, before
        // anything else is checked; RunUntil's result is asserted so a timeout fails here rather
        // than later.
        Assert.True(Game.RunUntil(() => World.All.All(w => w.FindAll<NetworkPlayerController>().Length == 2), 10));
        Assert.Equal(Scenes.RoomName, Game.Operator.In(() => PhotonNetwork.room.Name));
        Assert.True(Game.Operator.In(() => PhotonNetwork.isMasterClient));
        Assert.False(phone.In(() => PhotonNetwork.isMasterClient));
        foreach (var world in World.All)
        {
            Assert.NotNull(world.Find<GameManager>());
            Assert.Equal(2, world.FindAll<NetworkPlayerController>().Length);
        }
        var points = phone.Find<NetworkSpawnPointManager>().networkSpawnPoints;
        // Sorting by owner id puts the operator's player first and the phone's second, which lines
        // them up with spawn points 0 and 1.
        var players = phone.FindAll<NetworkPlayerController>().OrderBy(p => p.photonView.ownerId).ToArray();
        Assert.Equal(points[0].transform.position, players[0].transform.position);
        Assert.Equal(points[1].transform.position, players[1].transform.position);
        // The phone owns the second player, so the later joiner is the one placed at spawn point
        // 1.
        Assert.True(phone.In(() => players[1].photonView.isMine));
    }

    [Fact]
    public void AClientJoiningAMissingRoomIsToldWhyAndRetries()
    {
        // In Client mode the operator has no host to find, so every join attempt fails.
        Game.Start(NetworkManager.NetworkMode.Client);
        var failures = new List<string>();
        Game.Operator.Find<NetworkManager>().OnEventJoinRoomFailed += failures.Add;
        var output = Game.Output(() => Game.Run(8));
        // Eight seconds give room for exactly two failed joins; the test expects both, with the
        // same message each time.
        Assert.Equal(new[] { "32758 - Game does not exist", "32758 - Game does not exist" }, failures);
        Assert.Contains("operator: NetworkManager: RetryConnect", output);
    }

    [Fact]
    public void ARemoteCopyFollowsTheOwnersTransformAFifthOfASecondBehind()
    {
        Game.Start(phones: 1);
        var phone = Game.Phone(1);
        Assert.True(Game.RunUntil(() => phone.Find<GameManager>() != null && phone.Find<GameManager>().Players.Count == 2, 10));
        // Spawned by the master, so the operator owns this mutant and the phone only holds a copy.
        var mutant = Game.Operator.In(() => PhotonNetwork.Instantiate("Mutant_Mid", Vector3.zero, Quaternion.identity, 0));
        var id = mutant.GetComponent<PhotonView>().viewID;
        var track = new List<(float time, Vector3 position)>();
        // 180 frames of 1/60 s record three seconds of the owner's path, with the time of each
        // sample.
        for (int frame = 0; frame < 180; frame++)
        {
            Game.Run(1f / 60);
            track.Add((Time.time, mutant.transform.position));
        }
        var copy = phone.FindAll<MutantCollision>().Single(m => m.photonView.viewID == id);
        // Picks the recorded sample whose time is nearest to 0.2 s before now; the copy should be
        // sitting there.
        var behind = track.OrderBy(t => Mathf.Abs(t.time - (Time.time - 0.2f))).First().position;
        // Guards against a mutant that never moved, which would make the lag check pass trivially.
        Assert.True(Vector3.Distance(track[0].position, mutant.transform.position) > 1f);
        Assert.True(Vector3.Distance(behind, copy.transform.position) < 0.1f);
    }

    [Fact]
    public void ALobbyPhoneListsTheOperatorsRoomAndJoinsItFromTheListing()
    {
        Game.Start(phones: 1, lobby: true);
        var phone = Game.Phone(1);
        Assert.True(Game.RunUntil(() => phone.FindAll<LobbyRoomListing>().Length == 1, 10));
        Assert.False(phone.Named("NoGames").activeSelf);
        // Clicking the listing must copy the room's name into RoomNameText before the join button
        // is pressed.
        phone.In(() => GameObject.Find("LobbyRoomListing(Clone)").SendMessage("OnButtonClick"));
        Assert.Equal(Scenes.RoomName, phone.Named("RoomNameText").GetComponent<Text>().text);
        phone.In(() => GameObject.Find("LobbyCanvas").SendMessage("OnClickJoinRoom"));
        Assert.True(Game.RunUntil(() => Game.Operator.Find<GameManager>().Players.Count == 2, 5));
        Assert.Equal(Scenes.RoomName, phone.In(() => PhotonNetwork.room.Name));
    }

    // The operator's room as the lobby sees it: open with seats, closed, hidden, full (one seat, the host's).
    [Theory]
    [InlineData(true, true, 5, 1)]
    [InlineData(false, true, 5, 0)]
    [InlineData(true, false, 5, 0)]
    [InlineData(true, true, 1, 0)]
    public void TheLobbyLeavesOutClosedHiddenAndFullRooms(bool open, bool visible, byte seats, int listed)
    {
        Game.Start(phones: 1, lobby: true);
        var phone = Game.Phone(1);
        // Set right after start, before the seven seconds in which the operator's room is made and
        // listed.
        Game.Operator.Find<NetworkManager>().roomMaxPlayers = seats;
        Game.Run(7);
        Game.Operator.In(() =>
        {
            PhotonNetwork.room.IsOpen = open;
            PhotonNetwork.room.IsVisible = visible;
        });
        // A short run gives the changed room flags time to reach the lobby phone.
        Game.Run(0.1f);
        Assert.Equal(listed, phone.Find<NetworkManager>().NetworkRooms.Count);
        Assert.Equal(listed, phone.FindAll<LobbyRoomListing>().Length);
        // Worked case: with seats 1 the host alone fills the room, so nothing is listed and
        // NoGames shows.
        Assert.Equal(listed == 0, phone.Named("NoGames").activeSelf);
    }

    [Theory]
    [InlineData("OnClickJoinRoom", "Nowhere", "32758 - Game does not exist")]
    [InlineData("OnClickCreateRoom", Scenes.RoomName, "32766 - A game with that name already exists")]
    public void LobbyJoinAndCreateFailuresShowInTheErrorText(string button, string room, string error)
    {
        Game.Start(phones: 1, lobby: true);
        var phone = Game.Phone(1);
        Assert.True(Game.RunUntil(() => phone.FindAll<LobbyRoomListing>().Length == 1, 10));
        phone.In(() =>
        {
            // The room name is set first, so the button acts on it: a name with no room for join,
            // or the operator's existing room for create.
            GameObject.Find("LobbyCanvas").SendMessage("SetRoomName", room);
            GameObject.Find("LobbyCanvas").SendMessage(button);
        });
        Game.Run(3);
        Assert.Equal(error, phone.Named("ErrorText").GetComponent<Text>().text);
        // After the failure the phone is still in no room and still in Lobby mode.
        Assert.Null(phone.In(() => PhotonNetwork.room));
        Assert.Equal(NetworkManager.NetworkMode.Lobby, phone.Find<NetworkManager>().networkMode);
    }

    // After the operator's own player took spawn point 0, the index goes round the four and wraps.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SpawnPointsAreHandedOutInTurnAndWrap(bool offline)
    {
        Game.Start(offline: offline);
        Assert.True(Game.RunUntil(() => Game.Operator.Find<NetworkPlayerController>() != null, 10));
        var manager = Game.Operator.Find<NetworkSpawnPointManager>();
        // Five calls after the operator's own spawn walk through indexes 1, 2, 3, then wrap to 0
        // and 1.
        var next = Game.Operator.In(() => Enumerable.Range(0, 5).Select(i => manager.GetNextSpawnPoint().name).ToArray());
        Assert.Equal(new[] { "SpawnPoint1", "SpawnPoint2", "SpawnPoint3", "SpawnPoint0", "SpawnPoint1" }, next);
        // Online, the index left for the next call after the fifth is stored as 2 in the player's
        // custom properties; offline the test expects no such property.
        Assert.Equal(offline ? null : (object)2, Game.Operator.In(() => PhotonNetwork.player.CustomProperties["networkSpawnPointIndex"]));
    }
}
