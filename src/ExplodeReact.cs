/*
 * Shakes an object's local position around its resting spot after ReactToExplosion, fading out
 * over time.
 */
using System;
using UnityEngine;

public class ExplodeReact : MonoBehaviour
{
    private Vector3 originalPosition;

    private float jiggleAmount = 0f;
    private float jigglefactor = 1f;
    private AudioSource audioSource;

    private void Start()
    {
        originalPosition = transform.localPosition;
    }

    private void Update()
    {
        if (jiggleAmount > 0)
        {
            // Decays at half speed, so the default 0.5 lasts one second, starting with offsets up
            // to 0.5 units on each axis.
            jiggleAmount -= Time.deltaTime * 0.5f;
            Vector3 targetPosition = Vector3.zero;
            targetPosition.x += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
            targetPosition.y += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
            targetPosition.z += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
            transform.localPosition = originalPosition + targetPosition;
        }
    }

    public void ReactToExplosion(float amount = 0.5f)
    {
        // Captures the resting spot only when idle, so a blast mid-shake does not store a shaken
        // position.
        if(jiggleAmount <= 0)
        {
            originalPosition = transform.localPosition;
        }

        jiggleAmount = amount;
    }
}
