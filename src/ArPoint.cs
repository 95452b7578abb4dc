using System;
using UnityEngine;
using Utils;
using Location = Seek.Telemetry.Location;

/// <summary>
/// A chest on the map as the server sends it.
/// </summary>
[Serializable]
public class ArPoint
{
    public string id;
    public ArPointType type;
    public Location location;
    public string boost_expires;
    public string opens_at;
    public string closes_at;
    public ArPointRequirement[] requirements;

    public static ArPoint CreateFromJson(string json)
    {
        return JsonUtility.FromJson<ArPoint>(json);
    }

    /// <summary>
    /// Shown only between opens_at and closes_at (each when set) and while not cooling down after a
    /// capture (ArPointManager.StoreCoolDown).
    /// </summary>
    public bool shouldShow()
    {
        DateTime now = DateTime.Now;
        if (!opens_at.ThisStringIsNullOrWhiteSpace() && Convert.ToDateTime(opens_at) > now)
        {
            return false;
        }

        if (!closes_at.ThisStringIsNullOrWhiteSpace() && Convert.ToDateTime(closes_at) < now)
        {
            return false;
        }

        DateTime cooldownEnds;
        return !ArPointManager.CooldownCacheData.TryGetValue(id, out cooldownEnds) || cooldownEnds <= now;
    }
}
