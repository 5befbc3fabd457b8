/*
 * MyColorUtil's public calls: channel order, clamping, the hex and JSON forms, rainbow and
 * confetti colours.
 */
using System.Linq;
using System.Numerics;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Datastructures;
using Xunit;

namespace BloodTrail.Tests;

/// <summary>
/// Checks MyColorUtil's packing of colours into signed ARGB ints: clamping of out-of-range
/// channels, several hex forms, JSON strings and arrays, rainbow colours and random confetti
/// colours.
/// </summary>
public class ColorTests
{
    /// <summary>
    /// ARGB constants with alpha FF are larger than int.MaxValue, so the unchecked cast keeps their
    /// bits as the negative int the util returns.
    /// </summary>
    private static int Argb(uint value) => unchecked((int)value);
    /// <summary>
    /// A null string wraps a null token, which exercises ParseJson on an empty JsonObject.
    /// </summary>
    private static int? Json(string json) => MyColorUtil.ParseJson(new JsonObject(json == null ? null : JToken.Parse(json)));

    [Fact]
    public void PacksParsesAndClampsColours()
    {
        Assert.Equal(Argb(0xFFA83FB7), MyColorUtil.FromRgba(168, 63, 183));
        // -5 clamps to 0, 300 to 255 and alpha 999 to 255, giving opaque green 0xFF00FF00.
        Assert.Equal(Argb(0xFF00FF00), MyColorUtil.FromRgba(-5, 300, 0, 999));
        // Vector channels X, Y, Z, W map to R, G, B, A on a 0..1 scale: 0.5 gives 0x7F, 2 clamps
        // to FF and -1 to 00.
        Assert.Equal(Argb(0xFF7FFF00), MyColorUtil.FromVector4(new Vector4(0.5f, 2f, -1f, 1f)));

        // Three digits double each digit, and four add alpha last, which moves to the top byte.
        // Surrounding space and an upper-case 0X prefix are accepted, and eight digits read as
        // RRGGBBAA.
        foreach (var (hex, argb) in new[] { ("#f0a", 0xFFFF00AAu), ("#f0a8", 0x88FF00AAu), (" 0XA83FB7", 0xFFA83FB7u), ("#ff000080", 0x80FF0000u) })
        {
            Assert.True(MyColorUtil.TryParseHex(hex, out var parsed));
            Assert.Equal(Argb(argb), parsed);
        }
        // A wrong digit count, non-hex characters or a sign each fail, and the out value is left
        // at 0.
        foreach (var hex in new[] { "#12345", "#gg0000", "#-12345", "" })
        {
            Assert.False(MyColorUtil.TryParseHex(hex, out var parsed));
            Assert.Equal(0, parsed);
        }

        Assert.Equal(Argb(0xFFA83FB7), Json("\"#a83fb7\""));
        Assert.Equal(Argb(0xFFA83FB7), Json("[168, 63, 183]"));
        // Four array items are R, G, B, A: 300 clamps to FF, and alpha 200 becomes C8.
        Assert.Equal(Argb(0xC8FF0000), Json("[300, 0, 0, 200]"));
        // Fewer than three items, a named colour and a null token each give null rather than a
        // colour.
        Assert.Null(Json("[1, 2]"));
        Assert.Null(Json("\"red\""));
        Assert.Null(Json(null));

        Assert.Equal(Argb(0xFF00FF00), MyColorUtil.GetRainbowColor(35, true));
        Assert.Equal(Argb(0xFFFF0000), MyColorUtil.GetRainbowColor(35, false));
        // Over 50 draws, every confetti colour is opaque, with one RGB channel at FF and another
        // at 00.
        foreach (var colour in Enumerable.Range(0, 50).Select(_ => MyColorUtil.ConfettiColor()))
        {
            var channels = new[] { colour >> 16 & 0xFF, colour >> 8 & 0xFF, colour & 0xFF };
            Assert.Equal(0xFF, colour >> 24 & 0xFF);
            Assert.Equal(0xFF, channels.Max());
            Assert.Equal(0, channels.Min());
        }
    }
}
