// Stand-in for UnityEngine.JsonUtility, backed by Newtonsoft.Json with the engine's field rules:
// instance fields only, public ones and non-public ones marked [SerializeField], base classes'
// too; no properties, no static, const or readonly fields. A type without a parameterless
// constructor is still created, and FromJsonOverwrite replaces lists instead of appending.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// Dictionary fields are written as JSON objects in this stub, whereas Unity's serializer
        /// skips them.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);

        private class FieldContractResolver : DefaultContractResolver
        {
            private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    // No [Serializable] check is made, so fields whose class lacks it are still
                    // written and read here, while Unity skips such fields.
                    members.AddRange(type.GetFields(Fields).Where(field => !field.IsInitOnly && !field.IsLiteral
                        && (field.IsPublic || field.IsDefined(typeof(SerializeField)))));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) == null)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }
        }
    }
}
