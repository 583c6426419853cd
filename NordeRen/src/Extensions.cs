using System;

/// <summary>
/// Extension methods on built-in types, used across the client without a using line.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// True when the two values differ by at most precision, e.g. 0.995 and 1 with 0.01.
    /// </summary>
    public static bool AlmostEquals(this float value, float other, float precision)
    {
        return Math.Abs(value - other) <= precision;
    }

    public static bool IsNullOrEmpty(this string value)
    {
        return string.IsNullOrEmpty(value);
    }
}
