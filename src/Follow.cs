using System;

/// <summary>
/// One follow relation: user follows target.
/// </summary>
[Serializable]
public class Follow
{
    public string id;
    public MinimalUser user;
    public MinimalUser target;
}
