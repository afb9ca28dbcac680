/*
 * Looks up client cars in the inherited cars collection by driver index, separately for local
 * players and rivals, returning the first match in collection order or null.
 */
using UnityEngine; 

namespace QuaroLia 
{ 
    public class ClientCarManager : CarManager<global::ClientCar>
    {
        public ClientCarManager() : base()
        {

        }

        public global::ClientCar GetLocalPlayerCar(int driverIndex)
        {
            foreach(global::ClientCar c in cars)
            {
                // A car that shares the index but is not local is skipped, so rival and local
                // indexes may overlap.
                if (c.IsLocalPlayer && c.DriverIndex == driverIndex)
                {
                    return c;
                }
            }
            return null;
        }
 
        public global::ClientCar GetRivalCar(int driverIndex)
        {
            foreach (global::ClientCar c in cars)
            {
                if (c.IsRival && c.DriverIndex == driverIndex)
                {
                    return c;
                }
            }
            return null;
        }

    } 
}
