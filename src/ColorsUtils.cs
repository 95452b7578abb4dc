using System.Globalization;
using UnityEngine;

public static class ColorsUtils
{
    /// <summary>
    /// "RRGGBB" or "RRGGBBAA", with or without a leading '#'. Without alpha the colour is opaque.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte) 255;
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }
}
