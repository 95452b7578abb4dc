/*
 * Pairs a name with a Unity Sprite image, both set by the constructor.
 */
using UnityEngine;


public class ProfileScreen
{
    public string name;
    public Sprite image;

    public ProfileScreen(string name, Sprite image)
    {
        this.image = image;
        this.name = name;
    }
}
