/*
 * Exercises the sign-in scene through ControllerLogin against the server host. Open registers a
 * "SignIn" scene builder that makes the nav bar and a controller with four panels (the first
 * shown, the other three sliding and hidden) and two text slots, then loads it. Tests call the
 * controller's handlers directly, answer dialogs found by the name "Dialog(Clone)", and check the
 * active scene, the user the stored token maps to on the server and the caches that start-up
 * fills. Facebook sign-in is steered through FB.HostLoginToken, where null stands for a cancelled
 * prompt.
 */
using System;
using System.Linq;
using AppScenes.Login.Scripts;
using CustomUI;
using Dormerex.BundleManager;
using Facebook.Unity;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Seek.Tests
{
    /// <summary>Welcome, sign-in, Facebook, sign-up, password reset and the sign-in panels (A2-A11).</summary>
    public class LoginTests : EngineTest
    {
        /// <summary>
        /// One server per test instance, seeded fresh for each test.
        /// </summary>
        readonly ServerHost _host;
        /// <summary>
        /// Captured by the scene builder when the SignIn scene loads.
        /// </summary>
        ControllerLogin _login;

        public LoginTests()
        {
            _host = new ServerHost();
        }

        public override void Dispose() => _host.Dispose();

        static string Scene => SceneManager.GetActiveScene().name;
        static Transform Dialog => GameObject.Find("Dialog(Clone)")?.transform;
        /// <summary>
        /// Toggle text colours: the selected toggle's text is White, the other Primary.
        /// </summary>
        static readonly Color32 White = new Color32(255, 255, 255, 255), Primary = new Color32(0x1E, 0xC8, 0xBD, 255);

        /// <summary>The user the stored token signs in on the server, if any.</summary>
        string SignedInAs => (string)_host.Server.Data["tokens"][PlayerPrefsSeek.getAuthorizationToken()];

        /// <summary>
        /// The SignIn scene: the nav bar, a landing panel and three sliding panels, two text slots and
        /// the shipped terms and privacy texts.
        /// </summary>
        void Open(string privacy = null)
        {
            // The builder runs on LoadScene, so a fresh controller and panels are made each time
            // the scene loads.
            EngineHost.RegisterScene("SignIn", () =>
            {
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar"));
                _login = Stage.Make<ControllerLogin>(c =>
                {
                    c.Panels = Enumerable.Range(0, 4).Select(i => Stage.Go("Panel" + i, c.transform)).ToArray();
                    // Only the three panels after the landing one slide; they start hidden, so the
                    // panel string starts as "1000".
                    foreach (var panel in c.Panels.Skip(1)) { panel.AddComponent<SlideContentController>(); panel.SetActive(false); }
                    Stage.Add<Text>("Slot0", c.ContentPolicyAndTerms.transform);
                    Stage.Add<Text>("Slot1", c.ContentPolicyAndTerms.transform);
                    c.TextFileTermsOfService = Resources.Load<TextAsset>("TermsOfService");
                    // A given privacy text replaces the shipped one, so A9 can test how a long
                    // text is cut across the slots.
                    c.TextFilePrivacyPolicy = privacy == null ? Resources.Load<TextAsset>("PrivacyPolicy") : new TextAsset(privacy);
                });
            });
            SceneManager.LoadScene("SignIn");
            // Two frames let the scene load and its scripts start before any handler is called.
            EngineHost.Step(2);
        }

        void SignIn(string email, string password)
        {
            Open();
            _login.TextUsername.text = email;
            _login.TextPassword.text = password;
            _login.LoginButtonPressed();
        }

        void SignUp(string email, string password, string username)
        {
            Open();
            // The end-edit handlers are called just as a finished edit of each field would call
            // them.
            _login.OnEndEditSignUpEmail(email);
            _login.OnEndEditSignUpPassword(password);
            _login.OnEndEditSignUpUsername(username);
            _login.SignUpPressed();
        }

        static string Shown(string part)
        {
            // Waits up to 5 s for a dialog and fails with "no dialog" otherwise.
            Assert.True(EngineHost.RunUntil(() => Dialog != null, 5), "no dialog");
            return Dialog.Find("Panel/" + part).GetComponent<Text>().text;
        }

        /// <summary>Types into the dialog's field (when given), presses a button and waits until it is gone.</summary>
        static void Answer(string typed = null, string button = "ButtonOne")
        {
            var dialog = Dialog;
            if (typed != null) dialog.Find("Panel/InputOne").GetComponent<InputField>().text = typed;
            dialog.Find("Panel/" + button).GetComponent<Button>().onClick.Invoke();
            // The check uses Unity's null test for destroyed objects, so the loop ends when the
            // dialog is destroyed; three more frames let the answer's follow-up run.
            EngineHost.RunUntil(() => !dialog, 2);
            EngineHost.Step(3);
        }

        /// <summary>
        /// Allows 10 s, since a sign-in chains several requests before the scene changes.
        /// </summary>
        static bool Lands(string scene) => EngineHost.RunUntil(() => Scene == scene, 10);

        /// <summary>How many follows, followers and inventory items start-up cached.</summary>
        static (int, int, int) Cached => (StaticMethodsSeek.PeopleCurrentUserFollows.Count,
            StaticMethodsSeek.PeopleCurrentlyFollowingUser.Count, StaticMethodsSeek.InventoryItems.Count);

        [Fact] // A2: a stored user's caches are filled before the feed shows
        public void SkippingTheWelcomeWaitGoesOnOnceTheCachesAreFilled()
        {
            // A stored token and user make start-up skip sign-in; the 0.5 s limit requires the
            // feed to load soon after the caches fill.
            PlayerPrefsSeek.saveAuthorizationToken("token-ana");
            PlayerPrefsSeek.saveCurrentUserJson("{\"id\":\"user-ana\"}");
            var welcome = Stage.Make<ControllerWelcome>();
            EngineHost.Step();
            welcome.GoToLoginScreenUpdateUser();
            Assert.True(EngineHost.RunUntil(() => Scene == "FeedScene", 0.5f));
            // One follow, two followers and eleven inventory items are cached for this user.
            Assert.Equal((1, 2, 11), Cached);
        }

        [Fact] // A3
        public void ASignInStoresTheUserStartsTheBundlesAndLandsOnTheFeed()
        {
            SignIn("ana@seek.test", "ana-pass");
            Assert.True(Lands("FeedScene"));
            Assert.Equal(("user-ana", (1, 2, 11)), (SignedInAs, Cached));
            Assert.Equal("Ana Alvarez", CurrentUser.CreateUserFromJSON(PlayerPrefsSeek.getCurrentUserJson()).name);
            // Sign-in also starts the bundle manager, which reports its header data ready.
            Assert.True(EngineHost.RunUntil(() => SeekBundleManager.BundleHeaderDataReady, 5));
        }

        [Theory] // A3
        [InlineData("ana", "ana-pass", "\"ana\" is not a valid email. Please enter a valid email.")]
        [InlineData("ana@seek.test", "wrong", "Wrong e-mail or password.")]
        public void ARefusedSignInShowsWhyAndStaysOnSignIn(string email, string password, string message)
        {
            SignIn(email, password);
            Assert.Equal(message, Shown("Message"));
            // After the message is answered, a second of frames shows no scene change and no
            // stored sign-in.
            Answer();
            EngineHost.RunFor(1);
            Assert.Equal(("SignIn", null, false), (Scene, SignedInAs, PlayerPrefsSeek.isUserLoggedIn()));
        }

        [Theory] // A4
        [InlineData(null, "SignIn", null)]
        [InlineData("fb-ben", "FeedScene", "user-ben")]
        public void FacebookSignsInAKnownAccountAndACancelOnlyLogs(string token, string scene, string user)
        {
            Open();
            // A null token acts as a cancelled prompt, which only logs "User cancelled login"; a
            // known token signs in without any dialog.
            FB.HostLoginToken = token;
            _login.FacebookLoginButtonPressed();
            EngineHost.RunFor(2);
            Assert.Equal((scene, user, token == null), (Scene, SignedInAs, EngineHost.Logs.Contains("User cancelled login")));
            Assert.Null(Dialog);
        }

        [Fact] // A4
        public void FacebookAsksForAnEmailThenAUsernameAndSendsBoth()
        {
            Open();
            // This account has no email or username yet, so the user is asked for both, one dialog
            // after the other.
            FB.HostLoginToken = "fb-fay";
            _login.FacebookLoginButtonPressed();
            Assert.Equal("E-mail", Shown("Title"));
            Answer("fay@seek.test");
            Assert.Equal("Username", Shown("Title"));
            Answer("fay");
            Assert.True(Lands("FeedScene"));
            var fay = _host.Server.Data["users"].Single(u => (string)u["id"] == "user-fay");
            Assert.Equal(("user-fay", "fay@seek.test", "fay"), (SignedInAs, (string)fay["email"], (string)fay["nickname"]));
        }

        [Fact]
        public void AnUnknownFacebookAccountOrACancelledPromptSignsNobodyIn()
        {
            Open();
            // An unknown token yields the verification message.
            FB.HostLoginToken = "fb-nobody";
            _login.FacebookLoginButtonPressed();
            Assert.Equal("This Facebook sign-in could not be verified.", Shown("Message"));
            Answer();
            FB.HostLoginToken = "fb-fay";
            _login.FacebookLoginButtonPressed();
            Assert.Equal("E-mail", Shown("Title"));
            // ButtonTwo cancels the email prompt, so no one is signed in and the account's email
            // stays empty.
            Answer("fay@seek.test", "ButtonTwo");
            EngineHost.RunFor(1);
            Assert.Equal(("SignIn", null, false), (Scene, SignedInAs, Dialog != null));
            Assert.Equal("", (string)_host.Server.Data["users"].Single(u => (string)u["id"] == "user-fay")["email"]);
        }

        [Theory] // A5
        [InlineData("", "Email, Password, and Username all need to be filled out before you can sign up for an account.")]
        [InlineData("ben", "That username is already taken.")]
        public void ARefusedSignUpShowsWhyAndCreatesNothing(string username, string message)
        {
            SignUp("gil@seek.test", "gil-pass", username);
            Assert.Equal(message, Shown("Message"));
            // The user count stays at five, and the flag that unlocks the terms panel stays off.
            Assert.Equal(5, _host.Server.Data["users"].Count());
            Assert.False(_login.Get<bool>("_showTermsAndServices"));
        }

        [Fact] // A5
        public void ASignUpCreatesTheAccountUnlocksTheLastPanelAndSignsIn()
        {
            SignUp("gil@seek.test", "gil-pass", "gil");
            Assert.True(Lands("FeedScene"));
            var gil = _host.Server.Data["users"].Last;
            Assert.Equal(("gil@seek.test", "gil", "gil-pass"), ((string)gil["email"], (string)gil["nickname"], (string)gil["password"]));
            Assert.Equal((string)gil["id"], CurrentUser.GetUser().id);
            // A successful sign-up sets the flag that lets the panels step on to the last one.
            Assert.True(_login.Get<bool>("_showTermsAndServices"));
        }

        [Fact] // A6
        public void AgreeAndPlaySignsInWithTheSignUpCredentials()
        {
            Open();
            _login.OnEndEditSignUpEmail("cy@seek.test");
            _login.OnEndEditSignUpPassword("cy-pass");
            // Agree-and-play signs in with the email and password entered for sign-up.
            _login.AgreeAndPlayPressed();
            Assert.True(Lands("FeedScene"));
            Assert.Equal("user-cy", SignedInAs);
        }

        [Fact] // A7
        public void APasswordResetNeedsAnEmailAndSendsIt()
        {
            Open();
            _login.RequestResetPassword();
            Assert.Equal("Password Reset", Shown("Title"));
            // An empty email is refused with a message, and no reset record is created on the
            // server.
            Answer("");
            Assert.StartsWith("Looks like you forgot", Shown("Message"));
            Answer();
            Assert.Null(_host.Server.Data["password_resets"]);
            _login.RequestResetPassword();
            Shown("Title");
            // A real email is sent and stored as the only reset record.
            Answer("ben@seek.test");
            Assert.Equal("ben@seek.test", (string)_host.Server.Data["password_resets"].Single()["email"]);
        }

        [Fact] // A8
        public void ThePanelsStepForwardAndBackWithinTheirLimits()
        {
            Open();
            // Runs one handler, waits half a second and returns the panels' states as digits, e.g.
            // "1010" for the landing and third panels active.
            string Step(Action press)
            {
                press();
                EngineHost.RunFor(0.5f);
                return string.Concat(_login.Panels.Select(p => p.activeSelf ? "1" : "0"));
            }
            // Back at the first panel does nothing; forward stops at the third panel until the
            // terms flag is set, then reaches the fourth and no further.
            Assert.Equal("1000", Step(_login.OnBackButtonHandler));
            Assert.Equal("1100", Step(_login.ShowNextScreen));
            Assert.Equal("1010", Step(_login.ShowNextScreen));
            Assert.Equal("1010", Step(_login.ShowNextScreen));
            _login.Set("_showTermsAndServices", true);
            Assert.Equal("1001", Step(_login.ShowNextScreen));
            Assert.Equal("1001", Step(_login.ShowNextScreen));
            Assert.Equal("1010", Step(_login.OnBackButtonHandler));
            Assert.Equal("1100", Step(_login.OnBackButtonHandler));
            Assert.Equal("1000", Step(_login.OnBackButtonHandler));
        }

        [Fact] // A9
        public void TheTermsShowFirstAndTheTogglesSwapTextsAndColours()
        {
            Open();
            var slots = _login.ContentPolicyAndTerms;
            // The terms text shows first, filling the first slot and leaving the second empty.
            Assert.Equal(new[] { Resources.Load<TextAsset>("TermsOfService").text, "" }, Stage.Texts(slots));
            _login.OnValueChangedTermsOfService(false);
            _login.OnValueChangedPrivacyPolicy(true);
            Assert.Equal(new[] { Resources.Load<TextAsset>("PrivacyPolicy").text, "" }, Stage.Texts(slots));
            // With privacy selected, its toggle text turns White and the terms toggle text
            // Primary.
            Assert.Equal((Primary, White), ((Color32)_login.TermsOfServiceToggleText.color, (Color32)_login.PrivacyPolicyToggleText.color));
            _login.OnValueChangedPrivacyPolicy(false);
            _login.OnValueChangedTermsOfService(true);
            Assert.StartsWith("Terms of Service", Stage.Texts(slots)[0]);
            Assert.Equal((White, Primary), ((Color32)_login.TermsOfServiceToggleText.color, (Color32)_login.PrivacyPolicyToggleText.color));
        }

        [Fact] // A9
        public void ALongTextIsCutAcrossTheSlotsAndAShorterOneClearsThem()
        {
            // A 3001-character text fills the first slot with 3000 characters and puts the last
            // "b" in the second slot.
            Open(new string('a', 3000) + "b");
            _login.OnValueChangedPrivacyPolicy(true);
            Assert.Equal(new[] { new string('a', 3000), "b" }, Stage.Texts(_login.ContentPolicyAndTerms));
            _login.OnValueChangedTermsOfService(true);
            // Switching to the shorter terms text leaves the second slot empty rather than keeping
            // the old "b".
            Assert.Equal("", Stage.Texts(_login.ContentPolicyAndTerms)[1]);
        }

        [Fact] // A10, A11
        public void TheTermsLinkOpensItsPageAndSwipeCodesOpensSettings()
        {
            Open();
            // The terms link opens exactly one URL.
            _login.GoToTermsAndPrivacy();
            Assert.Equal("http://www.telderia.com/policyterms.html", EngineHost.OpenedUrls.Single());
            // The swipe-codes button leads to the settings scene.
            _login.swipeCodeButton.onClick.Invoke();
            Assert.True(Lands("SettingsScene"));
        }
    }
}
