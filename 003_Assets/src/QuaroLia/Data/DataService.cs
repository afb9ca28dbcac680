using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaroLia
{
    // Loads the JSON exports: JSON/ServerTrackData/<track>.json, JSON/TrackLayout/TrackLayout_<guid>.json, JSON/GameRules/GameRules.json.
    public static class DataService
    {
        public static string JSONFolder = Path.Combine(AppContext.BaseDirectory, "JSON/");
        public static ISerializationBinder Binder;

        public static ServerTrackData GetTrackData(string trackName)
        {
            return Load<ServerTrackData>(Path.Combine(nameof(ServerTrackData), trackName + ".json"));
        }

        public static TrackLayout GetTrackLayoutByGUID(string guid)
        {
            return Load<TrackLayout>(Path.Combine(nameof(TrackLayout), "TrackLayout_" + guid + ".json"));
        }

        public static GameRules GetRules()
        {
            return Load<GameRules>(Path.Combine(nameof(GameRules), "GameRules.json"));
        }

        private static T Load<T>(string relativePath)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            if (Binder != null)
            {
                settings.SerializationBinder = Binder;
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(JSONFolder, relativePath)), settings);
        }
    }
}
