// Stands in for Photon PUN (classic): PhotonNetwork and the client that each world (device) runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    // Every static member reads the client of the world whose code runs.
    internal static PhotonClient Client { get { return World.Current.Service<PhotonClient>(); } }

    public static bool connected { get { return Client.connected; } }
    public static bool offlineMode { get { return Client.offline; } set { Client.SetOffline(value); } }
    public static bool autoJoinLobby { get { return Client.autoJoinLobby; } set { Client.autoJoinLobby = value; } }
    public static bool automaticallySyncScene { get { return Client.autoSyncScene; } set { Client.autoSyncScene = value; } }
    public static bool isMasterClient { get { return Client.IsMaster; } }
    public static PhotonPlayer player { get { return Client.player; } }
    public static PhotonPlayer[] playerList { get { return Client.players.ToArray(); } }
    public static Room room { get { return Client.room; } }
    /// <summary>
    /// This stub returns the local Time.time; PUN's PhotonNetwork.time is the Photon server's
    /// clock, shared by the clients in a room.
    /// </summary>
    public static double time { get { return Time.time; } }
    public static IPunPrefabPool PrefabPool { get { return Client.pool; } set { Client.pool = value; } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        return Client.Connect(gameVersion);
    }

    public static void Disconnect()
    {
        Client.Disconnect();
    }

    /// <summary>
    /// This stub ignores the TypedLobby arguments of CreateRoom and JoinLobby and keeps one lobby
    /// per game version; PUN uses the given lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return Client.EnterRoom(roomName, roomOptions == null ? (byte)0 : roomOptions.MaxPlayers, true);
    }

    public static bool JoinRoom(string roomName)
    {
        return Client.EnterRoom(roomName, 0, false);
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        return Client.JoinLobby();
    }

    public static RoomInfo[] GetRoomList()
    {
        return (RoomInfo[])Client.roomList.Clone();
    }

    /// <summary>
    /// This stub ignores the group argument; PUN uses it as the interest group of the new object's
    /// messages.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        return Client.Instantiate(prefabName, position, rotation);
    }

    public static void Destroy(GameObject targetGo)
    {
        Client.Destroy(targetGo);
    }
}

// One world's client: its connection, its view of the room and the inbox the server posts to.
// The inbox is delivered on the world's next frame, in order, by the engine's frame hook.
internal sealed class PhotonClient
{
    /// <summary>
    /// Fixed at ten updates a second; PUN takes the rate from PhotonNetwork.sendRateOnSerialize,
    /// which this stub does not have.
    /// </summary>
    const double SendInterval = 0.1;
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();
    static readonly Dictionary<Type, MethodInfo> serializeMethods = new Dictionary<Type, MethodInfo>();

    readonly World world;
    readonly List<KeyValuePair<int, Action>> inbox = new List<KeyValuePair<int, Action>>();
    readonly Dictionary<GameObject, int> instantiated = new Dictionary<GameObject, int>(ReferenceEqualityComparer.Instance);
    int epoch, lastViewNumber;
    double nextSend;
    internal bool connected, offline, autoJoinLobby = true, autoSyncScene;
    internal string version;
    internal PhotonPlayer player = new PhotonPlayer(-1);
    internal Room room, joined;
    internal List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId;
    internal RoomInfo[] roomList = new RoomInfo[0];
    internal IPunPrefabPool pool;

    public PhotonClient()
    {
        world = World.Current;
        world.FrameHook += Frame;
    }

    static PhotonServer Server { get { return World.Shared<PhotonServer>(); } }
    internal bool IsMaster { get { return offline || room != null && masterId == player.ID; } }

    // Messages posted before a disconnect (an older epoch) are dropped.
    internal void Post(Action message)
    {
        inbox.Add(new KeyValuePair<int, Action>(epoch, message));
    }

    internal void Callback(Action<Photon.PunBehaviour> call)
    {
        Post(() => Broadcast(call));
    }

