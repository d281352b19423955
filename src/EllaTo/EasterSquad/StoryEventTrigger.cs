/*
 * Marks a collider as a story event. It only holds data: its TriggerAction names one action and
 * carries that action's parameter, and StoryEventReceiver reads it.
 */
using UnityEngine;

namespace EllaTo.EasterSquad
{
    public class StoryEventTrigger : MonoBehaviour
    {
        public enum TriggerActionType { StopTrain, TriggerMusicChange, DisableTrainCamera, TrainWhistle, SetTrainSpeed, DoNearMiss, TriggerHQAudio, StartAct }

        [System.Serializable]
        public class TriggerAction
        {
            public TriggerActionType actionType;
            public MusicManager.GameMusicMode musicMode;
            public float trainSpeed;
            public int hqAudio;
            /// <summary>
            /// Defaults to NONE, so an act that was never set is told apart from a real one.
            /// </summary>
            public StoryManager.GameAct gameAct = StoryManager.GameAct.NONE;
        }

        public TriggerAction triggerAction;

    }
}
