/*
 * Fires the attached projectile emitter on every frame that the left mouse button or the
 * controller click button is held.
 */
using DorneTix.Networking;
using UnityEngine;

public class PlayerInput : MonoBehaviour
{
	private NetworkProjectileEmitter projectileEmitter;

	private void Start()
	{
		CacheComponents();
	}

	private void Update()
	{
		if (Input.GetMouseButton(0) || GvrControllerInput.ClickButton)
		{
			projectileEmitter.Emit();
		}
	}

	private void CacheComponents()
	{
		projectileEmitter = GetComponent<NetworkProjectileEmitter>();
	}
}