    internal void Broadcast(Action<Photon.PunBehaviour> call)
    {
        foreach (var behaviour in Object.FindObjectsOfType<Photon.PunBehaviour>())
        {
            try { call(behaviour); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    void Frame()
    {
        var batch = inbox.ToArray();
        inbox.Clear();
        foreach (var message in batch)
        {
            if (message.Key != epoch) continue;
            try { message.Value(); }
            catch (Exception e) { Debug.LogException(e); }
        }
        if (offline || room == null || Time.time < nextSend - 1e-4) return;
        nextSend += SendInterval;
        if (nextSend <= Time.time) nextSend = Time.time + SendInterval;
        Serialize();
    }

    internal bool Connect(string gameVersion)
    {
        if (offline) return true;
        if (connected)
        {
            Debug.LogWarning("PhotonNetwork: already connected");
            return false;
        }
        connected = true;
        version = gameVersion;
        // autoJoinLobby is stored but never read: this stub always calls OnConnectedToMaster and
        // never joins the lobby by itself. PUN, with autoJoinLobby true, joins the lobby and calls
        // OnJoinedLobby instead of OnConnectedToMaster.
        Callback(b => b.OnConnectedToPhoton());
        Callback(b => b.OnConnectedToMaster());
        return true;
    }

    internal void Disconnect()
    {
        if (!connected) return;
        if (!offline) Server.Leave(this);
        epoch++;
        connected = offline = false;
        LeaveLocally();
        Callback(b => b.OnDisconnectedFromPhoton());
    }

    void LeaveLocally()
    {
        room = joined = null;
        players = new List<PhotonPlayer>();
        masterId = 0;
        roomList = new RoomInfo[0];
        if (player.ID != -1) player = new PhotonPlayer(-1);
    }

    internal void SetOffline(bool value)
    {
        if (value && !offline && connected)
        {
            Debug.LogError("PhotonNetwork: disconnect before going offline");
            return;
        }
        if (!value && offline)
        {
            epoch++;
            connected = false;
            LeaveLocally();
        }
        offline = value;
        if (value) connected = true;
    }

    internal bool EnterRoom(string name, byte maxPlayers, bool create)
    {
        string call = create ? "PhotonNetwork.CreateRoom: " : "PhotonNetwork.JoinRoom: ";
        if (!connected) Debug.LogError(call + "not connected");
        else if (room != null || joined != null) Debug.LogError(call + "already in a room");
        else if (!offline) return create ? Server.CreateRoom(this, name, maxPlayers) : Server.JoinRoom(this, name);
        else
        {
            // Offline the room is the client's own and it is the master.
            player.ID = masterId = 1;
            room = new Room(null, null, string.IsNullOrEmpty(name) ? "offline room" : name, maxPlayers);
            players = new List<PhotonPlayer> { player };
            if (create) Callback(b => b.OnCreatedRoom());
            Callback(b => b.OnJoinedRoom());
            return true;
        }
        return false;
    }

    internal bool JoinLobby()
    {
        if (offline || !connected || joined != null)
        {
            Debug.LogError("PhotonNetwork.JoinLobby: not on the server, or in a room");
            return false;
        }
        Server.JoinLobby(this);
        return true;
    }

    // What the server posts: this client's view of the room changes when they are delivered.
    internal void Entered(Room entered, PhotonPlayer[] list, int master)
    {
        room = entered;
        players = list.ToList();
        masterId = master;
    }

    internal void PlayerJoined(PhotonPlayer newPlayer)
    {
        players.Add(newPlayer);
        Broadcast(b => b.OnPhotonPlayerConnected(newPlayer));
    }

    internal void PlayerLeft(PhotonPlayer otherPlayer)
    {
        players.Remove(otherPlayer);
        foreach (var pair in instantiated.Where(p => p.Value == otherPlayer.ID).ToArray())
        {
            if (pair.Key != null) LocalDestroy(pair.Key);
            else instantiated.Remove(pair.Key);
        }
        Broadcast(b => b.OnPhotonPlayerDisconnected(otherPlayer));
    }

    internal void MasterSwitched(PhotonPlayer newMaster)
    {
        masterId = newMaster.ID;
        Broadcast(b => b.OnMasterClientSwitched(newMaster));
    }

    internal PhotonPlayer PlayerById(int id)
    {
        return players.FirstOrDefault(p => p.ID == id);
    }

    // A view by ID among the world's objects, inactive ones too (an active one first).
    internal PhotonView FindView(int id)
    {
        PhotonView found = null;
        if (id == 0) return null;
        foreach (var go in world.Objects)
        {
            var view = go.GetComponent<PhotonView>();
            if (view == null || view.viewID != id) continue;
            if (go.activeInHierarchy) return view;
            found = found ?? view;
        }
        return found;
    }

    internal void Rpc(PhotonView view, string method, PhotonTargets target, object[] args)
    {
        if (offline)
        {
            if (target != PhotonTargets.Others) Execute(view, method, args);
            return;
        }
        if (room == null)
        {
            Debug.LogWarning("RPC " + method + " on " + view.name + " not sent: not in a room");
            return;
        }
        int id = view.viewID;
        var e = new NetEvent(player.ID, id, c => c.ReceiveRpc(id, method, args));
        Server.Send(this, e, target != PhotonTargets.Others, target == PhotonTargets.AllBufferedViaServer);
    }

    void ReceiveRpc(int id, string method, object[] args)
    {
        var view = FindView(id);
        if (view == null) Debug.LogWarning("RPC " + method + ": no PhotonView " + id + " here");
        else Execute(view, method, args);
    }

    // Runs the [PunRPC] method of that name on every component of the view's GameObject.
    static void Execute(PhotonView view, string method, object[] args)
    {
        bool found = false;
        foreach (var component in view.GetComponents<MonoBehaviour>())
        {
            var m = RpcMethod(component.GetType(), method, args.Length);
            if (m == null) continue;
            found = true;
            var parameters = m.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < values.Length; i++)
                values[i] = i < args.Length ? Coerce(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
            Invoke(m, component, values);
        }
        if (!found) Debug.LogError("RPC " + method + ": no [PunRPC] method of that name on " + view.name);
    }

    static MethodInfo RpcMethod(Type type, string name, int count)
    {
        MethodInfo[] methods;
        if (!rpcMethods.TryGetValue((type, name), out methods))
        {
            var list = new List<MethodInfo>();
            for (var t = type; t != null; t = t.BaseType)
                list.AddRange(t.GetMethods(Declared).Where(m => m.Name == name && m.IsDefined(typeof(PunRPC), true)));
            rpcMethods[(type, name)] = methods = list.ToArray();
        }
        return methods.FirstOrDefault(m => m.GetParameters().Length >= count && m.GetParameters().Skip(count).All(p => p.HasDefaultValue));
    }

    static object Coerce(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value)) return value;
        if (type.IsEnum) return Enum.ToObject(type, value);
        if (type.IsPrimitive && value is IConvertible) return Convert.ChangeType(value, type);
        return value;
    }

    static void Invoke(MethodInfo method, object target, object[] args)
    {
        try { method.Invoke(target, args); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        catch (ArgumentException e) { Debug.LogException(e); }
    }

    internal GameObject Instantiate(string prefab, Vector3 position, Quaternion rotation)
    {
        if (room == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate " + prefab + ": not in a room");
            return null;
        }
        var go = Spawn(prefab, position, rotation);
        if (go == null) return null;
        var ids = go.GetComponentsInChildren<PhotonView>(true).Select(v => NewViewId()).ToArray();
        int actor = player.ID;
        double time = Time.time;
        // The event goes out first, so what OnPhotonInstantiate sends follows it for later joiners.
        if (!offline)
        {
            var e = new NetEvent(actor, ids.FirstOrDefault(), c => c.ReceiveInstantiate(prefab, position, rotation, ids, actor, time));
            Server.Send(this, e, false, true);
        }
        Setup(go, ids, actor, time);
        return go;
    }

    void ReceiveInstantiate(string prefab, Vector3 position, Quaternion rotation, int[] ids, int actor, double time)
    {
        var go = Spawn(prefab, position, rotation);
        if (go != null) Setup(go, ids, actor, time);
    }

    GameObject Spawn(string prefab, Vector3 position, Quaternion rotation)
    {
        // With no pool set, this stub logs an error and spawns nothing; PUN loads the prefab from
        // Resources when PrefabPool is null.
        var go = pool == null ? null : pool.Instantiate(prefab, position, rotation);
        if (go == null) Debug.LogError("PhotonNetwork.Instantiate: the prefab pool gave no " + prefab);
        return go;
    }

    // Gives the hierarchy's views their IDs and owner, then calls OnPhotonInstantiate on the root.
    void Setup(GameObject go, int[] ids, int actor, double time)
    {
        var views = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < views.Length && i < ids.Length; i++)
        {
            views[i].viewID = ids[i];
            views[i].ownerId = actor;
        }
        instantiated[go] = actor;
        var info = new PhotonMessageInfo(time);
        foreach (var component in go.GetComponents<MonoBehaviour>()) World.Call(component, "OnPhotonInstantiate", info);
    }

    int NewViewId()
    {
        for (int i = 0; i < 999; i++)
        {
            lastViewNumber = lastViewNumber % 999 + 1;
            int id = player.ID * 1000 + lastViewNumber;
            if (FindView(id) == null) return id;
        }
        Debug.LogError("PhotonNetwork: no free view ID");
        return 0;
    }

    internal void Destroy(GameObject go)
    {
        if (go == null) return;
        var views = go.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0)
        {
            Debug.LogError("PhotonNetwork.Destroy: " + go.name + " has no PhotonView");
            return;
        }
        var root = views[0];
        if (root.isSceneView ? !IsMaster : root.ownerId <= 0 || root.ownerId != player.ID)
        {
            Debug.LogError("PhotonNetwork.Destroy: " + go.name + " is not this client's to destroy");
            return;
        }
        int id = root.viewID;
        bool scene = root.isSceneView;
        var ids = views.Select(v => v.viewID).ToArray();
        LocalDestroy(go);
        if (!offline && room != null) Server.Destroy(this, ids, scene, new NetEvent(scene ? 0 : player.ID, id, c => c.ReceiveDestroy(id)));
    }

