using System;

namespace UnityEngineNetStandard
{
    // Rotations as in the engine: left-handed, y up, Euler angles in degrees applied z, then x, then y.
    [Serializable]
    public struct HQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public HQuaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static HQuaternion identity { get { return new HQuaternion(0f, 0f, 0f, 1f); } }

        public static HQuaternion operator *(HQuaternion a, HQuaternion b)
        {
            return new HQuaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        private static HQuaternion AngleAxis(float degrees, float ax, float ay, float az)
        {
            float half = degrees * HMathf.Deg2Rad * 0.5f;
            float s = (float)Math.Sin(half);
            return new HQuaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static HQuaternion Euler(HVector3 euler)
        {
            return AngleAxis(euler.y, 0f, 1f, 0f) * AngleAxis(euler.x, 1f, 0f, 0f) * AngleAxis(euler.z, 0f, 0f, 1f);
        }

        public static HQuaternion LookRotation(HVector3 forward, HVector3 upwards)
        {
            HVector3 f = forward.Normalized();
            if (f.LengthSquared() == 0f)
            {
                return identity;
            }
            HVector3 r = HVector3.Cross(upwards, f).Normalized();
            if (r.LengthSquared() == 0f)
            {
                r = HVector3.Cross(new HVector3(0f, 0f, 1f), f).Normalized();
            }
            HVector3 u = HVector3.Cross(f, r);

            // Rotation matrix with columns r, u, f
            float m00 = r.x, m01 = u.x, m02 = f.x;
            float m10 = r.y, m11 = u.y, m12 = f.y;
            float m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            HQuaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new HQuaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new HQuaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new HQuaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new HQuaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return q;
        }

        public HVector3 eulerAngles
        {
            get
            {
                float sinX = HMathf.Clamp(2f * (w * x - y * z), -1f, 1f);
                float ex = (float)Math.Asin(sinX);
                float ey = (float)Math.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
                float ez = (float)Math.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
                return new HVector3(Wrap(ex * HMathf.Rad2Deg), Wrap(ey * HMathf.Rad2Deg), Wrap(ez * HMathf.Rad2Deg));
            }
        }

        private static float Wrap(float degrees)
        {
            degrees %= 360f;
            return degrees < 0f ? degrees + 360f : degrees;
        }
    }
}
