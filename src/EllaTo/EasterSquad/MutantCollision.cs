/*
 * Handles the death of a networked mutant. A projectile hit reported through the character
 * controller's callback, a barrel blast through Explode, or the owner's auto-despawn timer each
 * send RpcDestroyMutant to every client. That call plays a pooled death effect and drops an egg
 * everywhere, while the owner alone spawns mini mutants, registers the kill and destroys the
 * object. The owner also removes the mutant once it strays more than 35 units from the first
 * player, checking once per playerDespawnInterval.
 */
using System;
using UnityEngine;
using DorneTix.Networking;
using DorneTix.ExtensionMethods;

namespace EllaTo.EasterSquad
{
	public class MutantCollision : NetworkObject
	{
		public enum MutantType
		{
			LargeCarrier,
			LargeThrower,
			MediumCarrier,
			Crawler
		}

		public GameObject deathEffectPrefab;
        public bool spawnMiniMutant;
        public GameObject miniMutantPrefab;
		public int miniMutantMin = 1;
		public int miniMutantMax = 3;
		public bool autoDespawn = false;
		public float autoDespawnTimeMin = 2f;
		public float autoDespawnTimeMax = 5f;
		public float playerDespawnInterval = 1f;
		public EggSelector eggSelector;
		public MutantType mutantType = MutantType.LargeCarrier;

		private float playerDespawnTime = 0f;
		private float playerDespawnDistance = 35f;
		private NetworkCharacterControllerBase networkCharacterController;
		private float autoDespawnTime;
		private bool beenShot = false;
		private GameManager gameManager;
		private NetworkSpawner networkSpawner;

		public override void Start()
		{
			base.Start();
		}

		public override void Update()
		{
			base.Update();

			if(autoDespawn && photonView.isMine)
			{
				autoDespawnTime -= Time.deltaTime;
				if(autoDespawnTime <= 0f)
				{
					// Passing -1 means no kill is credited for a timed despawn.
					photonView.RPC("RpcDestroyMutant", PhotonTargets.AllViaServer, -1);
				}
			}

			if(photonView.isMine)
			{
				playerDespawnTime += Time.deltaTime;
				if(playerDespawnTime >= playerDespawnInterval)
				{
					playerDespawnTime = 0f;
					// Only the first entry of gameManager.Players is measured; with the default
					// interval this check runs once a second.
					if(Vector3.Distance(transform.position, gameManager.Players[0].networkPlayerController.transform.position) > playerDespawnDistance)
					{
						PhotonNetwork.Destroy(gameObject);
					}
				}
			}
		}

		public void Explode(int playerID)
		{
			if(photonView.isMine)
			{
				photonView.RPC("RpcDestroyMutant", PhotonTargets.AllViaServer, playerID);
			}
		}

		public override void Initialise(double photonTimeInitialised)
		{
			base.Initialise(photonTimeInitialised);
			// Picked anew each time the object is initialised, between 2 and 5 seconds by default.
			autoDespawnTime = UnityEngine.Random.Range(autoDespawnTimeMin, autoDespawnTimeMax);
			// Cleared so a reused mutant can die again.
			beenShot = false;
		}

		protected override void  CacheComponents()
		{
			base.CacheComponents();

			if(networkCharacterController == null)
			{
				networkCharacterController = GetComponent<NetworkCharacterControllerBase>();
			}

			// Routes the controller's collision reports to OnCollision; without this, projectile
			// hits are never seen.
			networkCharacterController.OnCollisionDetected = OnCollision;

			if(gameManager == null)
			{
				gameManager = FindObjectOfType<GameManager>();
			}

			if(networkSpawner == null)
			{
				networkSpawner = FindObjectOfType<NetworkSpawner>();
			}
		}

		private void OnCollision(Collision collision)
		{
			// Skips inactive objects so a hidden mutant cannot be killed.
			if(gameObject.activeInHierarchy == false)
			{
				return;
			}

			//Collision is a collision with a projectile
			if(collision.collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
			{
				NetworkProjectile networkProjectile = collision.gameObject.GetComponent<NetworkProjectile>();

				photonView.RPC("RpcDestroyMutant", PhotonTargets.AllViaServer, networkProjectile.OwnerID);
			}
		}

		[PunRPC]
		private void RpcDestroyMutant(int ownerID = -1)
		{
			// Several clients can report the same hit, and each sends this RPC; on each client
			// only the first to arrive has any effect.
			if(beenShot) return;

			beenShot = true;

			var instantiatedDeathEffect = SmartPool.Spawn(deathEffectPrefab.name);
			if(instantiatedDeathEffect)
			{
				instantiatedDeathEffect.transform.position = transform.position;

                instantiatedDeathEffect.GetComponentInChildren<ParticleSystem>().Play();
                instantiatedDeathEffect.GetComponentInChildren<AudioSource>().pitch = UnityEngine.Random.Range(0.5f, 1f);

                // Values above 0.95 give about a 5% chance.
                if(UnityEngine.Random.Range(0f, 1f) > 0.95f)
				{
					Transform fart = instantiatedDeathEffect.transform.FindChildTransform("Fart");	// Very fart specific :]
					if(fart)
					{
						fart.GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.5f, 1.5f);
						fart.GetComponent<AudioSource>().Play();
					}
				}
			}

			if(eggSelector)
			{
				eggSelector.DropEgg();
			}

            if(photonView.isMine)
            {
                if (spawnMiniMutant && miniMutantPrefab != null)
                {
                    // Integer Range excludes its upper bound, hence the +1: with 1 and 3 it yields
                    // 1, 2 or 3 mini mutants.
                    var numberMiniMutants = UnityEngine.Random.Range(miniMutantMin, miniMutantMax + 1);
                    for (int i = 0; i < numberMiniMutants; ++i)
                    {
                        networkSpawner.Spawn(miniMutantPrefab.name, transform.position, transform.rotation);
                    }
                }

                if (ownerID != -1)
                {
                    gameManager.RegisterKill(mutantType, ownerID);
                }

                PhotonNetwork.Destroy(gameObject);
            }
        }
	}
}
