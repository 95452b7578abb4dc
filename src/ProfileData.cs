/*
 * Copies the name and sprite of a ProfileScreen into a label and an image. profileScreen must be
 * assigned before UpdateProfileData runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileData : MonoBehaviour
{
    [SerializeField]
    private Image profileImage;
    [SerializeField]
    private Text name;
    internal ProfileScreen profileScreen;
    private Sprite sprite;

    public void UpdateProfileData()
    {
        Debug.Log("Updating profile "+name);
        name.text = profileScreen.name;
        profileImage.sprite = profileScreen.image;
    }
}
