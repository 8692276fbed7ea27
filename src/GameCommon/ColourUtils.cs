/*
 * Converts between hex strings and Unity colours, two hex digits per channel scaled to 0..1.
 */
using System.Globalization;
using UnityEngine;

namespace GameCommon {
public static class ColourUtils {

    /// <summary>"RRGGBB" or "RRGGBBAA", with or without a leading '#'.</summary>
    public static Color HexToColour(string hex) {
        hex = hex.TrimStart('#');
        // Part(i) reads hex digits 2i and 2i+1: for "FF8000", Part(1) is 0x80 = 128, giving
        // 128/255 ≈ 0.502.
        float Part(int i) => int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
        return new Color(Part(0), Part(1), Part(2), hex.Length >= 8 ? Part(3) : 1);
    }

    /// <summary>Uppercase "RRGGBB", no '#'.</summary>
    public static string ColourToHex(Color colour) {
        int Part(float v) => Mathf.RoundToInt(Mathf.Clamp01(v) * 255);
        return string.Format("{0:X2}{1:X2}{2:X2}", Part(colour.r), Part(colour.g), Part(colour.b));
    }
}
}
