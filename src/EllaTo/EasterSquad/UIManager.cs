/*
 * Fades in a logo and cycles through a list of credit texts on a UI camera, until FadeOut makes
 * every label fade to transparent.
 */
using EllaTo.Utilities;
using DorneTix.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EllaTo.EasterSquad
{
	public class UIManager : MonoBehaviour
	{

		public NetworkManager networkManager;

		[Multiline] public List<string> credits = new List<string>();

		public Camera uiCamera;
		public UITexture gameLogo;
		public UILabel creditsLabel;
		public UILabel instructionLabel;

		private bool showLogo = true;


		/// <summary>
		/// Starts at -1 so the first crossing of creditTime above zero shows entry 0.
		/// </summary>
		private int creditIndex = -1;
		/// <summary>
		/// Starts negative so the first credit appears after a two-second blank gap.
		/// </summary>
		private float creditTime = -2.0f;
		private float creditTimeOld = 0.0f;

		private bool fadingOut = false;


		public void Start()
		{
		}

		public void Update()
		{
			if (uiCamera.enabled)
			{
				if (!fadingOut)
				{
					gameLogo.alpha = Mathf.Lerp(gameLogo.alpha, showLogo ? 1.0f : 0.0f, Time.deltaTime);
					creditsLabel.alpha = Mathf.Lerp(creditsLabel.alpha, creditTime < 0.0f ? 0.0f : 1.0f, Time.deltaTime * 2.0f);

					creditTimeOld = creditTime;

					creditTime += Time.deltaTime;

					// Runs once per cycle, when creditTime crosses zero. Each credit is hidden for
					// about 2 seconds and shown for 5 (from -2 up past 5, then reset), a 7-second
					// cycle. The index wraps to 0, and the list must not be empty.
					if (creditTimeOld < 0.0f && creditTime > 0.0f)
					{
						creditIndex++;
						if (creditIndex >= credits.Count)
						{
							creditIndex = 0;
						}

						creditsLabel.text = credits[creditIndex];
					}


					if (creditTime > 5.0f)
					{
						creditTime = -2.0f;
					}
				}
				else
				{
					gameLogo.alpha = Mathf.Lerp(gameLogo.alpha, 0.0f, Time.deltaTime);
					creditsLabel.alpha = Mathf.Lerp(creditsLabel.alpha, 0.0f, Time.deltaTime);
					if (instructionLabel != null)
					{
						instructionLabel.alpha = Mathf.Lerp(instructionLabel.alpha, 0.0f, Time.deltaTime);
					}
				}


			}
		}


		public void SetCameraState(bool active)
		{
			uiCamera.enabled = active;
		}

		public void FadeOut()
		{
			// The flag is never cleared here, so once set the credits stop cycling and the labels
			// keep fading.
			fadingOut = true;
		}


		private IEnumerator EnableCamera()
		{
			yield return new WaitForSeconds(2.0f);

			SetCameraState(true);
		}
	}

}
