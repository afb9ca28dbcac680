/*
 * Vector helpers for ground-plane geometry: they map 2D points onto the XZ plane and back, and
 * compute a 2D cross product and perpendicular, the closest-point parameters of two lines, and the
 * circumradius of three points.
 */
using UnityEngineNetStandard;

namespace QuaroLia
{
    public static class MathHelpers
    {
        public static HVector3 Vector2dTo3d(HVector2 v)
        {
            return new HVector3(v.x, 0, v.y);
        }
        public static HVector2 Vector3dTo2d(HVector3 v)
        {
            return new HVector2(v.x, v.z);
        }

        /// <summary>
        /// The sign is the reverse of x1*y2 - y1*x2: a = (1,0) and b = (0,1) give -1.
        /// </summary>
        public static float Cross2d (HVector2 a, HVector2 b) {
            return a.y * b.x - a.x * b.y;
        }

        public static HVector2 Perp2d (HVector2 v) {
            // Rotates a quarter turn clockwise in x-right, y-up axes: (1,0) becomes (0,-1).
            return new HVector2 (v.y, -v.x);
        }

        /// <summary>
        /// Gives the parameters of the closest points on the two infinite lines, where point =
        /// start + t*(end - start), without clamping to the segments. A (0,0,0)-(2,0,0) and B
        /// (1,0,-1)-(1,0,1) give tA = tB = 0.5.
        /// </summary>
        public static bool IntersectLines(HVector3 startA, HVector3 endA, HVector3 startB, HVector3 endB, out float tA, out float tB) {
            HVector3 dA = endA - startA;
            HVector3 dB = endB - startB;
            HVector3 r = startA - startB;

            float a = HVector3.Dot (dA, dA);
            float b = HVector3.Dot (dA, dB);
            float c = HVector3.Dot (dB, dB);
            float d = HVector3.Dot (dA, r);
            float e = HVector3.Dot (dB, r);

            float f = a*c - b*b;
            // f equals |dA|²|dB|² times the squared sine of the angle, so very short segments can
            // also fall under this absolute threshold.
            if ( f <= .00001f  )  // angle of lines close to zero, consider the lines parallel
            {
                tA = 0;
                tB = 0;
                return false;
            }

            tA = (b*e - c*d) / f;
            tB = (a*e - b*d) / f;
            return true;
        }
        /// <summary>
        /// Circumradius abc/(4K) with K from Heron's formula. Points (0,0), (3,0), (0,4) give 60/24
        /// = 2.5, and points whose squared area is under 0.001 give 0.
        /// </summary>
        public static float RadiusOf3Points(HVector2 p0, HVector2 p1, HVector2 p2) {
            float a = (p2 - p1).Length();
            float b = (p0 - p2).Length();
            float c = (p1 - p0).Length();

            float s = (a + b + c)*.5f;
            float surface = s*(s - a)*(s - b)*(s - c);
            if (surface < .001f) {
                return 0;
            }
            surface = HMathf.Sqrt(surface);
            return (a*b*c) / (4*surface);
        }

    }
}
