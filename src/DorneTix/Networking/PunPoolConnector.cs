/*
 * Registers itself as Photon's prefab pool so network instantiation and destruction spawn from and
 * return to SmartPool, and prepares every child SmartPool, inactive ones included, when the
 * network manager reports a room join.
 */
using UnityEngine;
using DorneTix.Networking;

namespace DorneTix.Networking
{
    public class PunPoolConnector : MonoBehaviour, IPunPrefabPool
    {
        public void Start()
        {
            PhotonNetwork.PrefabPool = this;
            NetworkManager networkManager = FindObjectOfType<NetworkManager>();
            networkManager.OnEventJoinRoom += OnEventJoinedRoom;
        }

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            GameObject gameObject = SmartPool.Spawn(prefabId);

            // A failed spawn is returned as null unchanged; only a spawned object is positioned.
            if (gameObject)
            {
                gameObject.transform.position = position;
                gameObject.transform.rotation = rotation;
            }

            return gameObject;
        }

        public void Destroy(GameObject gameObject)
        {
            SmartPool.Despawn(gameObject);
        }

        private void OnEventJoinedRoom()
        {
            // True includes pools on inactive children.
            SmartPool[] pools = GetComponentsInChildren<SmartPool>(true);
            foreach(SmartPool pool in pools)
            {
                pool.Prepare();
            }
        }
    }
}
