/*
 * Makes an AI character walk straight ahead: the base FixedUpdate calls HandleAI for characters
 * that are not player-controlled, and this override adds full forward movement each step. On
 * instantiation the owner also turns it once to a random heading; the other overrides only pass
 * through to the base.
 */
namespace DorneTix.Networking
{
    using Photon;
    using UnityEngine;

    /// <summary>
    /// Just makes a character controller object walk forward
    /// </summary>
    public class NetworkCharacterControllerAISimple : NetworkCharacterControllerBase
    {
        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        protected override void HandleAI()
        {
            base.HandleAI();
            Move(1);
        }

        protected override void OnCollisionEnter(Collision collision)
        {
            base.OnCollisionEnter(collision);
        }

        protected override void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            base.OnPhotonInstantiate(info);

            if(photonView.isMine == true)
                transform.Rotate(transform.up, Random.Range(-150f, 150f));
        }

        protected override void CacheComponents()
        {
            base.CacheComponents();
        }
    }
}
