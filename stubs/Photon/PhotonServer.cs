// A plain in-process stand-in for the Photon cloud server: rooms per game version, the lobby, and the
// routing of events between the clients of one process (posted to their inboxes, in order).
using System;
using System.Collections.Generic;
using System.Linq;

// An event for the clients of a room: buffered ones are replayed to later joiners.
internal sealed class NetEvent
{
    internal readonly int sender, viewId;
    internal readonly Action<PhotonClient> run;

    internal NetEvent(int sender, int viewId, Action<PhotonClient> run)
    {
        this.sender = sender;
        this.viewId = viewId;
        this.run = run;
    }
}

internal sealed class PhotonServer
{
    readonly List<Room> rooms = new List<Room>();
    readonly List<PhotonClient> lobby = new List<PhotonClient>();
    int roomNumber;

    Room Find(string version, string name)
    {
        return rooms.FirstOrDefault(r => r.version == version && r.Name == name);
    }

    internal bool CreateRoom(PhotonClient client, string name, byte maxPlayers)
    {
        // An empty name gets Room1, Room2 and so on from this stub's counter, skipping names
        // already taken in the version; the Photon server makes up a unique name of its own
        // instead.
        if (string.IsNullOrEmpty(name))
            do name = "Room" + ++roomNumber; while (Find(client.version, name) != null);
        if (Find(client.version, name) != null)
        {
            Fail(client, 32766, "A game with that name already exists", true);
            return true;
        }
        var room = new Room(this, client.version, name, maxPlayers);
        rooms.Add(room);
        Enter(client, room, true);
        return true;
    }

    internal bool JoinRoom(PhotonClient client, string name)
    {
        var room = Find(client.version, name);
        if (room == null) Fail(client, 32758, "Game does not exist", false);
        else if (!room.IsOpen) Fail(client, 32764, "Game closed", false);
        else if (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers) Fail(client, 32765, "Game full", false);
        else Enter(client, room, false);
        return true;
    }

    static void Fail(PhotonClient client, short code, string message, bool create)
    {
        var codeAndMsg = new object[] { code, message };
        if (create) client.Callback(b => b.OnPhotonCreateRoomFailed(codeAndMsg));
        else client.Callback(b => b.OnPhotonJoinRoomFailed(codeAndMsg));
    }

    // The next actor number; the joiner gets its room, then the buffered events; the others a new player.
    void Enter(PhotonClient client, Room room, bool created)
    {
        lobby.Remove(client);
        var player = client.player;
        player.ID = room.nextActor++;
        if (room.members.Count == 0) room.masterId = player.ID;
        room.members.Add(client);
        client.joined = room;
        var players = room.members.Select(c => c.player).ToArray();
        int master = room.masterId;
        client.Post(() =>
        {
            client.Entered(room, players, master);
            if (created) client.Broadcast(b => b.OnCreatedRoom());
            client.Broadcast(b => b.OnJoinedRoom());
        });
        foreach (var e in room.buffer) client.Post(() => e.run(client));
        foreach (var other in room.members)
            if (other != client) other.Post(() => other.PlayerJoined(player));
        ListChanged(room.version);
    }

    // The leaver's buffered events go; the lowest remaining actor becomes master; an empty room goes.
    internal void Leave(PhotonClient client)
    {
        lobby.Remove(client);
        var room = client.joined;
        if (room == null) return;
        client.joined = null;
        room.members.Remove(client);
        var player = client.player;
        room.buffer.RemoveAll(e => e.sender == player.ID || e.viewId / 1000 == player.ID);
        if (room.members.Count == 0) rooms.Remove(room);
        else
        {
            bool switched = room.masterId == player.ID;
            if (switched) room.masterId = room.members.Min(c => c.player.ID);
            var master = room.members.First(c => c.player.ID == room.masterId).player;
            foreach (var other in room.members)
            {
                other.Post(() => other.PlayerLeft(player));
                if (switched) other.Post(() => other.MasterSwitched(master));
            }
        }
        ListChanged(room.version);
    }

    internal void Send(PhotonClient from, NetEvent e, bool toSender, bool buffered)
    {
        var room = from.joined;
        if (room == null) return;
        if (buffered) room.buffer.Add(e);
        foreach (var c in room.members)
            if (toSender || c != from) c.Post(() => e.run(c));
    }

    // A destroyed view's buffered events go; a destroyed scene view stays destroyed for later joiners.
    internal void Destroy(PhotonClient from, int[] viewIds, bool sceneView, NetEvent e)
    {
        if (from.joined == null) return;
        from.joined.buffer.RemoveAll(x => viewIds.Contains(x.viewId));
        Send(from, e, false, sceneView);
    }

    internal void JoinLobby(PhotonClient client)
    {
        if (!lobby.Contains(client)) lobby.Add(client);
        client.Callback(b => b.OnJoinedLobby());
        SendList(client);
    }

    internal void ListChanged(string version)
    {
        foreach (var c in lobby)
            if (c.version == version) SendList(c);
    }

    void SendList(PhotonClient client)
    {
        var list = rooms.Where(r => r.version == client.version).Select(r => r.Snapshot()).ToArray();
        client.Post(() =>
        {
            client.roomList = list;
            client.Broadcast(b => b.OnReceivedRoomListUpdate());
        });
    }
}
