using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class Achievement
{
    public int id;
    public string name;
    public string description;
    public string reward_description;
    public string icon = null;
    public string icon_url = null;
    public int order;
    public bool is_level;
    public bool is_active;
    public int times_achieved;
    public object limit;
    public int category;
    /// <summary>
    /// Plain integers here, whereas AchievementList holds full requirement objects.
    /// </summary>
    public List<int> requirements;


    /// <summary>
    /// A null copy leaves this object unchanged. requirements is refilled in place and throws if
    /// copy.requirements is null. limit is copied by reference.
    /// </summary>
    public void CopyFrom(Achievement copy)
    {
        if (copy == null)
        {
            return;
        }


        // There is nothing special here, try to copy anyway.
        id = copy.id;

        // string -> string
        name = copy.name;

        // string -> string
        description = copy.description;

        // string -> string
        reward_description = copy.reward_description;

        // string -> string
        icon = copy.icon;

        // string -> string
        icon_url = copy.icon_url;

        // int -> int
        order = copy.order;

        // bool -> bool
        is_level = copy.is_level;

        // bool -> bool
        is_active = copy.is_active;

        // int -> int
        times_achieved = copy.times_achieved;

        // object -> object
        limit = copy.limit;

        // int -> int
        category = copy.category;

        // List<int> -> List<int>
        if (requirements == null)
        {
            requirements = new List<int>();
        }
        else if (requirements.Any())
        {
            requirements.Clear();
        }
        requirements.AddRange(copy.requirements);
    }
}
