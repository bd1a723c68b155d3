// Stand-in for the Unity engine's animation: Animator keeps the parameters and triggers set on it
// and the state it was told to play (a state lasts one second of simulated time, its
// normalizedTime counting from 0 to 1 and on); Animation and AnimationCurve are plain holders.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_StartTime;
        internal float m_Length;
        internal float m_Speed;

        public bool IsName(string name) { return m_Name != null && (m_Name == name || m_Name.EndsWith("." + name) || name.EndsWith("." + m_Name)); }
        public int shortNameHash { get { return Animator.StringToHash(m_Name ?? ""); } }
        public int fullPathHash { get { return shortNameHash; } }
        public float length { get { return m_Length; } }
        public float normalizedTime { get { return m_Length > 0f ? (Time.time - m_StartTime) * m_Speed / m_Length : 0f; } }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        private readonly Dictionary<int, string> m_Names = new Dictionary<int, string>();
        private AnimatorStateInfo m_State;

        [SerializeField] private RuntimeAnimatorController m_Controller;
        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name) { return name.GetHashCode(); }

        int Key(string name) { int id = StringToHash(name); m_Names[id] = name; return id; }
        T Get<T>(int id) { object v; return m_Parameters.TryGetValue(id, out v) && v is T t ? t : default(T); }

        public void SetTrigger(string name) { m_Parameters[Key(name)] = true; }
        public void SetTrigger(int id) { m_Parameters[id] = true; }
        public void ResetTrigger(string name) { m_Parameters[Key(name)] = false; }
        public void ResetTrigger(int id) { m_Parameters[id] = false; }
        public void SetBool(string name, bool value) { m_Parameters[Key(name)] = value; }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { m_Parameters[Key(name)] = value; }
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { m_Parameters[Key(name)] = value; }
        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            m_State = new AnimatorStateInfo { m_Name = stateName, m_Length = 1f, m_Speed = speed, m_StartTime = Time.time - normalizedTime };
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            string name;
            Play(m_Names.TryGetValue(stateNameHash, out name) ? name : stateNameHash.ToString(), layer, normalizedTime);
        }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1) { Play(stateName, layer); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_State; }
        public void Rebind() { m_Parameters.Clear(); m_State = default(AnimatorStateInfo); }
        public void Update(float deltaTime) { }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        [SerializeField] private float m_Length = 1f;
        public float length { get { return m_Length; } }
    }

    /// <summary>The legacy Animation component: remembers the clip it is playing, for a clip's length.</summary>
    public sealed class Animation : Behaviour
    {
        [SerializeField] private AnimationClip m_Clip;
        private string m_Playing;
        private float m_Until;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { return m_Playing != null && (wrapMode == WrapMode.Loop || Time.time < m_Until); } }
        public bool Play() { return Play(m_Clip != null ? m_Clip.name : ""); }
        public bool Play(string animation)
        {
            m_Playing = animation;
            m_Until = Time.time + (m_Clip != null ? m_Clip.length : 0f);
            return true;
        }
        public bool IsPlaying(string name) { return isPlaying && m_Playing == name; }
        public void Stop() { m_Playing = null; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>A curve of keys, evaluated by straight lines between them.</summary>
    [System.Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public int length { get { return keys.Length; } }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) { return Linear(timeStart, valueStart, timeEnd, valueEnd); }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Length - 1].value;
        }
    }
}
