// Stand-in for Unity's Standard Assets: CrossPlatformInputManager reads Input; CarController is a plain car driving its transform.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static float GetAxis(string name)
        {
            // Virtual axes are never consulted here. The real manager prefers a registered virtual
            // axis over Input.
            return Input.GetAxis(name);
        }
    }
}

namespace UnityStandardAssets.Vehicles.Car
{
    public class CarController : MonoBehaviour
    {
        public float maxSpeed = 20f;
        public float maxReverseSpeed = 5f;
        public float acceleration = 8f;
        public float handbrakeDeceleration = 30f;
        public float turnRate = 90f;
        float speed;

        // steering -1..1, accel 0..1, footbrake -1..0 (brake, then reverse), handbrake 0..1.
        public void Move(float steering, float accel, float footbrake, float handbrake)
        {
            steering = Mathf.Clamp(steering, -1f, 1f);
            accel = Mathf.Clamp(accel, 0f, 1f);
            float brake = -Mathf.Clamp(footbrake, -1f, 0f);
            handbrake = Mathf.Clamp(handbrake, 0f, 1f);
            float dt = Time.deltaTime;
            if (handbrake > 0f) speed = Mathf.MoveTowards(speed, 0f, handbrake * handbrakeDeceleration * dt);
            else speed = Mathf.MoveTowards(speed, accel * maxSpeed - brake * maxReverseSpeed, acceleration * dt);
            transform.Rotate(Vector3.up, steering * turnRate * dt * (speed < 0f ? -1f : 1f));
            transform.position += transform.forward * speed * dt;
        }
    }
}
