/*
 * Chooses which scene camera renders and holds the audio listener, and keeps that choice in step
 * across networked peers. On the master client, SelectCamera sends RpcSelectCamera to every peer
 * through the server, buffered. Each peer fades its active camera out through a CameraFader. Only
 * in the fade's callback does it disable every camera group, enable the one for the new
 * CameraState and fade the new camera in through SetNextCamera. On peers that are not clients,
 * Update re-picks the nearest dolly each interval and makes random switches between dolly, train
 * and boss views behind a shared cooldown.
 */
using System.Collections.Generic;
using System.Linq;
using DorneTix.CameraTools;
using DorneTix.Networking;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace EllaTo.EasterSquad
{
    public class CameraManager : NetworkObject
    {
        public enum CameraState
        {
            CharacterSelection,
            WatchingVillage,
            WatchingTrain,
            WatchingPlayer,
            DollyCam,
            Cinematic,
            CinematicEnd,
            BossBattle,
            MultiplayerLobby
        }

        /// <summary>
        /// Seconds between nearest-dolly rechecks while in DollyCam; at 1, a moving dollyTarget is
        /// re-evaluated about once per second.
        /// </summary>
        public float dollyRefreshInterval = 1f;
        public GameObject cameraVillage;
        public GameObject cameraTrain;
        public GameObject cameraSelect;
        public GameObject cameraLobby;
        /// <summary>
        /// The point the dollies aim at and the reference for choosing the nearest one;
        /// ConfigureDollies gives its transform to every DollyCamera in Start.
        /// </summary>
        public GameObject dollyTarget;

        /// <summary>
        /// Each entry in these lists needs a Camera and an AudioListener, and each dolly also needs
        /// a DollyCamera; SelectNearestDolly reorders the dolly list in place.
        /// </summary>
        public List<GameObject> cameraDollies = new List<GameObject>();
        public List<GameObject> cameraCinematics = new List<GameObject>();
        public List<GameObject> cameraFinalBattle = new List<GameObject>();

        /// <summary>
        /// Optional; after each switch it is given the camera to use, or the train camera on peers
        /// that skip a view.
        /// </summary>
        public lb_BirdController birdController;
        public GameManager gameManager;

        public GameObject cameraFaderPrefab;

        /// <summary>
        /// Changes only inside the fade-out callback of RpcSelectCamera, so during a fade Update
        /// still acts on the previous state.
        /// </summary>
        private CameraState cameraState = CameraState.WatchingVillage;
        private float dollyRefreshValue = 0;
        /// <summary>
        /// One cooldown shared by every automatic switch in Update: 30 seconds after a dolly or
        /// train swap, 15 after a boss reshuffle.
        /// </summary>
        private float autoSwitchCoolDown = 0;
        /// <summary>
        /// Cleared by DisableTrainCamera, and nothing in this class sets it again, so the automatic
        /// dolly-to-train switch stops for good.
        /// </summary>
        private bool canUseTrainCamera = true;

        /// <summary>
        /// The camera the next switch fades out and the one SetNextCamera fades in. It must be set
        /// before the first RpcSelectCamera, which dereferences it.
        /// </summary>
        public Camera activeCamera;

        public Camera ActiveCamera
        {
            get
            {
                return activeCamera;
            }
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        public override void Start () {
            base.Start();
            // Post-processing is turned off on the cameras enabled now, and every dolly, battle
            // and cinematic camera is turned off before the first view is chosen.
            SetCameraQuality();
            DisableDollies();
            ConfigureDollies();
            DisableBattleCameras();
            DisableCinematics();

            // Must be assigned before the village view is requested next, because RpcSelectCamera
            // first fades out the current active camera; that request is a local call, not a
            // broadcast.
            activeCamera = cameraVillage.GetComponent<Camera>();
            
            // Default to watching the default camera
            RpcSelectCamera(CameraState.WatchingVillage, -1);
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public override void Update()
        {
            base.Update();
             
            // Pressing B fades every player camera out and asks for the boss view; both requests
            // only act on the master client.
            if (Input.GetKeyDown(KeyCode.B))
            {
                SetPlayerCameraFadeState(false);
                SelectCamera(CameraState.BossBattle);
            }

            // Automatic switching runs only on peers whose mode is not Client, and it calls
            // RpcSelectCamera directly, so each such peer switches locally without a broadcast.
            if (networkManager.networkMode != NetworkManager.NetworkMode.Client)
            {
                if (autoSwitchCoolDown > 0f)
                {
                    autoSwitchCoolDown -= Time.deltaTime;
                }

                if (cameraState == CameraState.DollyCam)
                {
                    dollyRefreshValue += Time.deltaTime;

                    // The counter resets to 0 instead of keeping the remainder: with a 1-second
                    // interval and 0.3-second frames, the recheck fires at 1.2 seconds, and the
                    // next one again 1.2 seconds later.
                    if (dollyRefreshValue > dollyRefreshInterval)
                    {
                        dollyRefreshValue = 0;
                        // Turning every dolly off first leaves only the nearest one enabled; if it
                        // is already the active camera, SelectNearestDolly skips the fade.
                        DisableDollies();
                        SelectNearestDolly();
                    }

                    if (canUseTrainCamera)
                    {
                        // A roll above 0.9975 is a 0.25% chance per frame; at 60 fps that averages
                        // one success every 400 frames, about 6.7 seconds once the cooldown has
                        // run out.
                        if (Random.Range(0f, 1f) > 0.9975f && autoSwitchCoolDown <= 0)
                        {
                            autoSwitchCoolDown = 30;
                            RpcSelectCamera(CameraState.WatchingTrain, -1);
                        }
                    }
                }

                if (cameraState == CameraState.WatchingTrain)
                {
                    // The swap back to the dollies uses the same odds and the same 30-second
                    // cooldown.
                    if (Random.Range(0f, 1f) > 0.9975f && autoSwitchCoolDown <= 0)
                    {
                        autoSwitchCoolDown = 30;
                        RpcSelectCamera(CameraState.DollyCam, -1);
                    }
                }

                if (cameraState == CameraState.BossBattle)
                {
                    // Requesting BossBattle again reruns the whole switch and fades to a newly
                    // chosen random battle camera.
                    if (Random.Range(0f, 1f) > 0.9975f && autoSwitchCoolDown <= 0)
                    {
                        autoSwitchCoolDown = 15;
                        RpcSelectCamera(CameraState.BossBattle, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Only the master client acts: it stops the automatic train view and broadcasts a switch
        /// to the dollies.
        /// </summary>
        public void DisableTrainCamera()
        {
            if (PhotonNetwork.isMasterClient)
            {
                canUseTrainCamera = false;
                SelectCamera(CameraState.DollyCam);
            }
        }

        /// <summary>
        /// Selects the camera.
        /// </summary>
        /// <param name="newCameraState">New camera state.</param>
        /// <param name="index">Index.</param>
        public void SelectCamera(CameraState newCameraState, int index = -1)
        {
            // On any peer but the master client, this does nothing. AllBufferedViaServer routes
            // the call through the server to every peer, the sender included, and buffers it so
            // peers that join later replay it.
            if (PhotonNetwork.isMasterClient)
            {
                photonView.RPC("RpcSelectCamera", PhotonTargets.AllBufferedViaServer, newCameraState, index);
            }
        }


        /// <summary>
        /// Disables post processing on all enabled cameras.
        /// </summary>
        public void SetCameraQuality() {
            // Only cameras enabled at call time are affected, which is why RpcSelectCamera calls
            // this again after enabling a new camera.
            Camera[] cameras = FindObjectsOfType<Camera>();

            foreach(Camera camera in cameras)
            {
                if(camera.enabled)
                {
                    PostProcessingBehaviour postProcessingBehaviour = camera.gameObject.GetComponent<PostProcessingBehaviour>();

                    if(postProcessingBehaviour != null)
                    {
                        postProcessingBehaviour.enabled = false;
                    }

                }
            }
        }

        public void SetPlayerCameraFadeState(bool fadeIn)
        {
            // Broadcast only by the master client, and buffered like camera switches so later
            // joiners replay it.
            if (PhotonNetwork.isMasterClient)
            {
                photonView.RPC("RpcSetPlayerCameraFadeState", PhotonTargets.AllBufferedViaServer, fadeIn);
            }
        }

        /// <summary>
        /// Disables the dollies.
        /// </summary>
        private void DisableDollies() {
            // A dolly missing either component makes GetComponent return null, and the assignment
            // then throws.
            foreach (GameObject dolly in cameraDollies) {
                dolly.GetComponent<Camera>().enabled = false;
                dolly.GetComponent<AudioListener>().enabled = false;
            }
        }

        /// <summary>
        /// Disables the battle cameras.
        /// </summary>
        private void DisableBattleCameras() {
            foreach (GameObject dolly in cameraFinalBattle) {
                dolly.GetComponent<Camera>().enabled = false;
                dolly.GetComponent<AudioListener>().enabled = false;
            }
        }


        /// <summary>
        /// Configures the dollies.
        /// </summary>
        private void ConfigureDollies() {
            foreach (GameObject dolly in cameraDollies) {
                // Every dolly needs a DollyCamera, whose Update reads lookTarget each frame.
                dolly.GetComponent<DollyCamera>().lookTarget = dollyTarget.transform;
            }
        }

        /// <summary>
        /// Disables the cinematics.
        /// </summary>
        private void DisableCinematics() {
            foreach (GameObject dolly in cameraCinematics) {
                dolly.GetComponent<Camera>().enabled = false;
                dolly.GetComponent<AudioListener>().enabled = false;
            }
        }

        /// <summary>
        /// Selects the nearest dolly.
        /// </summary>
        private void SelectNearestDolly() {
            // Sorts the list in place, nearest to dollyTarget first; for dollies 5 and 12 units
            // away, the 5-unit one moves to index 0. An empty list makes the index below throw.
            cameraDollies.Sort(delegate (GameObject d1, GameObject d2) {
                return Vector3.Distance(d1.transform.position, dollyTarget.transform.position).CompareTo(Vector3.Distance(d2.transform.position, dollyTarget.transform.position));
            });

            cameraDollies[0].GetComponent<Camera>().enabled = true;
            cameraDollies[0].GetComponent<AudioListener>().enabled = true;
            
            // Comparing with activeCamera keeps the periodic recheck from restarting the fade-in
            // when it picks the same dolly again.
            if(activeCamera != cameraDollies[0].GetComponent<Camera>())
            {
                SetNextCamera(cameraDollies[0].GetComponent<Camera>());
            }

        }

        /// <summary>
        /// Selects the random battle camera.
        /// </summary>
        private void SelectRandomBattleCamera() {
            // The int overload excludes its upper bound, so 3 battle cameras give index 0, 1 or 2;
            // the list must not be empty.
            int index = Random.Range(0, cameraFinalBattle.Count);

            cameraFinalBattle[index].GetComponent<Camera>().enabled = true;
            cameraFinalBattle[index].GetComponent<AudioListener>().enabled = true;
            SetNextCamera(cameraFinalBattle[index].GetComponent<Camera>());
        }

        /// <summary>
        /// Selects the cinematic.
        /// </summary>
        /// <param name="index">Index.</param>
        private void SelectCinematic(int index) {
            // Activates the camera's grandparent so its hierarchy is live. The index comes from
            // the RPC and must be in range, so a Cinematic request with -1 fails here.
            cameraCinematics[index].transform.parent.parent.gameObject.SetActive(true);
            cameraCinematics[index].GetComponent<Camera>().enabled = true;
            cameraCinematics[index].GetComponent<AudioListener>().enabled = true;
            SetNextCamera(cameraCinematics[index].GetComponent<Camera>());
        }

        /// <summary>
        /// Makes sure a CameraFader exists on the camera or its children; a missing one is
        /// instantiated from cameraFaderPrefab and placed at the camera's origin. A null camera is
        /// ignored.
        /// </summary>
        private void CheckHasFader(Camera camera)
        {
            if(camera == null)
            {
                return;
            }

            CameraFader fader = camera.GetComponentInChildren<CameraFader>();

            if(!fader)
            {
                GameObject newFaderObj = Instantiate(cameraFaderPrefab);
                newFaderObj.transform.parent = camera.transform;
                newFaderObj.transform.localPosition = Vector3.zero;
            }

        }

        /// <summary>
        /// Records the new active camera and starts its fade-in from the fader's current alpha;
        /// this relies on cameraFaderPrefab carrying a CameraFader.
        /// </summary>
        private void SetNextCamera(Camera camera)
        {
            activeCamera = camera;
            CheckHasFader(activeCamera);
            activeCamera.GetComponentInChildren<CameraFader>().FadeIn(() => {

            });
        }

        /// <summary>
        /// Local only: instantly blacks out the fader under each player's camera; players without a
        /// camera or fader are skipped, and no fader is created.
        /// </summary>
        public void ForcePlayersFadeOut()
        {
            NetworkPlayerController[] playerControllers = FindObjectsOfType<NetworkPlayerController>();

            foreach(NetworkPlayerController playerController in playerControllers)
            {
                Camera playerCamera = playerController.gameObject.GetComponentInChildren<Camera>();

                if(playerCamera)
                {  
                    CameraFader fader = playerCamera.GetComponentInChildren<CameraFader>();

                    if(fader)
                    {
                        fader.InstantFadeOut();
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of ForcePlayersFadeOut, setting each player fader it finds to transparent at
        /// once.
        /// </summary>
        public void ForcePlayersFadeIn()
        {
            NetworkPlayerController[] playerControllers = FindObjectsOfType<NetworkPlayerController>();

            foreach (NetworkPlayerController playerController in playerControllers)
            {
                Camera playerCamera = playerController.gameObject.GetComponentInChildren<Camera>();

                if (playerCamera)
                {
                    CameraFader fader = playerCamera.GetComponentInChildren<CameraFader>();

                    if (fader)
                    {
                        fader.InstantFadeIn();
                    }
                }
            }
        }

        protected override void CacheComponents()
        {
            base.CacheComponents();
            // Subscribes once components are cached, so joining a lobby switches this peer to the
            // lobby view.
            networkManager.OnEventJoinedLobby += OnEventJoinedLobby;
        }

        [PunRPC]
        private void RpcSetPlayerCameraFadeState(bool fadeIn)
        {
            // Runs on every peer that receives the RPC and fades every player camera found
            // locally; true reveals by lowering alpha, false covers with black.
            NetworkPlayerController[] playerControllers = FindObjectsOfType<NetworkPlayerController>();

            foreach (NetworkPlayerController playerController in playerControllers)
            {
                Camera playerCamera = playerController.gameObject.GetComponentInChildren<Camera>();

                if (playerCamera)
                {
                    CameraFader fader = playerCamera.GetComponentInChildren<CameraFader>();

                    if (fader)
                    {
                        if (fadeIn)
                        {
                            fader.FadeIn(() =>
                            {

                            });
                        }
                        else
                        {
                            fader.FadeOut(() =>
                            {

                            });
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Selects the camera.
        /// </summary>
        /// <param name="newCameraState">New camera state.</param>
        /// <param name="index">Index.</param>
        [PunRPC]
        private void RpcSelectCamera(CameraState newCameraState, int index) {

            // On peers that are not the server, dolly, train and boss requests leave the view
            // unchanged; only the bird controller is pointed at the train camera, found even when
            // inactive.
            if(networkManager.networkMode != NetworkManager.NetworkMode.Server)
            {
                if(newCameraState == CameraState.DollyCam || newCameraState == CameraState.WatchingTrain || newCameraState == CameraState.BossBattle)
                {
                    if(birdController != null)
                    {
                        birdController.currentCamera = cameraTrain.GetComponentInChildren<Camera>(true);
                    }

                    return;
                }
            }

            // Clients already in the game ignore a request to go back to the village view.
            if (gameManager != null && gameManager.gameManagerState == GameManager.GameManagerState.InGame && newCameraState == CameraState.WatchingVillage && networkManager.networkMode == NetworkManager.NetworkMode.Client)
            {
                return;
            }

            // Gives the active camera a fader if it lacks one; the switch itself waits in the
            // fade-out callback. A second request during the fade replaces that callback, so only
            // the latest request is applied.
            CheckHasFader(activeCamera);

            // Switch Camera
           activeCamera.GetComponentInChildren<CameraFader>().FadeOut(() => {

                // The state changes only once the fade-out has finished.
                cameraState = newCameraState;

                switch (cameraState) {
                    // Every case first turns all camera groups off, then enables only its own; the
                    // lobby object is deactivated, so its components are found with the
                    // include-inactive overload.
                    case CameraState.BossBattle:
                        DisableDollies();
                        DisableCinematics();
                        DisableBattleCameras();

                        cameraSelect.GetComponent<Camera>().enabled = false;
                        cameraSelect.GetComponent<AudioListener>().enabled = false;

                        cameraTrain.GetComponent<Camera>().enabled = false;
                        cameraTrain.GetComponent<AudioListener>().enabled = false;

                        cameraVillage.GetComponent<Camera>().enabled = false;
                        cameraVillage.GetComponent<AudioListener>().enabled = false;

                        cameraLobby.SetActive(false);
                        cameraLobby.GetComponentInChildren<Camera>(true).enabled = false;
                        cameraLobby.GetComponentInChildren<AudioListener>(true).enabled = false;

                        // Picked after DisableBattleCameras, so exactly one battle camera ends up
                        // enabled.
                        SelectRandomBattleCamera();
                        break;

                    case CameraState.CharacterSelection:
                        DisableDollies();
                        DisableCinematics();
                        DisableBattleCameras();

                        cameraSelect.GetComponent<Camera>().enabled = true;
                        cameraSelect.GetComponent<AudioListener>().enabled = true;

                        cameraTrain.GetComponent<Camera>().enabled = false;
                        cameraTrain.GetComponent<AudioListener>().enabled = false;

                        cameraVillage.GetComponent<Camera>().enabled = false;
                        cameraVillage.GetComponent<AudioListener>().enabled = false;

                        cameraLobby.SetActive(false);
                        cameraLobby.GetComponentInChildren<Camera>(true).enabled = false;
                        cameraLobby.GetComponentInChildren<AudioListener>(true).enabled = false;

                        SetNextCamera(cameraSelect.GetComponent<Camera>());
                    break;

                    case CameraState.WatchingVillage:
                        DisableDollies();
                        DisableCinematics();
                        DisableBattleCameras();

                        cameraSelect.GetComponent<Camera>().enabled = false;
                        cameraSelect.GetComponent<AudioListener>().enabled = false;

                        cameraTrain.GetComponent<Camera>().enabled = false;
                        cameraTrain.GetComponent<AudioListener>().enabled = false;

                        cameraVillage.GetComponent<Camera>().enabled = true;
                        cameraVillage.GetComponent<AudioListener>().enabled = true;

                        cameraLobby.SetActive(false);
                        cameraLobby.GetComponentInChildren<Camera>(true).enabled = false;
                        cameraLobby.GetComponentInChildren<AudioListener>(true).enabled = false;

                        SetNextCamera(cameraVillage.GetComponent<Camera>());
                    break;

                    case CameraState.WatchingTrain:
                        DisableDollies();
                        DisableCinematics();
                        DisableBattleCameras();

                        cameraSelect.GetComponent<Camera>().enabled = false;
                        cameraSelect.GetComponent<AudioListener>().enabled = false;

                        // The train camera renders and listens only on the master client, though
                        // every peer still makes it the active camera and fades it in.
                        cameraTrain.GetComponent<Camera>().enabled = PhotonNetwork.isMasterClient;
                        cameraTrain.GetComponent<AudioListener>().enabled = PhotonNetwork.isMasterClient;

                        cameraVillage.GetComponent<Camera>().enabled = false;
                        cameraVillage.GetComponent<AudioListener>().enabled = false;

                        cameraLobby.SetActive(false);
                        cameraLobby.GetComponentInChildren<Camera>(true).enabled = false;
                        cameraLobby.GetComponentInChildren<AudioListener>(true).enabled = false;

                        SetNextCamera(cameraTrain.GetComponent<Camera>());
                    break;

                    case CameraState.DollyCam:
                        DisableDollies();
                        DisableCinematics();
                        DisableBattleCameras();

                        cameraSelect.GetComponent<Camera>().enabled = false;
                        cameraSelect.GetComponent<AudioListener>().enabled = false;

                        cameraTrain.GetComponent<Camera>().enabled = false;
                        cameraTrain.GetComponent<AudioListener>().enabled = false;

                        cameraVillage.GetComponent<Camera>().enabled = false;
                        cameraVillage.GetComponent<AudioListener>().enabled = false;

                        cameraLobby.SetActive(false);
                        cameraLobby.GetComponentInChildren<Camera>(true).enabled = false;
                        cameraLobby.GetComponentInChildren<AudioListener>(true).enabled = false;

                        // Update keeps refreshing this choice for as long as the state stays
                        // DollyCam.
                        SelectNearestDolly();
                    break;

                    case CameraState.Cinematic:
                        DisableDollies();
                        DisableCinematics();
                        DisableBattleCameras();
                        
                        cameraSelect.GetComponent<Camera>().enabled = false;
                        cameraSelect.GetComponent<AudioListener>().enabled = false;

                        cameraTrain.GetComponent<Camera>().enabled = false;
                        cameraTrain.GetComponent<AudioListener>().enabled = false;

                        cameraVillage.GetComponent<Camera>().enabled = false;
                        cameraVillage.GetComponent<AudioListener>().enabled = false;

                        cameraLobby.SetActive(false);
                        cameraLobby.GetComponentInChildren<Camera>(true).enabled = false;
                        cameraLobby.GetComponentInChildren<AudioListener>(true).enabled = false;
                        
                        // Uses the index passed with the RPC to pick the cinematic camera.
                        SelectCinematic(index);
                    break;

                    case CameraState.CinematicEnd:
                        DisableDollies();
                        DisableCinematics();
                        DisableBattleCameras();
                        
                        cameraSelect.GetComponent<Camera>().enabled = false;
                        cameraSelect.GetComponent<AudioListener>().enabled = false;

                        cameraTrain.GetComponent<Camera>().enabled = false;
                        cameraTrain.GetComponent<AudioListener>().enabled = false;

                        cameraVillage.GetComponent<Camera>().enabled = false;
                        cameraVillage.GetComponent<AudioListener>().enabled = false;

                        cameraLobby.SetActive(false);
                        cameraLobby.GetComponentInChildren<Camera>(true).enabled = false;
                        cameraLobby.GetComponentInChildren<AudioListener>(true).enabled = false;

                        // Only the server picks the next view. No camera is selected in this case,
                        // so activeCamera is still the previous one, and its listener is
                        // re-enabled to keep audio while all cameras are off.
                        if(networkManager.networkMode == NetworkManager.NetworkMode.Server)
                        {
                            // Re-Enable Listener
                            activeCamera.gameObject.GetComponent<AudioListener>().enabled = true;

                            // In the two listed final acts the boss view follows, otherwise the
                            // dollies; SelectCamera still needs the master client to broadcast.
                            // The scene must contain a StoryManager, or this throws.
                            StoryManager storyManager = FindObjectOfType<StoryManager>();

                            // Final Battle
                            if(storyManager.currentGameAct == StoryManager.GameAct.Act5_ShowDown || storyManager.currentGameAct == StoryManager.GameAct.Act6_BozoDefeated)
                            {
                                SelectCamera(CameraState.BossBattle);
                            } else {
                                SelectCamera(CameraState.DollyCam);
                            }

                            
                        }
                    break;

                    case CameraState.MultiplayerLobby:
                        
                        DisableDollies();
                        DisableCinematics();
                        DisableBattleCameras();

                        cameraSelect.GetComponent<Camera>().enabled = false;
                        cameraSelect.GetComponent<AudioListener>().enabled = false;

                        // As in the train view, the train camera is on only for the master client,
                        // while the lobby camera is enabled on every peer and becomes the active
                        // one.
                        cameraTrain.GetComponent<Camera>().enabled = PhotonNetwork.isMasterClient;
                        cameraTrain.GetComponent<AudioListener>().enabled = PhotonNetwork.isMasterClient;

                        cameraVillage.GetComponent<Camera>().enabled = false;
                        cameraVillage.GetComponent<AudioListener>().enabled = false;

                        cameraLobby.SetActive(true);
                        cameraLobby.GetComponentInChildren<Camera>(true).enabled = true;
                        cameraLobby.GetComponentInChildren<AudioListener>(true).enabled = true;

                        SetNextCamera(cameraLobby.GetComponentInChildren<Camera>());

                    break;
                }

                // Runs after the new camera is enabled, so post-processing is turned off on it
                // too.
                SetCameraQuality();

                if (birdController != null)
                {
                    // After CinematicEnd no new active camera was set, so the bird controller
                    // falls back to the train camera.
                    if (cameraState == CameraState.CinematicEnd)
                    {
                        birdController.currentCamera = cameraTrain.GetComponentInChildren<Camera>(true);
                    }
                    else
                    {
                        birdController.currentCamera = activeCamera;
                    }
                }

           });
        }


        /// <summary>
        /// Hides the UI through UIManager.FadeOut and switches this peer to the lobby view locally,
        /// without a broadcast.
        /// </summary>
        public void OnEventJoinedLobby()
        {
            FindObjectOfType<UIManager>().FadeOut();
            RpcSelectCamera(CameraState.MultiplayerLobby, -1);
        }
    }
}
