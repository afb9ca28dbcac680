// Stands in for Unity's engine API: Material, Shader, Sprite and Font assets, which keep the values set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            foreach (KeyValuePair<string, object> pair in source.m_values)
            {
                m_values[pair.Key] = pair.Value;
            }
        }

        public Color color = Color.white;

        public void SetColor(string name, Color value) { m_values[name] = value; }
        public void SetFloat(string name, float value) { m_values[name] = value; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();
        private static readonly HashSet<string> s_keywords = new HashSet<string>();

        public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }
        public static void SetGlobalColor(string name, Color value) { s_globals[name] = value; }
        public static void SetGlobalFloat(string name, float value) { s_globals[name] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals[name] = value; }
    }

    public class Sprite : Object
    {
        private Texture2D m_texture;
        private Rect m_rect;
        private Vector2 m_pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { m_texture = texture, m_rect = rect, m_pivot = pivot, name = texture != null ? texture.name : string.Empty };
        }
    }

    public class Font : Object
    {
    }
}
