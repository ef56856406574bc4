using System;
using UnityEngine;

// A colour as hue, saturation, brightness and alpha, each in [0, 1]: the paint sliders and the car paint
// work in it and convert to and from UnityEngine.Color.
[Serializable]
public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b, float a)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public HSBColor(float h, float s, float b) : this(h, s, b, 1f)
    {
    }

    public HSBColor(Color color)
    {
        HSBColor hsb = FromColor(color);
        h = hsb.h;
        s = hsb.s;
        b = hsb.b;
        a = hsb.a;
    }

    public static HSBColor FromColor(Color color)
    {
        HSBColor result = new HSBColor(0f, 0f, 0f, color.a);

        float r = color.r;
        float g = color.g;
        float bl = color.b;

        float max = Mathf.Max(r, Mathf.Max(g, bl));
        if (max <= 0f)
        {
            return result;
        }

        float min = Mathf.Min(r, Mathf.Min(g, bl));
        float delta = max - min;

        if (delta > 0f)
        {
            if (g == max)
            {
                result.h = (bl - r) / delta * 60f + 120f;
            }
            else if (bl == max)
            {
                result.h = (r - g) / delta * 60f + 240f;
            }
            else if (bl > g)
            {
                result.h = (g - bl) / delta * 60f + 360f;
            }
            else
            {
                result.h = (g - bl) / delta * 60f;
            }

            if (result.h < 0f)
            {
                result.h += 360f;
            }
        }

        result.h *= 1f / 360f;
        result.s = delta / max;
        result.b = max;
        return result;
    }

    public static Color ToColor(HSBColor hsb)
    {
        float r = hsb.b;
        float g = hsb.b;
        float bl = hsb.b;

        if (hsb.s != 0f)
        {
            float max = hsb.b;
            float delta = hsb.b * hsb.s;
            float min = hsb.b - delta;

            float hue = Mathf.Repeat(hsb.h, 1f) * 360f;

            if (hue < 60f)
            {
                r = max;
                g = hue * delta / 60f + min;
                bl = min;
            }
            else if (hue < 120f)
            {
                r = -(hue - 120f) * delta / 60f + min;
                g = max;
                bl = min;
            }
            else if (hue < 180f)
            {
                r = min;
                g = max;
                bl = (hue - 120f) * delta / 60f + min;
            }
            else if (hue < 240f)
            {
                r = min;
                g = -(hue - 240f) * delta / 60f + min;
                bl = max;
            }
            else if (hue < 300f)
            {
                r = (hue - 240f) * delta / 60f + min;
                g = min;
                bl = max;
            }
            else
            {
                r = max;
                g = min;
                bl = -(hue - 360f) * delta / 60f + min;
            }
        }

        return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(bl), hsb.a);
    }

    public Color ToColor()
    {
        return ToColor(this);
    }

    public static HSBColor Lerp(HSBColor from, HSBColor to, float t)
    {
        float h;
        float s;

        // a grey has no hue: take the other colour's, so the blend does not pass through red
        if (from.b == 0f)
        {
            h = to.h;
            s = to.s;
        }
        else if (to.b == 0f)
        {
            h = from.h;
            s = from.s;
        }
        else
        {
            if (from.s == 0f)
            {
                h = to.h;
            }
            else if (to.s == 0f)
            {
                h = from.h;
            }
            else
            {
                // the shorter way round the hue circle
                float angle = Mathf.LerpAngle(from.h * 360f, to.h * 360f, t);
                h = Mathf.Repeat(angle, 360f) / 360f;
            }
            s = Mathf.Lerp(from.s, to.s, t);
        }

        return new HSBColor(h, s, Mathf.Lerp(from.b, to.b, t), Mathf.Lerp(from.a, to.a, t));
    }

    public override string ToString()
    {
        return "H:" + h + " S:" + s + " B:" + b + " A:" + a;
    }
}
