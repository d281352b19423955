/*
 * Now and then plays a random clip from the list on the given AudioSource at a random pitch
 * between 0.8 and 1.2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EllaTo.EasterSquad
{
	public class MutantSFX : MonoBehaviour
	{
		[Tooltip("Reference to the audio source on which to play the clips")]
		public AudioSource audioSource;

		[Tooltip("The list of audio clips to choose from")]
		public List<AudioClip> clips = new List<AudioClip>();

		[Tooltip("Random number must be lower than this value in order to trigger audio")]
		public float playClipChance = 0.01f;

		private void Update()
		{
			// Rolled every frame: at 60 frames per second and 0.01, about 0.6 clips a second.
			if(UnityEngine.Random.Range(0f, 1f) < playClipChance)
			{
				audioSource.clip = clips[UnityEngine.Random.Range(0, clips.Count)];
				audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
				audioSource.Play();
			}
		}
	}
}
