/*
 * Runs a timed splash: fades the canvas group from 1 to 0, waits, then fades the first two audio
 * sources out and the canvas back to 1, and loads sceneID once both fades have had time to finish.
 * audioSources needs at least two entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneAfterTime : MonoBehaviour 
{
    public float time = 5.0f;
    public float fadeTime = 1.0f;
    public int sceneID = 1;
    public CanvasGroup canvasToFadeInOut;
    public AudioSource[] audioSources;

    private void Start()
    {
        StartCoroutine(SceneChangeAfterTime());
    }

    IEnumerator SceneChangeAfterTime()
    {
        StartCoroutine(UICanvasGroupFader.FadeCanvas(canvasToFadeInOut, 1, 0, fadeTime));
        // Example: with time 5 and fadeTime 1 the closing fade starts at 4 s and the scene loads
        // at 6 s.
        yield return new WaitForSeconds(time - fadeTime);
        StartCoroutine(AudioFadeOut.FadeOut(audioSources[0], fadeTime));
        StartCoroutine(AudioFadeOut.FadeOut(audioSources[1], fadeTime));
        StartCoroutine(UICanvasGroupFader.FadeCanvas(canvasToFadeInOut, 0, 1, fadeTime));
        yield return new WaitForSeconds(fadeTime * 2);
        SceneManager.LoadScene(sceneID);
    }
}
