/*
 * Applies a received pose to this transform axis by axis, in world or local space. Each flagged
 * position axis takes the received value, and the others keep their current value. Rotation is
 * handled the same way on Euler angles, and the negate rotation flags force an axis to zero.
 */
namespace DorneTix.Networking
{
	using UnityEngine;

	public class NetworkTransformTarget : MonoBehaviour
	{
		public string bridgeID;
		public bool positionX;
		public bool positionY;
		public bool positionZ;
		public bool rotationX;
		public bool rotationY;
		public bool rotationZ;
		public bool negateXPos;
		public bool negateYPos;
		public bool negateZPos;
		public bool negateXRot;
		public bool negateYRot;
		public bool negateZRot;
		public void SetPosition( Vector3 pos, bool useLocalPosition = false )
		{
			// Starts from the current position: with only positionY set, current (1,2,3) and
			// received (5,6,7) give (1,6,3).
			var newPos = useLocalPosition ? transform.localPosition : transform.position;
			if ( positionX ) newPos.x = pos.x;
			if ( positionY ) newPos.y = pos.y;
			if ( positionZ ) newPos.z = pos.z;
			if ( useLocalPosition )
			{
				transform.localPosition = newPos;
			}
			else
			{
				transform.position = newPos;
			}
		}
		public void SetRotation( Quaternion rot, bool useLocalRotation = false )
		{
			// Rotation is merged on Euler angles, so a received rotation is split into x, y and z
			// degrees before the chosen axes are copied.
			Vector3 rotVector = rot.eulerAngles;
			var newRot = useLocalRotation ? transform.localRotation.eulerAngles : transform.rotation.eulerAngles;
			if ( rotationX ) newRot.x = rotVector.x;
			if ( rotationY ) newRot.y = rotVector.y;
			if ( rotationZ ) newRot.z = rotVector.z;
			// These run after the copies, so they override them: with rotationY and negateYRot
			// both set, a received Euler y of 20 ends up as 0.
			if ( negateXRot ) newRot.x = 0f;
			if ( negateYRot ) newRot.y = 0f;
			if ( negateZRot ) newRot.z = 0f;
			if ( useLocalRotation )
			{
				transform.localRotation = Quaternion.Euler( newRot );
			}
			else
			{
				transform.rotation = Quaternion.Euler( newRot );
			}
		}
	}
}
