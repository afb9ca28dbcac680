// Stands in for Unity's engine API: its serializer rules (public and [SerializeField] fields, defaults for strings, lists and plain classes), read from JSON with Newtonsoft.Json.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class UnitySerializer
    {
        private const BindingFlags k_declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly s_engine = typeof(Object).Assembly;
        private static readonly HashSet<Type> s_core = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform),
            typeof(RectTransform), typeof(GameObject), typeof(ScriptableObject), typeof(object), typeof(ValueType),
        };
        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        private static JsonSerializer s_serializer;

        internal static bool IsEngineType(Type type)
        {
            return type.Assembly == s_engine;
        }

        internal static bool IsCore(Type type)
        {
            return s_core.Contains(type);
        }

        internal static JsonSerializer Serializer
        {
            get
            {
                if (s_serializer == null)
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.ContractResolver = new UnityContractResolver();
                    settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
                    settings.Converters.Add(new ObjectReferenceConverter());
                    settings.Converters.Add(new UnityEventConverter());
                    settings.Error = (sender, args) =>
                    {
                        Debug.LogWarning("JSON value skipped at " + args.ErrorContext.Path + ": " + args.ErrorContext.Error.Message);
                        args.ErrorContext.Handled = true;
                    };
                    s_serializer = JsonSerializer.Create(settings);
                }
                return s_serializer;
            }
        }

        internal static Type FindType(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_types)
            {
                string key = baseType.FullName + "|" + name;
                if (s_types.TryGetValue(key, out Type cached))
                {
                    return cached;
                }
                Type found = Search(name, baseType);
                if (found == null)
                {
                    LoadReferencedAssemblies();
                    found = Search(name, baseType);
                }
                s_types[key] = found;
                return found;
            }
        }

        private static void LoadReferencedAssemblies()
        {
            HashSet<string> seen = new HashSet<string>();
            Queue<Assembly> queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly a in queue)
            {
                seen.Add(a.GetName().Name);
            }
            while (queue.Count > 0)
            {
                foreach (AssemblyName reference in queue.Dequeue().GetReferencedAssemblies())
                {
                    if (!seen.Add(reference.Name))
                    {
                        continue;
                    }
                    try
                    {
                        queue.Enqueue(Assembly.Load(reference));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static Type Search(string name, Type baseType)
        {
            Type found = null;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                found = a.GetType(name, false);
                if (found != null && baseType.IsAssignableFrom(found))
                {
                    break;
                }
                found = null;
            }
            if (found == null)
            {
                string shortName = name.Replace('+', '.');
                foreach (Assembly a in assemblies)
                {
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (Type t in types)
                    {
                        if (t != null && baseType.IsAssignableFrom(t) && (t.Name == name || (t.FullName != null && t.FullName.Replace('+', '.') == shortName)))
                        {
                            found = t;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>The fields Unity would serialize: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type; base classes included.</summary>
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out List<FieldInfo> list))
                {
                    return list;
                }
                list = new List<FieldInfo>();
                HashSet<string> names = new HashSet<string>();
                for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
                {
                    bool engine = IsEngineType(t);
                    foreach (FieldInfo f in t.GetFields(k_declared))
                    {
                        if (f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            continue;
                        }
                        if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !IsSerializableType(f.FieldType)))
                        {
                            continue;
                        }
                        if (names.Add(f.Name))
                        {
                            list.Add(f);
                        }
                    }
                }
                s_fields[type] = list;
                return list;
            }
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(t.GetGenericArguments()[0]);
            }
            if (IsEngineType(t) && t.IsValueType)
            {
                return true;
            }
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition || t.IsPointer)
            {
                return false;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                return false;
            }
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static bool IsSerializableElement(Type t)
        {
            return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
        }

        /// <summary>Unity never leaves a serialized string, array, list or plain serializable class null.</summary>
        internal static void FillDefaults(object target)
        {
            FillDefaults(target, 0);
        }

        private static void FillDefaults(object target, int depth)
        {
            if (target == null || depth > 7 || IsEngineType(target.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.FieldType.IsValueType || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    continue;
                }
                object value = CreateDefault(f.FieldType);
                if (value != null)
                {
                    FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        internal static object CreateDefault(Type t)
        {
            if (t == typeof(string))
            {
                return string.Empty;
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (t.IsAbstract || t.IsInterface)
            {
                return null;
            }
            return NewInstance(t);
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Fills the target's fields from a JSON object; returns the names that the JSON set.</summary>
        internal static HashSet<string> Populate(object target, JObject json)
        {
            HashSet<string> keys = new HashSet<string>();
            JsonObjectContract contract = Serializer.ContractResolver.ResolveContract(target.GetType()) as JsonObjectContract;
            foreach (JProperty p in json.Properties())
            {
                if (p.Name.StartsWith("$") || p.Name == "type" || p.Name == "enabled")
                {
                    continue;
                }
                keys.Add(p.Name);
                if (contract != null && contract.Properties.GetClosestMatchProperty(p.Name) == null)
                {
                    Debug.LogWarning("JSON field '" + p.Name + "' has no match on " + target.GetType().Name);
                }
            }
            using (JsonReader reader = json.CreateReader())
            {
                Serializer.Populate(reader, target);
            }
            return keys;
        }

        /// <summary>An object's serialized fields as JSON; engine objects inside it are written as their names.</summary>
        internal static JObject ToJObject(object value)
        {
            JObject json = new JObject();
            JsonObjectContract contract = (JsonObjectContract)Serializer.ContractResolver.ResolveContract(value.GetType());
            foreach (JsonProperty property in contract.Properties)
            {
                if (property.Readable && !property.Ignored)
                {
                    object v = property.ValueProvider.GetValue(value);
                    json[property.PropertyName] = v == null ? JValue.CreateNull() : JToken.FromObject(v, Serializer);
                }
            }
            return json;
        }

        internal static object ToObject(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return token.ToObject(type, Serializer);
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(Object).IsAssignableFrom(objectType))
                {
                    return CreateObjectContract(objectType);
                }
                return base.CreateContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                {
                    contract.DefaultCreator = () => NewInstance(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<JsonProperty> properties = new List<JsonProperty>();
                HashSet<string> names = new HashSet<string>();
                foreach (FieldInfo f in SerializedFields(type))
                {
                    AddProperty(properties, names, f, memberSerialization);
                    foreach (UnityEngine.Serialization.FormerlySerializedAsAttribute old in f.GetCustomAttributes<UnityEngine.Serialization.FormerlySerializedAsAttribute>())
                    {
                        if (names.Add(old.oldName))
                        {
                            JsonProperty alias = CreateProperty(f, memberSerialization);
                            alias.PropertyName = old.oldName;
                            alias.Readable = false;
                            alias.Writable = true;
                            alias.Ignored = false;
                            properties.Add(alias);
                        }
                    }
                }
                for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
                {
                    if (!IsEngineType(t))
                    {
                        continue;
                    }
                    foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (p.CanWrite && p.CanRead && p.GetIndexParameters().Length == 0 && !typeof(Delegate).IsAssignableFrom(p.PropertyType) && p.GetSetMethod() != null)
                        {
                            AddProperty(properties, names, p, memberSerialization);
                        }
                    }
                }
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    foreach (string n in new[] { "anchorMin", "anchorMax", "pivot", "sizeDelta", "anchoredPosition", "localPosition", "localEulerAngles", "localScale" })
                    {
                        PropertyInfo p = type.GetProperty(n);
                        if (p != null)
                        {
                            AddProperty(properties, names, p, memberSerialization);
                        }
                    }
                }
                return properties;
            }

            private void AddProperty(List<JsonProperty> properties, HashSet<string> names, MemberInfo member, MemberSerialization memberSerialization)
            {
                if (!names.Add(member.Name))
                {
                    return;
                }
                JsonProperty property = CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                properties.Add(property);
            }
        }

        /// <summary>Reads a reference to an engine object: a path in the view being built, else a Resources path.</summary>
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                return ResolveReference(token, objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                Object o = value as Object;
                if (o)
                {
                    writer.WriteValue(o.name);
                }
                else
                {
                    writer.WriteNull();
                }
            }
        }

        internal static Object ResolveReference(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            if (token.Type == JTokenType.String)
            {
                string path = (string)token;
                if (path.Length == 0)
                {
                    return null;
                }
                ViewBuilder view = ViewBuilder.Current;
                if (view != null)
                {
                    Object inView = view.Find(path, type, false);
                    if (inView != null)
                    {
                        return inView;
                    }
                }
                return Resources.Load(path, type);
            }
            if (token is JObject obj)
            {
                if (obj["ref"] != null)
                {
                    ViewBuilder view = ViewBuilder.Current;
                    return view != null ? view.Find((string)obj["ref"], type, true) : null;
                }
                if (obj["asset"] != null)
                {
                    return Resources.Load((string)obj["asset"], type);
                }
            }
            Debug.LogWarning("Unreadable object reference: " + token.ToString(Formatting.None));
            return null;
        }

        /// <summary>Reads a UnityEvent's persistent calls: [{ "target": PATH, "type": COMPONENT?, "method": NAME, "argument": VALUE? }].</summary>
        private sealed class UnityEventConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(UnityEventBase).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                UnityEventBase e = existingValue as UnityEventBase ?? (UnityEventBase)NewInstance(objectType);
                e.ClearPersistentCalls();
                JArray calls = token as JArray ?? (token is JObject o ? o["calls"] as JArray : null);
                if (calls == null)
                {
                    return e;
                }
                foreach (JToken call in calls)
                {
                    if (call is JObject c)
                    {
                        e.AddPersistentCall(c);
                    }
                }
                return e;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                UnityEventBase e = (UnityEventBase)value;
                writer.WriteStartArray();
                for (int i = 0; i < e.GetPersistentEventCount(); i++)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("method");
                    writer.WriteValue(e.GetPersistentMethodName(i));
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
        }
    }
}
