using System;

/// <summary>
/// Loot an AR experience asks the player to hold before it starts (ArPoint.requirements).
/// </summary>
[Serializable]
public class ArPointRequirement
{
    public string loot_name;
    public int amount_required;
}
