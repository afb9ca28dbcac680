using UnityEngine;
using UnityEngineNetStandard;

/// <summary>
/// Converts between the engine's vectors and the simulation's engine-free H types.
/// </summary>
public static class HClass
{
    public static Vector2 Convert(this HVector2 v)
    {
        return new Vector2(v.x, v.y);
    }

    public static HVector2 Convert(this Vector2 v)
    {
        return new HVector2(v.x, v.y);
    }

    public static Vector3 Convert(this HVector3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    public static HVector3 Convert(this Vector3 v)
    {
        return new HVector3(v.x, v.y, v.z);
    }

    public static Quaternion Convert(this HQuaternion q)
    {
        return new Quaternion(q.x, q.y, q.z, q.w);
    }

    public static T[] Populate<T>(this T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }
        return array;
    }
}
