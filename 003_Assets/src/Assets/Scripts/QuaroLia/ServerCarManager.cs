/*
 * Binds the generic car manager to ServerCar, adding no behavior of its own.
 */
using UnityEngine;

using Newtonsoft.Json;

namespace QuaroLia
{
    public class ServerCarManager : CarManager<ServerCar>
    {
        public ServerCarManager() { }

    }
}
