/*
 * Fires bursts of pooled projectiles for a networked character. Configure picks the emitter config
 * by character name and sets the shot sound; it must run before firing. Emit works only on the
 * owning client, only after the cooldown has expired and only once the emitter point and GunAnchor
 * children exist; it precomputes one rotation per bullet with random spread, runs EmitRPC locally
 * and sends the same rotations to other clients. EmitCoroutine then resets the cooldown and
 * recoil, spawns each bullet at the emitter point, plays the sound and waits burstInterval between
 * bullets, while Update counts down the cooldown and eases the gun anchor back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DorneTix.ExtensionMethods;

namespace DorneTix.Networking
{
    public class NetworkProjectileEmitter : NetworkObject
    {
        [Serializable]
        public class ProjectileEmitterConfig
        {
            public string characterName;
            public GameObject prefabProjectile;
            public float fireRate = 0.25f;
            public int burstAmount = 1;
            public float bulletSpreadXRange = 0.0f;
            public float bulletSpreadYRange = 0.0f;
            public float burstInterval = 0.25f; // time b/w bullets in a burst
            public AudioClip audioClip;
        }
        public List<ProjectileEmitterConfig> emitterConfigs = new List<ProjectileEmitterConfig>();
        public AudioSource emitterAudio;
        private NetworkProjectileEmitterPoint emitterPoint;
        private List<Vector3> emitterOffSets = new List<Vector3>();
        /// <summary>
        /// Seconds until the next shot is allowed; set to fireRate when a burst starts and reduced
        /// in Update.
        /// </summary>
        private float fireCoolDown;
        private Transform gunAnchor;
        private Vector3 gunAnchorPosition;
        /// <summary>
        /// Recoil distance pulled back along the anchor's local z; set to 0.05 per burst.
        /// </summary>
        private float gunAnchorOffSet;
        private ProjectileEmitterConfig emitterConfig;

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();

            if (fireCoolDown > 0.0f)
            {
                fireCoolDown -= Time.deltaTime;
            }

            if (gunAnchorOffSet > 0.0f)
            {
                // Example: at 0.2 units per second a 0.05 recoil returns to rest in 0.25 s.
                gunAnchorOffSet -= Time.deltaTime * 0.2f;
            }

            if (gunAnchor != null)
            {
                // Built from the rest position cached when the anchor was found, so recoil never
                // accumulates across frames.
                Vector3 offset = gunAnchorPosition;
                offset.z -= gunAnchorOffSet;
                gunAnchor.localPosition = offset;
            }
        }

        public void Configure(string characterName)
        {
            // No early exit, so the last config with a matching name wins.
            foreach(ProjectileEmitterConfig pEm in emitterConfigs)
            {
                if(pEm.characterName == characterName)
                {
                    emitterConfig = pEm;
                }
            }
            emitterAudio.clip = emitterConfig.audioClip;
        }

        public void Emit()
        {
            if (fireCoolDown > 0.0f) { return; }

            if (photonView.isMine)
            {
                if (!FindChildObjects())
                {
                    return;
                }

                PrepareOffSets();
                // PhotonTargets.Others skips the sender, so the local call is made directly; both
                // use the same array, so spread matches on every client.
                EmitRPC(emitterOffSets.ToArray());
                photonView.RPC("EmitRPC", PhotonTargets.Others, emitterOffSets.ToArray());
            }
        }

        private void PrepareOffSets()
        {
            emitterOffSets.Clear();

            for (int i = 0; i < emitterConfig.burstAmount; i++)
            {
                // Each bullet angle is the emitter's Euler angles plus a random offset; e.g. X
                // spread 2 adds -2 to 2 degrees on X, and Z is never changed.
                emitterOffSets.Add(emitterPoint.transform.eulerAngles +
                                                new Vector3(UnityEngine.Random.Range(-emitterConfig.bulletSpreadXRange, 
                                                                         emitterConfig.bulletSpreadXRange),
                                                            UnityEngine.Random.Range(-emitterConfig.bulletSpreadYRange,
                                                                         emitterConfig.bulletSpreadYRange),
                                                            0.0f));
            }
        }
        
        [PunRPC]
        private void EmitRPC(Vector3[] rotationOffsets)
        {
            // Remote clients reach this without having run Emit, so children are looked up here
            // too; the result is not checked.
            FindChildObjects();
            StartCoroutine(EmitCoroutine(rotationOffsets));
        }

        private IEnumerator EmitCoroutine(Vector3[] rotationOffsets)
        {
            // Cooldown starts when a burst starts, so a fireRate shorter than burstAmount times
            // burstInterval allows a new burst to begin before the last one finishes.
            fireCoolDown = emitterConfig.fireRate;
            gunAnchorOffSet = 0.05f;

            for(int i = 0; i < emitterConfig.burstAmount; i ++)
            {
                GameObject bullet = SmartPool.Spawn(emitterConfig.prefabProjectile.name);
                if (bullet == null)
                {
                    // An empty pool ends the burst; the remaining bullets are not fired.
                    yield break;
                }
                // rotationOffsets must hold at least burstAmount entries.
                Vector3 rot = rotationOffsets[i];
                NetworkProjectile nwP = bullet.GetComponent<NetworkProjectile>();
                nwP.Initialise(emitterPoint.transform.position, rot, photonView.owner.ID);

                // With a zero interval the sound plays only for the first bullet; with any other
                // interval it plays for every bullet.
                bool playAudio = emitterConfig.burstInterval != 0.0f || (emitterConfig.burstInterval == 0.0f && i == 0);
                if (playAudio)
                {
                    // Pitch varies between 0.9 and 1.1 per shot.
                    emitterAudio.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                    emitterAudio.Play();
                }

                yield return new WaitForSeconds(emitterConfig.burstInterval);
            }
        }

        // called from remote clients too, takes time in Start for child objects to be initialised
        // but only once required (which is the case for shooting)
        private bool FindChildObjects()
        {
            if (emitterPoint == null)
            {
                emitterPoint = GetComponentInChildren<NetworkProjectileEmitterPoint>();
            }

            if (gunAnchor == null)
            {
                gunAnchor = transform.FindChildTransform("GunAnchor");
                if (gunAnchor)
                {
                    // Rest position is cached once so Update applies recoil relative to it.
                    gunAnchorPosition = gunAnchor.localPosition;
                }
            }

            // Emit proceeds only when both the emitter point and the gun anchor have been found.
            return (emitterPoint != null && gunAnchor != null);
        }
    }
}
