/*
 * Serializable record of a user's latest level and its achievement; CopyFrom copies both and then
 * takes the level from the digits in the achievement name.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

using Utils;

[System.Serializable]
public class LatestLevel
{
    public int level;
    public Achievement achievement;
    public DateTime created_at;
    public int completed_placement;

    public void CopyFrom(LatestLevel copy)
    {
        if (copy == null)
        {
            return;
        }

        // int -> int
        level = copy.level;

        // Achievement -> Achievement
        achievement = new Achievement();
        // A fresh Achievement on each call keeps this object from sharing one with copy; if copy
        // has none, the new one stays empty.
        achievement.CopyFrom(copy.achievement);

        // DateTime -> DateTime
        created_at = copy.created_at;

        // int -> int
        completed_placement = copy.completed_placement;

        // Resolve Leveling Issue
        if (achievement != null && !achievement.name.ThisStringIsNullOrWhiteSpace())
        {
            // All digits in the name are joined, so "Level 12" gives "12" and level 12, and "L1
            // B2" also gives 12.
            string justNumbers = new string(achievement.name.Where(char.IsDigit).ToArray());
            // A name without digits keeps the level copied above.
            if (justNumbers.Length > 0)
            {
                level = Convert.ToInt16(justNumbers);
            }
        }
    }
}
