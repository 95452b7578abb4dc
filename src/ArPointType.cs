using System;

/// <summary>
/// The kind of chest an ArPoint is (ArPoint.type).
/// </summary>
[Serializable]
public class ArPointType
{
    public string name;
    public string internal_name;
    public string model_id;
    /// <summary>
    /// Seconds the chest stays hidden after it was opened.
    /// </summary>
    public int cooldown;
    /// <summary>
    /// Meters from the chest within which it can be opened.
    /// </summary>
    public int retrieval_radius;
}
