/*
 * Marker component whose transform supplies a spawn position and rotation.
 */
namespace DorneTix.Networking
{
	using UnityEngine;

	public class NetworkSpawnPoint : MonoBehaviour {}
}
