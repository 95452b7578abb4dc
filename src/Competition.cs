/*
 * Serializable competition record that keeps its start and end as strings and parses them on
 * demand into times and remaining spans. CopyFrom overwrites every field from another competition
 * and reuses this object's list instances for regions and placement brackets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class Competition
{
    public int id;
    public string name;
    public string description;
    public string icon_url = null;
    public string start;
    public string end;
    public string closes;
    public string rewards_distributed;
    public string chest_type;
    public string loot_type;
    public List<Region> regions;
    public List<Reward> placementbracket_set;

    public DateTime GetStartTime()
    {
        // Convert.ToDateTime parses with the current culture; a null string yields
        // DateTime.MinValue, and an unparsable one throws FormatException.
        return Convert.ToDateTime(start);
    }

    public DateTime GetEndTime()
    {
        return Convert.ToDateTime(end);
    }

    public TimeSpan GetStartDifference()
    {
        // Positive while the start lies ahead of local DateTime.Now and negative once it has
        // passed, so a start one hour away gives about +01:00:00. Each call parses the string
        // again.
        return GetStartTime() - DateTime.Now;
    }

    public TimeSpan GetEndDifference()
    {
        return GetEndTime() - DateTime.Now;
    }


    public void CopyFrom(Competition copy)
    {
        // int -> There is nothing special here.
        id = copy.id;

        // string ->
        name = copy.name;

        // string -> 
        description = copy.description;

        // string -> 
        icon_url = copy.icon_url;

        // string ->
        start = copy.start;

        // string ->
        end = copy.end;

        // string ->
        closes = copy.closes;

        // string ->
        rewards_distributed = copy.rewards_distributed;

        // string ->
        chest_type = copy.chest_type;

        // string ->
        loot_type = copy.loot_type;

        // List<Region> -> List<Region>
        if (regions == null)
        {
            // A null list is created here so AddRange has a target; an existing list is cleared
            // and reused, so code holding it sees the new contents.
            regions = new List<Region>();
        }
        else if (regions.Any())
        {
            regions.Clear();
        }
        // The lists receive the same Region and Reward objects as copy, not copies of them.
        regions.AddRange(copy.regions);

        // List<Reward> -> List<Reward>
        if (placementbracket_set == null)
        {
            placementbracket_set = new List<Reward>();
        }
        else if (placementbracket_set.Any())
        {
            placementbracket_set.Clear();
        }
        placementbracket_set.AddRange(copy.placementbracket_set);
    }
}
