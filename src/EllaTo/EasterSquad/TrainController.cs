/*
 * Drives a multi-car train along Curvy splines and keeps it in step across a Photon room. Public
 * commands act only on the master client, which sends buffered RPCs to all clients, and each
 * client then changes its own state. Update turns that state into car speeds, animator speeds and
 * wheel volume every frame. The same RPC path seats non-master players on anchors, binds their
 * score displays, and swaps the score UI for HQ screens until the HQ clip ends.
 */
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace EllaTo.EasterSquad {
	public class TrainController : DorneTix.Networking.NetworkObject {

		/// <summary>
		/// Travelling eases speed up toward travelSpeedMax, Stopping eases it down and then moves
		/// to Stopped, and Stopped keeps easing any leftover speed to zero.
		/// </summary>
		enum TrainState { Travelling, Stopping, Stopped }
		public delegate void TrainStopped();
		/// <summary>
		/// Raised on the frame Stopping gives way to Stopped; a reset that jumps straight to
		/// Stopped does not raise it.
		/// </summary>
		public event TrainStopped OnTrainStopped;

		TrainState trainState = TrainState.Stopping;

		public float travelSpeedMax;
		float travelSpeedCurrent;
		/// <summary>
		/// Passed by ref as SmoothDamp's velocity, so it carries the rate of change from frame to
		/// frame and is shared by all three state branches; 2 is only its starting value.
		/// </summary>
		float travelSpeedAcceleration = 2;

		public float trainStartPosition = 0.1f;
		/// <summary>
		/// Car i is placed i times this value behind car 0.
		/// </summary>
		public float trainCarriageOffSet = 0.015f;
		public List<SplineController> cars = new List<SplineController>();

		public List<Transform> playerAnchors = new List<Transform>();
		public List<ScoreDisplay> playerScoreUI = new List<ScoreDisplay>();
		public List<GameObject> playerScreens = new List<GameObject>();

		public AudioSource audioWheels;
		public float audioWheelsMaxVolume = 0.75f;
		public AudioSource audioWhistle;

		public float whistleCoolDownMin = 10f;
		public float whistleCoolDownMax = 20f;
		float whistleCoolDown;

		public float wheelRotateFactor = 0.75f;

		bool isShowingHQ;
		public List<AudioClip> hqAudio = new List<AudioClip>();
		float hqCoolDown;
		/// <summary>
		/// Ends up pointing at the last player screen's AudioSource; UpdateAudio waits for it to
		/// stop before restoring the score UI.
		/// </summary>
		AudioSource hqAudioMonitor;

		List<Animator> animators = new List<Animator>();

		#region FUNCTIONS
		public override void Start () {
			base.Start();
			foreach (SplineController car in cars) {
				car.Speed = 0;
			}

			whistleCoolDown = Random.Range(whistleCoolDownMin, whistleCoolDownMax);
		}

		public override void Update () {
			base.Update();
			UpdateTrainState();
			UpdateAnimatorsSpeed();
			UpdateAudio();

			// These debug keys only work on the master client, which is the client that sends the
			// room-wide RPCs.
			if (PhotonNetwork.isMasterClient) {
				if (Input.GetKeyDown(KeyCode.F1)) {
					StartTrain();
				}

				if (Input.GetKeyDown(KeyCode.F2)) {
					StopTrain();
				}

				if (Input.GetKeyDown(KeyCode.F3)) {
					SyncTrain(false);
				}

				if (Input.GetKeyDown(KeyCode.F4)) {
					AttachPlayers();
				}

				if (Input.GetKeyDown(KeyCode.F5)) {
					ResetTrain();
				}

				if (Input.GetKeyDown(KeyCode.H)) {
					ShowHQScreen(0);
				}
			}
		}

		public void StartTrain () {
			if ( PhotonNetwork.isMasterClient && trainState != TrainState.Travelling ) {
				// AllBufferedViaServer delivers the call to every client, this one included, and
				// buffers it on the server, so clients that join later replay it.
				PhotonView.Get(this).RPC("RpcStartTrain", PhotonTargets.AllBufferedViaServer);
			}
		}

		public void StopTrain () {
			if (PhotonNetwork.isMasterClient && trainState == TrainState.Travelling) {
				PhotonView.Get(this).RPC("RpcStopTrain", PhotonTargets.AllBufferedViaServer);
			}
		}

		public void ResetTrain () {
			if (PhotonNetwork.isMasterClient) {
				PhotonView.Get(this).RPC("RpcResetTrain", PhotonTargets.AllBufferedViaServer);
			}
		}

		public void SyncTrain (bool useStartPosition = false) {
			if (PhotonNetwork.isMasterClient) {
				// Sends either the configured start position or car 0's current position, and each
				// client then lays the other cars out behind it.
				PhotonView.Get(this).RPC("RpcSyncTrain", PhotonTargets.AllBufferedViaServer, useStartPosition ? trainStartPosition : cars[0].AbsolutePosition);
			}
		}

		public void AttachPlayers () {
			if (PhotonNetwork.isMasterClient) {
				photonView.RPC("RpcAttachPlayers", PhotonTargets.AllBufferedViaServer);
			}
		}

		public void ShowHQScreen (int audioIndex) {
			if (PhotonNetwork.isMasterClient) {
				photonView.RPC("RpcShowHQScreen", PhotonTargets.AllBufferedViaServer, audioIndex);
			}
		}

		public void DoWhistle () {
			if (PhotonNetwork.isMasterClient) {
				photonView.RPC("RpcDoWhistle", PhotonTargets.AllBufferedViaServer);
			}
		}

		public void SetSpeed (float newSpeed) {
			if (PhotonNetwork.isMasterClient) {
				photonView.RPC("RpcSetSpeed", PhotonTargets.AllBufferedViaServer, newSpeed);
			}
		}

		public override void Initialise (double photonTimeInitialised) {
			base.Initialise(photonTimeInitialised);
			ResetTrain();
		}

		[PunRPC]
		void RpcStartTrain () {
			trainState = TrainState.Travelling;
		}

		[PunRPC]
		void RpcStopTrain () {
			trainState = TrainState.Stopping;
		}

		[PunRPC]
		void RpcResetTrain () {
			// Jumps to Stopped at zero speed without easing; SyncTrain then resends the start
			// position, but only the master's call goes out.
			trainState = TrainState.Stopped;
			travelSpeedCurrent = 0f;
			SyncTrain(true);
		}

		[PunRPC]
		void RpcSyncTrain (float trainPos) {
			for (int i = 0; i < cars.Count; i++) {
				// Negative positions wrap by adding 1; for example, trainPos 0.01 with offset
				// 0.015 puts car 1 at 0.01 - 0.015 + 1 = 0.995.
				float newPos = trainPos - (i * trainCarriageOffSet);
				if (newPos < 0) {
					newPos += 1f;
				}
				cars[i].AbsolutePosition = newPos;
			}
		}

		[PunRPC]
		void RpcAttachPlayers () {
			var players = GameObject.FindGameObjectsWithTag("Player");
			var playerList = PhotonNetwork.playerList;

			var sortedList = new List<PhotonPlayer>(playerList);
			// Sorting by ID gives every client the same order, so each non-master player lands on
			// the same anchor everywhere.
			sortedList.Sort((PhotonPlayer p1, PhotonPlayer p2) => p1.ID.CompareTo(p2.ID));

			// ui advances only when a player's object is found, so anchors and score displays fill
			// in order without gaps; the two lists share this index.
			int ui = 0;
			for (int i = 0; i < sortedList.Count; i++) {
				// The host (the room's master) gets no seat on any client, and its UI slot is not used.
				if (sortedList[i].IsMasterClient) {
					continue;
				}

				foreach (var go in players) {
					if (sortedList[i].ID == go.GetComponent<PhotonView>().owner.ID) {
						go.transform.parent = playerAnchors[ui].transform;
						go.transform.localPosition = Vector3.zero;
						go.transform.localRotation = Quaternion.identity;

						var ddr = go.GetComponentInChildren<DayDreamRotation>();
						if (ddr) {
							ddr.parent = go.transform.parent;
						}

						var gameManager = FindObjectOfType<GameManager>();
						foreach (var playerData in gameManager.Players) {
							if (playerData.photonOwnerID == sortedList[i].ID) {
								playerScoreUI[ui].playerData = playerData;
							}
						}

						ui++;
					}
				}
			}
		}

		[PunRPC]
		void RpcShowHQScreen (int audioIndex) {
			isShowingHQ = true;
			// Resetting the timer lets a new HQ call extend a screen that is already showing.
			hqCoolDown = 0;

			foreach (var ui in playerScoreUI) {
				ui.gameObject.SetActive(false);
			}

			foreach (var go in playerScreens) {
				go.SetActive(true);
				var source = go.GetComponent<AudioSource>();
				hqAudioMonitor = source;
				// audioIndex picks the clip from hqAudio; calling Stop before Play restarts a clip
				// that is already playing.
				source.clip = hqAudio[audioIndex];
				source.Stop();
				source.Play();
			}
		}

		[PunRPC]
		void RpcDoWhistle () {
			// A whistle that is already playing is not restarted or layered.
			if (audioWhistle.isPlaying == false) {
				audioWhistle.Play();
			}
		}

		[PunRPC]
		void RpcSetSpeed (float newSpeed) {
			// Only the target changes, and UpdateTrainState eases the current speed toward it.
			travelSpeedMax = newSpeed;
		}

		void UpdateTrainState () {
			switch (trainState) {
				case TrainState.Travelling: {
					travelSpeedCurrent = Mathf.SmoothDamp(travelSpeedCurrent, travelSpeedMax, ref travelSpeedAcceleration, 1f);
					foreach (var car in cars) {
						car.Speed = travelSpeedCurrent;
					}
					break;
				}
				case TrainState.Stopping: {
					travelSpeedCurrent = Mathf.SmoothDamp(travelSpeedCurrent, 0, ref travelSpeedAcceleration, 1f);
					foreach (var car in cars) {
						car.Speed = travelSpeedCurrent;
					}
					// Below 0.1 the train counts as stopped, and the Stopped branch keeps easing
					// the residual speed down.
					if (travelSpeedCurrent < 0.1f) {
						trainState = TrainState.Stopped;
						if (OnTrainStopped != null) {
							OnTrainStopped.Invoke();
						}
					}
					break;
				}
				case TrainState.Stopped: {
					travelSpeedCurrent = Mathf.SmoothDamp(travelSpeedCurrent, 0, ref travelSpeedAcceleration, 1f);
					foreach (var car in cars) {
						car.Speed = travelSpeedCurrent;
					}
					break;
				}
			}
		}

		protected override void CacheComponents () {
			base.CacheComponents();

			// Clearing first keeps repeated caching from adding duplicates.
			animators.Clear();
			var animatorComps = GetComponentsInChildren<Animator>();
			foreach (var animator in animatorComps) {
				animators.Add(animator);
			}
		}

		void OnTriggerEnter (Collider other) {
			
		}

		void UpdateAnimatorsSpeed () {
			foreach (var animator in animators) {
				// For example, a current speed of 5, a max of 10 and a factor of 0.75 give an
				// animator speed of 0.375.
				animator.speed = ( travelSpeedCurrent / travelSpeedMax ) * wheelRotateFactor;
			}
		}

		void UpdateAudio () {
			// The same ratio sets wheel volume, so 5 of 10 with a max of 0.75 gives a volume of
			// 0.375.
			audioWheels.volume = (travelSpeedCurrent / travelSpeedMax) * audioWheelsMaxVolume;

			if (hqAudioMonitor != null && isShowingHQ) {
				hqCoolDown += Time.deltaTime;
				// The HQ screen stays for at least 7.5 seconds and then until the monitored clip
				// finishes.
				if (hqCoolDown >= 7.5f && hqAudioMonitor.isPlaying == false) {
					foreach (var ui in playerScoreUI) {
						ui.gameObject.SetActive(true);
					}
					foreach (var go in playerScreens) {
						go.gameObject.SetActive(false);
					}
					hqAudioMonitor = null;
					isShowingHQ = false;
				}
			}
		}

		public void OnEventJoinedRoom () {
			// On joining, only a Host-mode client schedules the refresh, while any client
			// schedules it when a player connects.
			if (networkManager.networkMode == DorneTix.Networking.NetworkManager.NetworkMode.Host) {
				StartCoroutine(RefreshTrainCoroutine());
			}
		}

		public void OnEventPlayerConnected (PhotonPlayer newPlayer) {
			StartCoroutine(RefreshTrainCoroutine());
		}

		public IEnumerator RefreshTrainCoroutine () {
			// After five seconds it resyncs cars to car 0's position, seats players and starts
			// travelling; each call does nothing off the master, and StartTrain also does nothing
			// while travelling.
			yield return new WaitForSeconds(5f);
			SyncTrain();
			AttachPlayers();
			StartTrain();
		}
		#endregion

	}
}
