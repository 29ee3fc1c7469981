using UnityEngine;

/// <summary>
/// Swizzles and small helpers on Unity's math types.
/// </summary>
public static class MathExtensions
{
    public static Vector2 xy(this Vector3 v)
    {
        return new Vector2(v.x, v.y);
    }

    public static Vector2 xz(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    public static Vector3 To3D_Z(this Vector2 v, float z = 0)
    {
        return new Vector3(v.x, v.y, z);
    }

    /// <summary>
    /// Maps value from [fromMin, fromMax] onto [toMin, toMax], without clamping.
    /// </summary>
    public static float Remap(this float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
    }

    public static Color WithAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }
}
