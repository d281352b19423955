/*
 * Hands out spawn point transforms from networkSpawnPoints, either at random or in turn. The
 * round-robin index is read and written through NetworkHelper custom-property calls keyed
 * "networkSpawnPointIndex" on this object's photonView, with the serialized field passed in as
 * well.
 */
namespace DorneTix.Networking
{
	using System.Collections.Generic;
	using UnityEngine;

	public class NetworkSpawnPointManager : NetworkObject
	{
		public enum NetworkSpawnStyle
		{
			Random = 0,
			RoundRobin = 1
		}
		public NetworkSpawnStyle networkSpawnStyle = NetworkSpawnStyle.RoundRobin;
		public List<NetworkSpawnPoint> networkSpawnPoints = new List<NetworkSpawnPoint>();
		[SerializeField]
		private int networkSpawnPointIndex;
		public int NetworkSpawnPointIndex
		{
			get
			{
				return NetworkHelper.GetCustomProperty( photonView, "networkSpawnPointIndex", networkSpawnPointIndex, networkSpawnPointIndex );
			}
			set
			{
				NetworkHelper.SetCustomProperty( photonView, "networkSpawnPointIndex", ref networkSpawnPointIndex, value );
			}
		}
		public Transform GetNextSpawnPoint()
		{
			Transform spawnPoint = null;
			switch ( networkSpawnStyle )
			{
				case NetworkSpawnStyle.Random:
					spawnPoint = networkSpawnPoints[Random.Range( 0, networkSpawnPoints.Count )].transform;
					break;
				case NetworkSpawnStyle.RoundRobin:
					spawnPoint = networkSpawnPoints[NetworkSpawnPointIndex].transform;
					break;
			}
			// The index advances in both styles, so switching from Random to RoundRobin continues
			// from wherever it last stopped.
			IncrementSpawnPoint();
			return spawnPoint;
		}
		public void IncrementSpawnPoint()
		{
			// Wraps the index around: with 3 points, index 2 becomes 3 and is reset to 0, giving
			// the order 0, 1, 2, 0.
			++NetworkSpawnPointIndex;
			if ( NetworkSpawnPointIndex >= networkSpawnPoints.Count )
			{
				NetworkSpawnPointIndex = 0;
			}
		}
	}
}
