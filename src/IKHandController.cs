/*
 * During the animator's IK pass, pins each enabled hand to its hand-hold transform using the set
 * position and rotation weights. It can also turn the head toward a point 50 units along either
 * hold's forward axis. The Animator is found among children in Start.
 */
using UnityEngine;

public class IKHandController : MonoBehaviour {

	public bool controlHandHoldRight;
	public bool controlHandHoldLeft;

	[SerializeField]
	Transform handHoldRight;

	[SerializeField]
	Transform handHoldLeft;

	Animator animator;

	/// <summary>
	/// Partial weight, so the look-at blends with the animated head.
	/// </summary>
	public float lookAtWeight = 0.5f;

	public float positionWeight = 1.0f;
	public float rotationWeight = 1.0f;

	public enum HeadLookState
	{
		None,
		HandHoldLeft,
		HandHoldRight
	}

	public HeadLookState headLookState;

	// Use this for initialization
	void Start () 
	{		
		animator = GetComponentInChildren<Animator>();		
	}

	void OnAnimatorIK()
	{
		if(controlHandHoldRight)
		{
		    animator.SetIKPositionWeight(AvatarIKGoal.RightHand, positionWeight);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, rotationWeight);
			animator.SetIKPosition(AvatarIKGoal.RightHand, handHoldRight.position);
			animator.SetIKRotation(AvatarIKGoal.RightHand, handHoldRight.rotation);		
		}

		if(controlHandHoldLeft)
		{
		    animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, positionWeight);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, rotationWeight);
			animator.SetIKPosition(AvatarIKGoal.LeftHand, handHoldLeft.position);
			animator.SetIKRotation(AvatarIKGoal.LeftHand, handHoldLeft.rotation);		
		}

		if(headLookState == HeadLookState.HandHoldRight)
		{	
			animator.SetLookAtWeight(lookAtWeight);
			// Looking at a far point along the hold's forward makes the head follow the direction
			// the hold faces rather than the hold itself.
			animator.SetLookAtPosition(handHoldRight.transform.position + handHoldRight.transform.forward * 50);			
		}

		if(headLookState == HeadLookState.HandHoldLeft)
		{
			animator.SetLookAtWeight(lookAtWeight);
			animator.SetLookAtPosition(handHoldLeft.transform.position + handHoldLeft.transform.forward * 50);
		}
	}
}
