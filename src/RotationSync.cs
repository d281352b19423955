/*
 * Each frame, copies this object's rotation on the chosen axes onto target, keeping target's own
 * angles on the others; nothing happens without a target.
 */
using UnityEngine;

public class RotationSync : MonoBehaviour
{

	public bool syncX;
	public bool syncY;
	public bool syncZ;

	public Transform target;

	// Use this for initialization
	void Start () {
		
	}	
	// Update is called once per frame
	void Update ()
	{		
		if (target)
		{
			Vector3 euler = target.eulerAngles;

			if (syncX)
			{
				euler.x = transform.eulerAngles.x;
			}

			if (syncY)
			{
				euler.y = transform.eulerAngles.y;	
			}

			if (syncZ)
			{
				euler.z = transform.eulerAngles.z;	
			}

			target.eulerAngles = euler;
		}
	}
}
