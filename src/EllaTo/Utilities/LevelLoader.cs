/*
 * Loads a scene asynchronously while showing progress. A scrollbar is sized to the load progress,
 * the message text is sometimes replaced with a random entry from loadingMessages, and a loading
 * wheel turns in fixed steps on its own coroutine until loading ends. Any optional UI reference
 * left empty is skipped. With autoLoad set, loading of sceneIndex starts in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EllaTo.Utilities
{
    public class LevelLoader : MonoBehaviour
    {
        [Tooltip("Leave the scrollBar object blank if you don't intend to use it.")]
        public Scrollbar scrollBar;
        public Text messageText;
        [Tooltip("Leave the loading wheel blank if you don't intend to use it.")]
        public Image loadingWheel;
        [Tooltip("The increment at which the loading wheel rotates e.g. 45 degrees for 8 times")]
        public float loadingWheelRotationIncrement = 45.0f;
        public float loadingWheelTime = 0.3f;

        [Tooltip("The index of the scene to load")]
        public int sceneIndex = 1;
        [Tooltip("If true, will immediately start loading the next scene")]
        public bool autoLoad = true;
        [Tooltip("List of messages to pick from when loading next scene")]
        public List<string> loadingMessages = new List<string>();

        public void Start()
        {
            if (autoLoad)
            {
                LoadLevel(sceneIndex);
            }
        }

        public void LoadLevel(int sceneIndex)
        {
            StartCoroutine(LoadAsynchronously(sceneIndex));
        }

        private IEnumerator LoadAsynchronously(int sceneIndex)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneIndex);
            // Kept in a variable so the same running instance can be stopped after loading.
            IEnumerator wheelRotation = LoadingWheelRotation();

            if (loadingWheel != null)
            {
                StartCoroutine(wheelRotation);
            }

            while (!operation.isDone)
            {
                // Unity reports async progress up to 0.9 before activation, so dividing by 0.9
                // maps it to 0 to 1; e.g. 0.45 becomes 0.5.
                float progress = Mathf.Clamp01(operation.progress / 0.9f);

                if (scrollBar != null)
                {
                    scrollBar.size = progress;
                }

                if (messageText != null)
                {
                    // About a 5% chance per frame; at 60 fps that averages three message changes
                    // per second. loadingMessages must not be empty when messageText is set.
                    if (Random.Range(0.0f, 1.0f) > 0.95f)
                    {
                        messageText.text = loadingMessages[Random.Range(0, loadingMessages.Count)];
                    }
                }

                yield return null;
            }

            if (loadingWheel != null)
            {
                StopCoroutine(wheelRotation);
            }
        }

        IEnumerator LoadingWheelRotation()
        {
            RectTransform rT = loadingWheel.GetComponent<RectTransform>();
            // Never exits on its own; it runs until stopped or until this object is destroyed.
            while (true)
            {
                // Example: 45 degrees every 0.3 s makes a full turn in 8 steps, 2.4 s.
                yield return new WaitForSeconds(loadingWheelTime);
                rT.Rotate(new Vector3(0, 0, loadingWheelRotationIncrement));
            }
        }
    }
}
