/*
 * A 2D plane stored as a unit normal and an offset, giving signed point distances and
 * interpolation between two planes.
 */
using UnityEngineNetStandard;

namespace QuaroLia
{
    public struct Plane2d
    {
        public HVector2 Normal;
        public float Distance;

        public Plane2d(float nx, float ny, float dist)
        {
            Normal = new HVector2(nx, ny);
            Distance = dist;
        }

        public float PointDistance(HVector2 pt)
        {
            // The result is signed: for normal (1,0) and Distance -2, the point (5,3) yields 3.
            return HVector2.Dot(Normal, pt) + Distance;
        }

        public static Plane2d Lerp(Plane2d a, Plane2d b, float t)
        {
            Plane2d result = new Plane2d();

            result.Normal = (HVector2.Lerp(a.Normal, b.Normal, t).Normalized());
            result.Distance = HMathf.Lerp(a.Distance, b.Distance, t);

            return result;
        }
    }
}
