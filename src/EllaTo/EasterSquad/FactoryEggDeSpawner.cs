/*
 * Removes eggs once they have rested on the FactoryFloor layer for deSpawnTime seconds, spawning a
 * pooled effect, or turns them into a large mutant when shot. Each client times the landing and
 * plays the effect itself, but only the owner destroys the networked egg. Shots come from the
 * master client as an RPC to all, and the owner does the replacement.
 */
using System;
using UnityEngine;
using DorneTix.Networking;
using EllaTo.EasterSquad;

namespace EllaTo.EasterSquad
{
    public class FactoryEggDeSpawner : NetworkObject
    {
        public GameObject despawnEffect;
        public float deSpawnTime = 2f;
        private float timeElapsed = 0f;

        private bool hasLanded = false;
        private bool beenShot = false;

        private void OnCollisionEnter(Collision collision)
        {
            if(collision.gameObject.layer == LayerMask.NameToLayer("FactoryFloor"))
            {
                hasLanded = true;
            }
        }

        public override void Update()
        {
            base.Update();

            if(!hasLanded)
            {
                return;
            }

            // Counts from the first floor contact, and later contacts while landed do not restart
            // it.
            timeElapsed += Time.deltaTime;
            if(timeElapsed >= deSpawnTime)
            {
                if(despawnEffect)
                {
                    var instantiatedEffect = SmartPool.Spawn(despawnEffect.name);
                    instantiatedEffect.transform.position = transform.position;
                    instantiatedEffect.transform.rotation = transform.rotation;

                    var pitchedAudioSource = instantiatedEffect.GetComponent<AudioSource>();
                    if(pitchedAudioSource)
                    {
                        pitchedAudioSource.GetComponentInChildren<AudioSource>().pitch = UnityEngine.Random.Range(0.8f, 1.2f);
                    }
                }

                // Reset on every client, since only the owner's copy is destroyed here.
                timeElapsed = 0f;
                hasLanded = false;
                if(photonView.isMine)
                {
                    PhotonNetwork.Destroy(gameObject);
                }
            }
        }

        public override void Initialise(double photonTimeInitialised)
        {
            base.Initialise(photonTimeInitialised);
            beenShot = false;
            // So that a copy the owner despawned before its own timer ran out does not come back from the pool landed.
            hasLanded = false;
            timeElapsed = 0f;
        }

        public void GetShot()
        {
            if(PhotonNetwork.isMasterClient)
            {
                photonView.RPC("RpcGetShot", PhotonTargets.AllViaServer);
            }
        }

        [PunRPC]
        private void RpcGetShot()
        {
            // Guards against a second shot, for example the laser's beam hitting the egg on two
            // frames in a row, replacing the egg twice.
            if(beenShot) return;
            beenShot = true;

            if(photonView.isMine)
            {
                // PhotonNetwork.Instantiate looks the prefab up by this name, so it must match a
                // prefab Photon can load.
                PhotonNetwork.Instantiate("Mutant_Large_Factory", transform.position, Quaternion.identity, 0);
                PhotonNetwork.Destroy(gameObject);
            }
        }
    }
}
