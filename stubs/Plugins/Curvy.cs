// Stand-in for the Curvy asset-store plug-in's SplineController: moves its transform along a closed polyline track.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy.Controllers
{
    public class SplineController : MonoBehaviour
    {
        public List<Vector3> track = new List<Vector3>();
        [SerializeField]
        float speed;
        [SerializeField]
        float position;

        public float Speed { get { return speed; } set { speed = value; } }

        // Where on the track, as a fraction 0..1 of its length; setting it places the transform there.
        public float AbsolutePosition
        {
            get { return position; }
            // In Curvy, AbsolutePosition is a distance in world units and RelativePosition is the
            // 0..1 fraction. Here AbsolutePosition takes the fraction and wraps it, so 1.25
            // becomes 0.25.
            set
            {
                position = Mathf.Repeat(value, 1f);
                Place();
            }
        }

        void Update()
        {
            float length = Length();
            if (length <= 0f) return;
            position = Mathf.Repeat(position + speed * Time.deltaTime / length, 1f);
            Place();
        }

        float Length()
        {
            float length = 0f;
            for (int i = 0; i < track.Count && track.Count > 1; i++) length += Vector3.Distance(track[i], track[(i + 1) % track.Count]);
            return length;
        }

        void Place()
        {
            float distance = position * Length();
            if (track.Count < 2) return;
            for (int i = 0; i < track.Count; i++)
            {
                Vector3 a = track[i], b = track[(i + 1) % track.Count];
                float segment = Vector3.Distance(a, b);
                if (segment <= 0f) continue;
                if (distance <= segment || i == track.Count - 1)
                {
                    transform.position = Vector3.Lerp(a, b, distance / segment);
                    transform.rotation = Quaternion.LookRotation(b - a, Vector3.up);
                    return;
                }
                distance -= segment;
            }
        }
    }
}
