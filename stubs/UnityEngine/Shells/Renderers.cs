// Stands in for Unity's engine API: Renderer, MeshRenderer, SpriteRenderer, TrailRenderer, TextMesh, MeshFilter and Mesh, which keep the values set on them and draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public Material sharedMaterial;
        private Material m_instance;

        public bool isVisible { get { return false; } }

        public Material material
        {
            get
            {
                if (m_instance == null || !ReferenceEquals(m_instance, sharedMaterial))
                {
                    m_instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                    sharedMaterial = m_instance;
                }
                return m_instance;
            }
            set
            {
                sharedMaterial = value;
                m_instance = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient = new Gradient();

        public void Clear()
        {
        }
    }

    public class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Color32[] colors32 = new Color32[0];

        public int vertexCount { get { return vertices.Length; } }
    }
}
