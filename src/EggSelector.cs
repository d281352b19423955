/*
 * Shows one random egg model each time it is enabled; DropEgg spawns a pooled copy of that egg
 * here and flings it.
 */
using System.Collections.Generic;
using UnityEngine;
using DorneTix.Networking;

public class EggSelector : MonoBehaviour
{
    public List<GameObject> eggs = new List<GameObject>();
    public float eggExplosionForce = 25f;
    public float eggExplosionRadius = 2.5f;
    
    private int eggIndex;
    private NetworkSpawner networkSpawner;

    public void DropEgg()
    {
        if(networkSpawner == null)
        {
            networkSpawner = FindObjectOfType<NetworkSpawner>();
        }

        // Uses the name of the egg picked in OnEnable, so the dropped egg matches the one shown.
        var instantiatedEgg = SmartPool.Spawn(eggs[eggIndex].name);
        if(instantiatedEgg)
        {
            instantiatedEgg.transform.position = transform.position;
            instantiatedEgg.transform.rotation = transform.rotation;

            var instantiatedEggRigidBody = instantiatedEgg.GetComponent<Rigidbody>();
            // The blast point is up to one unit from the egg in a random direction, giving each
            // drop a different sideways push.
            instantiatedEggRigidBody.AddExplosionForce(eggExplosionForce, instantiatedEgg.transform.position + Random.insideUnitSphere, eggExplosionRadius);
            instantiatedEggRigidBody.AddForce(Vector3.up * eggExplosionForce);
        }
    }

    private void OnEnable()
    {
        foreach(var egg in eggs)
        {
            egg.SetActive(false);
        }

        eggIndex = Random.Range(0, eggs.Count);
        eggs[eggIndex].SetActive(true);
    }
}
