/*
 * Drives a swivelling laser that sweeps from side to side, spawns eggs and shoots them with a
 * beam. The master client makes every decision, such as the next sweep angle, egg spawns and when
 * to fire. It sends each one as an RPC to all clients, which then animate rotation and draw the
 * beam locally. While firing, each client raycasts from beamLaunchTransform each frame to place
 * the beam, and the master client calls GetShot on any egg the ray hits. The master-only entry
 * points switch the laser into a faster malfunction sweep, a fixed final aim, a long final beam,
 * or a physics fall that ends all updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DorneTix.Networking;
using System.Linq;
using global::Photon;

namespace EllaTo.EasterSquad
{
	public class LaserController : NetworkObject
	{
		public GameObject beamStartPrefab;
		public GameObject beamLinePrefab;
		public GameObject beamEndPrefab;

		public Transform beamLaunchTransform;
		public AudioSource audioSource;	

		public List<Transform> eggSpawnPoints = new List<Transform>();
		public List<string> eggPrefabNames = new List<string>();

		public bool malfunction = false;
		public float malfunctionCoolDown = 0f;

		public GameObject sparks;
		public GameObject explosion;
		public GameObject crashAudio;

		[Header("Adjustable Variables")]
		public float beamEndOffset = 1f;
		public float textureScrollSpeed = 8f;
		public float textureLengthScale = 3f;
		public float changeRotationTimeMin = 0.5f;
		public float changeRotationTimeMax = 1.5f;
		public float eggSpawnFrequency = 0.25f;

		public bool canSpawnEggs = true;

		private GameObject beamStart;
		private GameObject beamEnd;
		private GameObject beam;
		private LineRenderer line;
		private bool firingBeam = false;
		private float fireCoolDown = 0.5f;
		private float spawnEggCoolDown = 0f;
		private float desiredRotationX = 0f;
		private float desiredRotationY;
		private float actualRotationX;
		private float actualRotationY;
		private float changeRotationCoolDown = 0f;
		private float fireDuration = 0f;
		private bool finalShot = false;
		private bool isDead = false;

		public override void Start()
		{
			base.Start();
		}

		public override void Update()
		{
			base.Update();

			if(isDead == true)
			{
				return;
			}

			UpdateRotation();
			SpawnEggs();
			CheckHasTarget();

			if(firingBeam)
			{
				Ray beamRay = new Ray(beamLaunchTransform.position, beamLaunchTransform.forward);
				RaycastHit hit;
				if(Physics.Raycast(beamRay.origin, beamRay.direction, out hit))
				{
					// Direction is measured from the laser's own position, not the launch point,
					// and FireBeam casts again along it to find the end.
					Vector3 direction = (hit.point - transform.position);
					FireBeam(beamLaunchTransform.position, direction);

					if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Eggs") && PhotonNetwork.isMasterClient)
					{
						hit.collider.gameObject.GetComponent<FactoryEggDeSpawner>().GetShot();
					}
				}

				// A normal beam lasts 1 second and a final one 3; during a malfunction they drain
				// five times faster, so 0.2 and 0.6 seconds.
				fireDuration -= Time.deltaTime * (malfunction ? 5f : 1f);
				if(fireDuration <= 0f)
				{
					firingBeam = false;
					Destroy(beamStart);
					Destroy(beamEnd);
					Destroy(beam);
				}
			}

			// While malfunctioning, the master client restarts the beam on every frame it is off,
			// so it fires almost without a break.
			if(firingBeam == false && malfunction == true && PhotonNetwork.isMasterClient)
			{
				fireCoolDown = 1f;
				photonView.RPC("RpcStartBeam", PhotonTargets.AllViaServer);	
			}

			if(malfunction)
			{
				malfunctionCoolDown -= Time.deltaTime;
				if(malfunctionCoolDown <= 0f)
				{
					malfunction = false;
					desiredRotationX = 0f;
					explosion.SetActive(false);
				}
			}
		}

		private void OnCollisionEnter(Collision collision)
		{
			if(isDead == true)
			{
				crashAudio.SetActive(true);
			}
		}

		public void StartMalfunction()
		{
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcStartMalfunction", PhotonTargets.AllViaServer);
			}
		}

		public void AimBozo()
		{
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcFinalShot", PhotonTargets.AllViaServer);
			}
		}

		public void FinalShot()
		{
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcStartBeam", PhotonTargets.AllViaServer);
			}
		}

		public void FallToGround()
		{
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcFallToGround", PhotonTargets.AllViaServer);
			}
		}

		private void FireBeam(Vector3 start, Vector3 dir)
		{
			// line, beamStart and beamEnd are created together in RpcStartBeam, which must run
			// before this is called.
			line.positionCount = 2;
			line.SetPosition(0, start);
			beamStart.transform.position = start;

			Vector3 end = Vector3.zero;
			RaycastHit hit;
			if(Physics.Raycast(start, dir, out hit))
			{
				// Pulled back by beamEndOffset toward the start, so the end effect sits just in
				// front of the surface hit.
				end = hit.point - dir.normalized * beamEndOffset;
			}
			else
			{
				// dir is not normalized here, so with no hit the end lies 100 times its length
				// from the laser.
				end = transform.position + dir * 100f;
			}

			beamEnd.transform.position = end;
			line.SetPosition(1, end);
			beamStart.transform.LookAt(beamEnd.transform.position);
			beamEnd.transform.LookAt(beamStart.transform.position);
			float distance = Vector3.Distance(start, end);
			// Tiles the texture once per textureLengthScale units: a 12 unit beam with the default
			// 3 repeats it 4 times. sharedMaterial changes every renderer that uses this material.
			line.sharedMaterial.mainTextureScale = new Vector2(distance / textureLengthScale, 1);
			line.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * textureScrollSpeed, 0f);
		}

		private void UpdateRotation()
		{
			if(finalShot)
			{
				// The final shot pins the aim at -60 on X and 0 on Y each frame, overriding any
				// sweep target.
				desiredRotationX = -60f;
				desiredRotationY = 0f;
			}

			actualRotationX = Mathf.Lerp(actualRotationX, desiredRotationX, Time.deltaTime * ((malfunction || finalShot) ? 5f : 1f));
			actualRotationY = Mathf.Lerp(actualRotationY, desiredRotationY, Time.deltaTime * ((malfunction || finalShot) ? 5f : 1f));
			transform.localEulerAngles = new Vector3(actualRotationX, actualRotationY, 0);

			if(PhotonNetwork.isMasterClient)
			{
				changeRotationCoolDown -= Time.deltaTime * (malfunction ? 2f : 1f);
				if(changeRotationCoolDown <= 0f && !finalShot)
				{
					changeRotationCoolDown = UnityEngine.Random.Range(changeRotationTimeMin, changeRotationTimeMax);
					// Alternates sides: a negative target is followed by one between 20 and 70,
					// any other by one between -70 and -20.
					float targetY = (desiredRotationY < 0f ? UnityEngine.Random.Range(20f, 70f) : UnityEngine.Random.Range(-20f, -70f));
					// Pitch stays 0 unless malfunctioning, when it alternates the same way as Y.
					float targetX = (malfunction ? (desiredRotationX < 0f ? UnityEngine.Random.Range(20f, 70f) : UnityEngine.Random.Range(-20f, -70f)) : 0f);
					photonView.RPC("RpcChangeRotation", PhotonTargets.AllViaServer, targetY, targetX);
				}
			}
		}

		private void SpawnEggs()
		{
			if(PhotonNetwork.isMasterClient)
			{
				spawnEggCoolDown -= Time.deltaTime;
				if(spawnEggCoolDown <= 0f)
				{
					spawnEggCoolDown = eggSpawnFrequency;
					Vector3 spawnPosition = eggSpawnPoints[UnityEngine.Random.Range(0, eggSpawnPoints.Count)].position;
					var eggName = eggPrefabNames[UnityEngine.Random.Range(0, eggPrefabNames.Count)];
					// Skips the spawn when the pool for that name reports no stock, which caps how
					// many eggs exist at once.
					if(SmartPool.GetPoolByName(eggName).InStock > 0)
					{
						PhotonNetwork.Instantiate(eggName, spawnPosition, Quaternion.identity, 0);
					}
				}
			}
		}

		private void CheckHasTarget()
		{
			if(PhotonNetwork.isMasterClient)
			{
				if(fireCoolDown > 0f)
				{
					// Starts at 0.5, so the first check waits half a second; during a malfunction
					// it runs five times faster.
					fireCoolDown -= Time.deltaTime * (malfunction ? 5f : 1f);
				}

				if(fireCoolDown <= 0f)
				{
					RaycastHit hit;
					Ray beamRay = new Ray(beamLaunchTransform.position, beamLaunchTransform.forward);
					if(Physics.Raycast(beamRay, out hit))
					{
						if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Eggs"))
						{
							fireCoolDown = 1f;
							photonView.RPC("RpcStartBeam", PhotonTargets.AllViaServer);
						}
					}
				}
			}
		}

		[PunRPC]
		private void RpcChangeRotation(float newRotationY, float newRotationX)
		{
			desiredRotationY = newRotationY;
			desiredRotationX = newRotationX;
			audioSource.Stop();
			audioSource.pitch = UnityEngine.Random.Range(0.7f, 0.8f);
			audioSource.Play();
		}

		[PunRPC]
		private void RpcStartBeam()
		{
			fireDuration = (finalShot ? 3f : 1f);
			firingBeam = true;
			// Earlier beam pieces are destroyed first so restarting mid-beam leaves none behind.
			if(beamStart) Destroy(beamStart);
			if(beamEnd) Destroy(beamEnd);
			if(beam) Destroy(beam);

			beamStart = Instantiate(beamStartPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			beamEnd = Instantiate(beamEndPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			beam = Instantiate(beamLinePrefab, new Vector3(0, 0, 0), Quaternion.identity);
			beamStart.transform.parent = transform;
			beamEnd.transform.parent = transform;
			beam.transform.parent = transform;
			line = beam.GetComponent<LineRenderer>();

			ExplodeReact[] explosionReactors = FindObjectsOfType<ExplodeReact>();
			foreach(var er in explosionReactors)
			{
				// Shakes scenery by 0.1, or 0.25 while malfunctioning.
				er.ReactToExplosion((malfunction ? 0.25f : 0.1f));
			}
		}
		
		[PunRPC]
		private void RpcStartMalfunction()
		{
			sparks.SetActive(true);
			explosion.SetActive(true);
			malfunction = true;
			malfunctionCoolDown = 5f;
		}

		[PunRPC]
		private void RpcFinalShot()
		{
			finalShot = true;
			audioSource.Stop();
			audioSource.pitch = UnityEngine.Random.Range(0.7f, 0.8f);
			audioSource.Play();
		}

		[PunRPC]
		private void RpcFallToGround()
		{
			// isDead makes Update return at once, so rotation, spawning and firing stop on every
			// client.
			isDead = true;
			var rb = GetComponent<Rigidbody>();
			// Handing the body to physics lets it fall; OnCollisionEnter then turns on crashAudio.
			rb.isKinematic = false;
			rb.useGravity = true;
			if(beamStart) Destroy(beamStart);
			if(beamEnd) Destroy(beamEnd);
			if(beam) Destroy(beam);
			explosion.SetActive(true);
		}
	}
}
