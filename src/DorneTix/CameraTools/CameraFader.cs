/*
 * Fades this object's MeshRenderer material between transparent and opaque black and reports
 * completion through a callback. FadeIn and FadeOut store the callback and a direction, and Update
 * then moves alpha toward that end at fadeSpeed per second. The instant methods set alpha
 * directly. Each public method fetches the material the first time it is needed. When a fade
 * completes, alpha is reset to 0 at the end of that frame, so the mesh is left transparent after
 * either direction.
 */
using System;
using System.Collections;
using UnityEngine;

namespace DorneTix.CameraTools {
    public class CameraFader : MonoBehaviour {

        public enum FadeState {
            FadingIn,
            FadingOut,
            NONE
        }

        private FadeState fadeState = FadeState.NONE;
        /// <summary>
        /// Alpha carries over between calls, so a fade starts from wherever the last fade or
        /// instant call left it.
        /// </summary>
        private Color c = Color.black;
        private float fadeSpeed = 1.0f;
        private Material fadeMaterial;
        private System.Action cachedCallBack;

        private void Update () {
            switch(fadeState) {
                case FadeState.FadingOut:
                    // At fadeSpeed 1, alpha rises by deltaTime each frame, so fading from 0 to
                    // opaque takes about one second.
                    c.a += Time.deltaTime * fadeSpeed;
                    fadeMaterial.color = c;
                    if (c.a >= 0.999f) {
                        fadeState = FadeState.NONE;
                        // The callback is invoked with no null check, so callers that need nothing
                        // pass an empty lambda.
                        cachedCallBack.Invoke();
                        StartCoroutine(HideSphereCoroutine());
                    }
                break;

                case FadeState.FadingIn:
                    c.a -= Time.deltaTime * fadeSpeed;
                    fadeMaterial.color = c;
                    // FadingIn lowers alpha toward transparent; if alpha is already 0, the first
                    // Update drops it below 0.001 and completes at once.
                    if (c.a <= 0.001f) {
                        fadeState = FadeState.NONE;
                        cachedCallBack.Invoke();
                        StartCoroutine(HideSphereCoroutine());
                    }
                break;
            }
        }

        public void FadeIn(System.Action callBack) {
            if(fadeMaterial == null) {
                fadeMaterial = this.GetComponent<MeshRenderer>().material;
            }
            // A call during a running fade replaces the pending callback and direction, so the
            // earlier callback never runs.
            cachedCallBack = callBack;
            fadeMaterial.color = c;
            fadeState = FadeState.FadingIn;
        }

        public void FadeOut(Action callBack) {
            if(fadeMaterial == null) {
                fadeMaterial = this.GetComponent<MeshRenderer>().material;
            }
            cachedCallBack = callBack;
            fadeMaterial.color = c;
            fadeState = FadeState.FadingOut;
        }

        /// <summary>
        /// The instant variants leave fadeState untouched, so a running fade carries on from the
        /// new alpha.
        /// </summary>
        public void InstantFadeOut() {
            if(fadeMaterial == null) {
                fadeMaterial = this.GetComponent<MeshRenderer>().material;
            }
            c.a = 1;
            fadeMaterial.color = c;
        }

        public void InstantFadeIn() {
            if(fadeMaterial == null) {
                fadeMaterial = this.GetComponent<MeshRenderer>().material;
            }
            c.a = 0;
            fadeMaterial.color = c;
        }

        private IEnumerator HideSphereCoroutine() {
            // Runs after the frame in which the fade finished has rendered, then clears alpha.
            yield return new WaitForEndOfFrame();
            c.a = 0;
            fadeMaterial.color = c;
        }
    }
}
