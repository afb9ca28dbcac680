// Stands in for Unity's engine API: UnityEngine.Light, which keeps its colour and intensity and lights nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public LightType type = LightType.Directional;
        public Color color = Color.white;
        public float intensity = 1f;

        public static Light[] GetLights(LightType type, int layer)
        {
            List<Light> lights = new List<Light>();
            foreach (Object o in FindObjectsOfType(typeof(Light)))
            {
                Light light = (Light)o;
                if (light.isActiveAndEnabled && light.type == type)
                {
                    lights.Add(light);
                }
            }
            return lights.ToArray();
        }
    }
}
