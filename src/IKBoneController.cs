using UnityEngine;

public class IKBoneController : MonoBehaviour {

	public Transform sourceTransform;	

	// Use this for initialization
	void Start () {		
	}
	
	// Update is called once per frame
	void Update () 
	{		
	}

	void LateUpdate()
	{		
		// LateUpdate runs after animation is applied, so this rotation overrides the animated
		// pose; sourceTransform must be set.
		transform.rotation = sourceTransform.rotation;
	}
}
