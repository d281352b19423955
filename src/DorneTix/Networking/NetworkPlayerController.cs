/*
 * Networked player object that reports itself to the network manager after base initialisation
 * and, when configured with a character name and skin, spawns its visual child. The locally owned
 * copy gets the local mobile prefab and hands that child's camera to the bird controller; every
 * other client gets the remote prefab painted with the skin. After spawning, the same character
 * name configures the NetworkProjectileEmitter on this object, and post-processing is switched off
 * on the enabled cameras beneath it. The bird controller is looked up once in CacheComponents and
 * reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace DorneTix.Networking
{
    public class NetworkPlayerController : NetworkObject
    {
        protected GameObject playerChildObject;
        protected NetworkPlayerConfig playerConfig;
        [Serializable]
        public class NetworkPlayerConfig
        {
            public string characterName;
            public GameObject prefabChildLocalEditor;
            public GameObject prefabChildLocalMobile;
            public GameObject prefabChildRemote;
        }
        /// <summary>
        /// Found by a scene search in CacheComponents; AttachBirdControllerCamera gives it the
        /// local child's camera.
        /// </summary>
        private lb_BirdController birdController;
        /// <summary>
        /// Inspector list matched by characterName in ConfigureNetworkPlayer.
        /// </summary>
        public List<NetworkPlayerConfig> networkPlayerConfigs = new List<NetworkPlayerConfig>();

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Initialise(double photonTimeInitialised)
        {
            base.Initialise(photonTimeInitialised);
            // The manager is told about this player only after the base initialisation has run.
            networkManager.OnPlayerSpawned(this);
        }

        public void ConfigureNetworkPlayer(string configID, Material skin)
        {
            // The loop does not stop at a match, so with duplicate names the last matching config
            // wins; with no match playerConfig keeps its previous value.
            foreach (NetworkPlayerConfig nWc in networkPlayerConfigs)
            {
                if (nWc.characterName == configID)
                {
                    playerConfig = nWc;
                }
            }

            // Removes a child from an earlier configuration so reconfiguring leaves a single
            // child.
            if (playerChildObject != null)
            {
                Destroy(playerChildObject);
            }

            // Ownership picks the prefab: the owning client spawns the local mobile child and
            // links its camera, other clients spawn the remote child with the given skin.
            if (photonView.isMine)
            {
                SpawnPlayerChildMobile();
                AttachBirdControllerCamera();
            }
            else
            {
                SpawnPlayerChildRemote(skin);
            }

            // Assigning transform.parent keeps world scale, so under a parent scaled 2 the child
            // would get local scale 0.5; resetting to one makes it follow the parent's scale.
            playerChildObject.transform.localScale = Vector3.one;
            // The emitter on this same object is configured with the same name so its projectile
            // setup matches the chosen character.
            GetComponent<NetworkProjectileEmitter>().Configure(configID);
            
            // Runs after spawning so the new child's cameras are included.
            SetCameraQuality();
        }

        public void AttachBirdControllerCamera()
        {
            if (photonView.isMine)
            {
                // Uses the first active Camera in the child hierarchy, or null if there is none.
                birdController.currentCamera = playerChildObject.GetComponentInChildren<Camera>();
            }
        }

        protected override void CacheComponents()
        {
            base.CacheComponents();

            // The scene is searched only while no controller is cached.
            if (birdController == null)
            {
                birdController = FindObjectOfType<lb_BirdController>();
            }
        }

        private void SetCameraQuality()
        {
            Camera[] cams = GetComponentsInChildren<Camera>();
            foreach (Camera cam in cams)
            {
                // Only enabled cameras are changed; a PostProcessingBehaviour on each, when
                // present, is disabled.
                if (cam.enabled)
                {
                    PostProcessingBehaviour pp = cam.gameObject.GetComponent<PostProcessingBehaviour>();
                    if (pp)
                    {
                        pp.enabled = false;
                    }
                }
            }
        }

        private void DestroyExistingChild()
        {
            if (playerChildObject != null)
            {
                Destroy(playerChildObject);
            }
        }

        private void SpawnPlayerChildEditor()
        {
            playerChildObject = Instantiate(playerConfig.prefabChildLocalEditor, Vector3.zero, Quaternion.identity);
            if (playerChildObject == null)
            {
                Debug.LogError("NetworkPlayerController: SpawnPlayerChildEditor - no prefab to instantiate!");
            }
            playerChildObject.transform.parent = transform;
            playerChildObject.transform.localPosition = Vector3.zero;
            playerChildObject.transform.localRotation = Quaternion.identity;
        }

        private void SpawnPlayerChildMobile()
        {
            playerChildObject = Instantiate(playerConfig.prefabChildLocalMobile, Vector3.zero, Quaternion.identity);
            if (playerChildObject == null)
            {
                Debug.LogError("NetworkPlayerController: SpawnPlayerChildMobile - no prefab to instantiate!");
            }
            // Setting transform.parent keeps the world pose, so local position and rotation are
            // zeroed afterwards to place the child exactly on this object.
            playerChildObject.transform.parent = transform;
            playerChildObject.transform.localPosition = Vector3.zero;
            playerChildObject.transform.localRotation = Quaternion.identity;
        }

        private void SpawnPlayerChildRemote(Material skin)
        {
            playerChildObject = Instantiate(playerConfig.prefabChildRemote, Vector3.zero, Quaternion.identity);
            if (playerChildObject == null)
            {
                Debug.LogError("NetworkPlayerController: SpawnPlayerChildRemote - no prefab to instantiate!");
            }
            playerChildObject.transform.parent = transform;
            playerChildObject.transform.localPosition = Vector3.zero;
            playerChildObject.transform.localRotation = Quaternion.identity;

            SkinnedMeshRenderer[] renderers = playerChildObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach(SkinnedMeshRenderer renderer in renderers)
            {
                // Renderers tagged ignore_material keep their own material; every other skinned
                // renderer under the child gets the skin.
                if (renderer.gameObject.tag != "ignore_material")
                {
                    renderer.material = skin;
                }
            }
        }
    }
}
