/*
 * Runs the story as a chain of timed cutscene coroutines, one per act. The master client calls
 * StartAct, which sends a buffered RPC so every instance, late joiners included, records
 * currentGameAct and starts the matching coroutine locally. The coroutines toggle scene objects,
 * switch cameras, change the music through MusicManager, move the train, set the path group and
 * turn enemy spawning on or off. Some acts end by calling StartAct for the next act; because
 * StartAct only sends from the master client, that call advances the story once rather than once
 * per instance. currentGameAct is also synced through the Photon stream as an int.
 */
using DorneTix.Networking;
using DorneTix.PathFinding;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace EllaTo.EasterSquad
{
	public class StoryManager : NetworkObject
	{
		public enum GameAct
		{
			Act1_Village,
			Act2_Forest,
			Act3_FactoryEntrance,
			Act4_FactoryTunnels,
			Act5_ShowDown,
			Act6_BozoDefeated,
			NONE
		}

		public GameAct currentGameAct = GameAct.NONE;

		public CameraManager cameraManager;
		public TrainController trainController;
		public MusicManager musicManager;
		public PathManager pathManager;
		public GameObject characterSelection;

		public GameObject act1_bozo_intro;
		public GameObject act1_bozo_departure;
		public GameObject act1_minecart_empty;
		public GameObject act1_nearmiss;

		public GameObject act3_factory_door_outer;
		public GameObject act3_factory_door_inner;
		public GameObject act3_bozo;
		public GameObject act5_bozo;

		public GameObject act3_sideDoorA;
		public GameObject act3_sideDoorB;

		public LaserController laserController;

		public TweenRotation act5_railing;

		public GameObject bozoExplosion;
		public GameObject bozoSplash;

		public GameObject victoryScene;
		public GameObject birdsController;

		public List<Transform> playerFactoryAnchors = new List<Transform>();


		/// <summary>
		/// Looked up by the Village, FactoryEntrance and ShowDown coroutines; Forest and
		/// FactoryTunnels use it without a lookup, so they rely on an earlier act having set it on
		/// this instance.
		/// </summary>
		NetworkSpawner networkSpawner;


		BozoAnimator act1_bozo_intro_animator;
		BozoAnimator act1_bozo_departure_animator;
		BozoAnimator act3_bozo_animator;
		BozoAnimator act5_bozo_animator;


		


		public override void Start ()
		{
			base.Start ();
		
		}

		public override void Update ()
		{
			base.Update ();

			// The X key jumps to the showdown, but it only takes effect on the master client
			// because StartAct sends nothing elsewhere.
			if(Input.GetKeyDown(KeyCode.X))
				StartAct(GameAct.Act5_ShowDown);
		}


		public void StartAct(GameAct act)
		{
			if(PhotonNetwork.isMasterClient)
				photonView.RPC("RpcStartAct", PhotonTargets.AllBufferedViaServer, act);
		}

		public void NearMiss()
		{
			if(PhotonNetwork.isMasterClient)
				photonView.RPC("RpcNearMiss", PhotonTargets.AllBufferedViaServer);
		}


		protected override void OnPhotonStreamRead (PhotonStream stream, PhotonMessageInfo info)
		{
			base.OnPhotonStreamRead (stream, info);

			// Read as a cast from the int written by OnPhotonStreamWrite; the two must keep the
			// same order and type.
			currentGameAct = (GameAct)stream.ReceiveNext();
		}

		protected override void OnPhotonStreamWrite (PhotonStream stream, PhotonMessageInfo info)
		{
			base.OnPhotonStreamWrite (stream, info);

			stream.SendNext((int)currentGameAct);
		}
		
		
		[PunRPC]
		void RpcStartAct(GameAct act)
		{
			currentGameAct = act;

			// Acts with no case, such as NONE, only update currentGameAct.
			switch(act)
			{
			case GameAct.Act1_Village:
				StartCoroutine(StartAct_Village());
				break;
				
			case GameAct.Act2_Forest:
				StartCoroutine(StartAct_Forest());
				break;
				
			case GameAct.Act3_FactoryEntrance:
				StartCoroutine (StartAct_FactoryEntrance ());
				break;
				
			case GameAct.Act4_FactoryTunnels:
				StartCoroutine (StartAct_FactoryTunnels ());
				break;

			case GameAct.Act5_ShowDown:
				StartCoroutine(StartAct_ShowDown());
				break;

			case GameAct.Act6_BozoDefeated:
				StartCoroutine(StartAct_BozoDefeated());
				break;
			}
		}

		[PunRPC]
		void RpcNearMiss()
		{
			act1_nearmiss.SetActive(true);
		}


		// ----- CUTSCENES start -------------------

		IEnumerator StartAct_Village()
		{
			// The waits here add up to 59.5 seconds (1 + 5.5 + 7.5 + 1 + 1 + 8.5 + 35) before the
			// act chains into the forest act.
			act1_bozo_intro.SetActive(true);
			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 0);

			yield return new WaitForSeconds(1.0f);
			act1_bozo_intro_animator = act1_bozo_intro.GetComponent<BozoAnimator>();
			act1_bozo_intro_animator.TriggerStoryAudio(0);

			yield return new WaitForSeconds(5.5f);

			// Path group 0 is chosen before spawning is turned on, so spawned enemies use this
			// act's paths.
			pathManager.pathGroup = 0;
			characterSelection.SetActive(false);
			networkSpawner = FindObjectOfType<NetworkSpawner>();
			networkSpawner.canSpawn = true;

			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 1);
			cameraManager.ForcePlayersFadeIn();
			act1_bozo_intro_animator.SetCanTaunt(true);


			yield return new WaitForSeconds(7.5f);
			cameraManager.SelectCamera(CameraManager.CameraState.CinematicEnd, -1);


			yield return new WaitForSeconds(1.0f);
			cameraManager.SetPlayerCameraFadeState(true);
			act1_bozo_intro_animator.SetCanTaunt(false);


			yield return new WaitForSeconds(1.0f);
			trainController.ShowHQScreen(0);


			yield return new WaitForSeconds(8.5f);
			act1_bozo_intro_animator.SetCanTaunt(true);
			

			yield return new WaitForSeconds(35.0f);

			StartAct(GameAct.Act2_Forest);
		}

		IEnumerator StartAct_Forest()
		{
			// Spawning stays off through the cutscene and resumes only after the train starts and
			// path group 1 is set.
			networkSpawner.canSpawn = false;
			act1_bozo_intro.SetActive (false);
			act1_minecart_empty.SetActive(false);
			act1_bozo_departure.SetActive (true);
			cameraManager.SetPlayerCameraFadeState(false);
			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 2);

			
			yield return new WaitForSeconds(1.5f);
			act1_bozo_departure_animator = act1_bozo_departure.GetComponentInChildren<BozoAnimator>();
			act1_bozo_departure_animator.TriggerStoryAudio(0);
			act1_bozo_departure_animator.SetCanTaunt(true);

			yield return new WaitForSeconds(6.0f);
			cameraManager.SelectCamera(CameraManager.CameraState.CinematicEnd, -1);
			cameraManager.ForcePlayersFadeOut();

			yield return new WaitForSeconds(2.0f);
			cameraManager.SetPlayerCameraFadeState(true);
			act1_bozo_departure.SetActive (false);
			// Silences music before the forest track starts about ten seconds later (2.5 + 7.5
			// seconds).
			musicManager.SetMusicMode(MusicManager.GameMusicMode.NONE);

			yield return new WaitForSeconds(2.5f);
			trainController.ShowHQScreen(1);

			yield return new WaitForSeconds (7.5f);
			musicManager.SetMusicMode(MusicManager.GameMusicMode.Act2a_Forest);


			yield return new WaitForSeconds (1.0f);
			trainController.StartTrain();
			pathManager.pathGroup = 1;
			networkSpawner.canSpawn = true;
		}

		IEnumerator StartAct_FactoryEntrance()
		{
			cameraManager.ForcePlayersFadeIn();


			networkSpawner = FindObjectOfType<NetworkSpawner>();
			networkSpawner.canSpawn = false;

			trainController.StopTrain ();
			musicManager.SetMusicMode(MusicManager.GameMusicMode.Act3_FactoryEntrance);
			cameraManager.SetPlayerCameraFadeState(false);
			cameraManager.SelectCamera (CameraManager.CameraState.Cinematic, 3);


			yield return new WaitForSeconds (1.0f);
			act3_bozo.SetActive (true);
			act3_bozo_animator = act3_bozo.GetComponent<BozoAnimator> ();
			act3_bozo_animator.TriggerStoryAudio(0);


			yield return new WaitForSeconds(5.0f);
			act3_bozo_animator.SetCanTaunt(true);
			act3_sideDoorA.SetActive(false);
			act3_sideDoorB.SetActive(false);
			cameraManager.SelectCamera(CameraManager.CameraState.CinematicEnd, -1);
			

			yield return new WaitForSeconds (1.0f);
			cameraManager.ForcePlayersFadeOut ();

			cameraManager.SetPlayerCameraFadeState(true);
			pathManager.pathGroup = 2;
			// Enemies spawn on path group 2 for 30 seconds, then spawning stops before the factory
			// door opens.
			networkSpawner.canSpawn = true;

			yield return new WaitForSeconds (30.0f);
			networkSpawner.canSpawn = false;

			
			act3_bozo.SetActive (true);
			cameraManager.SetPlayerCameraFadeState(false);
			act3_bozo.SetActive (false);
			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 4);

			yield return new WaitForSeconds (1.0f);
			act3_factory_door_outer.GetComponent<AudioSource>().Play();
			act3_factory_door_outer.GetComponent<TweenPosition>().enabled = true;


			yield return new WaitForSeconds(5.0f);
			cameraManager.SelectCamera(CameraManager.CameraState.CinematicEnd, -1);
			cameraManager.ForcePlayersFadeOut();

			yield return new WaitForSeconds(2.0f);
			cameraManager.SetPlayerCameraFadeState(true);

			yield return new WaitForSeconds (2.0f);
			trainController.StartTrain ();

			Destroy(birdsController);
		}

		IEnumerator StartAct_FactoryTunnels()
		{
			musicManager.SetMusicMode(MusicManager.GameMusicMode.Act4_FactoryTunnels);
			trainController.SetSpeed(2.0f);
			pathManager.pathGroup = 3;

			networkSpawner.canSpawn = true;

			yield return null;
		}

		IEnumerator StartAct_ShowDown()
		{

			// Runs 45 seconds before chaining to the defeat act, or 47 on the server, which waits
			// two more seconds to switch to the boss battle camera.
			pathManager.pathGroup = 4;
			trainController.ShowHQScreen(3);
			trainController.StopTrain();
			networkSpawner = FindObjectOfType<NetworkSpawner>();
			networkSpawner.canSpawn = false;


			yield return new WaitForSeconds(3.0f);
			musicManager.SetMusicMode(MusicManager.GameMusicMode.Act5_ShowDown);
			cameraManager.SetPlayerCameraFadeState(false);
			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 5);
			act5_bozo.SetActive(true);

			yield return new WaitForSeconds(2.0f);
			act3_factory_door_inner.GetComponent<AudioSource>().Play();
			act3_factory_door_inner.GetComponent<TweenPosition>().enabled = true;

			yield return new WaitForSeconds(3.0f);
			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 6);

			yield return new WaitForSeconds(1.0f);
			act5_bozo_animator = act5_bozo.GetComponent<BozoAnimator> ();
			act5_bozo_animator.TriggerStoryAudio(0);
			act5_bozo_animator.SetCanTaunt(true);


			GameManager gM = FindObjectOfType<GameManager> ();
			for(int i = 0; i < gM.Players.Count; i++)
			{
				// Player i is parented to anchor i with zeroed local position and rotation, so it
				// snaps onto that anchor; this needs at least as many anchors as players.
				gM.Players[i].networkPlayerController.transform.parent = playerFactoryAnchors[i];
				gM.Players[i].networkPlayerController.transform.localPosition = Vector3.zero;
				gM.Players[i].networkPlayerController.transform.localRotation = Quaternion.identity;
			}


			yield return new WaitForSeconds(5.0f);
			cameraManager.SelectCamera(CameraManager.CameraState.CinematicEnd, -1);


			yield return new WaitForSeconds(1.0f);
			cameraManager.ForcePlayersFadeOut();

			cameraManager.SetPlayerCameraFadeState(true);
			if(networkManager.networkMode == NetworkManager.NetworkMode.Server)
			{
				yield return new WaitForSeconds(2.0f);
				cameraManager.SelectCamera(CameraManager.CameraState.BossBattle, -1);
			}

			laserController.enabled = true;

			// Plays the inner door's tween backward, so the door that opened earlier in this act
			// closes again.
			act3_factory_door_inner.GetComponent<TweenPosition>().PlayReverse();


			yield return new WaitForSeconds(30.0f);

			StartAct(GameAct.Act6_BozoDefeated);
		}

		IEnumerator StartAct_BozoDefeated()
		{
		
			// Waits one frame before doing anything else.
			yield return null;

			CharacterSelectionController csC = characterSelection.GetComponentInChildren<CharacterSelectionController>(true);
			csC.DestroyGVRPointerController();


			musicManager.SetMusicMode(MusicManager.GameMusicMode.Act5_ShowDown);
			act5_bozo.SetActive(true);
			laserController.enabled = true;


			cameraManager.SetPlayerCameraFadeState(false);
			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 7);


			yield return new WaitForSeconds(2.5f);
			laserController.StartMalfunction();
			// The first malfunction only shakes the scene; the second, 30 seconds later, also
			// stops egg spawning and makes the boss scared.
			TriggerExplosion(0.5f);


			yield return new WaitForSeconds(5.0f);
			cameraManager.SelectCamera(CameraManager.CameraState.CinematicEnd, -1);


			yield return new WaitForSeconds(1.0f);
			cameraManager.ForcePlayersFadeOut();

			cameraManager.SetPlayerCameraFadeState(true);
			if(networkManager.networkMode == NetworkManager.NetworkMode.Server)
			{
				yield return new WaitForSeconds(2.0f);
				cameraManager.SelectCamera(CameraManager.CameraState.BossBattle, -1);
			}

			yield return new WaitForSeconds(30.0f);


			cameraManager.SetPlayerCameraFadeState(false);
			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 8);

			
			yield return new WaitForSeconds(2.5f);
			laserController.canSpawnEggs = false;
			laserController.StartMalfunction();
			act5_bozo_animator = act5_bozo.GetComponent<BozoAnimator> ();
			act5_bozo_animator.SetCanTaunt(false);
			act5_bozo_animator.GoScared();
			TriggerExplosion(0.5f);


			yield return new WaitForSeconds(5.0f);
			// The laser aims, fires its final shot, and three seconds later the explosion, ragdoll
			// and fall follow, with music silenced before the victory track.
			laserController.AimBozo();


			yield return new WaitForSeconds(1.0f);
			laserController.FinalShot();
			act5_bozo_animator.Die();


			yield return new WaitForSeconds(3.0f);
			bozoExplosion.SetActive(true);
			TriggerExplosion(1.0f);
			act5_bozo_animator.RagDoll();


			yield return new WaitForSeconds(1.5f);
			laserController.FallToGround();
			bozoSplash.SetActive(true);
			musicManager.SetMusicMode(MusicManager.GameMusicMode.NONE);


			yield return new WaitForSeconds(5.0f);
			cameraManager.SelectCamera(CameraManager.CameraState.Cinematic, 9);
			musicManager.SetMusicMode(MusicManager.GameMusicMode.Victory);


			yield return new WaitForSeconds(1.0f);
			victoryScene.SetActive(true);
		}

		// ------------ CUTSCENES end -------------------

		void TriggerExplosion(float force = 0.5f)
		{
			// Every instance applies the force to its own ExplodeReact objects, so the effect
			// shows on all clients.
			ExplodeReact[] explodeReacts = FindObjectsOfType<ExplodeReact>();
			foreach(ExplodeReact er in explodeReacts)
			{
				er.ReactToExplosion(force);
			}

			// Only the master client explodes enemies within 50 units of the laser, so each enemy
			// is exploded by one instance rather than by every client.
			if(PhotonNetwork.isMasterClient)
			{
				GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemies");
				foreach (GameObject enemy in enemies)
				{
					if (Vector3.Distance(laserController.transform.position, enemy.transform.position) < 50f)
					{
						enemy.GetComponent<MutantCollision>().Explode(-1);
					}
				}
			}
		}
	}

}
