/*
 * Profile edit form. Start fills the inputs from the current user. Save checks the cash-out email,
 * copies every input into the user, rebuilds CurrentUser from that user's JSON, and calls
 * API.SaveUserProfileData. Only on success does it pass the name and image to
 * profileScreenController and navigate back. _saveCurrentlyInProgress stops overlapping saves:
 * OnClickSave and ProfileEditScreen check and set it, and Save clears it after an invalid email or
 * once the API call returns.
 */
using Assets.Scripts.Network;
using CustomUI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utils;


public class ProfileEditScreenManager : MonoBehaviour {


   public ProfileEditScreenUI profileScreen;

   [Space(10)]
   public GameObject datePicker;

   public ProfileInterestManager profileScreenController;

   private bool isImageProcessGoingon;

   private User user;

   /// <summary>
   /// True from the moment a save starts until it stops on an invalid email or the API call
   /// returns. Extra clicks in that window are ignored.
   /// </summary>
   private bool _saveCurrentlyInProgress;

   // Use this for initialization
   void Start () {

        user = CurrentUser.GetUser();

        Load();
   }

   public void OnClickSave()
   {
       if (_saveCurrentlyInProgress)
           return;
       _saveCurrentlyInProgress = true;
       StartCoroutine(Save());
   }
   public IEnumerator Save()
   {
       var email = profileScreen.email.text;
       // An empty or whitespace-only email skips validation and is saved as entered.
       if (!email.ThisStringIsNullOrWhiteSpace())
       {
           if (!email.IsValidEmail())
           {
               //do not save; inform the user that this email is not valid
               yield return Dialog.Show(null, "Invalid Email", "Please enter a valid email.", string.Empty, string.Empty,
                   string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false,
                   true, false, false);
               // Cleared here because this path ends before the API call, where the flag is
               // otherwise reset.
               _saveCurrentlyInProgress = false;
               yield break;
           }
       }
       if (email == null)
           email = string.Empty;
       // CurrentUser as it is now: a failed save replaces the one read at Start, and interests picked
       // after it go to the new one.
       user = CurrentUser.GetUser();
       user.cash_out_email = email;

       user.name = profileScreen.firstName.text;
       user.nickname = profileScreen.nickname.text;
       user.birthdate = profileScreen.birthdate.text;
       // The male toggle being on gives "m". Any other state, including neither toggle on, gives
       // "f".
       user.gender = profileScreen.male.isOn ? "m" : "f";
       user.mailing_line_1 = profileScreen.address1.text;
       user.mailing_line_2 = profileScreen.address2.text;
       user.mailing_postal_code = profileScreen.postalCode.text;
       user.mailing_country = profileScreen.country.text;
       user.mailing_city = profileScreen.city.text;
       user.mailing_province = profileScreen.state.text;
       
       CurrentUser.CreateCurrentUserFromJSON(JsonUtility.ToJson(user));
       Debug.Log("user "+ JsonUtility.ToJson(user));

       var userSavedProperly = new BoolWrapper();
       yield return API.SaveUserProfileData(userSavedProperly);
       // Cleared before the success check, so a failed save can be retried. On failure the screen
       // stays open.
       _saveCurrentlyInProgress = false;

       if (!userSavedProperly.WasSuccessful)
           yield break;

        SendValueToProfileScreen();
        NavigationBar.GetInstance().NavigateBack();
   }

   void Load()
   {
       LoadAllUserData(CurrentUser.GetUser());
   }

   void SendValueToProfileScreen()
   {
       // The name is first and last name joined by a space, so "A" and "B" give "A B".
       // LoadAllUserData never fills lastName, so that part is whatever the field already holds.
       ProfileScreen p = new ProfileScreen(profileScreen.firstName.text + " " + profileScreen.lastName.text, profileScreen.profileImgeContainer.sprite);
       profileScreenController.UpdatedProfileEditScreen(p);
   }

   void LoadAllUserData(User user) {

        profileScreen.firstName.text = user.name;
        profileScreen.nickname.text = user.nickname;
        profileScreen.birthdate.text = user.birthdate;

        // Compared in lower case, so "m" or "M" selects male and any other value selects female. A
        // null gender throws NullReferenceException.
        if (user.gender.ToLower() == "m")
        {
            profileScreen.male.isOn = true;
        }
        else
        {
            profileScreen.female.isOn = true;
        }

        profileScreen.address1.text = user.mailing_line_1;
        profileScreen.address2.text = user.mailing_line_2;
        profileScreen.postalCode.text = user.mailing_postal_code;
        profileScreen.country.text = user.mailing_country;
        profileScreen.city.text = user.mailing_city;
        profileScreen.state.text = user.mailing_province;
        profileScreen.email.text = user.cash_out_email;

        //load image
        StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(profileScreen.profileImgeContainer, user.profile_image, false, -1, false, false));

    }

   public void PickImage()
   {
       Debug.Log("pick Image start");
       // Only logs and sets the flag.
       isImageProcessGoingon = true;
   }

   public void BirthdayPanel(bool state) {
       // Closing the panel writes the picked date as "yyyy-MM-dd", for example 2001-03-05. Opening
       // it only shows the picker. EditProfileScript stores birthdates as "MMM dd, yyyy" instead.
       if (!state)
           profileScreen.birthdate.text = datePicker.GetComponent<DatePicker>().GetDateTime().ToString("yyyy-MM-dd");
       datePicker.SetActive(state);
   }

   // save or close profile screen
   public void ProfileEditScreen(bool saveState) {
        // True behaves like OnClickSave. False hides this object without saving, so unsaved input
        // stays in the fields.
        if (saveState)
        {
            if (_saveCurrentlyInProgress)
                return;
            _saveCurrentlyInProgress = true;
            StartCoroutine(Save());

        }else{
            gameObject.SetActive(false);
        }
    }
}
