/*
 * A networked barrel that counts projectile hits and explodes once they run out. The master client
 * detects hits and sends a buffered RpcCollision, so every client, late joiners included, counts
 * the same hits and lights the Wick. Once the count reaches zero the owner runs down explodeTime
 * and sends RpcExplode. That call shakes every ExplodeReact and primes nearby barrels through
 * ChainReact. On the master client it also explodes enemies in range and removes the barrel.
 */
using System;
using UnityEngine;
using EllaTo.EasterSquad;
using DorneTix.Networking;
using DorneTix.ExtensionMethods;
using global::Photon;

namespace EllaTo.EasterSquad
{
	public class Bomb_Barrel : NetworkObject
	{
		public GameObject deathEffectPrefab;
		public GameObject Wick;
		public int hitsBeforeExplode = 5;
		public float explodeTime = 1f;
		public float damageRadius = 15f;
		public float chainReactRadius = 5f;

		private Vector3 originalRotation;
		private float jiggleAmount = 0f;
		private float jigglefactor = 10f;
		private AudioSource audioSource;
		private int playerDestroyedID = -1;
		private bool hasExploded = false;

		public override void Start()
		{
			base.Start();
			originalRotation = transform.eulerAngles;
			audioSource = GetComponent<AudioSource>();
		}

		public override void Update()
		{
			base.Update();
			if (jiggleAmount > 0)
			{
				jiggleAmount -= Time.deltaTime;
				Vector3 targetRotation = originalRotation;
				targetRotation.x += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
				targetRotation.z += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
				transform.eulerAngles = targetRotation;
			}

			// Only the owner counts down; the count can reach zero through RpcCollision or
			// ChainReact.
			if(photonView.isMine && hitsBeforeExplode <= 0)
			{
				explodeTime -= Time.deltaTime;
				if(explodeTime <= 0f)
				{
					photonView.RPC("RpcExplode", PhotonTargets.AllBufferedViaServer);
				}
			}
		}

		private void OnCollisionEnter(Collision collision)
		{
			if(collision.collider.gameObject.layer == LayerMask.NameToLayer("Projectile") && PhotonNetwork.isMasterClient)
			{
				NetworkProjectile instantiatedProjectile = collision.gameObject.GetComponent<NetworkProjectile>();
				// Remembered so the eventual kill goes to the player whose projectile hit it.
				playerDestroyedID = instantiatedProjectile.OwnerID;
				photonView.RPC("RpcCollision", PhotonTargets.AllBufferedViaServer);
			}
		}

		private void OnDrawGizmos()
		{
			UnityEngine.Gizmos.color = Color.red;
			UnityEngine.Gizmos.DrawWireSphere(transform.position, damageRadius); 
		}

		public void ChainReact(int playerID)
		{
			playerDestroyedID = playerID;
			// Zeroing the count makes this barrel's owner start its own explodeTime countdown, so
			// each link in a chain goes off that long after the previous one.
			hitsBeforeExplode = 0;
			Wick.SetActive(true);
		}

		[PunRPC]
		public void RpcCollision()
		{
			jiggleAmount = 0.5f;
			audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
			audioSource.Play();
			hitsBeforeExplode--;
			if(hitsBeforeExplode <= 0)
			{
				Wick.SetActive(true);
			}
		}

		[PunRPC]
		public void RpcExplode()
		{
			// The loop below also finds this barrel at distance 0, so repeat calls are stopped
			// here.
			if(hasExploded) return;
			hasExploded = true;

			var instantiatedDeathEffect = SmartPool.Spawn(deathEffectPrefab.name);
			if(instantiatedDeathEffect)
			{
				instantiatedDeathEffect.transform.position = transform.position;
			}

			// Spawn effect on all explosion reactors
			ExplodeReact[] explosionReactors = FindObjectsOfType<ExplodeReact>();
			foreach(var er in explosionReactors)
			{
				er.ReactToExplosion();
			}

			// Get hit by the blast of a nearby bomb barrel
			Bomb_Barrel[] barrels = FindObjectsOfType<Bomb_Barrel>();
			foreach(var barrel in barrels)
			{
				if(Vector3.Distance(transform.position, barrel.transform.position) < chainReactRadius)
				{
					barrel.ChainReact(playerDestroyedID);
				}
			}	

			// Check if this needs to react to each mutant
			if(PhotonNetwork.isMasterClient)
			{
				GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemies");
				foreach(var mutant in enemies)
				{
					// With the default damageRadius of 15, any enemy under 15 units away is
					// exploded and credited to playerDestroyedID.
					if(Vector3.Distance(transform.position, mutant.transform.position) < damageRadius)
					{
						mutant.GetComponent<MutantCollision>().Explode(playerDestroyedID);
					}
				}
				
				PhotonNetwork.Destroy(gameObject);
			}
		}
	}
}
