/*
 * Routes per-slot character and wave updates to the CharacterSelectionItem at each index. In
 * Daydream mode it shows the selection canvas, tells its UI the room was joined, and spawns the
 * pointer one second later under parentObject.
 */
using System.Collections;
using System.Collections.Generic;
using EllaTo.EasterSquad;
using UnityEngine;

namespace DorneTix.Networking
{
	public class CharacterSelectionController : MonoBehaviour {

		public List<CharacterSelectionItem> characterSelectionItems = new List<CharacterSelectionItem>();

		public GameObject cameraSelect;

		public GameObject gvrPointerPrefab;
		public GameObject parentObject;
		GameObject gvrPointerInstance;

		public GameObject selectionCanvas;

		public bool isDayDream = true;

		public void SetCharacterState(int index, string characterName, Material skin, int photonOwnerID)
		{
			// The index must be within characterSelectionItems or the list indexer throws.
			characterSelectionItems[index].SetCharacter(characterName, skin, photonOwnerID);		
		}

		public void Wave(int index)
		{
			characterSelectionItems[index].Wave();
		}

		public void Initialise()
		{
			if(isDayDream)
			{
				selectionCanvas.SetActive(true);
				selectionCanvas.GetComponent<CharacterSelectionUI>().OnEventJoinedRoom();

				StartCoroutine(CreateGVRPointerCoroutine());
			}
		}

		public void DestroyGVRPointerController()
		{
			if(gvrPointerInstance != null)
			{
				Destroy(gvrPointerInstance);
			}			
		}

		IEnumerator CreateGVRPointerCoroutine()
		{
			yield return new WaitForSeconds(1.0f);

			// Skipped while an instance exists; after DestroyGVRPointerController, a later call
			// creates a fresh one.
			if(gvrPointerInstance == null)
			{
				gvrPointerInstance = Instantiate(gvrPointerPrefab);

				// Passing false keeps the prefab's local position and rotation relative to the new
				// parent.
				gvrPointerInstance.transform.SetParent(parentObject.transform, false);
			}
		}
	}
}
