// Stands in for the MiniJSON script: Encode and Decode hand their work to Newtonsoft.Json; objects decode to Dictionary<string, object>, arrays to List<object>, integers to long, other numbers to double.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class MiniJSON
{
    public static object Decode(string json)
    {
        if (json == null)
        {
            return null;
        }
        using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
        {
            return FromToken(JToken.ReadFrom(reader));
        }
    }

    public static string Encode(object json)
    {
        return JsonConvert.SerializeObject(json);
    }

    internal static object FromToken(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    dict[property.Name] = FromToken(property.Value);
                }
                return dict;
            case JTokenType.Array:
                List<object> list = new List<object>();
                foreach (JToken item in (JArray)token)
                {
                    list.Add(FromToken(item));
                }
                return list;
            case JTokenType.Integer:
                object integer = ((JValue)token).Value;
                return integer is long ? integer : (object)(double)token;
            case JTokenType.Float:
                return (double)token;
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                return ((JValue)token).Value;
        }
    }
}
