/*
 * Moves a networked character that is driven by a CharacterController on its owning client. Each
 * physics step builds one displacement from keyboard input or the overridable AI hook, plus
 * gravity and any jump in progress, then applies it in a single Move call. Speed and rotation are
 * eased with SmoothDamp. The owner picks a random speed offset that also sets the animator speed.
 * A jump runs as a coroutine that waits, broadcasts its sound through an RPC, then starts a
 * decaying upward push.
 */
namespace DorneTix.Networking
{
    using UnityEngine;
    using System.Collections;

    /// <summary>
    /// Dictates how a networked object should move around and how its speed and AI should work
    /// </summary>
    public class NetworkCharacterControllerBase : NetworkTransform
    {
        public delegate void CollisionDetected(Collision collision);
        public CollisionDetected OnCollisionDetected;

        public float rotateSpeedMax = 5.0f;
        public float rotateSpeedDamp = 0.1f;

        public float moveSpeedMax = 5.0f;
        public float moveSpeedDamp = 0.1f;

        public float jumpStrength = 5f;
        public float jumpDamp = 1.0f;
        public float jumpDelay = 0.25f;
        public bool animatorLocomotion = false;
        public bool playerControlled;

        public bool canJump;

        public AudioSource jumpAudio;

        protected Animator animator;
        protected CharacterController characterController;

        private float rotateSpeedVel = 0.0f;
        private float rotateSpeed = 0.0f;

        private float moveSpeedVel = 0.0f;
        private float moveSpeed = 0.0f;

        private float jumpValueVel = 0.0f;
        private float jumpValue = 0.0f;

        /// <summary>
        /// Despite the name, this holds the current step's displacement, since every contribution
        /// is already multiplied by the step time.
        /// </summary>
        private Vector3 characterVelocity = Vector3.zero;
        /// <summary>
        /// Set only on the owner, between -0.25 and 0.75. It is added to the move target and to the
        /// animator speed, so 0.5 gives a target of 5.5 and an animator speed of 1.5.
        /// </summary>
        private float randomSpeedOffset;

        private int hashLocomotion = Animator.StringToHash("Locomotion");
        private int hashLocomotionSpeed = Animator.StringToHash("LocomotionSpeed");

        public bool IsGrounded
        {
            get
            {
                return characterController.isGrounded;
            }
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (photonView.isMine)
            {
                // Reset every step, so nothing carries over. As a result gravity gives a constant
                // fall of Physics.gravity units per second, not an accelerating one.
                characterVelocity = Vector3.zero;

                if (playerControlled == true)
                    HandleInput();
                else HandleAI();

                UpdateGravity();
                UpdateJumping();
                // Must come after all contributions, because this one call applies the whole step
                // and updates isGrounded for the next step.
                characterController.Move(characterVelocity);

                if (animatorLocomotion == true)
                    UpdateLocomotion();
            }
        }

        protected virtual void OnCollisionEnter(Collision collision)
        {
            if (OnCollisionDetected != null)
                OnCollisionDetected(collision);
        }

        public override void Initialise(double photonTimeInitialised)
        {
            base.Initialise(photonTimeInitialised);
            if (photonView.isMine)
            {
                randomSpeedOffset = Random.Range(-0.25f, 0.75f);
                animator.speed = 1f + randomSpeedOffset;
            }
        }

        protected override void CacheComponents()
        {
            base.CacheComponents();

            if (animator == null)
                animator = GetComponentInChildren<Animator>();

            if (characterController == null)
                characterController = GetComponentInChildren<CharacterController>();

            // Starts the locomotion state at a random point in its cycle so that instances are out
            // of step with each other.
            animator.Play(hashLocomotion, 0, Random.Range(0.0f, 1.0f));
        }

        protected virtual void HandleInput()
        {
            if (Input.GetKey(KeyCode.LeftArrow))
                Rotate(-1);
            else if (Input.GetKey(KeyCode.RightArrow))
                Rotate(1);
            else Rotate(0);

            if (Input.GetKey(KeyCode.UpArrow))
                Move(1);
            else if (Input.GetKey(KeyCode.DownArrow))
                Move(-1);
            else Move(0);

            if (Input.GetKeyDown(KeyCode.Space))
                StartCoroutine(Jump());
        }

        protected virtual void HandleAI()
        {
        }

        protected virtual void Rotate(int direction)
        {
            rotateSpeed = Mathf.SmoothDamp(rotateSpeed, rotateSpeedMax * direction, ref rotateSpeedVel, rotateSpeedDamp);
            // The speed is in degrees per call and is not scaled by time. X and Z are zeroed to
            // keep the character upright.
            transform.eulerAngles = new Vector3(0, transform.eulerAngles.y + rotateSpeed, 0);
        }

        protected virtual void Move(int direction)
        {
            moveSpeed = Mathf.SmoothDamp(moveSpeed, (moveSpeedMax + randomSpeedOffset) * direction, ref moveSpeedVel, moveSpeedDamp);
            characterVelocity += transform.forward * moveSpeed * Time.deltaTime;
        }

        protected virtual void UpdateGravity()
        {
            characterVelocity += Physics.gravity * Time.deltaTime;
        }

        protected virtual IEnumerator Jump()
        {
            // Both conditions are checked only when the jump starts, not again after the delay.
            if (characterController.isGrounded == false)
                yield break;

            if (canJump == false)
                yield break;

            if (animatorLocomotion == true)
                animator.SetTrigger("Jump");

            yield return new WaitForSeconds(jumpDelay);
            // AllViaServer makes every client, the sender included, play the sound.
            photonView.RPC("RpcJumpAudio", PhotonTargets.AllViaServer);

            jumpValue = jumpStrength;
            // Zeroing the SmoothDamp velocity makes each jump decay from a fresh start.
            jumpValueVel = 0.0f;
        }

        protected virtual void UpdateJumping()
        {
            // Eases toward zero over about jumpDamp seconds. For example, a jumpStrength of 5 with
            // a 0.02 second step lifts the first step by about 0.1 units.
            jumpValue = Mathf.SmoothDamp(jumpValue, 0, ref jumpValueVel, jumpDamp);
            characterVelocity += transform.up * jumpValue * Time.deltaTime;
        }

        protected virtual void UpdateLocomotion()
        {
            // Divided by moveSpeedMax alone, so a positive speed offset can push the value past 1,
            // for example 5.75 / 5 = 1.15.
            animator.SetFloat(hashLocomotionSpeed, Mathf.Abs(moveSpeed) / moveSpeedMax);
        }

        [PunRPC]
        protected void RpcJumpAudio()
        {
            if (jumpAudio)
            {
                jumpAudio.pitch = Random.Range(0.9f, 1.1f);
                jumpAudio.Play();
            }
        }
    }
}
