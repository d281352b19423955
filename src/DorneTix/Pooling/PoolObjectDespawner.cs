/*
 * Returns its object to SmartPool after deSpawnTime seconds, first spawning despawnEffect at the
 * same position and rotation with a random audio pitch when an effect is set.
 */
using UnityEngine;
using DorneTix.Pooling;

namespace DorneTix.Pooling
{
    public class PoolObjectDespawner : MonoBehaviour
    {
        public GameObject despawnEffect;
        public float deSpawnTime = 2.0f;
        private float timeElapsed = 0.0f;

        public void Update()
        {
            timeElapsed += Time.deltaTime;

            if(timeElapsed >= deSpawnTime)
            {
                if (despawnEffect)
                {
                    GameObject eFx = SmartPool.Spawn(despawnEffect.name);

                    eFx.transform.position = transform.position;
                    eFx.transform.rotation = transform.rotation;
                    AudioSource audio = eFx.GetComponent<AudioSource>();
                    if (audio)
                    {
                        // Sets pitch between 0.8 and 1.2 on the first AudioSource found, which can
                        // be the effect's own.
                        audio.GetComponentInChildren<AudioSource>().pitch = UnityEngine.Random.Range(0.8f, 1.2f);
                    }
                }
                // Reset before despawning so a reused pooled object waits a full deSpawnTime
                // again.
                timeElapsed = 0.0f;
                SmartPool.Despawn(gameObject);
            }
        }
    }
}
