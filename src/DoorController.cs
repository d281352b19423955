/*
 * Swings a door open when an Enemy-layer object enters this trigger and closes it after a delay,
 * playing the matching clip.
 */
using UnityEngine;

public class DoorController : MonoBehaviour
{
    public GameObject doorObject;
    private bool doorOpening = false;
    private float doorTImeOut = 0f;
    private float doorRotation = 0f;

    public AudioClip doorOpen;
    public AudioClip doorClose;
    private AudioSource audioSource;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        // Eases toward 110 degrees open or 0 closed, closing a share of the gap each frame.
        doorRotation = Mathf.Lerp(doorRotation, (doorOpening ? 110f : 0f), Time.deltaTime * 5f);
        doorObject.transform.localEulerAngles = new Vector3(0, doorRotation, 0);

        if(doorTImeOut > 0)
        {
            doorTImeOut -= Time.deltaTime;
            if(doorTImeOut <= 0)
            {
                doorOpening = false;
                audioSource.clip = doorClose;
                audioSource.Play();
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            // Only plays the open clip once per opening.
            if(!doorOpening)
            {
                doorOpening = true;
                audioSource.clip = doorOpen;
                audioSource.Play();
            }

            // Reset on every entry, so the door shuts 3 seconds after the last enemy, not the
            // first.
            doorTImeOut = 3f;
        }
    }
}
