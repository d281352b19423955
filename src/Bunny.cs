/*
 * A target that now and then jumps and turns to a random heading, and grows with each projectile
 * hit it takes while idle. On the 25th hit it inflates for one second, then spawns an effect and
 * removes itself. Update handles the turning and the inflation timer. OnCollisionEnter counts hits
 * and starts that timer, and the running timer blocks further hit counting.
 */
using UnityEngine;

public class Bunny : MonoBehaviour
{
    public GameObject bangPrefab;
    public AudioClip audioStretch;

    private Animator anim;
    private AudioSource audioSource;
    private float stretchTime;
    private int timesHit = 0;

    private float desiredY;
    private float actualY;

    void Start()
    {
        anim = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        desiredY = transform.eulerAngles.y;
    }

    void Update()
    {
        // A roll above 0.999 is about a 0.1% chance per frame, roughly one jump every 17 seconds
        // at 60 fps; the int overload gives a yaw from -179 to 178.
        if (Random.Range(0f, 1f) > 0.999f)
        {
            GetComponent<Animator>().SetTrigger("Jump");
            desiredY = Random.Range(-179, 179);
        }

        // At 60 fps the factor is about 0.42, so most of a turn happens within a few frames; a
        // factor of 1 or more makes Lerp snap to desiredY.
        actualY = Mathf.Lerp(actualY, desiredY, Time.deltaTime * 25);
        transform.eulerAngles = new Vector3(0, actualY, 0);

        if (stretchTime > 0f)
        {
            stretchTime -= Time.deltaTime;
            // Grows 1% per frame over the one second the 25th hit sets, about 1.8 times at 60 fps.
            transform.localScale *= 1.01f;
            if (stretchTime <= 0f)
            {
                if (!audioSource.isPlaying)
                {
                    audioSource.Play();
                }

                Instantiate(bangPrefab, transform.position, Quaternion.identity);
                Destroy(gameObject);
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Projectile") && stretchTime <= 0f)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("rabbit_idle"))
            {
                timesHit++;

                if (timesHit < 25)
                {
                    GetComponent<Animator>().SetTrigger("Jump");
                    // Each of the first 24 hits compounds 5% growth, so the bunny reaches about
                    // 3.2 times its starting scale.
                    transform.localScale *= 1.05f;
                    audioSource.Play();
                }

                if (timesHit >= 25)
                {
                    // Stop before Play restarts the source on the stretch clip even if the hit
                    // sound is still playing.
                    audioSource.clip = audioStretch;
                    audioSource.Stop();
                    audioSource.Play();
                    stretchTime = 1f;
                }
            }
        }
    }
}
