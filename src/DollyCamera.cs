/*
 * Aims the camera at lookTarget plus a drifting offset. Each frame has a 1% chance, with
 * offsetChange at 0.99, of picking a new point within offsetScale, and SmoothDamp eases toward
 * that point over about offsetSpeed seconds.
 */
using UnityEngine;

public class DollyCamera : MonoBehaviour
{
    /// <summary>
    /// CameraManager.ConfigureDollies assigns this for its dollies, and Update reads it every
    /// frame.
    /// </summary>
    public Transform lookTarget;

    public float offsetScale = 0.5f;
    public float offsetSpeed = 0.5f;
    public float offsetChange = 0.99f;

    private Vector3 offsetDesired = Vector3.zero;
    private Vector3 offsetReal = Vector3.zero;
    private Vector3 velocity = new Vector3();

    void Update()
    {
        if (Random.Range(0f, 1f) > offsetChange)
        {
            offsetDesired = Random.insideUnitSphere * offsetScale;
        }

        offsetReal = Vector3.SmoothDamp(offsetReal, offsetDesired, ref velocity, offsetSpeed);
        transform.LookAt(lookTarget.position + offsetReal);
    }
}
