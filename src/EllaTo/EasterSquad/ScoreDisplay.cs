/*
 * Copies the linked player's score and kill counts into UI text fields, refreshing on the first
 * frame and then about every two seconds.
 */
using UnityEngine.UI;
using UnityEngine;

namespace EllaTo.EasterSquad
{
	public class ScoreDisplay : MonoBehaviour
	{
		public Text textScore;
		public Text textMutantsLargeCarrier;
		public Text textMutantsLargeThrower;
		public Text textMutantsMediumCarrier;
		public Text textMutantsSmall;
		public Text textEggsSaved;

		public GameManager.PlayerData playerData;

		float updateScoreCoolDown = 0.0f;

		void Update()
		{
			// The cooldown starts at 0, so the first frame drops it below zero and refreshes at
			// once; it is then reset to 2.
			if (updateScoreCoolDown >= 0.0f)
			{
				updateScoreCoolDown -= Time.deltaTime;
				if (updateScoreCoolDown <= 0)
				{
					updateScoreCoolDown = 2.0f;

					if (playerData != null)
					{
						// "000000" zero-pads to six digits, so 42 shows as "000042"; the counts
						// below use five digits, so 7 becomes "X 00007".
						textScore.text = playerData.playerScoreData.totalScore.ToString("000000");
						textMutantsLargeCarrier.text = "X " + playerData.playerScoreData.mutantsKilled_LargeCarrier.ToString("00000");
						textMutantsLargeThrower.text = "X " + playerData.playerScoreData.mutantsKilled_LargeThrower.ToString("00000");
						textMutantsMediumCarrier.text = "X " + playerData.playerScoreData.mutantsKilled_MediumCarrier.ToString("00000");
						textMutantsSmall.text = "X " + playerData.playerScoreData.mutantsKilled_Crawler.ToString("00000");
						textEggsSaved.text = "X " + playerData.playerScoreData.eggsSaved.ToString("00000");
					}
				}
			}
		}
	}

}
