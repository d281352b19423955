using UnityEngine;

public class OVRControllerRotation : MonoBehaviour
{
    public Transform controllerTransform;
	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        transform.rotation = controllerTransform.rotation;
	}
}
