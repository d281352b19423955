// Stands in for Photon PUN (classic): the small types the game uses (players, rooms, streams, callbacks).
using System;
using System.Collections.Generic;
using UnityEngine;

public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    AllViaServer,
    AllBufferedViaServer,
    Others
}

public enum DisconnectCause
{
    Exception
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomInfo
{
    internal string name;
    internal bool open = true, visible = true;
    internal byte maxPlayers;
    internal int playerCount;

    internal RoomInfo()
    {
    }

    public string Name { get { return name; } }
    public bool IsOpen { get { return open; } set { if (open != value) { open = value; Changed(); } } }
    public bool IsVisible { get { return visible; } set { if (visible != value) { visible = value; Changed(); } } }
    public virtual int PlayerCount { get { return playerCount; } }
    public byte MaxPlayers { get { return maxPlayers; } }

    internal virtual void Changed()
    {
    }
}

// The server's room, shared by the clients in it; offline a client's own (no server).
public class Room : RoomInfo
{
    internal readonly PhotonServer server;
    internal readonly string version;
    internal readonly List<PhotonClient> members = new List<PhotonClient>();
    internal readonly List<NetEvent> buffer = new List<NetEvent>();
    internal int nextActor = 1, masterId = 1;

    internal Room(PhotonServer server, string version, string name, byte maxPlayers)
    {
        this.server = server;
        this.version = version;
        this.name = name;
        this.maxPlayers = maxPlayers;
    }

    public override int PlayerCount { get { return server == null ? 1 : members.Count; } }

    internal override void Changed()
    {
        if (server != null) server.ListChanged(version);
    }

    internal RoomInfo Snapshot()
    {
        return new RoomInfo { name = name, open = open, visible = visible, maxPlayers = maxPlayers, playerCount = PlayerCount };
    }
}

public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    void Destroy(GameObject gameObject);
}

// One object per actor, shared by every client of the room (so its properties are one table).
public class PhotonPlayer
{
    readonly ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();

    internal PhotonPlayer(int id)
    {
        ID = id;
    }

    public int ID { get; internal set; }
    public bool IsLocal { get { return ReferenceEquals(this, PhotonNetwork.player); } }
    public bool IsMasterClient { get { return ID == PhotonNetwork.Client.masterId; } }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get { return properties; } }

    /// <summary>
    /// Writes into the one table that every client of the room shares, at once, with no message and
    /// no property-changed callback. PUN sends the change through the server and strips keys whose
    /// value is null, but here a null value stays as a key.
    /// </summary>
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet)
    {
        foreach (var pair in propertiesToSet) properties[pair.Key] = pair.Value;
    }

    public override string ToString()
    {
        return "player " + ID;
    }
}

/// <summary>
/// Only the timestamp is carried. PUN's PhotonMessageInfo also gives the sender and the photonView.
/// </summary>
public class PhotonMessageInfo
{
    internal PhotonMessageInfo(double timestamp)
    {
        this.timestamp = timestamp;
    }

    public double timestamp { get; }
}

public class PhotonStream
{
    internal readonly List<object> data;
    int read;

    internal PhotonStream(bool writing, List<object> data)
    {
        isWriting = writing;
        this.data = data;
    }

    public bool isWriting { get; }
    public bool isReading { get { return !isWriting; } }

    public void SendNext(object obj)
    {
        if (isWriting) data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (isReading && read < data.Count) return data[read++];
        Debug.LogError("PhotonStream: nothing left to read");
        return null;
    }

    public void Serialize(ref Vector3 obj)
    {
        if (isWriting) data.Add(obj);
        else if (ReceiveNext() is Vector3 v) obj = v;
    }

    public void Serialize(ref Quaternion obj)
    {
        if (isWriting) data.Add(obj);
        else if (ReceiveNext() is Quaternion q) obj = q;
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    // Callbacks reach every active PunBehaviour of the client's world when a message is delivered.
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
    }
}

namespace ExitGames.Client.Photon
{
    public class Hashtable : System.Collections.Generic.Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }
}
