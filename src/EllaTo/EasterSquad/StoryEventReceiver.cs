/*
 * Turns story triggers along the track into scene actions. When this object's collider enters one
 * that carries a StoryEventTrigger, the trigger's action type selects one call on the train,
 * camera, music or story manager, passing the matching field of the trigger's action.
 */
using UnityEngine;
using EllaTo.EasterSquad;

namespace EllaTo.EasterSquad
{
    public class StoryEventReceiver : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Unity calls this only when one of the two colliders is a trigger and a Rigidbody is
        /// involved. Colliders without a StoryEventTrigger are ignored, and entering the same
        /// trigger again fires its action again.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            StoryEventTrigger trigger = other.gameObject.GetComponent<StoryEventTrigger>();
            if (trigger != null)
            {
                // Each case reads at most one field of TriggerAction: trainSpeed for
                // SetTrainSpeed, musicMode for TriggerMusicChange, hqAudio for TriggerHQAudio and
                // gameAct for StartAct. The other cases read none.
                switch (trigger.triggerAction.actionType)
                {
                    case StoryEventTrigger.TriggerActionType.StopTrain:
                        {
                            // The managers are looked up with FindObjectOfType when the event
                            // happens rather than being cached.
                            FindObjectOfType<TrainController>().StopTrain();
                            break;
                        }
                    case StoryEventTrigger.TriggerActionType.TrainWhistle:
                        {
                            FindObjectOfType<TrainController>().DoWhistle();
                            break;
                        }
                    case StoryEventTrigger.TriggerActionType.SetTrainSpeed:
                        {
                            FindObjectOfType<TrainController>().SetSpeed(trigger.triggerAction.trainSpeed);
                            break;
                        }
                    case StoryEventTrigger.TriggerActionType.DisableTrainCamera:
                        {
                            FindObjectOfType<CameraManager>().DisableTrainCamera();
                            break;
                        }
                    case StoryEventTrigger.TriggerActionType.TriggerMusicChange:
                        {
                            FindObjectOfType<MusicManager>().SetMusicMode(trigger.triggerAction.musicMode);
                            break;
                        }
                    case StoryEventTrigger.TriggerActionType.DoNearMiss:
                        {
                            FindObjectOfType<StoryManager>().NearMiss();
                            break;
                        }
                    case StoryEventTrigger.TriggerActionType.TriggerHQAudio:
                        {
                            // The HQ audio index goes to the train controller, not to the music
                            // manager.
                            FindObjectOfType<TrainController>().ShowHQScreen(trigger.triggerAction.hqAudio);
                            break;
                        }
                    case StoryEventTrigger.TriggerActionType.StartAct:
                        {
                            FindObjectOfType<StoryManager>().StartAct(trigger.triggerAction.gameAct);
                            break;
                        }
                }
            }
        }
    }
}
