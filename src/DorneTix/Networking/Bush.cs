/*
 * Shakes a networked bush: Jiggle asks every client, through the server, to run RpcJiggle, which
 * starts a short decaying wobble and plays its sound at a random pitch.
 */
using System;
using UnityEngine;
using DorneTix.Networking;

namespace DorneTix.Networking
{
    public class Bush : NetworkObject
    {
        private Vector3 originalRotation;
        private float jiggleAmount = 0f;
        private float jigglefactor = 5f;
        private AudioSource audioSource;

        public override void Start()
        {
            originalRotation = transform.eulerAngles;
            audioSource = GetComponent<AudioSource>();
        }

        public override void Update()
        {
            if (jiggleAmount > 0)
            {
                // Starting at 0.5 and falling by elapsed time, the wobble lasts about half a
                // second.
                jiggleAmount -= Time.deltaTime;
                Vector3 targetRotation = originalRotation;
                // A fresh random tilt each frame around the stored rotation, at most 5 × 0.5 = 2.5
                // degrees at first, shrinking with jiggleAmount.
                targetRotation.x += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
                targetRotation.z += UnityEngine.Random.Range(-jigglefactor, jigglefactor) * jiggleAmount;
                transform.eulerAngles = targetRotation;
            }
        }

        public void Jiggle()
        {
            photonView.RPC("RpcJiggle", PhotonTargets.AllViaServer);
        }

        [PunRPC]
        private void RpcJiggle()
        {
            jiggleAmount = 0.5f;
            audioSource.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            audioSource.Play();
        }
    }
}
