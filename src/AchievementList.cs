/*
 * Serializable record of an achievement as held for a user, with its requirement rows, completion
 * data and display fields.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class AchievementList
{
    /// <summary>
    /// Nullable, so a missing completion time or placement is held as null instead of a default
    /// value.
    /// </summary>
    public DateTime? completed_at;
    public int? completed_placement;
    public List<AchieveRequireList> requirements;
    public string category;
    public string name;
    public string description;
    public string reward_description;
    public string icon;
    public string icon_url = null;
    public int order;
    public bool is_level;
    public int times_achieved;
    public int? limit;
}
