// Stand-in for UnityEngine.JsonUtility: Newtonsoft.Json with Unity's serialization rules.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// Fields present in the JSON replace the object's (lists and arrays included); the others
        /// stay as they were.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException(nameof(objectToOverwrite));
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Base types first, as Unity writes them; engine base classes hold no serialized data.
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && !IsEngineObjectBase(t); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }

                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                foreach (Type t in chain)
                {
                    var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        if (IsSerializedField(field) && names.Add(field.Name))
                        {
                            members.Add(field);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add(BeforeSerialize);
                    contract.OnDeserializedCallbacks.Add(AfterDeserialize);
                }
                return contract;
            }

            private static void BeforeSerialize(object o, StreamingContext context)
            {
                ((ISerializationCallbackReceiver)o).OnBeforeSerialize();
            }

            private static void AfterDeserialize(object o, StreamingContext context)
            {
                ((ISerializationCallbackReceiver)o).OnAfterDeserialize();
            }

            private static bool IsEngineObjectBase(Type t)
            {
                return t == typeof(Object) || t == typeof(ScriptableObject) || t == typeof(Component)
                    || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
            }

            private static bool IsSerializedField(FieldInfo field)
            {
                if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
                {
                    return false;
                }
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                {
                    return false;
                }
                return IsSerializableType(field.FieldType);
            }

            /// <summary>
            /// Unity writes primitives, enums, strings, engine structs, [Serializable] types, and
            /// one-dimensional arrays and List&lt;T&gt; of those; references to engine objects are left out.
            /// </summary>
            private static bool IsSerializableType(Type type)
            {
                if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
                {
                    return false;
                }
                if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                {
                    return true;
                }
                if (type.IsArray)
                {
                    return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsSerializableElement(type.GetGenericArguments()[0]);
                }
                if (type.IsInterface || type.IsAbstract || type.IsPointer)
                {
                    return false;
                }
                if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
                {
                    return true;
                }
                if (type.Namespace != null && type.Namespace.StartsWith("System"))
                {
                    return false;
                }
                return type.IsDefined(typeof(SerializableAttribute), false);
            }

            private static bool IsSerializableElement(Type type)
            {
                bool nested = type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
                return !nested && IsSerializableType(type);
            }
        }
    }
}
