/*
 * Maps each EnumMaterials value to a material asset loaded by path from a Resources folder,
 * returning either the Material or only its color as a Color32. Both methods call Resources.Load
 * again on every use and repeat the same two paths, so a path change must be made in both
 * switches.
 */
using UnityEngine;

public static class ColorMaterials
{
    public enum EnumMaterials
    {
        ColorPrimary,
        ColorWhite
    }

    /// <summary>
    /// Any value outside the two named members, such as a cast int, falls to the default branch and
    /// gets the white material.
    /// </summary>
    public static Material getMaterial(this EnumMaterials materialToGet)
    {
        switch (materialToGet)
        {
            case EnumMaterials.ColorPrimary:
                return Resources.Load("Materials/color_primary", typeof(Material)) as Material;
            case EnumMaterials.ColorWhite:
                return Resources.Load("Materials/color_seek_white", typeof(Material)) as Material;
            default:
                return Resources.Load("Materials/color_seek_white", typeof(Material)) as Material;
        }
    }
    public static Color32 getMaterialColor(this EnumMaterials materialToGet)
    {
        switch (materialToGet)
        {
            case EnumMaterials.ColorPrimary:
                return (Resources.Load("Materials/color_primary", typeof(Material)) as Material).color;
            case EnumMaterials.ColorWhite:
                return (Resources.Load("Materials/color_seek_white", typeof(Material)) as Material).color;
            default:
                return (Resources.Load("Materials/color_seek_white", typeof(Material)) as Material).color;
        }
    }
}
