// Stand-in for the Unity engine's animation. No controller or clip is written, so Animator keeps
// the parameters and triggers set on it and the state it was told to play, or else the default
// state its data names (a state lasts one second of simulated time, its normalizedTime counting
// from 0 up past 1); on an animator whose data names no states, a trigger plays the state of the
// trigger's name. When a played state ends, the components of the animator's object that have an
// OnAnimationComplete(Animator, AnimatorStateInfo, int) method are told once, as the game's state
// machine behaviours tell its listeners. Animation plays its clip for the clip's length;
// AnimationCurve runs straight lines between its keys.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_StartTime;
        internal float m_Length;
        internal float m_Speed;

        public bool IsName(string name) { return m_Name != null && m_Name == name; }
        /// <summary>Zero when no state has been played (and for "no next state").</summary>
        public int fullPathHash { get { return m_Name == null ? 0 : Animator.StringToHash(m_Name); } }
        public bool loop { get { return false; } }
        public float normalizedTime { get { return m_Length > 0f ? (Time.time - m_StartTime) * m_Speed / m_Length : 0f; } }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        private AnimatorStateInfo m_State;
        /// <summary>Whether the end of the current state has been told (or there is none).</summary>
        private bool m_Told = true;
        /// <summary>The state its controller enters first; empty unless the data names one.</summary>
        [SerializeField] private string m_DefaultState;

        public float speed { get; set; } = 1f;

        void Awake() { if (!string.IsNullOrEmpty(m_DefaultState)) Play(m_DefaultState); }

        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        /// <summary>A stable hash of the name (remembered, so a state played by hash keeps its name).</summary>
        public static int StringToHash(string name)
        {
            int hash = 0;
            foreach (char c in name) hash = unchecked(hash * 31 + c);
            lock (s_Names) s_Names[hash] = name;
            return hash;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            m_Parameters[id] = true;
            if (string.IsNullOrEmpty(m_DefaultState)) Play(id);
        }
        public void ResetTrigger(string name) { m_Parameters[StringToHash(name)] = false; }
        public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
        public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
        /// <summary>A bool or trigger parameter, as Unity reads both.</summary>
        public bool GetBool(string name) { object v; return m_Parameters.TryGetValue(StringToHash(name), out v) && v is bool b && b; }
        public float GetFloat(string name) { object v; return m_Parameters.TryGetValue(StringToHash(name), out v) && v is float f ? f : 0f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            m_State = new AnimatorStateInfo { m_Name = stateName, m_Length = 1f, m_Speed = speed, m_StartTime = Time.time - normalizedTime };
            m_Told = false;
        }

        void Update()
        {
            if (m_Told || m_State.normalizedTime < 1f) return;
            m_Told = true;
            foreach (var component in GetComponents<Component>()) PlayerLoop.Call(component, "OnAnimationComplete", this, m_State, 0);
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            string name;
            lock (s_Names) if (!s_Names.TryGetValue(stateNameHash, out name)) name = stateNameHash.ToString();
            Play(name, layer, normalizedTime);
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_State; }
        /// <summary>States change at once here, so there is never a transition to a next state.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        /// <summary>Whether the animator has woken on an active object, as Unity initialises it then.</summary>
        public bool isInitialized { get { return m_awoken; } }
        /// <summary>State machine behaviours live in a controller's states; none are written here.</summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour { return null; }
        public void StopPlayback() { }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] private float m_Length = 1f;
        public float length { get { return m_Length; } }
    }

    /// <summary>The legacy Animation component: Play runs its clip for the clip's length.</summary>
    public sealed class Animation : Behaviour
    {
        [SerializeField] private AnimationClip m_Clip;
        private float m_Until = float.NegativeInfinity;

        public bool isPlaying { get { return Time.time < m_Until; } }
        public bool Play()
        {
            if (m_Clip == null) return false;
            m_Until = Time.time + m_Clip.length;
            return true;
        }
    }

    [System.Serializable]
    public struct Keyframe
    {
        public float time, value;
    }

    [System.Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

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
