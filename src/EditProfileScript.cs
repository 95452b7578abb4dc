/*
 * Profile settings screen that shows the current user's fields as read-only rows and edits one
 * field at a time in a shared edit panel. Each row's edit button fills the panel for its field and
 * records that field in _currentEditingPanel. SaveChanges writes the typed or picked value into
 * the CurrentUser object and redraws the rows. The main save button only runs
 * API.SaveUserProfileData. For the profile and banner images, a dialog chooses camera or gallery.
 * The picked image is uploaded into _media, and its URL is saved through the API and copied onto
 * the user. The changingProfileImage flag, set when the dialog opens, decides which of the two
 * images gets the URL.
 */
using System;
using System.Collections;
using Assets.Scripts.Network;
using CustomUI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class EditProfileScript : MonoBehaviour
{
    [Header("View Profile")]
    public ProfileInfoPrefab FirstNameInfoPrefab;
    public ProfileInfoPrefab UserNameInfoPrefab;
    public ProfileInfoPrefab BirthdateInfoPrefab;
    public ProfileInfoPrefab BioInfoPrefab;
    public ProfileInfoPrefab PostalCodePrefab;
    public ProfileInfoPrefab EmailPrefab;
    public ProfileInfoPrefab CashoutEmailPrefab;
    public ProfileInfoPrefab PasswordPrefab;
    
    public Toggle TogglePrivacy;
    public Button ChangeProfileImage;
    public Button ChangeBannerImage;
    public Image ProfileImage;
    public Image BannerImage;

    [Header("Edit Settings")]
    public Text TextTitle;
    public GameObject EditItemPanel;
    public InputField EditText;
    public Text TextEditTextPlaceholder;
    public ProfileInfoPrefab CurrentLabel;
    public DatePicker DatePicker;
    public GameObject NewBasicTextGameObject;
    public Button CancelChangeOnEditPanel;
    public Button SaveChangeOnEditPanel;

    public Button ButtonBack;
    public Button SaveChangeOnMainProfile;

    private Media _media;
    private BoolWrapper _mediaUploadSuccessCheck;
    /// <summary>
    /// Starts as Password, which SaveChanges treats as a no-op. Saving before any edit button is
    /// pressed therefore only redraws the rows and closes the panel.
    /// </summary>
    private ProfileInfoPrefabEnum _currentEditingPanel = ProfileInfoPrefabEnum.Password;

    /// <summary>
    /// Set by the two prompt coroutines and read later by StartImageUpload after the picker
    /// returns. It chooses between the profile image and the banner image.
    /// </summary>
    bool changingProfileImage = true;

    // Use this for initialization
    void Start ()
    {
		// SetFields already ran in Awake. This second call refills the rows and starts another
		// pair of image loads.
		SetFields();
	}

    private void Awake()
    {
        // Nothing in this class makes the privacy toggle interactive again, so it is display-only
        // here.
        TogglePrivacy.interactable = false;
        _media = new Media();
        _mediaUploadSuccessCheck = new BoolWrapper();
        SetFields();

        // Each row gets its own handler, so the handler, not the row, decides which field
        // _currentEditingPanel names.
        FirstNameInfoPrefab.ButtonEdit.onClick.AddListener(FirstNameEdit);
        UserNameInfoPrefab.ButtonEdit.onClick.AddListener(UserNameEdit);
        PostalCodePrefab.ButtonEdit.onClick.AddListener(PostalCodeEdit);
        BirthdateInfoPrefab.ButtonEdit.onClick.AddListener(BirthdateEdit);
        BioInfoPrefab.ButtonEdit.onClick.AddListener(BioInfoEdit);
        EmailPrefab.ButtonEdit.onClick.AddListener(EmailEdit);
        CashoutEmailPrefab.ButtonEdit.onClick.AddListener(CashoutEmailEdit);
        PasswordPrefab.ButtonEdit.onClick.AddListener(PasswordEdit);

        CancelChangeOnEditPanel.onClick.AddListener(CancelChanges);
        SaveChangeOnEditPanel.onClick.AddListener(SaveChanges);

        ButtonBack.onClick.AddListener(NavigateBack);
        SaveChangeOnMainProfile.onClick.AddListener(SaveProfileChanges);
        
        ChangeProfileImage.onClick.AddListener(StartImageChange);
        ChangeBannerImage.onClick.AddListener(StartBannerImageChange);
    }

    void StartImageChange()
    {
        StartCoroutine(promptImageChange());
    }
    void StartBannerImageChange()
    {
        StartCoroutine(promptBannerImageChange());
    }
    IEnumerator promptBannerImageChange()
    {
        changingProfileImage = false;
        var dialogResolution = new DialogResolution();
        yield return Dialog.Show(dialogResolution, "Change Banner Image", string.Empty, string.Empty, string.Empty,
            string.Empty,
            string.Empty, "Camera", "Photo Library", "Cancel", false, false, false, false,
            true, true, true);


        // A result of OK opens the camera and a result of Cancel opens the gallery. Any other
        // result closes the dialog with no action.
        if (dialogResolution.Option == DialogButtonOption.OK)
        {
            TakePicOrVideo();
        }
        if (dialogResolution.Option == DialogButtonOption.Cancel)
        {
            PickAndUPloadMedia();
        }
    }
    
    IEnumerator promptImageChange()
    {
        // Set before the dialog is shown, so the later upload sends its URL as the profile image.
        changingProfileImage = true;
        var dialogResolution = new DialogResolution();
        yield return Dialog.Show(dialogResolution, "Change Profile Image", string.Empty, string.Empty, string.Empty,
            string.Empty,
            string.Empty, "Camera", "Photo Library", "Cancel", false, false, false, false,
            true, true, true);


        if (dialogResolution.Option == DialogButtonOption.OK)
        {
            TakePicOrVideo();
        }
        if (dialogResolution.Option == DialogButtonOption.Cancel)
        {
            PickAndUPloadMedia();
        }
    }

    //detta är visningen av infon
    void SetFields()
    {
        // Rows are filled from the in-memory user object. Edits made through SaveChanges show up
        // here even before anything reaches the server.
        var user = CurrentUser.GetUser();
        FirstNameInfoPrefab.TextDynamic.text = user.name;
        // An "@" is added only when the nickname is non-empty and has none. "abc" shows as "@abc",
        // while "@abc" and "" stay as they are.
        if (user.nickname != string.Empty && !user.nickname.Contains("@"))
        {
            UserNameInfoPrefab.TextDynamic.text = "@"+user.nickname;
        }
        else {
            UserNameInfoPrefab.TextDynamic.text = user.nickname;
        }
        BirthdateInfoPrefab.TextDynamic.text = user.birthdate;
        BioInfoPrefab.TextDynamic.text = user.bio;
        CashoutEmailPrefab.TextDynamic.text = user.cash_out_email;
        PostalCodePrefab.TextDynamic.text = user.mailing_postal_code;
        EmailPrefab.TextDynamic.text = user.email;
        // Both images load in coroutines, so they appear after the text rows.
        StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(ProfileImage, user.profile_image,false, -1,true,false));
        StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(BannerImage, user.banner_image, false, -1, true, false));
    }

    void NavigateBack()
    {
        NavigationBar.GetInstance().NavigateBack();
    }

    void SaveProfileChanges()
    {
        StartCoroutine(SaveProfile());
    }

    IEnumerator SaveProfile()
    {
        // The wrapper's result is never read, so a failed save shows nothing on this screen.
        var wrapper = new BoolWrapper();
        yield return API.SaveUserProfileData(wrapper);
    }
    
    //olika knappar som skickar en parameter i saveChanges
    void FirstNameEdit()
    {
        TextTitle.text = "Edit Name";
        // The input is cleared for every field. Pressing save without typing stores an empty
        // string for that field.
        EditText.text = string.Empty;
        _currentEditingPanel = ProfileInfoPrefabEnum.Firstname;
        var user = CurrentUser.GetUser();
        CurrentLabel.TextDynamic.text = user.name.ThisStringIsNullOrWhiteSpace() ? user.name : user.name;
        // The placeholder shows the current value, so the empty input hints at what will be
        // replaced.
        TextEditTextPlaceholder.text = CurrentLabel.TextDynamic.text;
        EditItemPanel.SetActive(true);
        NewBasicTextGameObject.SetActive(true);
        DatePicker.gameObject.SetActive(false);
    }
    void UserNameEdit()
    {
        TextTitle.text = "Edit Username";
        EditText.text = string.Empty;
        _currentEditingPanel = ProfileInfoPrefabEnum.Username;
        CurrentLabel.TextDynamic.text = CurrentUser.GetUser().nickname;
        TextEditTextPlaceholder.text = CurrentLabel.TextDynamic.text;
        EditItemPanel.SetActive(true);
        NewBasicTextGameObject.SetActive(true);
        DatePicker.gameObject.SetActive(false);
    }
    void PostalCodeEdit()
    {
        TextTitle.text = "Edit Postal Code";
        EditText.text = string.Empty;
        _currentEditingPanel = ProfileInfoPrefabEnum.Postalcode;
        CurrentLabel.TextDynamic.text = CurrentUser.GetUser().mailing_postal_code;
        TextEditTextPlaceholder.text = CurrentLabel.TextDynamic.text;
        EditItemPanel.SetActive(true);
        NewBasicTextGameObject.SetActive(true);
        DatePicker.gameObject.SetActive(false);
    }
    void BirthdateEdit()
    {
        TextTitle.text = "Edit Birthdate";
        EditText.text = string.Empty;
        EditItemPanel.SetActive(true); 
        CurrentLabel.TextDynamic.text = CurrentUser.GetUser().birthdate;
        TextEditTextPlaceholder.text = CurrentLabel.TextDynamic.text;
        // Birthdate swaps the text input for the date picker. SaveChanges reads the picker instead
        // of EditText for this field.
        NewBasicTextGameObject.SetActive(false);
        DatePicker.gameObject.SetActive(true);
        _currentEditingPanel = ProfileInfoPrefabEnum.Birthdate;
    }
    void BioInfoEdit()
    {
        TextTitle.text = "Edit Bio";
        EditText.text = string.Empty;
        _currentEditingPanel = ProfileInfoPrefabEnum.Bio;
        CurrentLabel.TextDynamic.text = CurrentUser.GetUser().bio;
        TextEditTextPlaceholder.text = CurrentLabel.TextDynamic.text;
        EditItemPanel.SetActive(true);
        NewBasicTextGameObject.SetActive(true);
        DatePicker.gameObject.SetActive(false);
    }
    void EmailEdit()
    {

    }
    void CashoutEmailEdit()
    {
        TextTitle.text = "Edit Cashout/Redemption Email";
        EditText.text = string.Empty;
        _currentEditingPanel = ProfileInfoPrefabEnum.CashoutEmail;
        CurrentLabel.TextDynamic.text = CurrentUser.GetUser().cash_out_email;
        TextEditTextPlaceholder.text = CurrentLabel.TextDynamic.text;
        EditItemPanel.SetActive(true);
        NewBasicTextGameObject.SetActive(true);
        DatePicker.gameObject.SetActive(false);
    }
    void PasswordEdit()
    {

    }

    //cancel the changes on the panel
    public void CancelChanges()
    {
        EditItemPanel.SetActive(false);
    }

    void SaveChanges()
    {
        // Only the in-memory user object from CurrentUser.GetUser() changes here. Nothing is sent
        // until the main save button is used.
        switch (_currentEditingPanel)
        {
            case ProfileInfoPrefabEnum.Firstname:
                CurrentUser.GetUser().name = EditText.text;
                break;
            case ProfileInfoPrefabEnum.Username:
                CurrentUser.GetUser().nickname = EditText.text;
                break;
            case ProfileInfoPrefabEnum.Birthdate:
                var date = DatePicker.GetComponent<DatePicker>().GetDateTime();
                // For example, a picked date of 5 March 2001 is stored as "Mar 05, 2001". Month
                // names follow the current culture.
                CurrentUser.GetUser().birthdate = date.ToString("MMM dd, yyyy");
                break;
            case ProfileInfoPrefabEnum.Bio:
                CurrentUser.GetUser().bio = EditText.text;
                break;
            case ProfileInfoPrefabEnum.Postalcode:
                CurrentUser.GetUser().mailing_postal_code = EditText.text;
                break;
            case ProfileInfoPrefabEnum.Email:
                CurrentUser.GetUser().email = EditText.text;
                break;
            case ProfileInfoPrefabEnum.CashoutEmail:
                CurrentUser.GetUser().cash_out_email = EditText.text;
                break;
            case ProfileInfoPrefabEnum.Password:
                break;
            default:
                // Any enum value not listed above throws, so a new ProfileInfoPrefabEnum member
                // needs its own case.
                throw new ArgumentOutOfRangeException();
        }
        // Redraws every row from the updated user, which also restarts both image loads.
        SetFields();
        EditItemPanel.SetActive(false);
    }

    public void PickAndUPloadMedia()
    {
        // The handler is attached before the picker opens so the result is not missed. The gallery
        // path shows a loading indicator, but the camera path does not.
        UM_Camera.Instance.OnImagePicked += OnImage;
        UM_Camera.Instance.GetImageFromGallery();
        LoadingIndicator.Show();
    }

    public void TakePicOrVideo()
    {
        UM_Camera.Instance.OnImagePicked += OnImage;
        UM_Camera.Instance.GetImageFromCamera();
    }

    void OnImage(UM_ImagePickResult result)
    {
        // Detached on the first result, so each pick is handled once and later picks do not stack
        // handlers.
        UM_Camera.Instance.OnImagePicked -= OnImage;
        StartCoroutine(StartImageUpload(result));
    }
    IEnumerator StartImageUpload(UM_ImagePickResult result)
    {
        // A failed or cancelled pick only dismisses the loading indicator and stops.
        if (!result.IsSucceeded)
        {
            LoadingIndicator.Dismiss();
            yield break;
        }

        // One wrapper records both the media upload result and, below, the profile save result.
        var successChecker = new BoolWrapper();
        // A fresh Media for each upload, filled in by StaticMethodsSeek.OnImage. The later URL
        // checks read it.
        _media = new Media();
        yield return StaticMethodsSeek.OnImage(result, successChecker, _media);

        if (!successChecker.WasSuccessful)
            yield break;

        //the media wasn't set somehow. This should never happen
        if (_media == null || _media.url.ThisStringIsNullOrWhiteSpace())
            yield break;
        // The twelve positional nulls fill the leading parameters. The named argument, url or
        // banner_image_url, picks which image field receives the new URL.
        if (changingProfileImage)
        {
            yield return API.SaveUserProfileData(successChecker,null,null,null,null,null,null,null,null,null,null,null,url: _media.url);
        }
        else
        {
            yield return API.SaveUserProfileData(successChecker,null,null,null,null,null,null,null,null,null,null,null,null,banner_image_url:_media.url);
        }

        //indicate that the requests failed
        if (!successChecker.WasSuccessful)
            yield break;

        //also update the image on the profile settings imaage
        if (changingProfileImage)
        {
            // The URL load is started and the picked texture is set at once, so the new image
            // shows without waiting for the download.
            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(ProfileImage.GetComponentInChildren<Image>(), _media.url, false, -1, true, false));
            StaticMethodsSeek.LoadImgFromTexture(ProfileImage.GetComponentInChildren<Image>(), result.image);
            NavigationBar.GetInstance().UpdateProfileImage();
            // The new URL is written to the user object and then saved again in a coroutine that
            // is not awaited.
            CurrentUser.GetUser().profile_image = _media.url;
            StartCoroutine(API.SaveUserProfileData(url: _media.url));
        }else{
            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(BannerImage.GetComponentInChildren<Image>(), _media.url, false, -1, true, false));
            StaticMethodsSeek.LoadImgFromTexture(BannerImage.GetComponentInChildren<Image>(), result.image);
            CurrentUser.GetUser().banner_image = _media.url;
            StartCoroutine(API.SaveUserProfileData(banner_image_url: _media.url));
        }
    }
}
