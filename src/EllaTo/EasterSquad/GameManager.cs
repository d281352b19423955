/*
 * Keeps the shared player roster for a networked session and moves it from character selection
 * into play. Roster changes go out as RPCs buffered via the server, so every client, including the
 * sender and anyone joining later, runs the same registrations, cycles and removals in the same
 * order and builds the same playerData list. Only the master client listens for spawn and
 * disconnect events, sends the registration RPCs and reads the operator keys. StartGame closes the
 * room and broadcasts RpcInitialisePlayers, whose coroutine configures each player, attaches them
 * to the train and starts the first act.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EllaTo.EasterSquad
{
    public class GameManager : DorneTix.Networking.NetworkObject
    {
        /// <summary>
        /// The state is WaitingToConnect until the first registration sets InCharacterSelection,
        /// and InitPlayers sets InGame once the players are attached to the train.
        /// </summary>
        public enum GameManagerState { WaitingToConnect, InCharacterSelection, InGame }
        public GameManagerState gameManagerState = GameManagerState.WaitingToConnect;

        private CameraManager cameraManager;
        private TrainController train;
        private DorneTix.Networking.NetworkSpawner networkSpawner;
        private MusicManager musicManager;
        private UIManager uiManager;
        private StoryManager storyManager;
        private DorneTix.Networking.CharacterSelectionController characterSelection;

        /// <summary>
        /// Indexed by playerCharacterID, and each entry's skinVariants list is indexed by a
        /// player's skinIndex.
        /// </summary>
        public List<PlayerSettings> playerSettings = new List<PlayerSettings>();
        /// <summary>
        /// When true, the master client starts a 10-second countdown after each registration.
        /// </summary>
        public bool autoStartGame = true;

        [Serializable]
        public class PlayerSettings
        {
            public string characterName;
            public List<Material> skinVariants;
        }

        [Serializable]
        public class PlayerData
        {
            /// <summary>
            /// Photon player ID of the owner, used to find this player's slot in playerData.
            /// </summary>
            public int photonOwnerID;
            public int playerCharacterID;
            public DorneTix.Networking.NetworkPlayerController networkPlayerController;
            public int skinIndex;
            public PlayerScoreData playerScoreData = new PlayerScoreData();
        }

        /// <summary>
        /// Kept in step on every client by RpcRegisterKill, which also sets the points for each
        /// mutant type.
        /// </summary>
        [Serializable]
        public class PlayerScoreData
        {
            public int totalScore;
            public int mutantsKilled_LargeCarrier;
            public int mutantsKilled_LargeThrower;
            public int mutantsKilled_MediumCarrier;
            public int mutantsKilled_Crawler;
            public int eggsSaved;
        }

        /// <summary>
        /// Slot order is registration order. The index into this list is the playerIndex that the
        /// cycle RPCs and the selection display use, so it must match on every client, and the
        /// buffered RPCs keep it matching.
        /// </summary>
        [SerializeField]
        private List<PlayerData> playerData = new List<PlayerData>();
        public List<PlayerData> Players { get { return playerData; } }

        // Use this for initialization
        public override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        public override void Update()
        {
            base.Update();
            HandleOperatorInput();
        }

        public void StartGame()
        {
            // Closing and hiding the room stops further joins, and it also makes the IsOpen check
            // in AutoStartCoroutine fail for any timer still running.
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.room.IsVisible = false;

            // Only this RPC reaches the other clients, so the music change below happens on the
            // calling client alone.
            photonView.RPC("RpcInitialisePlayers", PhotonTargets.AllBufferedViaServer);
            musicManager.SetMusicMode(MusicManager.GameMusicMode.Act1_Village);
        }

        /// <summary>
        /// The Photon ID is turned into a slot index locally before sending, so the RPC carries a
        /// list index that must mean the same slot on every client.
        /// </summary>
        public void CycleCharacter(int photonOwnerID)
        {
            // NOTE: Called from character selection UI
            photonView.RPC("RpcCyclePlayerCharacter", PhotonTargets.AllBufferedViaServer, PhotonIDToPlayerIndex(photonOwnerID));
        }

        public void CycleCharacterSkin(int photonOwnerID)
        {
            // NOTE: Called from character selection UI
            photonView.RPC("RpcCyclePlayerSkin", PhotonTargets.AllBufferedViaServer, PhotonIDToPlayerIndex(photonOwnerID));
        }

        public void RegisterKill(MutantCollision.MutantType mutantType, int ownerID)
        {
            // Broadcasts the kill so each client adds the points to its own copy of the owner's
            // PlayerScoreData.
            photonView.RPC("RpcRegisterKill", PhotonTargets.AllBufferedViaServer, mutantType, ownerID);
        }

        /// <summary>
        /// Linear search over playerData. An ID that is not found returns 0, so the caller then
        /// acts on the first slot.
        /// </summary>
        public int PhotonIDToPlayerIndex(int photonOwnerID)
        {
            for (int i = 0; i < playerData.Count; i++)
            {
                if (playerData[i].photonOwnerID == photonOwnerID)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds the scene objects that the RPC handlers and operator controls later use directly,
        /// with no null checks.
        /// </summary>
        protected override void CacheComponents()
        {
            base.CacheComponents();
            train = FindObjectOfType<TrainController>();
            cameraManager = FindObjectOfType<CameraManager>();
            characterSelection = FindObjectOfType<DorneTix.Networking.CharacterSelectionController>();
            networkSpawner = FindObjectOfType<DorneTix.Networking.NetworkSpawner>();
            musicManager = FindObjectOfType<MusicManager>();
            uiManager = FindObjectOfType<UIManager>();
            storyManager = FindObjectOfType<StoryManager>();
        }

        public override void Initialise(double photonTimeInitialised)
        {
            base.Initialise(photonTimeInitialised);
            // Only the master client subscribes, so each spawn or disconnect leads to one
            // registration RPC rather than one from every client. Only the master also resets the
            // train.
            if (PhotonNetwork.isMasterClient)
            {
                networkManager.OnEventPlayerSpawned += OnEventPlayerSpawned;
                networkManager.OnEventPlayerDisconnected += OnEventPlayerDisconnected;
                train.ResetTrain();
            }
            // Every client passes this instance to the camera manager, whatever its role.
            FindObjectOfType<CameraManager>().gameManager = this;
        }

        protected override void OnPhotonStreamRead(PhotonStream stream, PhotonMessageInfo info)
        {
            base.OnPhotonStreamRead(stream, info);

        }

        protected override void OnPhotonStreamWrite(PhotonStream stream, PhotonMessageInfo info)
        {
            base.OnPhotonStreamWrite(stream, info);
        }

        /// <summary>
        /// Runs every frame from Update, and the operator block runs only on the master client.
        /// Keys 1 to 4 cycle the character of slots 0 to 3, or the skin while Left Shift is held.
        /// An index past the roster is logged and ignored inside the RPC.
        /// </summary>
        private void HandleOperatorInput()
        {
            if (PhotonNetwork.isMasterClient)
            {
                // Select A Character (Or Change Their Color)
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        photonView.RPC("RpcCyclePlayerSkin", PhotonTargets.AllBufferedViaServer, 0);
                    }
                    else
                    {
                        photonView.RPC("RpcCyclePlayerCharacter", PhotonTargets.AllBufferedViaServer, 0);
                    }
                }

                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        photonView.RPC("RpcCyclePlayerSkin", PhotonTargets.AllBufferedViaServer, 1);
                    }
                    else
                    {
                        photonView.RPC("RpcCyclePlayerCharacter", PhotonTargets.AllBufferedViaServer, 1);
                    }
                }

                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        photonView.RPC("RpcCyclePlayerSkin", PhotonTargets.AllBufferedViaServer, 2);
                    }
                    else
                    {
                        photonView.RPC("RpcCyclePlayerCharacter", PhotonTargets.AllBufferedViaServer, 2);
                    }
                }

                if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        photonView.RPC("RpcCyclePlayerSkin", PhotonTargets.AllBufferedViaServer, 3);
                    }
                    else
                    {
                        photonView.RPC("RpcCyclePlayerCharacter", PhotonTargets.AllBufferedViaServer, 3);
                    }
                }

                // Start The Game
                if (Input.GetKeyDown(KeyCode.P) && gameManagerState == GameManagerState.InCharacterSelection)
                {
                    // P works only during character selection, so it does nothing before the first
                    // registration or once the game is running.
                    StartGame();
                }

                // Camera Controls
                if (Input.GetKeyDown(KeyCode.L))
                {
                    // L returns to the selection camera and music but leaves gameManagerState
                    // unchanged.
                    cameraManager.SelectCamera(CameraManager.CameraState.CharacterSelection);
                    musicManager.SetMusicMode(MusicManager.GameMusicMode.CharacterSelection);
                }

                if (Input.GetKeyDown(KeyCode.T))
                {
                    cameraManager.SelectCamera(CameraManager.CameraState.WatchingTrain);
                }

                if (Input.GetKeyDown(KeyCode.V))
                {
                    cameraManager.SelectCamera(CameraManager.CameraState.WatchingVillage);
                    // Village music is set only outside play, so the act music is left alone once
                    // the state is InGame.
                    if (gameManagerState != GameManagerState.InGame)
                    { 
                        musicManager.SetMusicMode(MusicManager.GameMusicMode.Village);
                    }
                }

                if (Input.GetKeyDown(KeyCode.D))
                {
                    cameraManager.SelectCamera(CameraManager.CameraState.DollyCam);
                }


                // Force Hard Restart
                if (Input.GetKeyDown(KeyCode.Backspace))
                {
                    // Backspace reaches the reset through the scene's GameHardReset from here as
                    // well.
                    GameObject.FindObjectOfType<GameHardReset>().HardReset();
                }
            }

            // Player Shooting In Character Selection
            if (gameManagerState == GameManagerState.InCharacterSelection)
            {
                // Any client can wave, master or not. The controller app button or a left mouse
                // click sends that client's own Photon ID.
                if (GvrControllerInput.AppButtonDown || Input.GetMouseButtonDown(0))
                {
                    photonView.RPC("RpcWave", PhotonTargets.AllBufferedViaServer, PhotonNetwork.player.ID);
                }
            }
        }

        [PunRPC]
        private void RpcRegisterPlayer(int photonOwnerID, int playerCharacterID)
        {
            PlayerData player = new PlayerData();
            player.photonOwnerID = photonOwnerID;
            player.playerCharacterID = playerCharacterID;
            // Looks up the spawned controller by owner ID. A null result is only logged there, and
            // it later lands in the catch block of InitPlayers.
            player.networkPlayerController = FindNetworkPlayerController(photonOwnerID);
            // The player is added before the skin is chosen because GetNextSkin reads
            // playerData[playerIndex], and for the newcomer that index is Count - 1.
            playerData.Add(player);

            // skin gets decided based on number of other players using the characterID
            player.skinIndex = GetNextSkin(playerData.Count - 1, playerCharacterID);

            characterSelection.Initialise();
            // The new slot is shown with the name and skin list of the first playerSettings entry,
            // which is the entry that character ID 0 from OnEventPlayerSpawned points to.
            characterSelection.SetCharacterState(playerData.Count - 1, playerSettings[0].characterName, playerSettings[0].skinVariants[player.skinIndex], photonOwnerID);

            // Each registration moves every client to the selection camera and music and fades the
            // UI out.
            cameraManager.SelectCamera(CameraManager.CameraState.CharacterSelection);
            musicManager.SetMusicMode(MusicManager.GameMusicMode.CharacterSelection);
            uiManager.FadeOut();

            gameManagerState = GameManagerState.InCharacterSelection;

            // Only the master client counts down, because StartGame sends its own broadcast.
            if (autoStartGame && PhotonNetwork.isMasterClient)
            {
                StartCoroutine(AutoStartCoroutine());
            }
        }

        IEnumerator AutoStartCoroutine()
        {
            yield return new WaitForSeconds(10.0f);
            // Each registration starts a timer; StartGame closes the room, so only the first start counts.
            if (PhotonNetwork.room.IsOpen)
            {
                StartGame();
            }
        }

        [PunRPC]
        private void RpcUnRegisterPlayer(int photonOwnerID)
        {
            // Removes the first slot with this owner ID. An unknown ID changes nothing.
            for (int i = 0; i < playerData.Count; i++)
            {
                if (playerData[i].photonOwnerID == photonOwnerID)
                {
                    // Blanks the last occupied slot, Count - 1 before removal, because the roster
                    // is one shorter afterwards. For example, with slots 0 to 3 filled and slot 1
                    // leaving, slot 3 is blanked and slots 1 and 2 are redrawn from the shifted
                    // list.
                    characterSelection.SetCharacterState(playerData.Count - 1, string.Empty, playerSettings[0].skinVariants[playerData[i].skinIndex], photonOwnerID);
                    playerData.RemoveAt(i);
                    // The later players move down a slot, so that slots keep matching player indices.
                    for (int j = i; j < playerData.Count; j++)
                    {
                        characterSelection.SetCharacterState(j, playerSettings[playerData[j].playerCharacterID].characterName,
                            playerSettings[playerData[j].playerCharacterID].skinVariants[playerData[j].skinIndex], playerData[j].photonOwnerID);
                    }
                    break;
                }
            }
        }

        [PunRPC]
        private void RpcCyclePlayerCharacter(int playerIndex)
        {
            // An index at or past Count is logged and ignored, as when key 4 is pressed with only
            // two players.
            if (playerIndex >= playerData.Count)
            {
                Debug.LogError("CyclePlayerCharacter: Out Of Bounds!");
                return;
            }

            // Wraps around, so with three playerSettings entries character 2 becomes 0.
            playerData[playerIndex].playerCharacterID++;
            if (playerData[playerIndex].playerCharacterID >= playerSettings.Count)
                playerData[playerIndex].playerCharacterID = 0;

            // Picks the skin after that of the last other slot on the same character, so the skin
            // is recalculated whenever the character changes.
            playerData[playerIndex].skinIndex = GetNextSkin(playerIndex, playerData[playerIndex].playerCharacterID);

            characterSelection.SetCharacterState(playerIndex, playerSettings[playerData[playerIndex].playerCharacterID].characterName,
                playerSettings[playerData[playerIndex].playerCharacterID].skinVariants[playerData[playerIndex].skinIndex],
                playerData[playerIndex].photonOwnerID);
        }

        [PunRPC]
        private void RpcCyclePlayerSkin(int playerIndex)
        {
            if (playerIndex >= playerData.Count)
            {
                Debug.LogError("CyclePlayerSkin: Out Of Bounds!");
                return;
            }

            // Wraps within the current character's skinVariants, so with 3 skins index 2 goes to
            // 0. Skins that other players are using are not skipped.
            playerData[playerIndex].skinIndex++;
            if (playerData[playerIndex].skinIndex >= playerSettings[playerData[playerIndex].playerCharacterID].skinVariants.Count)
                playerData[playerIndex].skinIndex = 0;

            characterSelection.SetCharacterState(playerIndex, playerSettings[playerData[playerIndex].playerCharacterID].characterName,
                playerSettings[playerData[playerIndex].playerCharacterID].skinVariants[playerData[playerIndex].skinIndex],
                playerData[playerIndex].photonOwnerID);
        }

        [PunRPC]
        private void RpcInitialisePlayers()
        {
            // Runs as a coroutine so that configuring the players can spread across frames.
            StartCoroutine(InitPlayers());
        }

        /// <summary>
        /// Configures one player per frame. Each null check only logs and carries on, so the first
        /// real failure, such as a null reference or an out-of-range skin index, lands in the catch
        /// block. The catch shows the mesh on the object tagged ERROR and moves on to the next
        /// player.
        /// </summary>
        IEnumerator InitPlayers()
        {
            for (int i = 0; i < playerData.Count; i++)
            {
                try
                {
                    var player = playerData[i];
                    if (player == null)
                    {
                        Debug.LogError("NULL! InitPlayers [ " + i + "] - player");
                    }

                    var networkPlayer = player.networkPlayerController;
                    if (networkPlayer == null)
                    {
                        Debug.LogError("NULL! InitPlayers [ " + i + "] - networkPlayer");
                    }

                    var playerSetting = playerSettings[player.playerCharacterID];
                    if (playerSetting == null)
                    {
                        Debug.LogError("NULL! InitPlayers [ " + i + "] - playerSetting");
                    }

                    var characterName = playerSetting.characterName;
                    if (characterName == null)
                    {
                        Debug.LogError("NULL! InitPlayers [ " + i + "] - characterName");
                    }

                    var skinVariants = playerSetting.skinVariants;
                    if (skinVariants == null)
                    {
                        Debug.LogError("NULL! InitPlayers [ " + i + "] - skinVariants");
                    }

                    var skinIndex = player.skinIndex;
                    var skin = skinVariants[skinIndex];
                    if (skin == null)
                    {
                        Debug.LogError("NULL! InitPlayers [ " + i + "] - skin");
                    }

                    networkPlayer.ConfigureNetworkPlayer(characterName, skin);
                }
                catch (Exception)
                {
                    var errMesh = (GameObject.FindGameObjectWithTag("ERROR").GetComponent<MeshRenderer>());
                    errMesh.enabled = true;
                }


                // yield return is not allowed inside a try block that has a catch clause, so the
                // one-frame wait sits after the block.
                yield return new WaitForEndOfFrame();
            }

            // After this pause the players are attached to the train and the state becomes InGame,
            // which stops wave input and stops the V key from changing the music.
            yield return new WaitForSeconds(0.25f);

            train.AttachPlayers();
            gameManagerState = GameManagerState.InGame;

            storyManager.StartAct(StoryManager.GameAct.Act1_Village);

            yield return new WaitForSeconds(2.0f);
        }

        private DorneTix.Networking.NetworkPlayerController FindNetworkPlayerController(int photonOwnerID)
        {
            // Scans every controller in the scene and returns the first whose PhotonView owner
            // matches. If none matches, it logs an error and returns null.
            DorneTix.Networking.NetworkPlayerController[] playerControllers = FindObjectsOfType<DorneTix.Networking.NetworkPlayerController>();
            foreach (DorneTix.Networking.NetworkPlayerController playerController in playerControllers)
            {
                if (playerController.photonView.owner.ID == photonOwnerID)
                {
                    return playerController;
                }
            }
            Debug.LogError("GameManager: FindNetworkPlayerControlled failed to return a valid object!");
            return null;
        }

        [PunRPC]
        private void RpcWave(int photonOwnerID)
        {
            for (int i = 0; i < playerData.Count; i++)
            {
                if (playerData[i].photonOwnerID == photonOwnerID)
                {
                    // There is no break, so every slot with this ID waves.
                    characterSelection.Wave(i);
                }
            }
        }

        [PunRPC]
        private void RpcRegisterKill(MutantCollision.MutantType mutantType, int ownerID)
        {
            // Only the matching owner's score changes. Unknown IDs and other mutant types add
            // nothing.
            foreach (PlayerData player in playerData)
            {
                if (player.photonOwnerID == ownerID)
                {
                    switch (mutantType)
                    {
                        // Points per kill are LargeCarrier 100, LargeThrower 125, MediumCarrier 75
                        // and Crawler 150, and the two carrier types also count one saved egg.
                        case MutantCollision.MutantType.LargeCarrier:
                            player.playerScoreData.mutantsKilled_LargeCarrier++;
                            player.playerScoreData.totalScore += 100;
                            player.playerScoreData.eggsSaved += 1;
                            break;
                        case MutantCollision.MutantType.LargeThrower:
                            player.playerScoreData.mutantsKilled_LargeThrower++;
                            player.playerScoreData.totalScore += 125;
                            break;
                        case MutantCollision.MutantType.MediumCarrier:
                            player.playerScoreData.mutantsKilled_MediumCarrier++;
                            player.playerScoreData.totalScore += 75;
                            player.playerScoreData.eggsSaved += 1;
                            break;
                        case MutantCollision.MutantType.Crawler:
                            player.playerScoreData.mutantsKilled_Crawler++;
                            player.playerScoreData.totalScore += 150;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the skin index of the highest-indexed other slot using the same character plus
        /// one, or 0 if there is none, then wraps it once by the skin count of that character. For
        /// example, with slots 0 and 1 on character 0 using skins 0 and 1 and two skins available,
        /// slot 2 gets 1 + 1 = 2, which wraps to 0.
        /// </summary>
        private int GetNextSkin(int playerIndex, int playerCharacterID)
        {
            int desiredSkinIndex = 0;

            for (int i = 0; i < playerData.Count; i++)
            {
                if (playerData[i].playerCharacterID == playerCharacterID && i != playerIndex)
                    desiredSkinIndex = playerData[i].skinIndex + 1;
            }

            if (desiredSkinIndex >= playerSettings[playerData[playerIndex].playerCharacterID].skinVariants.Count)
                desiredSkinIndex -= playerSettings[playerData[playerIndex].playerCharacterID].skinVariants.Count;

            return desiredSkinIndex;
        }

        // Event Callbacks //

        public void OnEventJoinedRoom()
        {
            switch (networkManager.networkMode)
            {
                case DorneTix.Networking.NetworkManager.NetworkMode.Host:
                    break;
                default:
                    break;
            }
        }

        public void OnEventPlayerConnected(PhotonPlayer newPlayer)
        {
        }

        /// <summary>
        /// Master-only handler, subscribed in Initialise, that registers the spawned player on
        /// every client with character ID 0.
        /// </summary>
        public void OnEventPlayerSpawned(DorneTix.Networking.NetworkPlayerController player)
        {
            Debug.Log("GameManager: OnEventPlayerSpawned - " + player.photonView.owner.ID);
            photonView.RPC("RpcRegisterPlayer", PhotonTargets.AllBufferedViaServer, player.photonView.owner.ID, 0);
        }

        /// <summary>
        /// Broadcasts the removal so every client drops the slot and redraws the slots that shifted
        /// down.
        /// </summary>
        public void OnEventPlayerDisconnected(PhotonPlayer player)
        {
            Debug.Log("GameManager: OnEventPlayerDisconnected - " + player.ID);
            if (PhotonNetwork.isMasterClient)
            {
                photonView.RPC("RpcUnRegisterPlayer", PhotonTargets.AllBufferedViaServer, player.ID);
            }
        }
    }
}
