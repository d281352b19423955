// Stand-in for the Unity engine: Animator parameters, the current state and IK values. There is no
// state graph: the state changes only through Play. An animation event is the host's part: the scene
// names, for a trigger, the message that its clip's event sends to this GameObject when it is set.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo
    {
        internal int hash;

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == hash;
        }
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        public float speed = 1f;
        // Driver member: an animator on the big screen prints its triggers, as cameras and texts print.
        public bool printTriggers;
        // Driver member: trigger name -> the message its clip's animation event sends.
        public List<KeyValuePair<string, string>> events = new List<KeyValuePair<string, string>>();
        [SerializeField]
        int m_State;
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        readonly Dictionary<AvatarIKGoal, Quaternion> ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();
        readonly Dictionary<AvatarIKGoal, float> ikPositionWeights = new Dictionary<AvatarIKGoal, float>();
        readonly Dictionary<AvatarIKGoal, float> ikRotationWeights = new Dictionary<AvatarIKGoal, float>();
        float lookAtWeight;
        Vector3 lookAtPosition;

        // A stable hash (FNV-1a), the same in every run.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char ch in name) h = (h ^ ch) * 16777619;
                names[(int)h] = name;
                return (int)h;
            }
        }

        T Get<T>(int id)
        {
            object v;
            return parameters.TryGetValue(id, out v) ? (T)v : default(T);
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            parameters[id] = true;
            if (printTriggers) Debug.Log("animator " + name + ": " + names[id]);
            foreach (var e in events)
                if (StringToHash(e.Key) == id) SendMessage(e.Value);
        }
        public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            m_State = stateNameHash;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { hash = m_State };
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPositions[goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return ikPositions.TryGetValue(goal, out var v) ? v : Vector3.zero; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { ikRotations[goal] = goalRotation; }
        public Quaternion GetIKRotation(AvatarIKGoal goal) { return ikRotations.TryGetValue(goal, out var v) ? v : Quaternion.identity; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { ikPositionWeights[goal] = value; }
        public float GetIKPositionWeight(AvatarIKGoal goal) { return ikPositionWeights.TryGetValue(goal, out var v) ? v : 0f; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { ikRotationWeights[goal] = value; }
        public void SetLookAtWeight(float weight) { lookAtWeight = weight; }
        public void SetLookAtPosition(Vector3 lookAtPosition) { this.lookAtPosition = lookAtPosition; }
    }
}
