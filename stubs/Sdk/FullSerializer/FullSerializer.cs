// Stands in for FullSerializer: parsing and deserializing hand their work to Newtonsoft.Json; a Dictionary<string, object> is filled as MiniJSON decodes it.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    public sealed class fsData
    {
        internal readonly JToken m_token;

        internal fsData(JToken token)
        {
            m_token = token;
        }
    }

    public struct fsResult
    {
        private readonly string m_error;

        internal fsResult(string error)
        {
            m_error = error;
        }

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (m_error != null)
            {
                throw new Exception(m_error);
            }
            return this;
        }
    }

    public static class fsJsonParser
    {
        public static fsData Parse(string input)
        {
            return new fsData(JToken.Parse(input));
        }
    }

    public class fsSerializer
    {
        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try
            {
                result = storageType == typeof(Dictionary<string, object>) || storageType == typeof(object)
                    ? MiniJSON.FromToken(data.m_token)
                    : data.m_token.ToObject(storageType, JsonSerializer.CreateDefault());
                return new fsResult(null);
            }
            catch (Exception e)
            {
                return new fsResult(e.Message);
            }
        }
    }
}
