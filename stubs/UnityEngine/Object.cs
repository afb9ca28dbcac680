// Stands in for Unity's engine API (UnityEngine.Object): placeholder, to be completed by the engine stand-in.
namespace UnityEngine
{
    public class Object
    {
    }
}
