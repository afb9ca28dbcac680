// Stands in for Unity's engine API: UnityEngine.LayerMask, a bit mask of layers with the engine's built-in layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] s_builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { value = mask }; }

        public static int NameToLayer(string layerName)
        {
            return layerName != null ? Array.IndexOf(s_builtInLayers, layerName) : -1;
        }
    }
}
