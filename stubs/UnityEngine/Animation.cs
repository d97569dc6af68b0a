// Stand-in for the Unity engine: Animator, Animation, AnimationCurve (real evaluation), Keyframe, Gradient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public void SetTrigger(string name) => m_Params[name] = true;
        /// <summary>
        /// The id is turned into its decimal text, so a hashed id and the name it came from reach
        /// different entries here. In Unity, both address the same parameter.
        /// </summary>
        public void SetTrigger(int id) => SetTrigger(id.ToString());
        public void ResetTrigger(string name) => m_Params.Remove(name);
        public void SetBool(string name, bool value) => m_Params[name] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => m_Params[name] = value;
        public float GetFloat(string name) => m_Params.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => m_Params[name] = value;
        public int GetInteger(string name) => m_Params.TryGetValue(name, out var v) && v is int i ? i : 0;
        /// <summary>
        /// Play only records the state name under the key "$state". Unlike Unity, no state machine
        /// runs: Rebind and Update do nothing, so parameters are stored and read back but never
        /// drive any motion.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => m_Params["$state"] = stateName;
        public void Rebind() { }
        public void Update(float deltaTime) { }
        /// <summary>
        /// This uses string.GetHashCode, which on .NET Core can differ from one process to the
        /// next. Unity's StringToHash gives the same id for a name on every run, so ids saved or
        /// shared between runs will not match here.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
    }
    public class RuntimeAnimatorController : Object { }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public sealed class AnimationState
    {
        public string name { get; set; }
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float normalizedSpeed { get; set; }
        public float length { get; set; }
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationClip clip { get; set; }
    }
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public float frameRate { get; set; } = 60f;
        /// <summary>
        /// Only length grows, to the last key's time, and the curve itself is not kept or bound to
        /// any property, unlike Unity.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { length = Math.Max(length, curve.length > 0 ? curve[curve.length - 1].time : 0f); }
    }
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => m_States.Values.Any(s => s.enabled);
        public AnimationState this[string name] => m_States.TryGetValue(name, out var s) ? s : null;
        public void AddClip(AnimationClip clip, string newName) => m_States[newName] = new AnimationState { name = newName, clip = clip, length = clip.length };
        public void RemoveClip(string clipName) => m_States.Remove(clipName);
        public int GetClipCount() => m_States.Count;
        public bool Play() => clip != null && Play(clip.name);
        /// <summary>
        /// Other playing states stay enabled here. Unity's Play(name) by default stops the other
        /// animations in the same layer, and since Sample does nothing and time never advances, a
        /// state stays enabled until Stop is called.
        /// </summary>
        public bool Play(string animation) { if (!m_States.TryGetValue(animation, out var s)) return false; s.enabled = true; s.time = 0; return true; }
        public void Stop() { foreach (var s in m_States.Values) s.enabled = false; }
        public void Stop(string name) { if (m_States.TryGetValue(name, out var s)) s.enabled = false; }
        public bool IsPlaying(string name) => m_States.TryGetValue(name, out var s) && s.enabled;
        public void Sample() { }
        public IEnumerator GetEnumerator() => m_States.Values.GetEnumerator();
    }

    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public float inWeight { get; set; }
        public float outWeight { get; set; }
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) : this() { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get => m_Keys.ToArray(); set { m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); } }
        public Keyframe this[int index] => m_Keys[index];
        public int length => m_Keys.Count;
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            if (m_Keys.Any(k => k.time == key.time)) return -1;
            m_Keys.Add(key); m_Keys = m_Keys.OrderBy(k => k.time).ToList();
            return m_Keys.IndexOf(key);
        }
        public int MoveKey(int index, Keyframe key) { m_Keys.RemoveAt(index); return AddKey(key); }
        public void RemoveKey(int index) => m_Keys.RemoveAt(index);
        /// <summary>
        /// This does nothing in this stub. Unity recomputes the key's tangents here, so keys keep
        /// whatever tangents they were given.
        /// </summary>
        public void SmoothTangents(int index, float weight) { }
        /// <summary>
        /// preWrapMode and postWrapMode are ignored: a time outside the keys always clamps to the
        /// first or last value. Unity loops or ping-pongs there when those modes ask for it.
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[^1].time) return m_Keys[^1].value;
            int i = m_Keys.FindIndex(k => k.time > time) - 1;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            float dt = b.time - a.time, t = (time - a.time) / dt;
            // cubic Hermite with the keys' tangents
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
            float m0 = float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent) ? 0 : a.outTangent, m1 = float.IsInfinity(b.inTangent) ? 0 : b.inTangent;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            return h00 * a.value + h10 * dt * m0 + h01 * b.value + h11 * dt * m1;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeStart == timeEnd ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
    }

    public enum GradientMode { Blend, Fixed, PerceptualBlend }
    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable] public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_Colors.Clone(); set => m_Colors = value.OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_Alphas.Clone(); set => m_Alphas = value.OrderBy(k => k.time).ToArray(); }
        public GradientMode mode { get; set; }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
        public Color Evaluate(float time)
        {
            Color c = Sample(m_Colors.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            c.a = Sample(m_Alphas.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), time).x;
            return c;
        }
        Vector4 Sample((float t, Vector4 v)[] keys, float time)
        {
            if (keys.Length == 0) return Vector4.one;
            if (time <= keys[0].t) return keys[0].v;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].t)
                {
                    // PerceptualBlend falls through to a plain linear Lerp here, while Unity
                    // blends that mode in a perceptual colour space.
                    if (mode == GradientMode.Fixed) return keys[i].v;
                    return Vector4.Lerp(keys[i - 1].v, keys[i].v, (time - keys[i - 1].t) / (keys[i].t - keys[i - 1].t));
                }
            return keys[^1].v;
        }
    }
}
