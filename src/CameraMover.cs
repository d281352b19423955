using UnityEngine;

public class CameraMover : MonoBehaviour 
{
	public Transform cameraObject;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if((GvrControllerInput.IsTouching) || Input.GetMouseButton(0))
		{
			// Moves at 5 units per second along the camera's full forward, pitch included, while
			// the touchpad is touched or the mouse held.
			transform.Translate(cameraObject.transform.forward* Time.deltaTime *5f, Space.World);			
		}		
	}
}
