/*
 * Coroutine helper that moves a CanvasGroup's alpha linearly from startAlpha toward endAlpha over
 * duration seconds, updating at the end of each frame, then sets endAlpha exactly once time is up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICanvasGroupFader : MonoBehaviour
{
    public static IEnumerator FadeCanvas(CanvasGroup canvasGroup, float startAlpha, float endAlpha, float duration)
    {
        float startTime = Time.time;
        float endTime = Time.time + duration;
        float elapsedTime = 0.0f;

        canvasGroup.alpha = startAlpha;

        while (Time.time <= endTime)
        {
            elapsedTime = Time.time - startTime;
            // Equals elapsed divided by duration; e.g. 0.5 s into a 2 s fade from 1 gives 0.25, so
            // alpha becomes 0.75.
            float percentage = 1.0f / (duration / elapsedTime);
            if (startAlpha > endAlpha)
            {
                canvasGroup.alpha = startAlpha - percentage;
            }
            else
            {
                canvasGroup.alpha = startAlpha + percentage;
            }
            yield return new WaitForEndOfFrame();
        }

        // Ensures the exact target alpha despite frame timing overshooting endTime.
        canvasGroup.alpha = endAlpha;
    }
}
