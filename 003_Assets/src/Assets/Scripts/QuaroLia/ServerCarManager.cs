using UnityEngine;
using visnetsharp;

using Newtonsoft.Json;
using Zalnovia.Utils.PID;

namespace QuaroLia
{
    public class ServerCarManager : CarManager<ServerCar>
    {
        public ServerCarManager() { }

    }
}
