/*
 * Turns this object toward the nearest object tagged Enemies every frame and fires at random. With
 * no enemy present, it keeps facing the last enemy position, which is the world origin at first.
 */
using UnityEngine;
using EllaTo.EasterSquad;

public class PlayerAI : MonoBehaviour {
    Vector3 lookPos = Vector3.zero;

	// Use this for initialization
    void Start()
    {

    }

	// Update is called once per frame
	void Update ()
    {
        // Look for nearby mutant
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemies");
        float closestDistance = 100000;
        GameObject closestEnemy = null;
        foreach (GameObject enemy in enemies)
        {
            float distance = Vector3.Distance(transform.position, enemy.transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestEnemy = enemy;
            }
        }  

        if (closestEnemy)
        {
            lookPos = closestEnemy.transform.position;
            // Aims one unit above and one unit ahead of the enemy along its facing, while lookPos
            // keeps the enemy's plain position.
            transform.LookAt(closestEnemy.transform.position + Vector3.up + closestEnemy.transform.forward);
            // About a 1% chance per frame, so the firing rate rises with the frame rate.
            if (Random.Range(0f, 1f) < 0.01f)
            {
                transform.root.GetComponentInChildren<DorneTix.Networking.NetworkProjectileEmitter>().Emit();
            }
        }
        else
        {
            transform.LookAt(lookPos);
        }
	}
}
