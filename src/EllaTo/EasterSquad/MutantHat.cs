/*
 * Each time the object is enabled, hides every hat and then, with a one-in-four chance, shows one
 * hat picked at random.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaTo.EasterSquad
{
	public class MutantHat : MonoBehaviour
	{
		public List<GameObject> hats = new List<GameObject>();

		private void OnEnable()
		{
			foreach(var hat in hats)
			{
				hat.SetActive(false);
			}

			if(UnityEngine.Random.Range(0f, 1f) < 0.25f)
			{
				hats[UnityEngine.Random.Range(0, hats.Count)].SetActive(true);
			}
		}

		private void Update()
		{

		}
	}
}
