// Stands in for Unity's engine API: UnityEngine.Matrix4x4, a transform matrix built from position, rotation and scale.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 right = q * new Vector3(s.x, 0f, 0f);
            Vector3 up = q * new Vector3(0f, s.y, 0f);
            Vector3 forward = q * new Vector3(0f, 0f, s.z);
            Matrix4x4 m = new Matrix4x4();
            m.m00 = right.x; m.m01 = up.x; m.m02 = forward.x; m.m03 = pos.x;
            m.m10 = right.y; m.m11 = up.y; m.m12 = forward.y; m.m13 = pos.y;
            m.m20 = right.z; m.m21 = up.z; m.m22 = forward.z; m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }
    }
}
