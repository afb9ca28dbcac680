// Stands in for Prime31's Json: decoding hands its work to Newtonsoft.Json (through the MiniJSON stand-in for untyped results).
using Newtonsoft.Json;

namespace Prime31
{
    public static class Json
    {
        public static bool useSimpleJson;

        public static object decode(string json)
        {
            return MiniJSON.Decode(json);
        }

        public static object jsonDecode(string json)
        {
            return MiniJSON.Decode(json);
        }

        public static T decode<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
