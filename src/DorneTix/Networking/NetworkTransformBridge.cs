/*
 * Redirects NetworkTransform's position and rotation to child components matched by bridgeID. The
 * owner reads its pose from a NetworkTransformSource, and remote copies write the received pose to
 * a NetworkTransformTarget. Each getter and setter connects on first use; until a match is found,
 * getters return zero or identity and setters drop the value. The useLocal flags choose local or
 * world space on both ends.
 */
using DorneTix.ExtensionMethods;
using UnityEngine;

namespace DorneTix.Networking
{
	public class NetworkTransformBridge : NetworkTransform
	{
		public string bridgeID;
		public bool useLocalPosition;
		public bool useLocalRotation;
		private NetworkTransformSource source;
		private NetworkTransformTarget target;
		/// <summary>
		/// While unconnected, the owner sends Vector3.zero and tries to connect again each time.
		/// </summary>
		protected override Vector3 GetPosition()
		{
			if ( !IsConnected )
			{
				Connect();
				return Vector3.zero;
			}
			return useLocalPosition ? source.transform.localPosition : source.transform.position;
		}
		protected override void SetPosition( Vector3 pos )
		{
			if ( !IsConnected )
			{
				Connect();
				return;
			}
			target.SetPosition( pos, useLocalPosition );
		}
		protected override Quaternion GetRotation()
		{
			if ( !IsConnected )
			{
				Connect();
				return Quaternion.identity;
			}
			return useLocalRotation ? source.transform.localRotation : source.transform.rotation;
		}
		protected override void SetRotation( Quaternion rot )
		{
			if ( !IsConnected )
			{
				Connect();
				return;
			}
			target.SetRotation( rot, useLocalRotation );
		}
		private void Connect()
		{
			// The owner searches only for sources and remote copies only for targets. The first
			// child whose bridgeID is equal wins, and inactive children are not searched.
			if ( photonView.isMine )
			{
				NetworkTransformSource[] networkTransformSources = GetComponentsInChildren<NetworkTransformSource>();
				foreach ( NetworkTransformSource networkTransformSource in networkTransformSources )
				{
					if ( networkTransformSource.bridgeID == bridgeID )
					{
						source = networkTransformSource;
						return;
					}
				}
			}
			else
			{
				NetworkTransformTarget[] networkTransformTargets = GetComponentsInChildren<NetworkTransformTarget>();
				foreach ( NetworkTransformTarget networkTransformTarget in networkTransformTargets )
				{
					if ( networkTransformTarget.bridgeID == bridgeID )
					{
						target = networkTransformTarget;
						return;
					}
				}
			}
		}
		/// <summary>
		/// Which side counts as connected depends on ownership, so after an ownership change the
		/// other end must be found before values flow.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return ( photonView.isMine && source != null ) || ( !photonView.isMine && target != null );
			}
		}
	}
}
