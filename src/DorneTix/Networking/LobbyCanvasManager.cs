/*
 * Drives the lobby UI around the scene's NetworkManager. On Start it finds the manager, subscribes
 * to its room-list, join, join-failure and create-failure events only when the manager is in Lobby
 * mode, and builds the room list once. Each list update destroys every previous listing object and
 * creates one per room the manager reports. The create and join buttons turn off automatic
 * connection, copy the displayed room name into the manager, set Host or Client mode and then call
 * OnConnectedToMaster. A failure shows its message and puts the manager back in Lobby mode with
 * automatic connection off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DorneTix.Networking
{
    public class LobbyCanvasManager : MonoBehaviour
    {
        public GameObject lobbyRoomListingPrefab;
        public Transform roomLayoutGroup;
        public Text noGamesText;
        public Text roomNameText;
        public Text errorText;
        public GameObject gvrPointerPrefab;
        public GameObject parentObject;
        private NetworkManager networkManager;
        private GameObject gvrPointerInstance;
        /// <summary>
        /// Listings made by the last rebuild, kept so the next rebuild can destroy them.
        /// </summary>
        private List<LobbyRoomListing> lobbyRooms = new List<LobbyRoomListing>();

        private void Start()
        {
            CacheComponents();
            HookEvents();
            // Builds the list at once, so rooms known before the subscription appear without
            // waiting for an update event.
            OnEventRoomListUpdated();
        }

        private void OnEnable()
        {
            // Re-enabling reuses an existing pointer; after OnEventJoinRoom destroys it, the Unity
            // null check passes again and the next enable creates a new one.
            if(gvrPointerInstance == null)
            {
                gvrPointerInstance = Instantiate(gvrPointerPrefab);
                // Passing false keeps the prefab's local position, rotation and scale under
                // parentObject instead of preserving its world transform.
                gvrPointerInstance.transform.SetParent(parentObject.transform, false);
            }
        }

        public void SetRoomName(string text)
        {
            roomNameText.text = text;
        }

        private void CacheComponents()
        {
            networkManager = FindObjectOfType<NetworkManager>();
        }

        private void HookEvents()
        {
            // Subscription happens only in Lobby mode; in any other mode this canvas never reacts
            // to list changes, joins or failures.
            if (networkManager != null && networkManager.networkMode == NetworkManager.NetworkMode.Lobby)
            {
                networkManager.OnEventRoomListUpdated += OnEventRoomListUpdated;
                networkManager.OnEventJoinRoomFailed += OnEventJoinRoomFailed;
                networkManager.OnEventCreateRoomFailed += OnEventCreateRoomFailed;
                networkManager.OnEventJoinRoom += OnEventJoinRoom;
            }
        }

        private void OnEventRoomListUpdated()
        {
            foreach (LobbyRoomListing room in lobbyRooms)
            {
                Destroy(room.gameObject);
            }
            lobbyRooms.Clear();

            foreach (NetworkManager.NetworkRoom nwR in networkManager.NetworkRooms)
            {
                GameObject room = Instantiate(lobbyRoomListingPrefab);
                room.transform.SetParent(roomLayoutGroup, false);
                LobbyRoomListing roomListing = room.GetComponent<LobbyRoomListing>();
                roomListing.roomNameText.text = nwR.RoomName;
                lobbyRooms.Add(roomListing);
            }
            // With zero rooms the no-games text is shown; with one or more it is hidden.
            noGamesText.gameObject.SetActive(lobbyRooms.Count == 0);
        }

        public void OnEventJoinRoom()
        {
            Destroy(gvrPointerInstance);
        }

        public void OnEventJoinRoomFailed(string errorMessage)
        {
            errorText.text = errorMessage;
            // Clears both automatic connection flags and returns to Lobby mode so no further
            // connection attempt is made without a button press.
            networkManager.autoConnect = false;
            networkManager.autoConnectRetry = false;
            networkManager.networkMode = NetworkManager.NetworkMode.Lobby;
        }

        public void OnEventCreateRoomFailed(string errorMessage)
        {
            errorText.text = errorMessage;
            networkManager.autoConnect = false;
            networkManager.autoConnectRetry = false;
            networkManager.networkMode = NetworkManager.NetworkMode.Lobby;
        }

        public void OnClickCreateRoom()
        {
            networkManager.autoConnect = false;
            networkManager.autoConnectRetry = false;
            // The name is whatever roomNameText shows, which a clicked LobbyRoomListing fills
            // through SetRoomName.
            networkManager.roomName = roomNameText.text;
            networkManager.networkMode = NetworkManager.NetworkMode.Host;
            // OnConnectedToMaster is called directly and reads the mode and room name, so both
            // must be assigned before this call.
            networkManager.OnConnectedToMaster();
        }

        public void OnClickJoinRoom()
        {
            networkManager.autoConnect = false;
            networkManager.autoConnectRetry = false;
            networkManager.roomName = roomNameText.text;
            networkManager.networkMode = NetworkManager.NetworkMode.Client;
            networkManager.OnConnectedToMaster();
        }
    }
}
