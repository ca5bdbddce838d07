using UnityEngine;

namespace Fennelia.Utilities
{
    /// <summary>
    /// Hands every call to the engine's JsonUtility.
    /// </summary>
    public class UnityJsonSerializer : IJsonSerializer
    {
        public string ToJson(object obj) => JsonUtility.ToJson(obj);

        public T FromJson<T>(string json) => JsonUtility.FromJson<T>(json);

        public void FromJsonOverwrite(string json, object objectToOverwrite) => JsonUtility.FromJsonOverwrite(json, objectToOverwrite);
    }
}
