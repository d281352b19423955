/*
 * Keeps a character on the selection screen looking alive. Each idle frame it may roll a random
 * action, a wave or a new head-look target, and OnAnimatorIK turns the head toward a smoothed copy
 * of that target. A wave lasts two seconds, during which the head target is held and no other
 * random wave starts; then GoIdle is triggered. Every 30 seconds the character is snapped back to
 * the position and rotation captured in Start.
 */
using EllaTo.EasterSquad;
using UnityEngine;

namespace DorneTix.Networking 
{
	public class CharacterSelectionAnimator : MonoBehaviour {

		public float playActionChance = 0.005f;
		public float playWaveChance = 0.005f;
		public float headChangeChance = 0.005f;

		public int actionCount = 3;//how many actions are in Bozo's Action layer

		public bool waveOnClick;
		public Camera lookAtCamera;

		Animator animator;

		int hashSelect = Animator.StringToHash("Select");
		int hashAction = Animator.StringToHash("Action");
		int hashWave = Animator.StringToHash("Wave");
		int hashGoIdle = Animator.StringToHash("GoIdle");
		int hashActionIndex = Animator.StringToHash("ActionIndex");

		/// <summary>
		/// headLookPos is the target chosen by events; headLookPosReal eases toward it each frame
		/// and is what the IK uses.
		/// </summary>
		Vector3 headLookPos = Vector3.zero;
		Vector3 headLookPosReal = Vector3.zero;

		Vector3 startPos;
		Vector3 startRot;
		/// <summary>
		/// Starts at zero, so the first Update also resets to the Start pose.
		/// </summary>
		float resetPosCoolDown;

		public int photonOwnerID = -1;

		/// <summary>
		/// Seconds left in the current wave; while above zero it blocks new random waves and
		/// head-target changes.
		/// </summary>
		float waveTime;

		CameraManager cameraManager;

		// Use this for initialization
		void Start () {		

			startPos = transform.position;
			startRot = transform.eulerAngles;
		}

		void OnEnable() 
		{
			CacheComponents();

			// Passing true snaps the smoothed position too, so the head does not sweep in from the
			// world origin.
			RandomizeHeadLookPos(true);
		}

		void Update () 
		{
			UpdateAnimatorState();

			resetPosCoolDown -= Time.deltaTime;
			if(resetPosCoolDown <= 0)
			{
				resetPosCoolDown = 30.0f;
				transform.position = startPos;
				transform.eulerAngles = startRot;
			}
		}


		void OnAnimatorIK()
		{			
		    animator.SetLookAtWeight(1.0f);
			animator.SetLookAtPosition(headLookPosReal);
		}

		void OnDrawGizmosSelected()
		{
			Gizmos.DrawLine(transform.position, headLookPos);
			Gizmos.DrawWireSphere(headLookPos, 1);
		}


		#region Public Functions
		public void OnSelect()
		{
			animator.SetTrigger(hashSelect);
		}

		public void Wave()
		{
			// Caching is null-guarded, so this works even if called on an inactive character whose
			// OnEnable has not run.
			CacheComponents();

			// Unlike the random wave, an explicit call restarts the timer even mid-wave.
			waveTime = 2.0f;
			animator.SetTrigger(hashWave);	

			headLookPos = cameraManager.ActiveCamera.transform.position;
		}

		public void ApplySkin(Material skin)
		{
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>())
			{
		    	// Renderers tagged ignore_material keep their own material.
		    	if(skinnedMeshRenderer.gameObject.tag != "ignore_material")
		    	{
		        	skinnedMeshRenderer.material = skin;
		    	}
			}
		}
		#endregion

		#region Private Functions

		void CacheComponents()
		{
			if(animator == null)
			{
				// Passing true finds the Animator even on an inactive child.
				animator = GetComponentInChildren<Animator>(true);		
			}

			if(cameraManager == null)
			{
				cameraManager = Object.FindObjectOfType<CameraManager>();
			}
		}

		void UpdateAnimatorState()
		{
			if(Random.Range(0.0f, 1.0f) < headChangeChance)
			{
				if(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
				{				
					RandomizeHeadLookPos();
				}
			}

			// The wave roll only happens when the action roll fails, so at most one fires per
			// frame; with both chances at 0.005, the wave odds are 0.995 × 0.005, about 0.5%.
			if(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				if(Random.Range(0.0f, 1.0f) < playActionChance)
				{
					int actionIndex = Random.Range(0, actionCount);

					animator.SetInteger(hashActionIndex, actionIndex);
					animator.SetTrigger(hashAction);	

					if(lookAtCamera)
					{
						headLookPos = lookAtCamera.transform.position;//everyone on giant Spot!
					}
				}
				else if(Random.Range(0.0f, 1.0f) < playWaveChance)
				{
					if(waveTime <= 0)
					{
						waveTime = 2.0f;
						animator.SetTrigger(hashWave);	

						headLookPos = cameraManager.ActiveCamera.transform.position;
					}
				}
			}

			if(waveTime > 0)
			{
				waveTime -= Time.deltaTime;
				// GoIdle is triggered once, on the frame the countdown crosses zero.
				if(waveTime <= 0)
				{
					animator.SetTrigger(hashGoIdle);
				}
			}

			//change the headlook pos depending on any events that have occured this frame
			headLookPosReal = Vector3.Lerp(headLookPosReal, headLookPos, Time.deltaTime * 10);
		}

		void RandomizeHeadLookPos(bool onStart = false)
		{
			if(waveTime > 0)
			{
				//ignore this, were in a wave
				return;
			}

			// The target is two units ahead and one unit up, plus jitter within a sphere of radius
			// 0.5.
			headLookPos = transform.position + transform.forward * 2.0f + Vector3.up + Random.insideUnitSphere * 0.5f;

			if(onStart)
			{
				headLookPosReal = headLookPos;
			}
		}
		#endregion
	}
}
