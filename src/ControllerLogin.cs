/*
 * Runs the sign-in screen: email and password login, login through the Facebook SDK, sign-up,
 * password reset, and the panel flow with the terms and privacy text. Each login path ends in
 * SetupUserAfterLogin, which loads the user, stores its JSON, initializes the bundle manager and
 * hands startup to the NavigationBar. Sign-up reads the values saved by the OnEndEdit handlers,
 * creates the account, unlocks the last panel, then logs in with the same email and password. The
 * SDK is initialized in Awake, before Start wires the buttons and fills the policy text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Facebook.Unity;
using Objects;
using Dormerex.BundleManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CustomUI;
using Utils;

public class ControllerLogin : MonoBehaviour {
	public GameObject[] Panels;

	public TextAsset TextFilePrivacyPolicy;

	public TextAsset TextFileTermsOfService;

	public Text TermsOfServiceToggleText;

	public Text PrivacyPolicyToggleText;
	
	public InputField TextPassword;
	
	public InputField TextUsername;

	public Text TextDay;
	
	public Text TextMonth;
	
	public Text TextYear;
	
	public ToggleGroup TgMaleOrFemale;
	
	public GameObject ContentPolicyAndTerms;

    public Button swipeCodeButton;
    
    private const string TogMale = "togMale";
	
	private const string TogFemale = "togFemale";

	private string _postalCode;

	private string _signUpEmail;
	
	private string _signUpPassword;
	
	private string _signUpUsername;

	private string TermsOfService = string.Empty;
	
	private string PrivacyPolicy = string.Empty;

	/// <summary>
	/// Index into Panels of the panel on screen; ShowNextScreen and OnBackButtonHandler move it by
	/// one.
	/// </summary>
	private int _currentScreenIndex;

	private IEnumerable<string> PrivacyPolicyEnumerable;

	private IEnumerable<string> TermsOfServiceEnumerable;

	private List<Text> _texts;

	/// <summary>
	/// Set after a successful sign-up; until then ShowNextScreen stops one panel before the last.
	/// </summary>
	private bool _showTermsAndServices;

	private void Start()
    {
        swipeCodeButton.onClick.AddListener(OpenSwipeCodes);

        if (PlayerPrefsSeek.isUserLoggedIn())
		{
			
		}
		
		StartCoroutine(RetrieveLocationCompleteLogin());

		// Takes one Text per direct child of ContentPolicyAndTerms; GetComponent gives null for a
		// child without a Text.
		_texts = ContentPolicyAndTerms.transform.Cast<Transform>().ToList().ConvertAll(t => t.gameObject.GetComponent<Text>());
		
		if (TextFileTermsOfService != null)
		{
			TermsOfService = TextFileTermsOfService.text;

			TermsOfServiceEnumerable = TermsOfService.SplitInParts(3000);

			addContentToScrollView(TermsOfServiceEnumerable);
		}

		// Only the terms are shown at start. The privacy text is split now but shown only when its
		// toggle is selected.
		if (TextFilePrivacyPolicy != null)
		{
			PrivacyPolicy = TextFilePrivacyPolicy.text;

			PrivacyPolicyEnumerable = PrivacyPolicy.SplitInParts(3000);
		} 
	}

    /// <summary>
    /// Loads SettingsScene asynchronously, and it replaces the current scene once loaded.
    /// </summary>
    public void OpenSwipeCodes()
    {
        SceneManager.LoadSceneAsync("SettingsScene");
    }
	
	private void addContentToScrollView(IEnumerable<string> stringsToAdd)
	{
		// Part n goes into _texts[n]. There must be at least as many Text children as parts, and
		// extra Texts keep their old text.
		int count = 0;

		foreach (string stringtoAdd in stringsToAdd)
		{
			_texts[count].text = stringtoAdd;

			count++;
		}
		
	}
	
	/// <summary>
	/// Blanks every Text first so a shorter document leaves no leftover parts; the flag value is
	/// not read.
	/// </summary>
	private void addContentToScrollView(IEnumerable<string> stringsToAdd, bool clearOutTextsFirst)
	{
		foreach (Text t in _texts)
		{
			t.text = string.Empty;
		}
		
		int count = 0;

		foreach (string stringtoAdd in stringsToAdd)
		{
			_texts[count].text = stringtoAdd;

			count++;
		}
		
	}
	
	public void OnBackButtonHandler()
	{
		// At index 0 nothing happens. Going back to panel 0 does not call ShowInstant on it; only
		// the current panel hides downward.
		if (_currentScreenIndex == 0) return;
		
		SlideContentController slideContentControllerCurrent = Panels[_currentScreenIndex].GetComponent<SlideContentController>();

		_currentScreenIndex = _currentScreenIndex - 1;

		
		SlideContentController nextSlideContentController = Panels[_currentScreenIndex].GetComponent<SlideContentController>();

		if (_currentScreenIndex != 0)
		{
			nextSlideContentController.ShowInstant();
		}
		
		slideContentControllerCurrent.HideTransition(AnimationDirection.Bottom);
	}
	
	public void ShowNextScreen()
	{
		// Example: with 4 panels, index 2 stops here until sign-up sets _showTermsAndServices, and
		// index 3 always stops.
		if (_currentScreenIndex == Panels.Length - 1 || (_currentScreenIndex == Panels.Length - 2 && !_showTermsAndServices))
		{
			return;
		}
	   
		SlideContentController slideContentControllerCurrent = Panels[_currentScreenIndex].GetComponent<SlideContentController>();

		_currentScreenIndex = _currentScreenIndex + 1;

		
		SlideContentController nextSlideContentController = Panels[_currentScreenIndex].GetComponent<SlideContentController>();
		
		if (slideContentControllerCurrent != null) 
		{
			// The current panel leaves in the direction opposite the one the next panel enters
			// from.
			slideContentControllerCurrent.HideTransition(SlideContentController.GetOppositeDirection(nextSlideContentController.animationDirection));
		}
		
		nextSlideContentController.Show(true);
	}

	public void OnValueChangedTermsOfService(bool selected)
	{
		if (selected)
		{
			TermsOfServiceToggleText.GetComponent<Text>().color = ColorMaterials.getMaterialColor(ColorMaterials.EnumMaterials.ColorWhite);	
			
			addContentToScrollView(TermsOfServiceEnumerable, true);
		}
		else
		{
			TermsOfServiceToggleText.GetComponent<Text>().color = ColorMaterials.getMaterialColor(ColorMaterials.EnumMaterials.ColorPrimary);
		}
	}
	
	public void OnValueChangedPrivacyPolicy(bool selected)
	{
		if (selected)
		{
			PrivacyPolicyToggleText.GetComponent<Text>().color = ColorMaterials.getMaterialColor(ColorMaterials.EnumMaterials.ColorWhite);	
			
			addContentToScrollView(PrivacyPolicyEnumerable, true);
		}
		else
		{
			PrivacyPolicyToggleText.GetComponent<Text>().color = ColorMaterials.getMaterialColor(ColorMaterials.EnumMaterials.ColorPrimary);	
		}
	}
	
	public void LoginButtonPressed()
	{
		StartCoroutine(Login());
	}

	private IEnumerator Login()
	{
		var username = TextUsername.text;
		var password = TextPassword.text;

		// Stops here when the username is not a valid email.
		if (!StaticMethodsSeek.IsValidEmailWithMessage(this, username))
		{
			yield break;
		}

		var authInfo = new AuthInfo();

		yield return API.LoginUser(authInfo, username, password);
		
		if (authInfo.errorOccured)
		{
			yield break;
		}
		
		yield return SetupUserAfterLogin(authInfo);
	}

	public void FacebookLoginButtonPressed()
	{
		print("FacebookLoginButtonPressed()");

		List<string> facebookPermissionsList = new List<string>();

		facebookPermissionsList.Add("public_profile");
		facebookPermissionsList.Add("email");
		facebookPermissionsList.Add("user_friends");
		facebookPermissionsList.Add("user_birthday");
		facebookPermissionsList.Add("user_location");

		FB.LogInWithReadPermissions(facebookPermissionsList, AuthCallback);
	}

	/// <summary>
	/// Only FB.IsLoggedIn decides the outcome; the result argument is not read.
	/// </summary>
	private void AuthCallback(ILoginResult result)
	{
		if (FB.IsLoggedIn)
		{
			StartCoroutine(FinishSocialLogin());
		}
		else
		{
			Debug.Log("User cancelled login");
		}
	}

	/// <summary>
	/// Called again with values from the dialogs when the server asks for an email or username. The
	/// username retry passes the email along, so both reach the server on the final call. Any
	/// dialog option other than Okay or Cancel falls through to the next check.
	/// </summary>
	private IEnumerator FinishSocialLogin(string email = "", string username = "")
	{
		print("finishSocialLogin()");
		
		var authInfo = new AuthInfo();

		// The token is read fresh on each retry.
		var token = AccessToken.CurrentAccessToken.TokenString;

		print("\ntoken: " + token);

		yield return API.FacebookLoginForUser(authInfo, token, email: email, username: username);

		if (authInfo.requiresEmail)
		{
			DialogResolution dialogResolution = new DialogResolution();

			yield return Dialog.Show(dialogResolution, "E-mail", "Please enter an e-mail", "", "email", "", "", "", "", "",
				false, true, false, false, true, true, false, TouchScreenKeyboardType.EmailAddress);
			
			if (dialogResolution.Option == DialogButtonOption.Okay)
			{
				yield return FinishSocialLogin(dialogResolution.InputOneText);
				yield break;
			}
			else if (dialogResolution.Option == DialogButtonOption.Cancel)
			{
				yield break;
			}
		}

		if (authInfo.requiresUsername)
		{
			DialogResolution dialogResolution = new DialogResolution();

			yield return Dialog.Show(dialogResolution, "Username", "Please enter a username", "", "username", "", "", "", "", "",
				false, true, false, false, true, true, false, TouchScreenKeyboardType.Default);

			if (dialogResolution.Option == DialogButtonOption.Okay)
			{
				yield return FinishSocialLogin(email, dialogResolution.InputOneText);
				yield break;
			}
			else if (dialogResolution.Option == DialogButtonOption.Cancel)
			{
				yield break;
			}
		}

		if (authInfo.errorOccured)
		{
			yield break;
		}

		yield return SetupUserAfterLogin(authInfo);
	}

	private IEnumerator SetupUserAfterLogin(AuthInfo authInfo)
	{
		// Reads the user by the id from login. An empty response, or JSON that yields no user,
		// stops here before anything is saved.
		UserJson userJson = new UserJson(authInfo.id);

		yield return API.GetUser(userJson);
		
		if (string.IsNullOrEmpty(userJson.json))
		{
			yield break;
		}

		User user = CurrentUser.CreateCurrentUserFromJSON(userJson.json);

		if (user == null)
		{
			yield break;
		}
		
		PlayerPrefsSeek.saveCurrentUserJson(userJson.json); //for persistence

		SeekBundleManager.Initialize();
		
		NavigationBar navBar = NavigationBar.GetInstance();

		// Started on the navigation bar, so the coroutine belongs to that object rather than this
		// controller.
		navBar.StartCoroutine(navBar.FinishStartup());
	}

	public void OnEndEditPostalCode(string postalCode)
	{
		_postalCode = postalCode;
	}
	
	public void OnEndEditSignUpEmail(string signUpEmail)
	{
		_signUpEmail = signUpEmail;
	}
	
	public void OnEndEditSignUpPassword(string signUpPassword)
	{
		_signUpPassword = signUpPassword;
	}
	
	public void OnEndEditSignUpUsername(string signUpUsername)
	{
		_signUpUsername = signUpUsername;
	}

	public void SignUpPressed()
	{
		StartCoroutine(CompleteUserSignUp());
	}

	public IEnumerator CompleteUserSignUp()
	{
		UserJson userJson = new UserJson(null);

		// All three fields must be set through their OnEndEdit handlers. The warning dialog is
		// started, not awaited.
		if (_signUpEmail.ThisStringIsNullOrWhiteSpace()  ||  _signUpPassword.ThisStringIsNullOrWhiteSpace()  ||  _signUpUsername.ThisStringIsNullOrWhiteSpace())
		{
			StartCoroutine(Dialog.Show(null, "Oops!", "Email, Password, and Username all need to be filled out before you can sign up for an account."));

			yield break;
		}
		
		yield return API.SignUp(userJson, _signUpEmail, _signUpPassword, username: _signUpUsername);

		if (string.IsNullOrEmpty(userJson.json)) 
		{
			yield break;
		}

		// Allows ShowNextScreen to reach the last panel.
		_showTermsAndServices = true;

		// Logs in right after sign-up with the same stored email and password.
		yield return CompleteAgreeAndPlay();
	}

	private void Awake()
	{
		if (!FB.IsInitialized)
		{
			FB.Init(InitCallback, OnHideUnity);
		}
		else
		{
			FB.ActivateApp();
		}
	}

	private static void InitCallback()
	{
		// If the SDK still reports not initialized, Init is called again with ActivateApp as its
		// callback.
		if (FB.IsInitialized) {
			// Signal an app activation App Event
			FB.ActivateApp();
		}
		else
		{
			FB.Init(FB.ActivateApp);
		}
	}

	private static void OnHideUnity(bool isGameShown)
	{
		// Pauses game time while the SDK hides the game and restores it when the game is shown
		// again.
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}
	
	public void AgreeAndPlayPressed()
	{
		StartCoroutine(CompleteAgreeAndPlay());
	}

	public IEnumerator CompleteAgreeAndPlay()
	{
		AuthInfo authInfo = new AuthInfo();

		yield return API.LoginUser(authInfo, _signUpEmail, _signUpPassword);

		// Only a valid AuthInfo continues to SetupUserAfterLogin.
		if (!authInfo.IsValid())
		{
			yield break;
		}

		yield return SetupUserAfterLogin(authInfo);
	}

    public void RequestResetPassword()
    {
        StartCoroutine(CompleteRequestResetPassword());
    }

    public IEnumerator CompleteRequestResetPassword()
    {
        DialogResolution dialogResolution = new DialogResolution();

        yield return Dialog.Show(dialogResolution, "Password Reset", "Enter the account e-mail that you would like us to send a reset for.",
            "", "Email", "", "", "Send Request", "", "",
            false, true, false, false, true, true, false, TouchScreenKeyboardType.Default);

        // Any option but Okay ends without sending. An empty email shows a warning instead of a
        // request.
        if (dialogResolution.Option != DialogButtonOption.Okay)
        {
            yield break;
        }

        if (!string.IsNullOrEmpty(dialogResolution.InputOneText))
        {
            yield return API.RequestPasswordReset(dialogResolution.InputOneText);
        }
        else
        {
            yield return Dialog.Show(null, "Oops!", "Looks like you forgot to enter the account e-mail that you would like us to send a reset for.");
        }
    }

	private static IEnumerator RetrieveLocationCompleteLogin()
	{
		yield break;
	}

    public void GoToTermsAndPrivacy()
    {
        Application.OpenURL("http://www.telderia.com/policyterms.html");
    }
}
