using System;

namespace UnityEngineNetStandard
{
    [Serializable]
    public struct HVector2
    {
        public float x;
        public float y;

        public HVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static HVector2 zero { get { return new HVector2(0f, 0f); } }

        public float LengthSquared() { return x * x + y * y; }
        public float Length() { return (float)Math.Sqrt(LengthSquared()); }

        public HVector2 Normalized()
        {
            float length = Length();
            return length > 1e-5f ? this / length : zero;
        }

        public static float Dot(HVector2 a, HVector2 b) { return a.x * b.x + a.y * b.y; }
        public static float Distance(HVector2 a, HVector2 b) { return (a - b).Length(); }

        public static HVector2 Lerp(HVector2 a, HVector2 b, float t)
        {
            t = HMathf.Clamp01(t);
            return new HVector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static HVector2 operator +(HVector2 a, HVector2 b) { return new HVector2(a.x + b.x, a.y + b.y); }
        public static HVector2 operator -(HVector2 a, HVector2 b) { return new HVector2(a.x - b.x, a.y - b.y); }
        public static HVector2 operator -(HVector2 a) { return new HVector2(-a.x, -a.y); }
        public static HVector2 operator *(HVector2 a, float d) { return new HVector2(a.x * d, a.y * d); }
        public static HVector2 operator *(float d, HVector2 a) { return new HVector2(a.x * d, a.y * d); }
        public static HVector2 operator /(HVector2 a, float d) { return new HVector2(a.x / d, a.y / d); }

        // The track lies in the XZ plane: a 2d (x, y) is the ground point (x, 0, y).
        public static implicit operator HVector3(HVector2 v) { return new HVector3(v.x, 0f, v.y); }
        public static explicit operator HVector2(HVector3 v) { return new HVector2(v.x, v.z); }

        public override string ToString() { return string.Format("({0:F2}, {1:F2})", x, y); }
    }
}
