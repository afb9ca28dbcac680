// Stands in for Unity's engine API: UnityEngine.Input and Touch; this machine has no touch screen or keys: nothing is down but the host's pointer presses (EngineHost.PressPointer).
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float pressure { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        internal static GameObject s_pointerTarget;
        internal static int s_pointerDownFrame;

        internal static bool IsPointerDown
        {
            get { return s_pointerTarget != null && s_pointerDownFrame == Time.frameCount; }
        }

        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool touchPressureSupported { get { return false; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && IsPointerDown; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }
}
