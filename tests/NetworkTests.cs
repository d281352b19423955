using System.Collections.Generic;
using System.Linq;
using DorneTix.Networking;
using EllaTo.EasterSquad;
using UnityEngine;
using Xunit;

// Jobs 1, 3 and 18: connecting and rooms, master-client objects and spawning, network transforms.
public class NetworkTests
{
    [Fact]
    public void HostCreatesTheRoomAndAPhoneJoinsAndSpawnsAtTheNextSpawnPoint()
    {
        Game.Start(phones: 1);
        var phone = Game.Phone(1);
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
        var players = phone.FindAll<NetworkPlayerController>().OrderBy(p => p.photonView.ownerId).ToArray();
        Assert.Equal(points[0].transform.position, players[0].transform.position);
        Assert.Equal(points[1].transform.position, players[1].transform.position);
        Assert.True(phone.In(() => players[1].photonView.isMine));
    }

    [Fact]
    public void AClientJoiningAMissingRoomIsToldWhyAndRetries()
    {
        Game.Start(NetworkManager.NetworkMode.Client);
        var failures = new List<string>();
        Game.Operator.Find<NetworkManager>().OnEventJoinRoomFailed += failures.Add;
        var output = Game.Output(() => Game.Run(8));
        Assert.Equal(new[] { "32758 - Game does not exist", "32758 - Game does not exist" }, failures);
        Assert.Contains("operator: NetworkManager: RetryConnect", output);
    }

    [Fact]
    public void ARemoteCopyFollowsTheOwnersTransformAFifthOfASecondBehind()
    {
        Game.Start(phones: 1);
        var phone = Game.Phone(1);
        Assert.True(Game.RunUntil(() => phone.Find<GameManager>() != null && phone.Find<GameManager>().Players.Count == 2, 10));
        var mutant = Game.Operator.In(() => PhotonNetwork.Instantiate("Mutant_Mid", Vector3.zero, Quaternion.identity, 0));
        var id = mutant.GetComponent<PhotonView>().viewID;
        var track = new List<(float time, Vector3 position)>();
        for (int frame = 0; frame < 180; frame++)
        {
            Game.Run(1f / 60);
            track.Add((Time.time, mutant.transform.position));
        }
        var copy = phone.FindAll<MutantCollision>().Single(m => m.photonView.viewID == id);
        var behind = track.OrderBy(t => Mathf.Abs(t.time - (Time.time - 0.2f))).First().position;
        Assert.True(Vector3.Distance(track[0].position, mutant.transform.position) > 1f);
        Assert.True(Vector3.Distance(behind, copy.transform.position) < 0.1f);
    }
}
