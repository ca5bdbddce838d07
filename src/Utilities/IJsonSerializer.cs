namespace Fennelia.Utilities
{
    public interface IJsonSerializer
    {
        string ToJson(object obj);
        T FromJson<T>(string json);
        /// <summary>
        /// Writes the values in the JSON over the fields of an existing object.
        /// </summary>
        void FromJsonOverwrite(string json, object objectToOverwrite);
    }
}
