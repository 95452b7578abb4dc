/*
 * Serializable global chest statistics: per-type chest totals plus overall coin and chest counts,
 * with CopyFrom overwriting them in place from another instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class GlobalStats
{
    public int total;
    public string type;
    public int chest__type;
}

[System.Serializable]
public class GlobalStatsRootObject
{
    public List<GlobalStats> total_chests_opened_by_type;
    public int total_coins_ever_given;
    public int total_chests_ever_opened;

    public void CopyFrom(GlobalStatsRootObject copy)
    {
        // List<GlobalStats> -> List<GlobalStats>
        if (total_chests_opened_by_type == null)
        {
            // A null list is created and a filled one cleared and reused, so holders of the list
            // see the new entries, which are the same GlobalStats objects as in copy.
            total_chests_opened_by_type = new List<GlobalStats>();
        }
        else if (total_chests_opened_by_type.Any())
        {
            total_chests_opened_by_type.Clear();
        }
        total_chests_opened_by_type.AddRange(copy.total_chests_opened_by_type);

        // int -> int
        total_coins_ever_given = copy.total_coins_ever_given;

        // int -> int
        total_chests_ever_opened = copy.total_chests_ever_opened;
    }
}
