// Stand-in for the Unity engine's JsonUtility: reads and writes the serialized fields of an object
// (public fields and [SerializeField] private ones, as Unity serializes them). A field that holds
// an engine object is read from a nested object naming a template's components and fields, which
// becomes an inactive GameObject whose copies are active, as a prefab's (where a component field of the template names a component type, it
// is that component of the template's own object, and a component's own settings may so name a
// component of its own object, added when missing); art (Sprite, Texture, AudioClip, Material) is a
// blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Reads and writes an object's serialized fields through System.Text.Json. Unlike Unity's
    /// JsonUtility, which never creates GameObjects or assets while reading, this stub builds
    /// inactive template GameObjects from nested objects and makes blank named assets from strings.
    /// So its handling of engine-object fields shows nothing about the real class. Between reads,
    /// the two static fields track the template being filled and the component's own object.
    /// </summary>
    public static class JsonUtility
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The template object whose components are being filled.</summary>
        static GameObject s_template;
        /// <summary>The object of the component whose own settings are being read.</summary>
        static GameObject s_own;

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return Write(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = Activator.CreateInstance(type, true);
            Overwrite(JsonNode.Parse(json) as JsonObject, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            // A component's own fields may name a component type of its own object (added there when
            // missing, as the scene object holds it).
            var outer = s_template;
            if (outer == null && objectToOverwrite is Component own) s_template = s_own = own.gameObject;
            Overwrite(JsonNode.Parse(json) as JsonObject, objectToOverwrite);
            s_template = outer;
            if (outer == null) s_own = null;
        }

        /// <summary>The fields Unity would serialize on this type, base classes first.</summary>
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(System.NonSerializedAttribute))) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
                }
        }

        static void Overwrite(JsonObject json, object target)
        {
            if (json == null) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                JsonNode node;
                if (!json.TryGetPropertyValue(f.Name, out node))
                {
                    var old = f.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().FirstOrDefault(a => json.ContainsKey(a.oldName));
                    if (old == null) continue;
                    node = json[old.oldName];
                }
                f.SetValue(target, Read(node, f.FieldType, f.GetValue(target)));
            }
        }

        static object Read(JsonNode node, Type type, object existing)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (type.IsEnum)
            {
                // Enum names are accepted here, with "|" standing in for commas between flags, but
                // Unity's JsonUtility writes and reads enums only as numbers.
                if (node.GetValueKind() == JsonValueKind.String) return Enum.Parse(type, node.GetValue<string>().Replace("|", ","), true);
                return Enum.ToObject(type, node.GetValue<long>());
            }
            if (type == typeof(bool)) return node.GetValueKind() == JsonValueKind.True || (node.GetValueKind() == JsonValueKind.Number && node.GetValue<double>() != 0);
            if (type == typeof(float) || type == typeof(double))
                return Convert.ChangeType(double.Parse(node.ToJsonString().Trim('"'), CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(decimal.Parse(node.ToJsonString().Trim('"'), NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type)) return ReadObjectReference(node, type);
            if (type.IsArray)
            {
                var arr = node.AsArray();
                var result = Array.CreateInstance(type.GetElementType(), arr.Count);
                for (int i = 0; i < arr.Count; i++) result.SetValue(Read(arr[i], type.GetElementType(), null), i);
                return result;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in node.AsArray()) list.Add(Read(item, type.GetGenericArguments()[0], null));
                return list;
            }
            if (node is JsonObject obj)
            {
                object target = existing ?? (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
                Overwrite(obj, target);
                return target;
            }
            return existing;
        }

        /// <summary>
        /// A string names a blank placeholder asset, or within a template a component type of the
        /// template's own object or, after a child's path, of that child ("Title/UnityEngine.UI.Text"),
        /// and a child's path for a GameObject; an object {"name", "components": {Type: {fields}},
        /// "children": [...]} is a template GameObject, made inactive so it wakes only when instantiated.
        /// </summary>
        static object ReadObjectReference(JsonNode node, Type type)
        {
            // A string or nested object in an engine-object field is resolved here, where Unity's
            // JsonUtility would expect an instance ID instead.
            if (node.GetValueKind() == JsonValueKind.String)
            {
                string name = node.GetValue<string>();
                GameObject holder = s_template;
                int slash = name.LastIndexOf('/');
                if (holder != null && (slash >= 0 || type == typeof(GameObject)))
                {
                    Transform child = holder.transform.Find(type == typeof(GameObject) ? name : name.Substring(0, slash));
                    holder = child != null ? child.gameObject : null;
                    if (type == typeof(GameObject)) return holder;
                    name = name.Substring(slash + 1);
                }
                if (typeof(Component).IsAssignableFrom(type))
                {
                    var found = holder != null ? holder.GetComponent(FindType(name) ?? type) : null;
                    return found == null && holder != null && holder == s_own ? holder.AddComponent(FindType(name) ?? type) : found;
                }
                if (type == typeof(GameObject)) return null;
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = node.GetValue<string>();
                return asset;
            }
            if (!(node is JsonObject obj)) return null;
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
                Overwrite(obj, asset);
                return asset;
            }
            var go = BuildTemplate(obj, null);
            // "active": true marks an object of the scene rather than a template: it wakes once its
            // fields are filled.
            go.SetActive(obj["active"] is JsonValue active && active.GetValue<bool>());
            go.m_isTemplate = obj["active"] == null;
            return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
        }

        static GameObject BuildTemplate(JsonObject obj, Transform parent)
        {
            var go = new GameObject((string)obj["name"] ?? "Template");
            if (parent == null) go.SetActive(false);
            go.transform.SetParent(parent);
            if (obj["active"] is JsonValue active && !active.GetValue<bool>()) go.SetActive(false);
            var pending = new List<(Component, JsonObject)>();
            if (obj["components"] is JsonObject components)
                foreach (var pair in components)
                {
                    var type = FindType(pair.Key) ?? throw new ArgumentException("Unknown component type " + pair.Key);
                    var c = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
                    pending.Add((c, pair.Value as JsonObject));
                }
            if (obj["children"] is JsonArray children)
                foreach (var child in children) BuildTemplate(child as JsonObject, go.transform);
            var outer = s_template;
            s_template = go;
            foreach (var (c, fields) in pending) Overwrite(fields, c);
            s_template = outer;
            return go;
        }

        public static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(name) ?? asm.GetTypes().FirstOrDefault(x => x.Name == name || x.FullName == name);
                if (t != null) return t;
            }
            return null;
        }

        static JsonNode Write(object value, Type type)
        {
            // A null field of a serializable class type is written as null here, whereas Unity
            // never writes null for such a field and writes an object with default values instead.
            if (value == null) return type == typeof(string) ? JsonValue.Create("") : null;
            switch (value)
            {
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case decimal m: return JsonValue.Create(m);
                case long l: return JsonValue.Create(l);
                case ulong ul: return JsonValue.Create(ul);
                // Unity writes an engine object reference as an object holding its instanceID, but
                // this stub writes only the bare number, or 0 for a destroyed object.
                case Object o: return JsonValue.Create(o ? o.GetInstanceID() : 0);
            }
            if (type.IsPrimitive) return JsonValue.Create(Convert.ToInt64(value));
            if (value is IList list)
            {
                var arr = new JsonArray();
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                foreach (var item in list) arr.Add(Write(item, element));
                return arr;
            }
            var obj = new JsonObject();
            foreach (var f in SerializedFields(value.GetType())) obj[f.Name] = Write(f.GetValue(value), f.FieldType);
            return obj;
        }

        /// <summary>Copies serialized fields for Instantiate: references into the cloned hierarchy follow the map.</summary>
        internal static void CopyFields(object source, object target, IDictionary<object, object> map = null)
        {
            foreach (var f in SerializedFields(source.GetType())) f.SetValue(target, CloneValue(f.GetValue(source), map));
        }

        static object CloneValue(object value, IDictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object o) return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            if (!value.GetType().IsSerializable && !value.GetType().IsValueType) return value;
            var clone = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
