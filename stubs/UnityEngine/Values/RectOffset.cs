// Stands in for Unity's engine API: UnityEngine.RectOffset, edge offsets kept as set.
namespace UnityEngine
{
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }
}
