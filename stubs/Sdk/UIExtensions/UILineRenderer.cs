// Stands in for Unity UI Extensions' UILineRenderer: keeps its points and draws nothing.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField]
        private Vector2[] m_points = new Vector2[2];

        public Vector2[] Points
        {
            get { return m_points; }
            set { m_points = value ?? new Vector2[0]; }
        }
    }
}
