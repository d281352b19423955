/*
 * Drives a networked character's animation and voice over Photon. The master client makes every
 * decision: idle taunts, story lines, fright, death and ragdoll. It broadcasts each decision with
 * RPCs sent to all clients via the server, and each client applies the animator trigger or audio
 * clip locally. The public methods do nothing on other clients. Idle taunts are rolled each frame
 * in UpdateAnimatorState. Components are cached and limb rigidbodies frozen whenever the object is
 * enabled.
 */
using System.Collections.Generic;
using DorneTix.Networking;
using UnityEngine;

namespace DorneTix.Networking
{
	public class BozoAnimator : NetworkObject 
	{
	    private Animator animator;
		public AudioSource audioSource;
		public List<AudioClip> audioTaunts;
		public List<AudioClip> audioStory;

		/// <summary>
		/// This is a per-frame probability; at 0.005 and 60 frames per second, a taunt fires on
		/// average about every 3.3 seconds of eligible idle time.
		/// </summary>
		public float playActionChance = 0.005f;
		public int actionCount = 3;//how many actions are in Bozo's Action layer

		public bool canTaunt;

		/// <summary>
		/// Parameter names are hashed once per instance, so animator calls skip string lookups.
		/// </summary>
		int hashSelect = Animator.StringToHash("Select");
		int hashAction = Animator.StringToHash("Action");
		int hashActionIndex = Animator.StringToHash("ActionIndex");
		int hashScared = Animator.StringToHash("Frightened");
		int hashDie = Animator.StringToHash("Die");

		List<Rigidbody> rigidBodies = new List<Rigidbody>();//For Raggy Dolls

		public override void Start() {
			base.Start();
		}

		void OnEnable() 
		{
			CacheComponents();
		}

		// Update is called once per frame
		public override void Update () 
		{
			UpdateAnimatorState();

			// This calls the RPC method directly, so only the local copy goes limp and nothing is
			// sent over the network.
			if(Input.GetKeyDown(KeyCode.R))
			{
				RpcDoRagDoll();
			}
		}


		#region Public Function
		public void TriggerStoryAudio(int index)
		{
			if(PhotonNetwork.isMasterClient)
			{
				// The action animation is chosen and triggered only on the master's animator here;
				// the RPC carries just the story clip index.
				animator.SetInteger(hashActionIndex, Random.Range(0, actionCount));
				animator.SetTrigger(hashAction);
				photonView.RPC("RpcTriggerStoryAudio", PhotonTargets.AllViaServer, index);
			}
		}

		public void SetCanTaunt(bool value)
        {
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcSetCanTaunt", PhotonTargets.AllViaServer, value);
			}
		}

	    public void GoScared()
	    {
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcGoScared", PhotonTargets.AllViaServer);
			}
	    }

	    public void Die()
	    {
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcDie", PhotonTargets.AllViaServer);
			}
	    }

	    public void RagDoll()
	    {
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcDoRagDoll", PhotonTargets.AllViaServer);
			}
		}


		#endregion

		#region Private Functions
	    protected override void CacheComponents()
	    {
			base.CacheComponents();		

			animator = GetComponentInChildren<Animator>();

	    	// Limbs start kinematic and weightless so they follow the animation until RpcDoRagDoll
	    	// hands them to physics.
	    	foreach(Rigidbody rigidBody in GetComponentsInChildren<Rigidbody>())
	    	{
	    		rigidBody.useGravity = false;
		    	rigidBody.isKinematic = true;
	    	}
	    }
	    
		void UpdateAnimatorState()
		{
			if(PhotonNetwork.isMasterClient)
			{
				// A taunt needs all four conditions: layer 0 idle, no clip playing, taunting
				// allowed, and a successful random roll.
				if((animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) &&
					(!audioSource.isPlaying) && (canTaunt) &&
					(Random.Range(0.0f, 1.0f) < playActionChance))
				{
					int actionIndex = Random.Range(0, actionCount);

					animator.SetInteger(hashActionIndex, actionIndex);
					animator.SetTrigger(hashAction);	

					// The clip index is picked on the master and sent, so every client plays the
					// same taunt.
					photonView.RPC("RpcTriggerTaunt", PhotonTargets.AllViaServer, Random.Range(0, audioTaunts.Count));
				}
			}
		}
		#endregion

		#region  RPCs
		[PunRPC]
		void RpcDoRagDoll()
		{
			// The animator is switched off first so it stops overriding bone poses once the bodies
			// are simulated.
			animator.enabled = false;
			foreach(Rigidbody rigidBody in GetComponentsInChildren<Rigidbody>())
			{
				rigidBody.useGravity = true;
				rigidBody.isKinematic = false;
				rigidBody.AddForce(transform.forward * 250.0f);
				rigidBody.AddForce(transform.up * 400.0f);
			}
		}


        [PunRPC]
		public void RpcTriggerTaunt(int tauntIndex)
		{
			audioSource.clip = audioTaunts[tauntIndex];
			// Stopping before playing restarts the new clip from its start, even if something was
			// already playing.
			audioSource.Stop();
			audioSource.Play();
		}

		[PunRPC]
		public void RpcTriggerStoryAudio(int index)
		{
			audioSource.clip = audioStory[index];
			audioSource.Stop();
			audioSource.Play();
		}

        [PunRPC]
		public void RpcSetCanTaunt(bool value)
		{
			canTaunt = value;
		}

		[PunRPC]
		public void RpcGoScared()
        {
			animator.SetTrigger(hashScared);
        }

		[PunRPC]
		public void RpcDie()
        {
			animator.SetTrigger(hashDie);
        }
		#endregion
	}
}
