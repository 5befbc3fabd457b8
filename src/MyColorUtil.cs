/*
 * Packs colour channels into a single ARGB int, with alpha in the top byte and then red, green and
 * blue. It can build that int from a hex string, a JSON value, a floating-point vector, a cycling
 * table or a random hue. TryParseHex, ParseJson, FromVector4 and FromRgba all end in FromRgba, so
 * every channel in those results is clamped to 0..255 first. HsvToArgb is reached only through
 * ConfettiColor. Apart from a shared Random and a constant table, the class keeps no state.
 */
using System;
using System.Text;
using System.Globalization;
using System.Numerics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

public static class MyColorUtil
{
    /// <summary>
    /// Created once, so every ConfettiColor call draws from the same random sequence.
    /// </summary>
    private static readonly System.Random RAND = new();
    /// <summary>
    /// Seven packed ARGB values read by GetRainbowColor; unchecked is required because each literal
    /// has its top bit set and is larger than int.MaxValue.
    /// </summary>
    private static readonly int[] RainbowColors = new int[]
    {
        unchecked((int)0xFFFF0000),
        unchecked((int)0xFFFF7F00),
        unchecked((int)0xFFFFFF00),
        unchecked((int)0xFF00FF00),
        unchecked((int)0xFF0000FF),
        unchecked((int)0xFF4B0082),
        unchecked((int)0xFF8B00FF)
    };

    public static int GetRainbowColor(int step, bool shouldExtend)
    {
        // With shouldExtend each entry holds for ten steps: step 35 gives 35/10=3 and 3%7=3, while
        // without it 35%7=0. The step must be zero or more, because a negative remainder would
        // make a negative index.
        var index = step / (shouldExtend ? 10 : 1) % RainbowColors.Length;
        return RainbowColors[index];
    }

    public static int ConfettiColor()
    {
        // The hue is uniform in [0,360) at full saturation and value, so the colour is always
        // fully bright and fully opaque.
        return HsvToArgb(RAND.NextDouble() * 360, 1f, 1f);
    }

    public static int FromRgba(int r, int g, int b, int a = 255)
    {
        r = Math.Clamp(r, 0, 255);
        g = Math.Clamp(g, 0, 255);
        b = Math.Clamp(b, 0, 255);
        a = Math.Clamp(a, 0, 255);
        // Alpha sits in bits 24-31, so any opaque colour is a negative int; for example
        // FromRgba(168, 63, 183) packs to 0xFFA83FB7.
        return (a << 24) | (r << 16) | (g << 8) | b;
    }

    public static int FromVector4(Vector4 v)
    {
        // Each component is clamped to 0..1 and then scaled and truncated, so 0.5 becomes 127, not
        // 128.
        return FromRgba(
            (int)(Math.Clamp(v.X, 0f, 1f) * 255.0f),
            (int)(Math.Clamp(v.Y, 0f, 1f) * 255.0f),
            (int)(Math.Clamp(v.Z, 0f, 1f) * 255.0f),
            (int)(Math.Clamp(v.W, 0f, 1f) * 255.0f));
    }

    public static bool TryParseHex(string hex, out int argb)
    {
        // argb stays 0 on every false return.
        argb = 0;

        if (string.IsNullOrWhiteSpace(hex)) return false;

        var raw = hex.Trim();
        // Only one prefix is stripped: either "#" or "0x" in any case.
        if (raw.StartsWith("#")) raw = raw[1..];
        else if (raw.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) raw = raw[2..];

        // expand #RGB / #RGBA
        if (raw.Length == 3 || raw.Length == 4)
        {
            var sb = new StringBuilder(raw.Length * 2);
            // Each digit is doubled, so "f0a" becomes "ff00aa".
            foreach (var c in raw) { sb.Append(c); sb.Append(c); }
            raw = sb.ToString();
        }

        // After expansion only 6 or 8 digits are accepted; a 5-digit or 7-digit string fails, and
        // uint.TryParse rejects any sign or leftover prefix.
        if (raw.Length != 6 && raw.Length != 8) return false;
        if (!uint.TryParse(raw, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value)) return false;

        int r, g, b, a;
        if (raw.Length == 6)
        {
            r = (int)((value >> 16) & 0xFF);
            g = (int)((value >> 8) & 0xFF);
            b = (int)(value & 0xFF);
            a = 255;
        }
        else // 8 hex — RRGGBBAA
        {
            // Eight digits are read with alpha last (RRGGBBAA), although the result is ARGB; for
            // example "ff000080" gives red with alpha 128.
            r = (int)((value >> 24) & 0xFF);
            g = (int)((value >> 16) & 0xFF);
            b = (int)((value >> 8) & 0xFF);
            a = (int)(value & 0xFF);
        }

        argb = FromRgba(r, g, b, a);
        return true;
    }

    // Supports two forms:
    //   "bloodparticlescolor": "#a83fb7"           — hex string
    //   "bloodparticlescolor": [168, 63, 183]      — RGB array
    //   "bloodparticlescolor": [168, 63, 183, 200] — RGBA array
    public static int? ParseJson(JsonObject json)
    {
        // A null or absent value returns null, so the caller can fall back to its own default.
        if (json == null || !json.Exists) return null;

        if (json.IsArray())
        {
            var arr = json.AsArray<int>();
            // Arrays with fewer than three entries are rejected and entries after the fourth are
            // ignored; out-of-range numbers are clamped by FromRgba, so 300 becomes 255.
            if (arr == null || arr.Length < 3) return null;
            return FromRgba(arr[0], arr[1], arr[2], arr.Length > 3 ? arr[3] : 255);
        }

        // Any value that is not an array is read as a string; text that cannot be parsed returns
        // null.
        return TryParseHex(json.AsString(), out var argb) ? argb : null;
    }

    private static int HsvToArgb(double hue, double saturation, double value)
    {
        // hi picks one of six 60-degree hue sectors and f is the position within it. For hue 150,
        // hi is 2 and f is 0.5, so p=0, v=255 and t=127, which gives r=0, g=255, b=127.
        int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
        double f = hue / 60 - Math.Floor(hue / 60);
        value *= 255;

        int v = (int)value;
        int p = (int)(value * (1 - saturation));
        int q = (int)(value * (1 - f * saturation));
        int t = (int)(value * (1 - (1 - f) * saturation));

        int r, g, b;
        switch (hi)
        {
            case 0: r = v; g = t; b = p; break;
            case 1: r = q; g = v; b = p; break;
            case 2: r = p; g = v; b = t; break;
            case 3: r = p; g = q; b = v; break;
            case 4: r = t; g = p; b = v; break;
            default: r = v; g = p; b = q; break;
        }

        // Alpha is always 255 here.
        return (255 << 24) | (r << 16) | (g << 8) | b;
    }
}
