/*
 * Runs the end-of-game screen. Each time it is enabled with isDayDream set, it shows the game-over
 * canvas bound to the local player's score, adds a pointer after two seconds and hard-resets the
 * game after sixty. Update meanwhile scatters victory particle effects around the object.
 */
#region

using UnityEngine;
using System.Collections;

#endregion

namespace EllaTo.EasterSquad
{
    public class VictoryScreen : MonoBehaviour
    {
        public GameObject victoryParticles;
        public GameObject gvrPointerPrefab;

        public GameObject parentObject;
        public GameObject gameOverCanvas;

        private GameObject gvrPointerInstance;

        public bool isDayDream = true;

        private void Start()
        {
        }

        private void Update()
        {
            // Spawns on roughly one frame in twenty, at an offset of -1..3 on x, 1..3 on y and
            // -3..3 on z from this object.
            if (Random.Range(0f, 1f) > 0.95f)
            {
                var spawnPos = transform.position;
                spawnPos.x += Random.Range(-1f, 3f);
                spawnPos.z += Random.Range(-3f, 3f);
                spawnPos.y += Random.Range(1f, 3f);
                Instantiate(victoryParticles, spawnPos, Quaternion.identity);
            }
        }

        private void OnEnable()
        {
            // Runs on every enable, so each enable starts new pointer and reset timers.
            Initialise();
        }

        public void Initialise()
        {
            if (isDayDream)
            {
                gameOverCanvas.SetActive(true);

                var scoreDisplay = gameOverCanvas.GetComponent<ScoreDisplay>();
                var gameManager = FindObjectOfType<GameManager>();
                foreach (var playerData in gameManager.Players)
                {
                    if (playerData.photonOwnerID == PhotonNetwork.player.ID)
                    {
                        scoreDisplay.playerData = playerData;
                    }
                }

                StartCoroutine(CreateGVRPointerCoroutine());
                StartCoroutine(ResetGame());
            }
        }

        public void OnClickResetGame()
        {
            var gameHardReset = FindObjectOfType<GameHardReset>();
            gameHardReset.HardReset();
        } 

        IEnumerator CreateGVRPointerCoroutine()
        {
            yield return new WaitForSeconds(2f);

            // Reuses the pointer from an earlier enable instead of creating another one.
            if (gvrPointerInstance == null)
            {
                gvrPointerInstance = Instantiate(gvrPointerPrefab);
                // Passing false keeps the prefab's local position, rotation and scale under the
                // new parent.
                gvrPointerInstance.transform.SetParent(parentObject.transform, false);
            }
        }

        IEnumerator ResetGame()
        {
            yield return new WaitForSeconds(60f);
            OnClickResetGame();
        }
    }
}
