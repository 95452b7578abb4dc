using System;

/// <summary>
/// The default avatar (Resources Data/DefaultAvatar): for each layer that AvatarController.ActivateItem
/// knows, the name of the entry worn.
/// </summary>
[Serializable]
public class AvatarConfig
{
    public string body_shape;
    public string skin;
    public string skin_color;
    public string hair;
    public string hair_texture;
    public string hair_color;
    public string eyebrows;
    public string eyebrows_color;
    public string face;
    public string shirt;
    public string pants;
    public string shoes;
    public string decal;
}
