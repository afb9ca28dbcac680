// Stands in for Unity's engine API: UnityEngine.JsonUtility; Unity's serialized fields written as JSON by Newtonsoft.Json.
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            if (obj is Object)
            {
                return UnitySerializer.ToJObject(obj).ToString(prettyPrint ? Formatting.Indented : Formatting.None);
            }
            StringWriter writer = new StringWriter();
            using (JsonTextWriter json = new JsonTextWriter(writer))
            {
                json.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                UnitySerializer.Serializer.Serialize(json, obj);
            }
            return writer.ToString();
        }
    }
}
