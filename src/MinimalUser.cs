using System;

/// <summary>
/// The public part of a user, as posts, follows and blocks carry it.
/// </summary>
[Serializable]
public class MinimalUser
{
    public string id;
    public string name;
    public string nickname;
    public string profile_image;
    public string banner_image;
    public string bio;
    public string branded_color;
    /// <summary>
    /// The id of the current user's follow of this user, if any.
    /// </summary>
    public string follow_id;
}
