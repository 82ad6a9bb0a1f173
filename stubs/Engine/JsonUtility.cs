// Stand-in for Unity's JsonUtility, handed on to Newtonsoft.Json with Unity's serializer rules:
// public and [SerializeField] fields only, no [NonSerialized] or readonly ones, no properties and
// no references to UnityEngine objects; ISerializationCallbackReceiver is called before writing
// and after reading; lists are replaced, not appended to.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings oSettings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, oSettings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, oSettings);
        }

        /// <summary>
        /// Unlike Unity's serializer, the field's type is not checked beyond these exclusions: a
        /// Dictionary field, or one whose class lacks [Serializable], is written and read here,
        /// while Unity leaves it out.
        /// </summary>
        static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly
                && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                && !typeof(Object).IsAssignableFrom(f.FieldType)
                && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        // As Unity's serializer does for a new component: its strings start as "", and its lists,
        // arrays and [Serializable] classes as empty instances.
        internal static void InitFields(object o)
        {
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(o) != null || t.IsValueType) continue;
                if (t == typeof(string)) f.SetValue(o, string.Empty);
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if ((t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || (t.IsDefined(typeof(SerializableAttribute)) && !t.IsAbstract))
                    f.SetValue(o, Activator.CreateInstance(t));
            }
        }

        class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return new List<MemberInfo>(Fields(objectType));
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }
    }
}
