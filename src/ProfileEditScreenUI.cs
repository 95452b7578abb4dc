using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fields of the profile edit screen that ProfileEditScreenManager reads and fills.
/// </summary>
public class ProfileEditScreenUI : MonoBehaviour
{
    public Image profileImgeContainer;
    public InputField firstName;
    public InputField lastName;
    public InputField nickname;
    public InputField birthdate;
    public Toggle male;
    public Toggle female;
    public InputField address1;
    public InputField address2;
    public InputField postalCode;
    public InputField country;
    public InputField city;
    public InputField state;
    public InputField email;
}