    void ReceiveDestroy(int id)
    {
        var view = FindView(id);
        if (view != null) LocalDestroy(view.gameObject);
    }

    // Through the prefab pool when there is one; a pooled object's views lose their IDs.
    void LocalDestroy(GameObject go)
    {
        bool network = instantiated.Remove(go);
        var views = go.GetComponentsInChildren<PhotonView>(true);
        if (pool != null) pool.Destroy(go);
        else Object.Destroy(go);
        if (!network) return;
        foreach (var view in views)
        {
            view.viewID = 0;
            view.ownerId = 0;
        }
    }

    // Every 0.1 s: what the components of this client's active views write goes to the others.
    void Serialize()
    {
        var entries = new List<(int id, Type type, int nth, List<object> data)>();
        double time = Time.time;
        foreach (var go in world.Objects.ToArray())
        {
            var view = go.activeInHierarchy ? go.GetComponent<PhotonView>() : null;
            if (view == null || view.viewID == 0 || !view.isMine) continue;
            var components = go.GetComponents<MonoBehaviour>();
            for (int i = 0; i < components.Length; i++)
            {
                var type = components[i].GetType();
                var m = SerializeMethod(type);
                if (m == null) continue;
                var stream = new PhotonStream(true, new List<object>());
                Invoke(m, components[i], new object[] { stream, new PhotonMessageInfo(time) });
                int nth = components.Take(i).Count(c => c.GetType() == type);
                if (stream.data.Count > 0) entries.Add((view.viewID, type, nth, stream.data));
            }
        }
        if (entries.Count > 0) Server.Send(this, new NetEvent(player.ID, 0, c => c.ReceiveSerialized(entries, time)), false, false);
    }

    void ReceiveSerialized(List<(int id, Type type, int nth, List<object> data)> entries, double time)
    {
        var views = new Dictionary<int, PhotonView>();
        foreach (var go in world.Objects)
        {
            var view = go.GetComponent<PhotonView>();
            if (view != null && view.viewID != 0 && (go.activeInHierarchy || !views.ContainsKey(view.viewID))) views[view.viewID] = view;
        }
        foreach (var e in entries)
        {
            PhotonView view;
            if (!views.TryGetValue(e.id, out view) || view.isMine) continue;
            var component = view.GetComponents<MonoBehaviour>().Where(c => c.GetType() == e.type).ElementAtOrDefault(e.nth);
            if (component != null) Invoke(SerializeMethod(e.type), component, new object[] { new PhotonStream(false, e.data), new PhotonMessageInfo(time) });
        }
    }

    static MethodInfo SerializeMethod(Type type)
    {
        MethodInfo found;
        if (serializeMethods.TryGetValue(type, out found)) return found;
        for (var t = type; t != null && found == null; t = t.BaseType)
            found = t.GetMethods(Declared).FirstOrDefault(m => m.Name == "OnPhotonSerializeView"
                && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }));
        return serializeMethods[type] = found;
    }
}
