/*
 * Runs a Photon PUN session for the scene: it connects when the C key is pressed, on click in
 * connectOnClick mode, or automatically after autoConnectDelay. Once on the master server it
 * creates or joins roomName, or joins the default lobby, according to networkMode. After a room is
 * joined, the master client instantiates masterClientSceneObjects, and a player prefab is spawned
 * at the next spawn point once NetworkSpawnPointManager is ready. Photon callbacks are logged and
 * passed on through public delegate fields. Failed connects, lost connections and failed joins can
 * be retried every autoConnectRetryInterval.
 */
namespace DorneTix.Networking
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// The On... members are plain delegate fields, not events, so any code can invoke them, and
	/// assigning with = replaces every subscriber already added with +=.
	/// </summary>
	public class NetworkManager : Photon.PunBehaviour
	{
		public delegate void EventConnectionFail( DisconnectCause cause );
		public delegate void EventCreateRoomFailed( string errorMessage );
		public delegate void EventJoinRoom();
		public delegate void EventJoinRoomFailed( string errorMessage );
		public delegate void EventOnJoinedLobby();
		public delegate void EventPlayerConnected( PhotonPlayer newPlayer );
		public delegate void EventPlayerDisconnected( PhotonPlayer otherPlayer );
		public delegate void EventPlayerSpawned( NetworkPlayerController player );
		public delegate void EventRoomListUpdated();
		/// <summary>
		/// Server and Host both create the room; the only difference in this class is that Server
		/// never auto-spawns a player. Lobby joins the default lobby so room list updates arrive.
		/// </summary>
		public enum NetworkMode
		{
			Server = 0,
			Host = 1,
			Client = 2,
			Lobby = 3
		}
		public EventJoinRoom OnEventJoinRoom;
		public EventConnectionFail OnEventConnectionFail;
		public EventPlayerConnected OnEventPlayerConnected;
		public EventPlayerDisconnected OnEventPlayerDisconnected;
		public EventPlayerSpawned OnEventPlayerSpawned;
		public EventOnJoinedLobby OnEventJoinedLobby;
		public EventRoomListUpdated OnEventRoomListUpdated;
		public EventJoinRoomFailed OnEventJoinRoomFailed;
		public EventCreateRoomFailed OnEventCreateRoomFailed;
		[Header("Connection")]
		[Space]
		[Tooltip("If TRUE NetworkManager will run in offline mode.")]
		public bool offlineMode;
		[Tooltip("If true, waits for mouse input or daydream controller before connecting.  Use this for lobby mode.")]
		public bool connectOnClick;
		[Tooltip("If TRUE NetworkManager will auto-connect.")]
		public bool autoConnect;
		[Tooltip("If TRUE NetworkManager will auto-retry failed / lost connections.")]
		public bool autoConnectRetry;
		[Header("Room")]
		[Space]
		[Tooltip("The name of the room to create (Server / Host), or join (Client).")]
		public string roomName;
		[Header("Player")]
		[Space]
		[Tooltip("If TRUE, will auto-spawn the player prefab")]
		public bool autoSpawnPlayer;
		[Tooltip("The player prefab to instantiate on joining a room (multiplayer session).")]
		public GameObject playerPrefab;
		[Header("Game")]
		[Space]
		[Tooltip("Determines the Mode for this NetworkManager: Server, Host, or Client.")]
		public NetworkMode networkMode = NetworkMode.Host;
		[Tooltip("The game version.  Only clients with the same version can connect to each other through the server.")]
		public byte gameVersion = 1;
		[Tooltip("If false, will disconnect when master client changes.  Use this to enforce that a particular device is the server / host.")]
		public bool allowMasterClientSwitch = true;
		[Tooltip("If true, and allowMasterClientSwitch is false, will restart the app if server connection is lost.")]
		public bool restartOnMasterClientLost = true;
		[Tooltip("Interval between connect retries.")]
		public float autoConnectRetryInterval = 2f;
		[Tooltip("How long to wait before attempting auto-connection.")]
		public float autoConnectDelay = 5f;
		[Tooltip("The maximum number of concurrent players that can join a multiplayer session (including the server / host.")]
		public byte roomMaxPlayers = 5;
		[Header("Scene Objects")]
		[Space]
		[Tooltip("List of objects (typically managers) to create on the master client and sync to remote players")]
		public List<GameObject> masterClientSceneObjects = new List<GameObject>();
		/// <summary>
		/// Holds only a room's name; instances are rebuilt from Photon's room list in
		/// OnReceivedRoomListUpdate.
		/// </summary>
		[Serializable]
		public class NetworkRoom
		{
			[SerializeField]
			private string roomName;
			public string RoomName
			{
				get
				{
					return roomName;
				}
			}
			public void SetRoomName( string newName )
			{
				roomName = newName;
			}
		}
		/// <summary>
		/// Resolved through NetworkHelper.GetCachedSceneObject, which is given the backing field by
		/// reference.
		/// </summary>
		public NetworkSpawnPointManager NetworkSpawnPointManager
		{
			get
			{
				return NetworkHelper.GetCachedSceneObject<NetworkSpawnPointManager>( gameObject, ref networkSpawnPointManager );
			}
		}
		/// <summary>
		/// Returns the live list rather than a copy; it is cleared and refilled on every room list
		/// update.
		/// </summary>
		public List<NetworkRoom> NetworkRooms
		{
			get
			{
				return networkRooms;
			}
		}
		private List<NetworkRoom> networkRooms = new List<NetworkRoom>();
		private NetworkSpawnPointManager networkSpawnPointManager;
		private void Start()
		{
			// With autoJoinLobby off, the lobby is entered only through JoinLobby in Lobby mode.
			// offlineMode is set here, before any Connect call can run.
			PhotonNetwork.autoJoinLobby = false;
			PhotonNetwork.automaticallySyncScene = true;
			PhotonNetwork.offlineMode = offlineMode;
			if ( autoConnect )
			{
				StartCoroutine( AutoConnectCoroutine() );
			}
			Cursor.visible = false;
		}
		private void Update()
		{
			if ( Input.GetKeyDown( KeyCode.C ) && !PhotonNetwork.connected )
			{
				Connect();
			}
			// GetMouseButton is true on every frame the button is held, so Connect is called
			// repeatedly; its own connected check keeps it from reconnecting.
			if ( connectOnClick && ( Input.GetMouseButton( 0 ) || GvrControllerInput.ClickButton ) )
			{
				if ( !PhotonNetwork.connected )
				{
					Connect();
				}
			}
		}
		public void Connect()
		{
			if ( !PhotonNetwork.connected )
			{
				// The version byte becomes the version string, so gameVersion 1 connects as "1"
				// and only matches peers using the same string.
				PhotonNetwork.ConnectUsingSettings( gameVersion.ToString() );
			}
		}

		IEnumerator AutoConnectCoroutine()
		{
			// If the player already connected during the delay, for example with the C key, the
			// room or lobby step is run directly instead of connecting again.
			yield return new WaitForSeconds( autoConnectDelay );
			if ( PhotonNetwork.connected )
			{
				OnConnectedToMaster();
			}
			else
			{
				Connect();
			}
		}
		private void CreateRoom()
		{
			// MaxPlayers counts the creator as well, so the default of 5 leaves four places for
			// other players.
			PhotonNetwork.CreateRoom( roomName,
			                          new RoomOptions() { MaxPlayers = roomMaxPlayers },
			                          null );
		}
		private void JoinRoom()
		{
			// Joins by exact name. If no such room exists, Photon reports OnPhotonJoinRoomFailed,
			// which can loop back here through RetryConnect.
			PhotonNetwork.JoinRoom( roomName );
		}
		private void JoinLobby()
		{
			PhotonNetwork.JoinLobby( TypedLobby.Default );
		}
		/// <summary>
		/// Shared retry path: if the connection is still up, as after a failed join, it re-runs the
		/// room or lobby step instead of reconnecting.
		/// </summary>
		IEnumerator RetryConnect()
		{
			Debug.Log( "NetworkManager: RetryConnect" );
			yield return new WaitForSeconds( autoConnectRetryInterval );
			if ( !PhotonNetwork.connected )
			{
				Connect();
			}
			else
			{
				OnConnectedToMaster();
			}
		}
		private void InstantiateMasterClientSceneObjects()
		{
			// Only the master client creates these objects, so a client that joins later does not
			// duplicate them.
			if ( PhotonNetwork.isMasterClient )
			{
				// Objects are placed 0.5 units apart along world forward from this manager: the
				// first at its position, the second at +0.5 and the third at +1.0.
				float spawnOffset = 0f;
				foreach ( var networkSpawnable in masterClientSceneObjects )
				{
					// PhotonNetwork.Instantiate looks the prefab up by its name, so each listed
					// object must be a prefab that Photon can load under that name.
					PhotonNetwork.Instantiate( networkSpawnable.name,
					                           transform.position + ( Vector3.forward * spawnOffset ),
					                           Quaternion.identity,
					                           0 );
					spawnOffset += 0.5f;
				}
			}
		}
		IEnumerator SpawnPlayer()
		{
			// Polls every half second until the spawn point manager is ready, since it may be
			// created by the master client after this client joins.
			while ( !NetworkHelper.SceneObjectReady<NetworkSpawnPointManager>() )
			{
				yield return new WaitForSeconds( 0.5f );
			}
			// GetNextSpawnPoint also advances the spawn point manager's index for the next player.
			var spawnPoint = NetworkSpawnPointManager.GetNextSpawnPoint();
			GameObject newPlayer = PhotonNetwork.Instantiate( playerPrefab.name,
			                                                  spawnPoint.position,
			                                                  spawnPoint.rotation,
			                                                  0 );
			// Detaches the spawned player so it moves in world space rather than with any parent.
			if ( newPlayer.transform.parent != null )
			{
				newPlayer.transform.parent = null;
			}
		}
		public override void OnConnectedToPhoton()
		{
			Debug.Log( "NetworkManager: OnConnectedToPhoton" );
		}
		public override void OnDisconnectedFromPhoton()
		{
			Debug.Log( "NetworkManager: OnDisconnectedFromPhoton" );
		}
		/// <summary>
		/// Unlike OnConnectionFail, this raises no delegate; the only reaction is the optional
		/// retry.
		/// </summary>
		public override void OnFailedToConnectToPhoton( DisconnectCause cause )
		{
			Debug.LogError( "NetworkManager: OnFailedToConnectToPhoton - " + cause.ToString() );
			if ( autoConnectRetry )
			{
				StartCoroutine( RetryConnect() );
			}
		}
		public override void OnConnectionFail( DisconnectCause cause )
		{
			Debug.LogError( "NetworkManager: OnConnectionFail - " + cause.ToString() );
			if ( OnEventConnectionFail != null )
			{
				OnEventConnectionFail( cause );
			}
			if ( autoConnectRetry )
			{
				StartCoroutine( RetryConnect() );
			}
		}
		public override void OnConnectedToMaster()
		{
			Debug.Log( "NetworkManager: OnConnectedToMaster" );
			switch ( networkMode )
			{
				case NetworkMode.Server:
					Debug.Log( "NetworkManager: Starting as SERVER." );
					CreateRoom();
					break;
				case NetworkMode.Host:
					Debug.Log( "NetworkManager: Starting as HOST." );
					CreateRoom();
					break;
				case NetworkMode.Client:
					Debug.Log( "NetworkManager: Starting as CLIENT." );
					JoinRoom();
					break;
				case NetworkMode.Lobby:
					Debug.Log( "NetworkManager: Starting as LOBBY." );
					JoinLobby();
					break;
			}
		}
		public override void OnCreatedRoom()
		{
			Debug.Log( "NetworkManager: OnCreatedRoom" );
		}
		public override void OnPhotonCreateRoomFailed( object[] codeAndMsg )
		{
			Debug.Log( "NetworkManager: OnCreatedRoomFailed" );
			if ( OnEventCreateRoomFailed != null )
			{
				// Photon passes the error code in element 0 and the message in element 1; they are
				// joined as "code - message".
				OnEventCreateRoomFailed( codeAndMsg[0].ToString() + " - " + codeAndMsg[1].ToString() );
			}
		}
		public override void OnJoinedRoom()
		{
			Debug.Log( "NetworkManager: OnJoinedRoom" );
			if ( OnEventJoinRoom != null )
			{
				OnEventJoinRoom();
			}
			InstantiateMasterClientSceneObjects();
			// A Server only hosts the room; every other mode spawns its own player when
			// autoSpawnPlayer is set.
			if ( autoSpawnPlayer && networkMode != NetworkMode.Server )
			{
				StartCoroutine( SpawnPlayer() );
			}
		}
		public override void OnPhotonJoinRoomFailed( object[] codeAndMsg )
		{
			Debug.LogError( "NetworkManager: OnPhotonJoinRoomFailed - " + codeAndMsg[0].ToString() + " - " + codeAndMsg[1].ToString() );
			if ( OnEventJoinRoomFailed != null )
			{
				OnEventJoinRoomFailed( codeAndMsg[0].ToString() + " - " + codeAndMsg[1].ToString() );
			}
			if ( autoConnectRetry )
			{
				StartCoroutine( RetryConnect() );
			}
		}
		public override void OnPhotonPlayerConnected( PhotonPlayer newPlayer )
		{
			Debug.Log( "NetworkManager: OnPhotonPlayerConnected" );
			if ( OnEventPlayerConnected != null )
			{
				OnEventPlayerConnected( newPlayer );
			}
		}
		public override void OnPhotonPlayerDisconnected( PhotonPlayer otherPlayer )
		{
			Debug.Log( "NetworkManager: OnPhotonPlayerDisconnected" );
			if ( OnEventPlayerDisconnected != null )
			{
				OnEventPlayerDisconnected( otherPlayer );
			}
		}
		public override void OnMasterClientSwitched( PhotonPlayer player )
		{
			Debug.Log( "NetworkManager: OnMasterClientSwitched" );
			// When the switch is not allowed, this client disconnects, then either reloads the
			// active scene to start over or tries to reconnect after the retry interval.
			if ( !allowMasterClientSwitch )
			{
				PhotonNetwork.Disconnect();
				if ( restartOnMasterClientLost )
				{
					UnityEngine.SceneManagement.SceneManager.LoadScene( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name );
				}
				else
				{
					StartCoroutine( RetryConnect() );
				}
			}
		}
		/// <summary>
		/// Declared here as virtual rather than overriding a Photon callback; it only logs and
		/// forwards to OnEventPlayerSpawned.
		/// </summary>
		public virtual void OnPlayerSpawned( NetworkPlayerController player )
		{
			Debug.Log( "NetworkManager: OnPlayerSpawned" );
			if ( OnEventPlayerSpawned != null )
			{
				OnEventPlayerSpawned( player );
			}
		}
		public override void OnJoinedLobby()
		{
			Debug.Log( "NetworkManager: OnJoinedLobby" );
			if ( OnEventJoinedLobby != null )
			{
				OnEventJoinedLobby();
			}
		}
		public override void OnReceivedRoomListUpdate()
		{
			Debug.Log( "NetworkManager: OnReceivedRoomListUpdate" );
			// The list is rebuilt from scratch on each update, so rooms that disappeared or filled
			// up are dropped.
			networkRooms.Clear();
			RoomInfo[] roomInfoList = PhotonNetwork.GetRoomList();
			foreach ( RoomInfo roomInfo in roomInfoList )
			{
				// Keeps only rooms that are visible, open and not full: with MaxPlayers 5, a room
				// holding 4 players is listed and one holding 5 is not.
				if ( roomInfo.IsVisible && roomInfo.IsOpen && roomInfo.PlayerCount < roomInfo.MaxPlayers )
				{
					NetworkRoom networkRoom = new NetworkRoom();
					networkRoom.SetRoomName( roomInfo.Name );
					networkRooms.Add( networkRoom );
				}
			}
			if ( OnEventRoomListUpdated != null )
			{
				OnEventRoomListUpdated();
			}
		}
	}
}
