// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and ScriptableObject, as plain C# objects driven by PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        internal bool m_destroyed;
        private string m_name;

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public HideFlags hideFlags { get; set; }
        /// <summary>
        /// Instance IDs come from the runtime's identity hash here, so two live objects can share
        /// one; Unity gives each live object its own ID.
        /// </summary>
        public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && !this); }
        public override int GetHashCode() { return GetInstanceID(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!obj) return;
            if (t > 0f) { PlayerLoop.Schedule(t, () => Destroy(obj)); return; }
            // With no delay the object is destroyed at once, before the next line runs; Unity
            // destroys it only after the current Update loop.
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyComponent();
            else obj.m_destroyed = true;
        }
        public static void DestroyImmediate(Object obj) { Destroy(obj); }
        /// <summary>
        /// Does nothing here; Unity moves the root object into a scene that is kept when another
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return (T)CloneObject(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)CloneObject(original, parent); }
        /// <summary>
        /// worldPositionStays is ignored here; when it is false, Unity places the clone by its
        /// local position under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)CloneObject(original, parent); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)CloneObject(original, null);
            Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
            // Only the position is set; the rotation argument is ignored here, while Unity gives
            // the clone that rotation.
            if (t != null) t.position = position;
            return clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = Instantiate(original, position, rotation);
            Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
            t?.SetParent(parent);
            return clone;
        }
        public static Object Instantiate(Object original) { return CloneObject(original, null); }

        static Object CloneObject(Object original, Transform parent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return go.Clone(parent);
            if (original is Component c)
            {
                var cloneGo = c.gameObject.Clone(parent);
                int index = c.gameObject.m_components.IndexOf(c);
                return cloneGo.m_components[index];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            JsonUtility.CopyFields(original, copy);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.s_all.Where(g => g.activeInHierarchy).SelectMany(g => g.m_components).OfType<T>().ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(string className)
        {
            Type type = JsonUtility.FindType(className);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            return CreateInstance(type);
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            PlayerLoop.Call(so, "Awake");
            PlayerLoop.Call(so, "OnEnable");
            return so;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;
        /// <summary>A template read from JSON: kept inactive, while its copies wake as a prefab's do.</summary>
        internal bool m_isTemplate;
        private Transform m_transform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            s_all.Add(this);
            // Every object gets a RectTransform here; in Unity a new GameObject has a plain
            // Transform.
            m_transform = new RectTransform();
            m_transform.Attach(this);
            m_components.Add(m_transform);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return m_activeSelf && !m_destroyed && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
        }
        public SceneManagement.Scene scene { get; internal set; }

        public void SetActive(bool value)
        {
            if (value == m_activeSelf) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) PropagateActive(activeInHierarchy);
        }

        internal void PropagateActive(bool active)
        {
            foreach (var c in m_components.ToArray())
            {
                if (c is Behaviour b)
                {
                    if (active) { b.EnsureAwake(); if (b.enabled) b.DoEnable(); }
                    else if (b.enabled && b.m_awoken) b.DoDisable();
                }
            }
            foreach (var child in m_transform.Children.ToArray())
                if (child.gameObject.m_activeSelf) child.gameObject.PropagateActive(active);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return m_transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            m_components.Add(c);
            if (c is Behaviour b && activeInHierarchy) { b.EnsureAwake(); if (b.enabled) b.DoEnable(); }
            return c;
        }

        public T GetComponent<T>() { return m_components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return m_components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return m_components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) list.AddRange(m_components.OfType<T>());
            foreach (var child in m_transform.Children) list.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        public bool CompareTag(string value) { return tag == value; }

        public static GameObject Find(string name)
        {
            return s_all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Any string is matched as a tag here; Unity throws for a tag that is not defined in
            // its tag list.
            return s_all.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        /// <summary>
        /// Calls the method on every component of this object that has it; a method that returns
        /// IEnumerator is started as a coroutine. Returns whether any component received it.
        /// </summary>
        public bool SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in m_components.ToArray())
            {
                var method = PlayerLoop.FindMethod(c.GetType(), methodName, value == null ? 0 : 1);
                if (method == null) continue;
                received = true;
                var ps = method.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { PlayerLoop.ConvertArgument(value, ps[0].ParameterType) };
                object result = method.Invoke(c, args);
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name + "!");
            return received;
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // Every level is messaged without requiring a receiver, so options never brings an
            // error here; under RequireReceiver, Unity logs one when nothing in the hierarchy
            // receives the message.
            SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            foreach (var child in m_transform.Children.ToArray()) child.gameObject.BroadcastMessage(methodName, value, options);
        }

        internal void DestroyNow()
        {
            if (m_destroyed) return;
            foreach (var child in m_transform.Children.ToArray()) child.gameObject.DestroyNow();
            bool active = activeInHierarchy;
            foreach (var c in m_components.ToArray())
            {
                if (c is Behaviour b && b.m_awoken)
                {
                    if (active && b.enabled) b.DoDisable();
                    PlayerLoop.Call(b, "OnDestroy");
                }
                c.m_destroyed = true;
            }
            m_transform.SetParent(null);
            m_destroyed = true;
            s_all.Remove(this);
        }

        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name + "(Clone)");
            clone.m_activeSelf = false;
            clone.tag = tag;
            clone.layer = layer;
            clone.transform.SetParent(parent);
            CopyInto(clone);
            clone.SetActive(m_activeSelf || m_isTemplate);
            return clone;
        }

        void CopyInto(GameObject target)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            CollectClone(this, target, map);
            foreach (var pair in map)
                if (pair.Key is Component src) JsonUtility.CopyFields(src, (Component)pair.Value, map);
        }

        static void CollectClone(GameObject source, GameObject target, Dictionary<object, object> map)
        {
            map[source] = target;
            map[source.transform] = target.transform;
            target.transform.CopyTransform(source.transform);
            foreach (var c in source.m_components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Attach(target);
                target.m_components.Add(nc);
                if (nc is Behaviour b) b.m_enabled = ((Behaviour)c).m_enabled;
                map[c] = nc;
            }
            foreach (var child in source.transform.Children)
            {
                var childClone = new GameObject(child.gameObject.name);
                childClone.m_activeSelf = child.gameObject.m_activeSelf;
                childClone.tag = child.gameObject.tag;
                childClone.transform.SetParent(target.transform);
                CollectClone(child.gameObject, childClone, map);
            }
        }
    }

    public class Component : Object
    {
        private GameObject m_gameObject;

        internal void Attach(GameObject go) { m_gameObject = go; }
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject?.transform; } }
        public override string name { get { return m_gameObject?.name; } set { if (m_gameObject != null) m_gameObject.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public bool CompareTag(string value) { return m_gameObject.CompareTag(value); }
        public bool SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            return m_gameObject.SendMessage(methodName, value, options);
        }

        internal virtual void DestroyComponent()
        {
            if (this is Behaviour b && b.m_awoken)
            {
                if (b.enabled && m_gameObject.activeInHierarchy) b.DoDisable();
                PlayerLoop.Call(b, "OnDestroy");
            }
            m_gameObject.m_components.Remove(this);
            m_destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal bool m_awoken;
        internal bool m_started;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                EnsureAwake();
                if (value) DoEnable(); else DoDisable();
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; } }

        internal void EnsureAwake()
        {
            if (m_awoken) return;
            m_awoken = true;
            PlayerLoop.Call(this, "Awake");
        }
        internal void DoEnable()
        {
            PlayerLoop.Register(this);
            PlayerLoop.Call(this, "OnEnable");
        }
        internal void DoDisable()
        {
            PlayerLoop.Unregister(this);
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            PlayerLoop.Call(this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts even on an inactive object here; Unity refuses to start a coroutine on an
            // inactive GameObject and logs an error.
            var co = new Coroutine(this, routine);
            m_coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var method = PlayerLoop.FindMethod(GetType(), methodName, 0);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.Stop(); m_coroutines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in m_coroutines.Where(c => c.Routine == routine).ToArray()) StopCoroutine(co);
        }
        /// <summary>
        /// Stops every coroutine of this behaviour here; Unity stops only those started by that
        /// method name.
        /// </summary>
        public void StopCoroutine(string methodName) { StopAllCoroutines(); }
        public void StopAllCoroutines()
        {
            foreach (var co in m_coroutines.ToArray()) co.Stop();
            m_coroutines.Clear();
        }

        public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { PlayerLoop.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { PlayerLoop.CancelInvoke(this, methodName); }
        public bool IsInvoking(string methodName) { return PlayerLoop.IsInvoking(this, methodName); }
        public bool IsInvoking() { return PlayerLoop.IsInvoking(this, null); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        internal readonly List<Transform> Children = new List<Transform>();

        /// <summary>Serialized, so that a template or scene object in JSON can be placed.</summary>
        [SerializeField] private Vector3 m_Position;
        /// <summary>
        /// position and localPosition are stored apart here, and setting one does not change the
        /// other; in Unity each follows from the other and the parent.
        /// </summary>
        public Vector3 position { get { return m_Position; } set { m_Position = value; } }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 eulerAngles { get; set; }
        public Vector3 localEulerAngles { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// Parent scales are not combined here; Unity's lossyScale multiplies in the scale of every
        /// parent.
        /// </summary>
        public Vector3 lossyScale { get { return localScale; } }
        /// <summary>
        /// These axes ignore rotation here; Unity turns them by the transform's rotation.
        /// </summary>
        public Vector3 right { get { return Vector3.right; } }
        public Vector3 up { get { return Vector3.up; } }
        public Vector3 forward { get { return Vector3.forward; } }

        public Transform parent { get { return m_parent; } set { SetParent(value); } }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public int childCount { get { return Children.Count; } }
        public Transform GetChild(int index) { return Children[index]; }
        public int GetSiblingIndex() { return m_parent == null ? 0 : m_parent.Children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            m_parent.Children.Remove(this);
            m_parent.Children.Insert(Math.Clamp(index, 0, m_parent.Children.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        /// <summary>
        /// With worldPositionStays true, neither position is changed here; Unity keeps the world
        /// position but recomputes localPosition against the new parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (m_parent == newParent) return;
            m_parent?.Children.Remove(this);
            m_parent = newParent;
            newParent?.Children.Add(this);
            // Kept local: the object stands at its local position from the new parent.
            if (!worldPositionStays && newParent != null) m_Position = newParent.position + localPosition;
        }
        public void DetachChildren() { foreach (var c in Children.ToArray()) c.SetParent(null); }
        public Transform Find(string n)
        {
            string[] parts = n.Split('/');
            Transform current = this;
            foreach (var part in parts)
            {
                current = current.Children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }
        public Transform FindChild(string n) { return Find(n); }
        public bool IsChildOf(Transform other) { for (var t = this; t != null; t = t.m_parent) if (t == other) return true; return false; }
        /// <summary>
        /// Adds to position and localPosition along world axes; Unity by default moves along the
        /// transform's own rotated axes.
        /// </summary>
        public void Translate(Vector3 delta) { position += delta; localPosition += delta; }
        /// <summary>
        /// Only eulerAngles changes here, so rotation stays as it was; Unity turns the whole
        /// rotation.
        /// </summary>
        public void Rotate(Vector3 euler) { eulerAngles += euler; }
        public void LookAt(Transform target) { }
        /// <summary>
        /// Only adds position here, ignoring the rotation and scale that Unity's TransformPoint and
        /// InverseTransformPoint also apply.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) { return position + p; }
        public Vector3 InverseTransformPoint(Vector3 p) { return p - position; }
        public IEnumerator GetEnumerator() { return Children.ToList().GetEnumerator(); }

        internal void CopyTransform(Transform other)
        {
            position = other.position; localPosition = other.localPosition; localScale = other.localScale;
            eulerAngles = other.eulerAngles; localEulerAngles = other.localEulerAngles;
            rotation = other.rotation; localRotation = other.localRotation;
            if (this is RectTransform r && other is RectTransform o) r.CopyRect(o);
        }
    }
}
