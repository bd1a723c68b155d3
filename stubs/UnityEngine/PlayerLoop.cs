// Stand-in for the Unity engine's frame loop: lifecycle messages (Start, Update, LateUpdate),
// coroutines, Invoke and delayed calls. player/ and the tests drive it one frame at a time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        private static readonly List<(MonoBehaviour owner, string method, float time, float repeat)> s_invokes = new List<(MonoBehaviour, string, float, float)>();
        private static readonly List<(float time, Action action)> s_scheduled = new List<(float, Action)>();
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Set by Application.Quit; the driver stops its loop when it sees it.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static void Register(Behaviour b) { if (!s_behaviours.Contains(b)) s_behaviours.Add(b); }
        internal static void Unregister(Behaviour b) { s_behaviours.Remove(b); }

        /// <summary>Finds an instance method by name taking at most one parameter, as Unity's messages do.</summary>
        public static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            return s_methods.GetOrAdd((type, name, argCount), key =>
            {
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    var candidates = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).Where(m => m.Name == key.Item2 && !m.IsGenericMethodDefinition).ToList();
                    var exact = candidates.FirstOrDefault(m => m.GetParameters().Length == key.Item3)
                        ?? candidates.FirstOrDefault(m => m.GetParameters().Length <= 1);
                    if (exact != null) return exact;
                }
                return null;
            });
        }

        /// <summary>Converts a typed or sent argument to a method's parameter type.</summary>
        public static object ConvertArgument(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value);
            if (value is string point && (type == typeof(Vector2) || type == typeof(Vector3)))
            {
                // A typed point: "x,y" or "x,y,z".
                float[] xyz = point.Split(',').Select(c => float.Parse(c, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                var vector = new Vector3(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0f);
                return type == typeof(Vector2) ? (object)new Vector2(vector.x, vector.y) : vector;
            }
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static void Call(object target, string message, params object[] args)
        {
            var method = FindMethod(target.GetType(), message, args.Length);
            if (method == null || method.GetParameters().Length != args.Length) return;
            try
            {
                var result = method.Invoke(target, args.Length == 0 ? null : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Runs one frame of deltaTime seconds: Start, Update, coroutines, Invoke, LateUpdate.</summary>
        public static void RunFrame(float deltaTime)
        {
            // Unlike Unity, this loop never sends FixedUpdate. A coroutine that yields
            // WaitForFixedUpdate matches no case in Waiting, so it simply resumes on the next
            // frame's coroutine pass.
            Time.Advance(deltaTime);
            foreach (var b in s_behaviours.ToArray())
            {
                if (!b.m_started && Alive(b)) { b.m_started = true; Call(b, "Start"); }
            }
            foreach (var b in s_behaviours.ToArray()) if (Alive(b)) Call(b, "Update");
            RunInvokes();
            foreach (var b in s_behaviours.OfType<MonoBehaviour>().ToArray())
            {
                if (!Alive(b)) continue;
                foreach (var co in b.m_coroutines.ToArray())
                {
                    if (co.Finished) { b.m_coroutines.Remove(co); continue; }
                    if (!co.WaitsForEndOfFrame) co.Step();
                }
            }
            foreach (var b in s_behaviours.ToArray()) if (Alive(b)) Call(b, "LateUpdate");
            foreach (var b in s_behaviours.OfType<MonoBehaviour>().ToArray())
                foreach (var co in b.m_coroutines.ToArray()) if (co.WaitsForEndOfFrame && !co.Finished) co.Step();
            Time.frameCount++;
        }

        static bool Alive(Behaviour b) { return b && b.isActiveAndEnabled; }

        static void RunInvokes()
        {
            float now = Time.time;
            foreach (var s in s_scheduled.Where(s => s.time <= now).ToArray()) { s_scheduled.Remove(s); s.action(); }
            foreach (var inv in s_invokes.ToArray())
            {
                if (inv.time > now || !s_invokes.Contains(inv)) continue;
                s_invokes.Remove(inv);
                if (!inv.owner) continue;
                if (inv.repeat > 0f) s_invokes.Add((inv.owner, inv.method, inv.time + inv.repeat, inv.repeat));
                if (inv.owner.isActiveAndEnabled || inv.repeat <= 0f) Call(inv.owner, inv.method);
            }
        }

        internal static void Schedule(float delay, Action action) { s_scheduled.Add((Time.time + delay, action)); }
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) { s_invokes.Add((owner, method, Time.time + time, repeat)); }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { s_invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return s_invokes.Any(i => i.owner == owner && (method == null || i.method == method)); }

        /// <summary>Sends a lifecycle message (OnApplicationFocus, OnApplicationPause, OnApplicationQuit) to every live behaviour.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in s_behaviours.ToArray()) if (b) Call(b, message, args);
        }

        /// <summary>Destroys every object and forgets all state, so a new start begins clean.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_all.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            GameObject.s_all.Clear();
            s_behaviours.Clear();
            s_invokes.Clear();
            s_scheduled.Clear();
            QuitRequested = false;
            Time.ResetClock();
            Resources.ClearCache();
            SceneManagement.SceneManager.ResetScenes();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private readonly MonoBehaviour m_owner;
        private object m_waitFor;
        internal readonly IEnumerator Routine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; Routine = routine; m_stack.Push(routine); }
        internal bool Finished { get { return m_stack.Count == 0; } }
        internal bool WaitsForEndOfFrame { get { return m_waitFor is WaitForEndOfFrame; } }
        internal void Stop() { m_stack.Clear(); }

        internal void Step()
        {
            if (!Waiting()) Advance();
        }

        bool Waiting()
        {
            switch (m_waitFor)
            {
                case null: return false;
                case WaitForSeconds w: if (Time.time < w.Until) return true; break;
                case WaitForSecondsRealtime w: if (Time.realtimeSinceStartup < w.Until) return true; break;
                case Coroutine c: if (!c.Finished) return true; break;
                case CustomYieldInstruction c: if (c.keepWaiting) return true; break;
                case AsyncOperation op: if (!op.isDone) return true; break;
            }
            m_waitFor = null;
            return false;
        }

        void Advance()
        {
            while (m_stack.Count > 0)
            {
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_stack.Clear(); return; }
                // The step may have stopped this coroutine (its owner destroyed).
                if (m_stack.Count == 0) return;
                if (!moved) { m_stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { m_stack.Push(nested); continue; }
                if (current is WaitForSeconds w) w.Until = Time.time + w.Seconds;
                if (current is WaitForSecondsRealtime r) r.Until = Time.realtimeSinceStartup + r.Seconds;
                m_waitFor = current;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        internal float Until;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    /// <summary>
    /// In Unity this class derives from CustomYieldInstruction. Here it is a plain YieldInstruction
    /// that Coroutine.Waiting checks against realtimeSinceStartup.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;
        internal float Until;
        public WaitForSecondsRealtime(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress jumps straight from 0 to 1 here, while Unity reports values in between. Nothing
        /// in this class reads allowSceneActivation or priority.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
