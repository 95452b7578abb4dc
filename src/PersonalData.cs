/*
 * Serializable personal progress data: chest, XP and coin counts, the latest level, and per-type
 * counts of opened chests. CopyFrom overwrites all of it from another instance and reuses this
 * object's nested level and list where it can.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class AggChestOpened
{
    public int count;
    public string type;
}

[System.Serializable]
public class PersonalDataRootObject
{
    public int num_chest_opened;
    public int towards_next_level;
    public int xp_points;
    public int xp_required;
    public int coins_collected;
    public LatestLevel latest_level;
    public List<AggChestOpened> agg_chest_opened;

    /// <summary>
    /// Starts with an empty level and list so both fields are non-null before any copy.
    /// </summary>
    public PersonalDataRootObject()
    {
        latest_level = new LatestLevel();
        agg_chest_opened = new List<AggChestOpened>();
    }

    public void CopyFrom(PersonalDataRootObject copy)
    {
        // int -> There is nothing special here. Doesn't matter.
        num_chest_opened = copy.num_chest_opened;

        // int ->
        towards_next_level = copy.towards_next_level;

        // int ->
        xp_points = copy.xp_points;

        // int ->
        xp_required = copy.xp_required;

        // int ->
        coins_collected = copy.coins_collected;

        // LatestLevel -> LatestLevel
        if (copy.latest_level != null)
        {
            // An existing level object is kept and refreshed; its CopyFrom also resets level from
            // the digits in the achievement name.
            if (latest_level == null)
            {
                latest_level = new LatestLevel();
            }
            latest_level.CopyFrom(copy.latest_level);
        }
        else
        {
            // A missing level in copy is mirrored here as null.
            latest_level = null;
        }
        

        // List<AggChestOpened> -> List<AggChestOpened>
        if (agg_chest_opened == null)
        {
            agg_chest_opened = new List<AggChestOpened>();
        }
        else if (agg_chest_opened.Any())
        {
            agg_chest_opened.Clear();
        }
        // The list receives the same AggChestOpened objects as copy, not copies of them.
        agg_chest_opened.AddRange(copy.agg_chest_opened);
    }
}
