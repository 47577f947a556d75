// Stand-in for UnityEngine's Animator: parameters, and a state that a placeholder clip holds for a while (Unity does not run here).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => name == state;
        public int shortNameHash => Animator.StringToHash(state);
    }

    // Play(name), a trigger, or a bool set true moves to the state of that name for PlaceholderClipLength seconds
    // of game time; then the animator is back in DefaultState (the host names it per prefab).
    public class Animator : Behaviour
    {
        public static float PlaceholderClipLength = 0.5f;
        public string DefaultState = "Idle";
        public float speed = 1f;
        [System.NonSerialized] string state;
        [System.NonSerialized] double stateEnd;
        [System.NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; stateEnd = Time.timeD + (1f - normalizedTime) * PlaceholderClipLength; }
        public void SetTrigger(string name) => Play(name);
        public void SetBool(string name, bool value) { parameters[name] = value; if (value) Play(name); }
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (state != null && Time.timeD >= stateEnd) state = null;
            return new AnimatorStateInfo { state = state ?? DefaultState };
        }

        public static int StringToHash(string name)
        {
            int h = 0;
            unchecked { foreach (char c in name ?? "") h = h * 31 + c; }
            return h;
        }
    }
}
