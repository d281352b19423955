/*
 * Drifts an object around its starting spot by easing each frame toward a randomly chosen nearby
 * target.
 */
using System;
using UnityEngine;

public class butterfly : MonoBehaviour
{
    public float wanderRange = 1f;
    public float wanderChance = 0.01f;
    public float wanderSpeed = 5f;

    private Vector3 originalPosition;
    private Vector3 offSet;

    private void Start()
    {
        originalPosition = transform.position;
        offSet = originalPosition;
    }

    private void Update()
    {
        transform.position = Vector3.Lerp(transform.position, offSet, Time.deltaTime * wanderSpeed);

        // Rolled per frame: at 60 frames per second and 0.01, a new target comes about 0.6 times a
        // second.
        if(UnityEngine.Random.Range(0f, 1f) < wanderChance)
        {
            offSet = originalPosition + UnityEngine.Random.insideUnitSphere * wanderRange;
        }
    }
}
