/*
 * Wobbles the object briefly and plays its sound at a random pitch whenever something on the
 * Projectile layer hits it.
 */
using System;
using UnityEngine;

public class Mushroom : MonoBehaviour
{
    private Vector3 originalRotation;
    private float jiggleAmount = 0f;
    private float jigglefactor = 10f;
    private AudioSource audioSource;

    private void Start()
    {
        originalRotation = transform.eulerAngles;
        audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        if (jiggleAmount > 0)
        {
            jiggleAmount -= Time.deltaTime;
            Vector3 targetRotation = originalRotation;
            // A fresh random tilt around the stored rotation each frame, up to 10 × 0.5 = 5
            // degrees on x and z at first, fading to zero over half a second.
            targetRotation.x += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
            targetRotation.z += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
            transform.eulerAngles = targetRotation;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(collision.collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            jiggleAmount = 0.5f;
            audioSource.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            audioSource.Play();
        }
    }
}
