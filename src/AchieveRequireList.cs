/*
 * Serializable record of one requirement with its text, completion string and progress toward
 * required_count.
 */
using System;

[System.Serializable]
public class AchieveRequireList
{
    public string type;
    public string description;
    public string completed_at = null;
    public int progress;
    public int required_count;
}
