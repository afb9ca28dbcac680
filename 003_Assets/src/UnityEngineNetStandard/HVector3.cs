using System;

namespace UnityEngineNetStandard
{
    [Serializable]
    public struct HVector3
    {
        public float x;
        public float y;
        public float z;

        public HVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static HVector3 zero { get { return new HVector3(0f, 0f, 0f); } }
        public static HVector3 up { get { return new HVector3(0f, 1f, 0f); } }

        public float LengthSquared() { return x * x + y * y + z * z; }
        public float Length() { return (float)Math.Sqrt(LengthSquared()); }

        public HVector3 Normalized()
        {
            float length = Length();
            return length > 1e-5f ? this / length : zero;
        }

        public void Normalize()
        {
            this = Normalized();
        }

        public static float Dot(HVector3 a, HVector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        public static HVector3 Cross(HVector3 a, HVector3 b)
        {
            return new HVector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static float Distance(HVector3 a, HVector3 b) { return (a - b).Length(); }

        public static HVector3 Lerp(HVector3 a, HVector3 b, float t)
        {
            t = HMathf.Clamp01(t);
            return new HVector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static HVector3 operator +(HVector3 a, HVector3 b) { return new HVector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static HVector3 operator -(HVector3 a, HVector3 b) { return new HVector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static HVector3 operator -(HVector3 a) { return new HVector3(-a.x, -a.y, -a.z); }
        public static HVector3 operator *(HVector3 a, float d) { return new HVector3(a.x * d, a.y * d, a.z * d); }
        public static HVector3 operator *(float d, HVector3 a) { return new HVector3(a.x * d, a.y * d, a.z * d); }
        public static HVector3 operator /(HVector3 a, float d) { return new HVector3(a.x / d, a.y / d, a.z / d); }

        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }
}
