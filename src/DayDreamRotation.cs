using UnityEngine;

public class DayDreamRotation : MonoBehaviour {

	public Transform parent;

	public GameObject DayDreamControllerEditorPrefab;
	GameObject DayDreamControllerEditor;

	public float rotationYFix = 90f;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {


		Quaternion rot = GvrControllerInput.Orientation;

		Vector3 euler = rot.eulerAngles;
			
		if (parent) 
		{
			// Adds the parent's yaw and rotationYFix, e.g. parent 30 and fix 90 turn controller
			// yaw 10 into 130.
			euler.y += parent.eulerAngles.y + rotationYFix;
		}

		transform.eulerAngles = euler;
	}
}
