// Stand-in for the Unity engine's Java bridge (AndroidJavaObject, AndroidJNIHelper). There is no
// Java here: a stand-in registers a C# object under the Java class name it plays, and calls reach
// that object's methods by name. A class nobody registered is logged and answers default values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private static readonly Dictionary<string, Func<object[], object>> s_factories = new Dictionary<string, Func<object[], object>>();
        private static readonly List<object> s_raw = new List<object> { null };

        private readonly string m_className;
        private readonly object m_target;

        /// <summary>Makes `new AndroidJavaObject(className, args)` build its object with the factory.</summary>
        public static void Register(string className, Func<object[], object> factory) { s_factories[className] = factory; }

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
            Func<object[], object> factory;
            if (s_factories.TryGetValue(className, out factory)) m_target = factory(args);
            else Debug.LogWarning("AndroidJavaObject: no class " + className);
        }

        internal AndroidJavaObject(object target) { m_target = target; m_className = target?.GetType().Name; }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(methodName, args)); }

        /// <summary>A handle to the object for AndroidJNIHelper, as Unity's raw JNI pointer.</summary>
        public IntPtr GetRawObject()
        {
            lock (s_raw) { s_raw.Add(m_target); return new IntPtr(s_raw.Count - 1); }
        }

        internal static object FromRaw(IntPtr raw) { lock (s_raw) return s_raw[(int)raw]; }

        object Invoke(string methodName, object[] args)
        {
            if (m_target == null)
            {
                Debug.LogWarning("AndroidJavaObject " + m_className + ": " + methodName + " not called, no such class");
                return null;
            }
            args = args ?? new object[0];
            var method = m_target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == methodName && Fits(m.GetParameters(), args));
            if (method == null)
            {
                Debug.LogWarning("AndroidJavaObject " + m_className + ": no method " + methodName);
                return null;
            }
            try { return method.Invoke(method.IsStatic ? null : m_target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        static bool Fits(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length) return false;
            for (int i = 0; i < ps.Length; i++)
            {
                var t = ps[i].ParameterType;
                if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }

        static T Wrap<T>(object value)
        {
            if (value == null) return default(T);
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)(value as AndroidJavaObject ?? new AndroidJavaObject(value));
            return (T)value;
        }
    }

    public static class AndroidJNIHelper
    {
        /// <summary>The array behind a raw handle from AndroidJavaObject.GetRawObject.</summary>
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
        {
            return (ArrayType)AndroidJavaObject.FromRaw(array);
        }
    }
}
