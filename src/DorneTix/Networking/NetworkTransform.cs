namespace DorneTix.Networking
{
	using UnityEngine;

	public class NetworkTransform : NetworkObject
	{
		public bool trackPosition;
		public bool trackRotation;
		public bool snapPosition;
		public double interpolationDelay = 0.2;
		public float snapPosThreshold = 1.0f;
		private TransformState[] bufferedTransformStates = new TransformState[20];
		private int timeStampCount;
		public override void Update()
		{
			base.Update();
			if ( !photonView.isMine && !networkManager.offlineMode )
			{
				UpdateNetworkTransform();
			}
		}
		protected override void OnPhotonStreamRead( PhotonStream stream, PhotonMessageInfo info )
		{
			base.OnPhotonStreamRead( stream, info );
			Vector3 position = Vector3.zero;
			Quaternion rotation = Quaternion.identity;
			// read from the stream
			stream.Serialize( ref position );
			stream.Serialize( ref rotation );
			// shift the buffer sideways, deleting state bufferedTransformStates.Length - 1
			for ( int i = bufferedTransformStates.Length - 1; i >= 1; i-- )
			{
				bufferedTransformStates[i] = bufferedTransformStates[i - 1];
			}
			// record current state in slot 0
			TransformState bufferedTransformState;
			bufferedTransformState.timestamp = info.timestamp;
			bufferedTransformState.pos = position;
			bufferedTransformState.rot = rotation;
			bufferedTransformStates[0] = bufferedTransformState;
			timeStampCount = Mathf.Min( timeStampCount + 1, bufferedTransformStates.Length );
		}
		protected override void OnPhotonStreamWrite( PhotonStream stream, PhotonMessageInfo info )
		{
			base.OnPhotonStreamWrite( stream, info );
			// send data
			Vector3 position = GetPosition();
			Quaternion rotation = GetRotation();
			stream.Serialize( ref position );
			stream.Serialize( ref rotation );
		}
		protected virtual Vector3 GetPosition()
		{
			return transform.position;
		}
		protected virtual Quaternion GetRotation()
		{
			return transform.rotation;
		}
		protected virtual void SetPosition( Vector3 pos )
		{
			this.transform.position = pos;
		}
		protected virtual void SetRotation( Quaternion rot )
		{
			this.transform.rotation = rot;
		}
		private void UpdateNetworkTransform()
		{
			double currentPhotonTime = PhotonNetwork.time;
			double interpolationTime = currentPhotonTime - interpolationDelay;
			// we have a late update, start reading from the transform data buffer
			if ( bufferedTransformStates[0].timestamp > interpolationTime )
			{
				for ( int i = 0; i < timeStampCount; ++i )
				{
					// check each index: if index timestamp is older than latest timestamp, break
					if ( bufferedTransformStates[i].timestamp <= interpolationTime || i == timeStampCount - 1 )
					{
						TransformState lhs = bufferedTransformStates[Mathf.Max( i - 1, 0 )];
						TransformState rhs = bufferedTransformStates[i];
						double length = lhs.timestamp - rhs.timestamp;
						float t = 0.0f;
						// if time difference is significant, interpolate between latest and earliest times for which we have data
						if ( length > 0.0001 )
						{
							t = (float)( ( interpolationTime - rhs.timestamp ) / length );
						}
						// apply data from the buffer so we can interpolate between the data
						if ( trackPosition )
						{
							SetPosition( Vector3.Lerp( rhs.pos, lhs.pos, t ) );
						}
						if ( trackRotation )
						{
							SetRotation( Quaternion.Slerp( rhs.rot, lhs.rot, t ) );
						}
						CheckSnapPos( lhs.pos );
						return;
					}
				}
			}
			// no late sync data in the buffer, use the most recent data we have
			else
			{
				TransformState bufferedState = bufferedTransformStates[0];
				if ( trackPosition )
				{
					SetPosition( Vector3.Lerp( GetPosition(), bufferedState.pos, Time.deltaTime * 20f ) );
				}
				if ( trackRotation )
				{
					SetRotation( bufferedState.rot );
				}
				CheckSnapPos( bufferedState.pos );
			}
		}
		private void CheckSnapPos( Vector3 desiredPos )
		{
			if ( snapPosition && Vector3.Distance( GetPosition(), desiredPos ) > snapPosThreshold )
			{
				SetPosition( desiredPos );
			}
		}
		internal struct TransformState
		{
			internal double timestamp;
			internal Vector3 pos;
			internal Quaternion rot;
		}
	}
}
