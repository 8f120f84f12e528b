// Stand-in for UnityEngine, UnityEngine.Animations and UnityEngine.Animations.Rigging (Unity engine): animator
// parameters, constraints and rig weights are kept; no clip plays. Not the real engine.
using System.Collections.Generic;
using UnityEngine.Animations;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        /// <summary>
        /// These values are fixed here: normalizedTime is always 1 and length is always 0, unlike
        /// Unity, where they follow the state that is playing.
        /// </summary>
        public float normalizedTime => 1f;
        public float length => 0f;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, string> states = new Dictionary<int, string>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void ResetTrigger(string name) => parameters[StringToHash(name)] = false;

        // Host side: triggers stay set until reset (no transition consumes them here).
        public bool IsTriggerSet(string name) => GetBool(name);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => states[layer < 0 ? 0 : layer] = stateName;
        // Host side: the last state played on that layer, or null.
        public string GetPlayedState(int layer) => states.TryGetValue(layer, out var s) ? s : null;

        /// <summary>
        /// Layer and Play are ignored, so callers always get the fixed values above, unlike Unity,
        /// which reports the layer's current state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public class ParentConstraint : Behaviour
    {
        [SerializeField] List<ConstraintSource> sources = new List<ConstraintSource>();
        [SerializeField] List<Vector3> translationOffsets = new List<Vector3>();
        public int sourceCount => sources.Count;
        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            translationOffsets.Add(Vector3.zero);
            return sources.Count - 1;
        }
        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSource(int index, ConstraintSource source) => sources[index] = source;
        public Vector3 GetTranslationOffset(int index) => translationOffsets[index];
        public void SetTranslationOffset(int index, Vector3 value) => translationOffsets[index] = value;
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        [SerializeField] float m_Weight = 1f;
        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }
}
