/*
 * Serializable description of one chest with display, redemption and external link fields, plus a
 * wrapper that holds a list of them.
 */
using UnityEngine;

[System.Serializable]
public class ChestScreen
{
    public string name;
    public string internal_name;
    public string description;
    public string text_color;
    public string redemption_description;
    public string redemption_pathway;
    public string icon_url;
    public string global_code;
    public string code_display_format;
    public string fragment;
    public int? fragment_order;
    public string affiliate_name;
    public int minimum_level_requirement;
    public string video_url;
    public string retail_value;
    public bool is_redeemable;
    /// <summary>
    /// The two external description and URL pairs stay null when no value is set.
    /// </summary>
    public string external_description_1 = null;
    public string external_url_1 = null;
    public string external_description_2 = null;
    public string external_url_2 = null;
}

[System.Serializable]
public class ChestRootObject
{
    /// <summary>
    /// The list sits in a field named array, so a list of chests is carried inside an object rather
    /// than as a bare list.
    /// </summary>
    public System.Collections.Generic.List<ChestScreen> array;
}
