// Stand-in for UnityEngine's animation types: Animator and Animation hold their parameters and state (a trigger is consumed at the end of the frame it was set; states report themselves finished), AnimationCurve and Gradient evaluate for real. Nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Animator parameters live in per-instance maps keyed by StringToHash, so the string and int
    /// overloads reach the same entry, and SetTrigger also adds the animator to a shared list that
    /// ConsumeTriggers empties; Animation keeps its clips as AnimationState entries and times the
    /// playing one against Time.time.
    /// </summary>
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Avatar : Object
    {
        /// <summary>
        /// Always true in this stub, whatever the avatar holds, where Unity reports whether the
        /// avatar is valid.
        /// </summary>
        public bool isValid => true;
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        public int fullPathHash => m_Hash;
        public float normalizedTime => 1f;
        public float length => 0f;
        public float speed => 1f;
        public bool loop => false;
        // No state was ever played: the animator is taken to be in whichever state is asked about.
        public bool IsName(string name) => m_Hash == 0 || Animator.StringToHash(name) == m_Hash;
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime => 1f;
        public bool IsName(string name) => false;
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> s_WithTriggers = new List<Animator>();
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        int m_State;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h == 0 ? 1 : h;
            }
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { m_Triggers.Add(id); if (!s_WithTriggers.Contains(this)) s_WithTriggers.Add(this); }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);
        public void SetBool(string name, bool value) => m_Params[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Params[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Triggers.Contains(id) || m_Params.TryGetValue(id, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => m_Params[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Params[id] = value;
        /// <summary>
        /// The dampTime and deltaTime arguments are ignored and the value is set at once, where
        /// Unity moves the parameter toward the target over the damp time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Params.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_State = StringToHash(stateName);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_State = stateNameHash;
        /// <summary>
        /// No fade is played: the state switches at once, and layer and normalizedTime are ignored
        /// as in Play, so IsInTransition stays false throughout.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_State = StringToHash(stateName);
        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_State = stateNameHash;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Hash = m_State };
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        /// <summary>
        /// Only clears the triggers; no state advances by deltaTime, unlike Unity, which steps the
        /// animator forward.
        /// </summary>
        public void Update(float deltaTime) => m_Triggers.Clear();

        // IK is not solved; the calls are accepted.
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }

        // The state machine would consume triggers on its next update: the frame loop does it at the end of each frame.
        internal static void ConsumeTriggers()
        {
            foreach (var a in s_WithTriggers) a.m_Triggers.Clear();
            s_WithTriggers.Clear();
        }
    }

    [Serializable]
    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public bool enabled { get; set; }
        public float length => clip?.length ?? 0f;
        public WrapMode wrapMode { get; set; }
    }

    // Legacy Animation: clips are held; Play marks a clip playing until its length has passed in game time.
    public sealed class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> m_States = new List<AnimationState>();
        [NonSerialized] AnimationState m_Playing;
        float m_StartTime;

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool playAutomatically { get; set; } = true;
        public bool isPlaying => m_Playing != null && (m_Playing.wrapMode == WrapMode.Loop || wrapMode == WrapMode.Loop || Time.time - m_StartTime < m_Playing.length / Math.Max(0.0001f, Math.Abs(m_Playing.speed)));

        public AnimationState this[string name] => m_States.FirstOrDefault(s => s.name == name);
        public void AddClip(AnimationClip clip, string newName)
        {
            m_States.RemoveAll(s => s.name == newName);
            m_States.Add(new AnimationState { name = newName, clip = clip });
        }
        public AnimationClip GetClip(string name) => this[name]?.clip;

        public bool Play() => clip != null ? Play(clip.name) : m_States.Count > 0 && Play(m_States[0].name);
        public bool Play(string animation)
        {
            var s = this[animation];
            if (s == null && clip != null && clip.name == animation) { s = new AnimationState { name = animation, clip = clip }; m_States.Add(s); }
            if (s == null) return false;
            m_Playing = s;
            m_StartTime = Time.time;
            return true;
        }
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);
        /// <summary>
        /// Starts the clip at once instead of queuing it behind the others, and returns whichever
        /// state is playing afterwards, which is the earlier one if the name is unknown.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers) { Play(animation); return m_Playing; }
        public bool IsPlaying(string name) => isPlaying && m_Playing.name == name;
        public void Stop() => m_Playing = null;
        public void Stop(string name) { if (m_Playing?.name == name) m_Playing = null; }
        public void Rewind() => m_StartTime = Time.time;
        /// <summary>
        /// The name is ignored, so whatever is playing restarts, where Unity rewinds only the named
        /// state.
        /// </summary>
        public void Rewind(string name) => Rewind();
        /// <summary>
        /// Does nothing, where Unity applies the current animation pose to the object.
        /// </summary>
        public void Sample() { }

        public IEnumerator GetEnumerator() => m_States.GetEnumerator();
    }

    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    // Hermite-interpolated curve, as Unity evaluates it (clamped outside the keys).
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { m_Keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set => m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
        public int length => m_Keys.Length;
        public Keyframe this[int index] => m_Keys[index];

        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 0;
            while (m_Keys[i + 1].time < time) i++;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            float dt = b.time - a.time, t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Interp(colorKeys.OrderBy(k => k.time).Select(k => (k.time, k.color)).ToArray(), time, Color.white);
            float a = Interp(alphaKeys.OrderBy(k => k.time).Select(k => (k.time, new Color(k.alpha, 0, 0))).ToArray(), time, Color.white).r;
            return new Color(c.r, c.g, c.b, a);
        }

        static Color Interp((float t, Color c)[] keys, float time, Color fallback)
        {
            if (keys.Length == 0) return fallback;
            if (time <= keys[0].t) return keys[0].c;
            for (int i = 0; i < keys.Length - 1; i++)
                if (time <= keys[i + 1].t)
                    return Color.Lerp(keys[i].c, keys[i + 1].c, (time - keys[i].t) / Math.Max(1e-6f, keys[i + 1].t - keys[i].t));
            return keys[keys.Length - 1].c;
        }
    }
}
