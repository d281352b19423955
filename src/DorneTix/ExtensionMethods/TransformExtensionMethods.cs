/*
 * Extension methods on Transform that compare one transform with another (relative position,
 * direction, angle, distance) or search a hierarchy for a child by GameObject name.
 */
namespace DorneTix.ExtensionMethods
{
	using UnityEngine;

	public static class TransformExtensionMethods
	{
		public static Vector3 RelativePosition( this Transform transform, Transform other )
		{
			// InverseTransformPoint gives the other transform's world position in this transform's
			// local space, so this transform's rotation and scale both affect the result.
			return transform.InverseTransformPoint( other.position );
		}
		public static Vector3 DirectionTo( this Transform transform, Transform other )
		{
			return other.position - transform.position;
		}
		public static float AngleTo( this Transform transform, Transform other )
		{
			// The direction is not normalised; Vector3.Angle only uses the directions and returns
			// degrees between 0 and 180, so left and right give the same value.
			return Vector3.Angle( DirectionTo( transform, other ), transform.forward );
		}
		public static float DistanceTo( this Transform transform, Transform other )
		{
			return Vector3.Distance( transform.position, other.position );
		}
		public static Transform FindChildTransform( this Transform transform, string name )
		{
			// Passing true includes inactive children, and GetComponentsInChildren also returns
			// this transform itself, so a matching root name returns the root; otherwise the first
			// match in that array wins, and null means no match.
			Transform[] transforms = transform.GetComponentsInChildren<Transform>( true );
			foreach ( Transform child in transforms )
			{
				if ( child.gameObject.name == name )
				{
					return child;
				}
			}
			return null;
		}
	}
}
