/*
 * Base class for Photon-networked behaviours. Scene-placed views are set up in Start, and
 * runtime-instantiated ones in OnPhotonInstantiate. Both paths cache the NetworkManager and record
 * PhotonNetwork.time through Initialise. OnPhotonSerializeView sends the owner to
 * OnPhotonStreamWrite and remote copies to OnPhotonStreamRead, which subclasses override.
 */
namespace DorneTix.Networking
{
	using UnityEngine;

	public class NetworkObject : Photon.MonoBehaviour
	{
		protected NetworkManager networkManager;
		protected double photonTimeInitialised;
		protected double photonTimeLastNetworkDataReceived;
		public virtual void Start()
		{
			// Scene views are set up here because OnPhotonInstantiate only runs for objects
			// created through PhotonNetwork.Instantiate.
			if ( photonView != null && photonView.isSceneView )
			{
				CacheComponents();
				Initialise( PhotonNetwork.time );
			}
		}
		/// <summary>
		/// Empty virtual hooks, so subclasses can override them and still call base safely.
		/// </summary>
		public virtual void Update() { }
		public virtual void LateUpdate() { }
		public virtual void FixedUpdate() { }
		public virtual void Initialise( double photonTimeInitialised )
		{
			this.photonTimeInitialised = photonTimeInitialised;
		}
		protected virtual void OnPhotonStreamRead( PhotonStream stream, PhotonMessageInfo info )
		{
			// update received time
			photonTimeLastNetworkDataReceived = info.timestamp;
		}
		protected virtual void OnPhotonStreamWrite( PhotonStream stream, PhotonMessageInfo info )
		{
		}
		protected virtual void OnPhotonInstantiate( PhotonMessageInfo info )
		{
			CacheComponents();
			Initialise( PhotonNetwork.time );
		}
		protected virtual void CacheComponents()
		{
			if ( networkManager == null )
			{
				// Takes the first NetworkManager found in the scene; it stays null if there is
				// none.
				networkManager = FindObjectOfType<NetworkManager>();
			}
		}
		protected virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			// this is being sent by the owner
			if ( stream.isWriting )
			{
				OnPhotonStreamWrite( stream, info );
			}
			// this is a remote player
			if ( stream.isReading )
			{
				OnPhotonStreamRead( stream, info );
			}
		}
	}
}
