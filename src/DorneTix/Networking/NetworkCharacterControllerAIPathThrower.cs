/*
 * Drives a path-following AI character that now and then stops to throw projectiles at a nearby
 * player, with all decisions made only on the owning client. UpdatePath either hands control to
 * the base path update or, while a throw burst is active, halts movement and fires the "Throw"
 * animation trigger on a two-second cooldown. ResetThrower ends a burst and restarts the wait, and
 * ThrowBall does the actual emission when invoked.
 */
namespace DorneTix.Networking
{
    using UnityEngine;
    using EllaTo.EasterSquad;

    /// <summary>
    /// Adds in a throwing element to he AIPath controller. Can be synced as it overrides a pre-existing behaviour
    /// </summary>
    public class NetworkCharacterControllerAIPathThrower : NetworkCharacterControllerAIPath
    {
        public NetworkProjectileEmitter projectileEmitter;
        private AudioSource audioSource;
        /// <summary>
        /// True for a whole burst; while set, the base path update is skipped.
        /// </summary>
        private bool throwingChocolate;
        private float throwChocolateCoolDown;
        /// <summary>
        /// Throws made in the current burst; the burst ends once this reaches two.
        /// </summary>
        private int chocolateBallsThrown;
        /// <summary>
        /// Seconds since the last burst ended; a new burst cannot start until this reaches 2.5.
        /// </summary>
        private float waitTime;
        private Transform closestPlayer;
        private float resetCoolDown;
        public float throwChocolateChance = 0.01f;
        public float throwChocolateDistance = 2.5f;

        public override void Initialise(double photonTimeInitialised)
        {
            base.Initialise(photonTimeInitialised);
            projectileEmitter.Configure(string.Empty);
            waitTime = 0.0f;
        }

        protected override void UpdatePath()
        {
            if (!photonView.isMine)
                return;

            if (!throwingChocolate)
            {
                waitTime += Time.deltaTime;
                // One roll per call, so with the default chance of 0.01 a burst starts on about
                // one eligible call in a hundred. The loop does not break, so if several players
                // are in range, the last one in gameManager.Players becomes the target.
                if (Random.Range(0f, 1f) <= throwChocolateChance && waitTime >= 2.5f)
                    foreach (GameManager.PlayerData playerData in gameManager.Players)
                        if (Vector3.Distance(transform.position, playerData.networkPlayerController.transform.position) <= throwChocolateDistance)
                        {
                            closestPlayer = playerData.networkPlayerController.transform;
                            throwingChocolate = true;
                        }
            }

            if (throwingChocolate)
            {
                resetCoolDown += Time.deltaTime;
                // The target's out-of-range check runs at most once per second. It runs only while
                // layer 0 is in Locomotion, so it never cancels mid-throw.
                if (resetCoolDown >= 1f)
                {
                    resetCoolDown = 0f;
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("Locomotion"))
                        foreach (GameManager.PlayerData playerData in gameManager.Players)
                            if (playerData.networkPlayerController.transform == closestPlayer && Vector3.Distance(transform.position, playerData.networkPlayerController.transform.position) >= throwChocolateDistance)
                                ResetThrower();
                }

                // Damps forward speed toward zero so the character stands still during the burst.
                Move(0);
                // Checked again because the range check above may have just ended the burst.
                if (throwingChocolate)
                {
                    if (throwChocolateCoolDown >= 0f)
                        throwChocolateCoolDown -= Time.deltaTime;
                    // The cooldown is not reset between bursts, so the first throw fires at once.
                    // The second comes two seconds later, and two seconds after that the count of
                    // two ends the burst.
                    if (throwChocolateCoolDown <= 0)
                    {
                        if (chocolateBallsThrown >= 2)
                        {
                            ResetThrower();
                        }
                        else
                        {
                            transform.LookAt(closestPlayer, Vector3.up);
                            throwChocolateCoolDown = 2;
                            animator.SetTrigger("Throw");
                            chocolateBallsThrown++;
                        }
                    }
                }
            }

            // Also reached in the same call that ends a burst, so path following resumes straight
            // away.
            if (!throwingChocolate)
            {
                base.UpdatePath();
            }
        }

        protected override void CacheComponents()
        {
            base.CacheComponents();
            audioSource = GetComponentInChildren<AudioSource>(true);
        }

        private void ResetThrower()
        {
            throwingChocolate = false;
            chocolateBallsThrown = 0;
            waitTime = 0.0f;
        }

        public void ThrowBall()
        {
            // Only the owning client emits, matching UpdatePath, which also acts only for the
            // owner.
            if(photonView.isMine)
                projectileEmitter.Emit();
        }
    }
}
