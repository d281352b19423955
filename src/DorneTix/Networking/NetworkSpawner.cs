/*
 * Spawns enemies over the network from the master client that owns this view, once spawning is
 * enabled by canSpawn or F5. Each frame it counts down a random cooldown between spawnCoolDownMin
 * and spawnCoolDownMax. When the cooldown runs out, it picks one of three prefabs by name and
 * instantiates it at the origin, but only if the SmartPool of the same name reports stock.
 * Initialise also subscribes to the NetworkManager's player-connected delegate.
 */
namespace DorneTix.Networking
{
	using UnityEngine;

	public class NetworkSpawner : NetworkObject
	{
		public float spawnCoolDownMin = 1.0f;
		public float spawnCoolDownMax = 2.5f;
		public bool canSpawn;
		private float spawnCoolDown;
		private SmartPool poolMutantLarge;
		private SmartPool poolMutantLargeThrower;
		private SmartPool poolMutantCarrier;
		public override void Update()
		{
			base.Update();
			if( Input.GetKeyDown( KeyCode.F5 ) )
			{
				canSpawn = true;
			}
			// F5 turns spawning on but nothing here turns it off again.
			if ( !canSpawn ) return;
			if ( photonView != null && photonView.isMine )
			{
				if ( PhotonNetwork.isMasterClient == true )
				{
					// spawnCoolDown starts at 0, so the first spawn happens on the first frame
					// that passes these checks.
					spawnCoolDown -= Time.deltaTime;
					if ( spawnCoolDown <= 0 )
					{
						// Pools are looked up by name once, on the first expired cooldown, and
						// reused after that.
						if ( poolMutantCarrier == null ) poolMutantCarrier = SmartPool.GetPoolByName( "Mutant_Mid" );
						if ( poolMutantLarge == null ) poolMutantLarge = SmartPool.GetPoolByName( "Mutant_Large" );
						if ( poolMutantLargeThrower == null ) poolMutantLargeThrower = SmartPool.GetPoolByName( "Mutant_Large_Thrower" );
						spawnCoolDown = Random.Range( spawnCoolDownMin, spawnCoolDownMax );
						// Two independent rolls: about 25% Mutant_Mid; otherwise 75% of the
						// remaining 75%, about 56%, Mutant_Large; the rest, about 19%,
						// Mutant_Large_Thrower.
						if ( Random.Range( 0f, 1f ) > 0.75f )
						{
							// If the chosen pool is empty, nothing spawns and the new cooldown
							// still applies, so no other type is tried this round.
							if ( poolMutantCarrier.InStock > 0 )
							{
								Spawn( "Mutant_Mid", Vector3.zero, Quaternion.identity );
							}
						}
						else if ( Random.Range( 0f, 1f ) > 0.25f )
						{
							if ( poolMutantLarge.InStock > 0 )
							{
								Spawn( "Mutant_Large", Vector3.zero, Quaternion.identity );
							}
						}
						else
						{
							if ( poolMutantLargeThrower.InStock > 0 )
							{
								Spawn( "Mutant_Large_Thrower", Vector3.zero, Quaternion.identity );
							}
						}
					}
                }
			}
		}
		public override void Initialise( double photonTimeInitialised )
		{
			base.Initialise( photonTimeInitialised );
			// Needs a NetworkManager in the scene, and every Initialise call adds one more
			// subscription.
			FindObjectOfType<NetworkManager>().OnEventPlayerConnected += OnEventPlayerConnected;
		}
		public GameObject Spawn( string prefabName, Vector3 position, Quaternion rotation )
		{
			// The pools only gate spawning through InStock; the object itself comes from
			// PhotonNetwork.Instantiate by prefab name.
			return PhotonNetwork.Instantiate( prefabName, position, rotation, 0 );
		}
		private void OnEventPlayerConnected( PhotonPlayer newPlayer )
		{
		}
	}
}
