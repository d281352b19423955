/*
 * Marks the transform whose pose a NetworkTransformBridge with the same bridgeID sends.
 */
namespace DorneTix.Networking
{
	using UnityEngine;

	public class NetworkTransformSource : MonoBehaviour
	{
		public string bridgeID;
	}
}
