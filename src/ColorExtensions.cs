using UnityEngine;

public static class ColorExtensions
{
    /// <summary>
    /// Hue, saturation and lightness of the colour, each from 0 to 1.
    /// </summary>
    public static void ToHSL(this Color color, out float h, out float s, out float l)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float delta = max - min;

        l = (max + min) * 0.5f;
        // Grey has no hue or saturation; returning here also avoids dividing by zero.
        if (delta <= 0f)
        {
            h = 0f;
            s = 0f;
            return;
        }

        s = l < 0.5f ? delta / (max + min) : delta / (2f - max - min);

        if (max == color.r)
        {
            // Adding 6 wraps a negative hue in the red sector, and dividing by 6 then gives 0 to
            // 1. Pure red (1,0,0) gives h 0, s 1, l 0.5.
            h = (color.g - color.b) / delta + (color.g < color.b ? 6f : 0f);
        }
        else if (max == color.g)
        {
            h = (color.b - color.r) / delta + 2f;
        }
        else
        {
            h = (color.r - color.g) / delta + 4f;
        }
        h /= 6f;
    }

    /// <summary>
    /// The opaque colour of the hue, saturation and lightness (each from 0 to 1).
    /// </summary>
    public static Color HSLToColor(float h, float s, float l)
    {
        if (s <= 0f)
        {
            return new Color(l, l, l);
        }

        // q and p are the upper and lower channel values. The three channels sample the hue a
        // third of the circle apart.
        float q = l < 0.5f ? l * (1f + s) : l + s - l * s;
        float p = 2f * l - q;
        return new Color(HueToRGB(p, q, h + 1f / 3f), HueToRGB(p, q, h), HueToRGB(p, q, h - 1f / 3f));
    }

    static float HueToRGB(float p, float q, float t)
    {
        // Wraps t only once, which is enough for h from 0 to 1 with the ±1/3 offsets.
        if (t < 0f) t += 1f;
        if (t > 1f) t -= 1f;
        if (t < 1f / 6f) return p + (q - p) * 6f * t;
        if (t < 0.5f) return q;
        if (t < 2f / 3f) return p + (q - p) * (2f / 3f - t) * 6f;
        return p;
    }

    /// <summary>
    /// The colour of a 0xAARRGGBB value.
    /// </summary>
    public static Color ARGBUIntToColor(this uint argb)
    {
        // The byte casts keep the low 8 bits of each shift. For example, 0xFF336699 gives alpha
        // 0xFF, red 0x33, green 0x66 and blue 0x99.
        return new Color32((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));
    }

    /// <summary>
    /// The colour as a 0xAARRGGBB value.
    /// </summary>
    public static uint ColorToARGBUInt(this Color color)
    {
        // Converting to Color32 clamps each channel to 0..255, so each one fits its 8 bits.
        Color32 c = color;
        return ((uint)c.a << 24) | ((uint)c.r << 16) | ((uint)c.g << 8) | c.b;
    }
}
