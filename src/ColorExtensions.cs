using UnityEngine;
using Utils.ColorExtensions;

// Checks on colours read from saves and the network.
public static class ColorExtensions
{
    // a colour whose channels are numbers in [0, 1] (a broken save can hold NaN, infinities or out-of-range values)
    public static bool IsValid(this Color color)
    {
        return IsChannelValid(color.r) && IsChannelValid(color.g) && IsChannelValid(color.b) && IsChannelValid(color.a);
    }

    // two colours that show the same hex code (so float noise below 1/255 does not count as a change);
    // two missing colours match, a missing and a present one do not
    public static bool IsColorHexMatch(Color? left, Color? right)
    {
        if (!left.HasValue || !right.HasValue)
        {
            return left.HasValue == right.HasValue;
        }
        return ColorHex.ToHex(left.Value) == ColorHex.ToHex(right.Value);
    }

    private static bool IsChannelValid(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value) && value >= 0f && value <= 1f;
    }
}
