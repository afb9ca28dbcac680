/*
 * Holds a serialized reference to a QuaroLia.ServerCar and exposes it, alongside a ClientCar
 * field, through read-only properties.
 */
using UnityEngine;

[RequireComponent(typeof(ClientCar))]
public class CarGizmos : MonoBehaviour
{   
    public QuaroLia.ServerCar m_serverCar;
    private ClientCar m_clientCar;

    public QuaroLia.ServerCar ServerCar
    {
        get { return m_serverCar; }
    }

    public ClientCar ClientCar
    {
        get { return m_clientCar; }
    }
}
