/*
 * Pooled projectile moved by its own code rather than by physics: each frame its position is the
 * start position plus its forward direction times speed times the seconds elapsed on the Photon
 * network clock since Initialise. It returns to SmartPool after lifeTime seconds or on any
 * collision, and a collision also spawns impactPrefab at its position when one is set.
 */
using UnityEngine;

namespace DorneTix.Networking
{
    public class NetworkProjectile : MonoBehaviour
    {
        public float speed = 1.0f;
        public float lifeTime = 2.0f;
        public GameObject impactPrefab;
        /// <summary>
        /// Stays -1 until Initialise assigns the owner's ID.
        /// </summary>
        protected int ownerID = -1;
        protected double photonTimeInitialised;
        protected Vector3 startPosition;
        protected Rigidbody rigidBody;
        
        public int OwnerID { get { return ownerID; } }

        public virtual void Awake()
        {
            CacheComponents();
        }

        public virtual void Update()
        {
            float travelTime = (float)(PhotonNetwork.time - photonTimeInitialised);
            // Example: speed 1 and 1.5 s elapsed put it 1.5 units along forward from
            // startPosition.
            transform.position = startPosition + transform.forward * speed * travelTime;

            // Despawns once elapsed time exceeds lifeTime, 2 s by default.
            if (travelTime > lifeTime)
            {
                SmartPool.Despawn(gameObject);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (impactPrefab)
            {
                GameObject bulletImpact = SmartPool.Spawn(impactPrefab.name);
                bulletImpact.transform.position = transform.position;
            }
            SmartPool.Despawn(gameObject);
        }

        public virtual void Initialise(Vector3 pos, Vector3 rot, int ownerID)
        {
            // Must be called after every spawn from the pool, since it resets the start time,
            // owner, position and velocities left from the previous use.
            photonTimeInitialised = PhotonNetwork.time;
            this.ownerID = ownerID;
            startPosition = pos;

            transform.position = pos;
            transform.eulerAngles = rot;
            // The random -90 to 90 degree roll turns the projectile about its flight direction
            // without changing that direction.
            transform.Rotate(Vector3.forward, Random.Range(-90.0f, 90.0f));
            
            // Cancel velocity
            rigidBody.velocity = Vector3.zero;
            rigidBody.angularVelocity = Vector3.zero;
        }

        protected virtual void CacheComponents()
        {
            rigidBody = GetComponent<Rigidbody>();
        }
    }
}
