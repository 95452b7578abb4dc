using System;

/// <summary>
/// An uploaded image; url is where the server stored it.
/// </summary>
[Serializable]
public class Media
{
    public string url;
}
