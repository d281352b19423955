/*
 * One selection slot holding one animator per character name. SetCharacter shows, skins and
 * selects every entry whose name matches and tags it with the owner id. It hides the rest, then
 * replays the particle effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DorneTix.Networking 
{	
	public class CharacterSelectionItem : MonoBehaviour {

		[System.Serializable]
		public class CharacterVisualiser
		{
			public string characterName;
			public CharacterSelectionAnimator characterAnimator;
		}

		public List<CharacterVisualiser> characterAnimators = new List<CharacterVisualiser>();

		public GameObject particleEffect;

		public void SetCharacter(string characterName, Material skin, int photonOwnerID)
		{
			foreach(CharacterVisualiser cv in characterAnimators)
			{
				// If no name matches, every character in the slot ends up hidden.
				if(cv.characterName == characterName)
				{
					cv.characterAnimator.gameObject.SetActive(true);			
					cv.characterAnimator.ApplySkin(skin);
					cv.characterAnimator.OnSelect();

					cv.characterAnimator.photonOwnerID = photonOwnerID;
				}
				else
				{
					cv.characterAnimator.gameObject.SetActive(false);
				}
			}

			// A new selection's effect is not cut short by the timer of an earlier one.
			StopAllCoroutines();
			StartCoroutine(DoParticleEffect());
		}

		public void Wave()
		{
			foreach(CharacterVisualiser cv in characterAnimators)
			{
				// Hidden entries are waved too, and their Wave caches its own components.
				cv.characterAnimator.Wave();
			}
		}

		IEnumerator DoParticleEffect()
		{
			// Turning the effect off for a frame before turning it on restarts one that was
			// already showing.
			particleEffect.SetActive(false);
			yield return new WaitForEndOfFrame();

			particleEffect.SetActive(true);
			yield return new WaitForSeconds(2.0f);
			particleEffect.SetActive(false);
		}
	}
}
