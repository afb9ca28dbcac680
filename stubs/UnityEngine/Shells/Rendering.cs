// Stands in for Unity's engine API: the UnityEngine.Rendering namespace, which Game.cs imports and uses nothing from; this marker only makes the namespace exist.
namespace UnityEngine.Rendering
{
    internal static class RenderingNamespace
    {
    }
}
