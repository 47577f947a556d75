// Stand-in for UnityEngine's Animator: parameters and a state that a placeholder clip holds for a while (Unity does not run here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string state;
        internal float normalized, len;
        public bool IsName(string name) => name == state;
        public int shortNameHash => Animator.StringToHash(state);
        public int fullPathHash => Animator.StringToHash("Base Layer." + state);
        public float normalizedTime => normalized;
        public float length => len;
    }

    public class Animator : Behaviour
    {
        public static float PlaceholderClipLength = 0.5f;
        public string DefaultState = "Idle";
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        [System.NonSerialized] string state;
        [System.NonSerialized] float stateStart;
        [System.NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        // The played state lasts one placeholder clip, then the default state resumes.
        string Current
        {
            get
            {
                if (state != null && Time.time - stateStart >= PlaceholderClipLength) state = null;
                return state ?? DefaultState;
            }
        }
        public void Play(string stateName) { state = stateName; stateStart = Time.time; }
        public void Play(string stateName, int layer) => Play(stateName);
        public void Play(string stateName, int layer, float normalizedTime) { Play(stateName); stateStart -= normalizedTime * PlaceholderClipLength; }
        public void Play(int stateNameHash) => Play(NameOf(stateNameHash));
        public void SetTrigger(string name) { parameters[name] = true; Play(name); }
        public void SetTrigger(int id) => SetTrigger(NameOf(id));
        public void ResetTrigger(string name) => parameters.Remove(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = Current;
            return new AnimatorStateInfo { state = s, len = PlaceholderClipLength, normalized = state != null ? (Time.time - stateStart) / PlaceholderClipLength : 0f };
        }

        static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        public static int StringToHash(string name)
        {
            int h = 0;
            unchecked { foreach (char c in name ?? "") h = h * 31 + c; }
            hashNames[h] = name;
            return h;
        }
        static string NameOf(int hash) => hashNames.TryGetValue(hash, out var n) ? n : hash.ToString();
    }
}
