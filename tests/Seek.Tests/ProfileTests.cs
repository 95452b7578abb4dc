/*
 * Exercises the profile, edit-profile, interests, bio, followers and block screens against an
 * in-process server, signed in as ana. Each test builds a scene component with Stage.Make,
 * sometimes wiring extra children in its callback. It then advances frames with EngineHost.Step or
 * RunFor until the network requests finish, and asserts on UI texts, the active scene name,
 * CurrentUser and the server's Data rows. StaticMethodsSeek holds the user whose profile is shown
 * and two follow caches; the app's scenes share these, and the tests set or read them directly.
 * Reads of server data take a lock on the Data object.
 */
using System;
using System.Linq;
using AppScenes._Nav.Scripts;
using AppScenes.Profile.Scripts;
using AppScenes.Settings.Scripts;
using AppScenes.ViewFollowers.Scripts;
using Assets.Scripts.Network;
using Newtonsoft.Json.Linq;
using Objects;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Seek.Tests
{
    /// <summary>Profile, profile editing, followers and blocks (C1–C17, D1–D4), signed in as ana (follows ben; followed by ben and cy; blocks dan).</summary>
    public class ProfileTests : EngineTest
    {
        /// <summary>
        /// Created per test instance; xUnit makes a new instance for each test, so each test starts
        /// from the same seeded server data.
        /// </summary>
        readonly ServerHost _host;

        public ProfileTests()
        {
            // Signs in before any scene exists. The navigation bar prefab is also built, because
            // the profile colours its Header and the followers search reads its input field.
            _host = new ServerHost();
            _host.SignIn("ana@seek.test", "ana-pass");
            Stage.Canvas();
            EngineHost.Build(() => Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar")));
        }

        /// <summary>
        /// Stops the server host made in the constructor.
        /// </summary>
        public override void Dispose() => _host.Dispose();

        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// A 3x2 texture; the picture tests check for width 3 on the shown sprite to tell the
        /// picked image apart from any other.
        /// </summary>
        static Texture2D Picture() => new Texture2D(3, 2);
        static string[] DialogTexts => Stage.Texts(GameObject.Find("Dialog(Clone)"));

        /// <summary>
        /// Returns null when no row has the id, which D4 relies on to see a deleted block. Ana
        /// nests this call inside its own lock on the same object, which Monitor locks allow.
        /// </summary>
        JToken Row(string list, string id) { lock (_host.Server.Data) return _host.Server.Data[list].FirstOrDefault(r => (string)r["id"] == id); }
        string Ana(string field) { lock (_host.Server.Data) return (string)Row("users", "user-ana")[field]; }
        /// <summary>
        /// Ids of all follow rows in server order; C2, D2 and D3 compare against this.
        /// </summary>
        string[] Follows() { lock (_host.Server.Data) return _host.Server.Data["follows"].Select(f => (string)f["id"]).ToArray(); }

        /// <summary>A user as the app gets one from the server (with the current user's follow_id).</summary>
        static MinimalUser Other(string id)
        {
            // Runs the API request to completion and builds the MinimalUser from the returned
            // JSON, so the user matches what the app receives, including follow_id.
            var json = new UserJson { id = id };
            ServerHost.Run(API.GetUserById(json));
            return CurrentUser.CreateUserFromJSON(json.json);
        }

        /// <summary>The profile scene: another user's when given, else the own one (with its NavBarSettings).</summary>
        static ProfileScreenController Profile(string other = null)
        {
            // Null selects the own profile; otherwise the fetched user is put where the profile
            // scene reads it.
            StaticMethodsSeek.UserForProfile = other == null ? null : Other(other);
            return ProfileScene();
        }

        /// <summary>The profile scene of StaticMethodsSeek.UserForProfile.</summary>
        static ProfileScreenController ProfileScene()
        {
            // The follow button gets an Image and a child Text reading "Follow" so the controller
            // can swap its sprite and label. NavBarSettings is added as a separate object.
            return Stage.Make<ProfileScreenController>(p =>
            {
                p.FollowButton.AddComponent<Image>();
                Stage.Add<Text>("Text", p.FollowButton.transform).text = "Follow";
                Stage.Add<NavBarSettings>("NavBarSettings");
            });
        }

        /// <summary>
        /// The label of the first Text found under the follow button.
        /// </summary>
        static string FollowText(ProfileScreenController p) => p.FollowButton.GetComponentInChildren<Text>().text;

        [Fact] // C1, right after sign-in
        public void TheOwnProfileShowsTheUserItsImagesAndBrandAndRefreshesFromTheServer()
        {
            // The bio is changed on the server only. The first assertion shows the cached bio;
            // after RunFor(2), both the view and CurrentUser show the server's value. "2
            // Followers" counts ben and cy.
            lock (_host.Server.Data) Row("users", "user-ana")["bio"] = "Back in town.";
            var p = Profile();
            Assert.Equal(("Ana Alvarez", "Ana Alvarez's Bio", "Chest hunter from the valley.", "@ana", "2 Followers"),
                (p.ProfileName.text, p.BioTitle.text, p.BioText.text, p.Nickname.text, p.Followers.text));
            EngineHost.RunFor(2);
            Assert.Equal(("Back in town.", "Back in town."), (p.BioText.text, CurrentUser.GetUser().bio));
            Assert.True(p.ProfileImage.sprite != null && p.CoverImage.sprite != null && p.EditProfileButton.activeSelf);
            Assert.Equal(ColorsUtils.HexToColor("#1EC8BD"), NavigationBar.GetInstance().transform.Find("Header").GetComponent<Image>().color);
        }

        [Fact] // C1, C3
        public void AFollowedUsersProfileShowsThemWithoutEditButtonsAndOpensAsFollowing()
        {
            var p = Profile("user-ben");
            // On another user's profile the followers text is left empty.
            Assert.Equal(("Ben Brooks", "@ben", ""), (p.ProfileName.text, p.Nickname.text, p.Followers.text));
            Assert.False(p.EditProfileButton.activeSelf || p.ButtonEditProfileImage.gameObject.activeSelf || p.ButtonEditCoverImage.gameObject.activeSelf);
            EngineHost.RunFor(1);
            Assert.Equal("following", FollowText(p));
            Assert.Equal("following", p.FollowButton.GetComponent<Image>().sprite.name);
        }

        [Fact] // C2, and the other user's brand colour
        public void FollowingRequestsOnTheServerAndASecondTapUnfollows()
        {
            // cy follows ana but ana does not follow cy, so the label starts as "Follow", and the
            // header takes cy's colour instead of ana's.
            var p = Profile("user-cy");
            EngineHost.RunFor(1);
            Assert.Equal(("Follow", ColorsUtils.HexToColor("#FF8800")),
                (FollowText(p), NavigationBar.GetInstance().transform.Find("Header").GetComponent<Image>().color));
            // OnClickFollowers toggles following. The first tap adds a follow row from ana to cy
            // and shows "Requested"; the second deletes it, leaving only the three seeded rows.
            p.OnClickFollowers();
            EngineHost.RunFor(1);
            Assert.Equal("Requested", FollowText(p));
            var follow = _host.Server.Data["follows"].Last;
            Assert.Equal(("user-ana", "user-cy"), ((string)follow["user"], (string)follow["target"]));
            p.OnClickFollowers();
            EngineHost.RunFor(1);
            Assert.Equal("Follow", FollowText(p));
            Assert.Equal(new[] { "follow-ana-ben", "follow-ben-ana", "follow-cy-ana" }, Follows());
        }

        [Fact] // C4
        public void ReCheckingFollowsFetchesWhoFollowsTheUser()
        {
            // Afterwards the cache of ana's followers holds ben then cy.
            Profile("user-ben").CheckIfFollowUnfollowHappened();
            EngineHost.RunFor(1);
            Assert.Equal(new[] { "user-ben", "user-cy" }, StaticMethodsSeek.PeopleCurrentlyFollowingUser.Select(f => f.user.id));
        }

        [Theory] // C5, C6, C8
        [InlineData("OnClickShowViewFollowers", "ViewFollowers")]
        [InlineData("OnClickAvatarButton", "AvatarEditor")]
        [InlineData("OnClickPortalButton", "My Portal")]
        [InlineData("OnClickEditProfile", "EditProfileScreen")]
        public void TheProfilesButtonsOpenTheirScenes(string button, string scene)
        {
            // Call invokes the named method on the own profile; one second of running lets the
            // scene load before its name is read.
            Profile().Call(button);
            EngineHost.RunFor(1);
            Assert.Equal(scene, Scene);
        }

        [Fact] // C5 on another's profile; leaving a profile refreshes both follow caches
        public void AnotherUsersFollowersDoNotOpenAndLeavingRefreshesTheFollows()
        {
            var p = Profile("user-ben");
            EngineHost.RunFor(1);
            // The cache is cleared after the profile has loaded, so the final counts show that
            // leaving the profile refills it: one user followed (ben) and two followers.
            StaticMethodsSeek.PeopleCurrentUserFollows.Clear();
            p.OnClickShowViewFollowers();
            EngineHost.RunFor(1);
            // On another user's profile the followers button must not open ViewFollowers.
            Assert.NotEqual("ViewFollowers", Scene);
            SceneManager.LoadScene("FeedScene");
            EngineHost.RunFor(1);
            Assert.Equal((1, 2), (StaticMethodsSeek.PeopleCurrentUserFollows.Count, StaticMethodsSeek.PeopleCurrentlyFollowingUser.Count));
        }

        [Fact] // C7
        public void TheBioPanelOpensAndCloses()
        {
            var p = Profile();
            // The panel is forced inactive first, so the open and close are observed from a known
            // state.
            p.BioPanel.SetActive(false);
            p.OnClickAboutButton();
            Assert.True(p.BioPanel.activeSelf);
            p.OnClickBioClose();
            Assert.False(p.BioPanel.activeSelf);
        }

        [Fact] // C9 (the profile picture's button: AFailedPickOrCancelChangesNothing)
        public void APictureFromTheGalleryIsUploadedSavedShownAndKept()
        {
            var p = Profile();
            // RunFor(2) lets the profile finish loading before the pick. DevicePick makes the
            // camera return the 3x2 texture, whose upload URL must land in banner_image both on
            // the server and in CurrentUser.
            EngineHost.RunFor(2);
            UM_Camera.Instance.DevicePick = Picture();
            p.OnClickEditCoverImage();
            EngineHost.RunFor(1);
            var url = Ana("banner_image");
            Assert.Contains("/media/", url);
            Assert.Equal(url, CurrentUser.GetUser().banner_image);
            Assert.Equal(3, p.CoverImage.sprite.texture.width);
        }

        /// <summary>The edit-profile panel scene, with each row's label, value and edit button.</summary>
        static EditProfileScript EditPanel() => Stage.Make<EditProfileScript>(e =>
        {
            // Every info row is filled, and the date picker is given a fixed date, which the
            // birthdate row shows as "May 03, 1991".
            foreach (var row in e.GetComponentsInChildren<ProfileInfoPrefab>()) Stage.Fill(row);
            e.DatePicker.Date = new DateTime(1991, 5, 3);
        });

        [Theory] // C10, C11: a text field, and the birthdate from its picker
        [InlineData("UserNameInfoPrefab", "anna", "nickname", "@anna")]
        [InlineData("BirthdateInfoPrefab", "", "birthdate", "May 03, 1991")]
        public void AFieldEditShowsInTheFormAndSaveSendsItToTheServer(string row, string typed, string field, string shown)
        {
            var e = EditPanel();
            var info = e.Get<ProfileInfoPrefab>(row);
            info.ButtonEdit.onClick.Invoke();
            // The placeholder shows the current value without a leading @, so "@ana" becomes
            // "ana".
            Assert.Equal((true, info.TextDynamic.text.TrimStart('@')), (e.EditItemPanel.activeSelf, e.TextEditTextPlaceholder.text));
            // For the birthdate row the typed text is empty; the value shown comes from the
            // picker's date.
            e.EditText.text = typed;
            // This only updates the form; the server changes only after SaveChangeOnMainProfile,
            // and it stores the shown value without its @.
            e.SaveChangeOnEditPanel.onClick.Invoke();
            Assert.Equal((shown, false), (info.TextDynamic.text, e.EditItemPanel.activeSelf));
            e.SaveChangeOnMainProfile.onClick.Invoke();
            EngineHost.RunFor(1);
            Assert.Equal(shown.TrimStart('@'), Ana(field));
        }

        [Fact] // C12, and Cancel on the edit panel
        public void CancelClosesTheEditPanelUnchangedAndBackGoesBack()
        {
            var e = EditPanel();
            e.FirstNameInfoPrefab.ButtonEdit.onClick.Invoke();
            e.EditText.text = "Zed";
            // Cancel discards the typed "Zed", so CurrentUser keeps the name "Ana Alvarez".
            e.CancelChangeOnEditPanel.onClick.Invoke();
            Assert.Equal((false, "Ana Alvarez"), (e.EditItemPanel.activeSelf, CurrentUser.GetUser().name));
            e.ButtonBack.onClick.Invoke();
            EngineHost.RunFor(1);
            Assert.Equal("FeedScene", Scene);
        }

        [Theory] // C13: Camera is the dialog's first button, Photo Library its second
        [InlineData("ChangeProfileImage", "Change Profile Image", "ButtonOne", "ProfileImage", "profile_image")]
        [InlineData("ChangeBannerImage", "Change Banner Image", "ButtonTwo", "BannerImage", "banner_image")]
        public void ACameraOrLibraryPictureIsUploadedSavedShownAndKept(string button, string title, string answer, string image, string field)
        {
            var e = EditPanel();
            UM_Camera.Instance.DevicePick = Picture();
            e.Get<Button>(button).onClick.Invoke();
            EngineHost.RunFor(1);
            Assert.Contains(title, DialogTexts);
            Stage.AnswerDialog(answer);
            var url = Ana(field);
            Assert.Contains("/media/", url);
            // Reflection reads the User field of the same name, so one theory covers both
            // profile_image and banner_image.
            Assert.Equal(url, typeof(User).GetField(field).GetValue(CurrentUser.GetUser()));
            Assert.Equal(3, e.Get<Image>(image).sprite.texture.width);
        }

        [Fact] // C9, C13: a failed pick, and the dialog's Cancel, change nothing and leave no loading indicator
        public void AFailedPickOrCancelChangesNothing()
        {
            // A snapshot of both image URLs that neither the failed pick nor the Cancel may
            // change.
            var before = (Ana("profile_image"), Ana("banner_image"));
            Profile().OnClickEditProfileImage();
            var e = EditPanel();
            // No DevicePick is set here, so this is the failed pick. Find throws if the loading
            // indicator was never created, so it must exist but be inactive.
            e.PickAndUPloadMedia();
            e.ChangeBannerImage.onClick.Invoke();
            EngineHost.RunFor(1);
            Assert.False(GameObject.Find("Canvas").transform.Find("Loading(Clone)").gameObject.activeSelf);
            // The picture is only made available after the dialog has opened, so answering Cancel
            // must not use it.
            UM_Camera.Instance.DevicePick = Picture();
            Stage.AnswerDialog("ButtonThree");
            Assert.Equal(before, (Ana("profile_image"), Ana("banner_image")));
            Assert.Equal(before, (CurrentUser.GetUser().profile_image, CurrentUser.GetUser().banner_image));
        }

        /// <summary>The interests scene: both lists, the header card and the full edit form as its profileEdit panel.</summary>
        static ProfileInterestManager Interests() => Stage.Make<ProfileInterestManager>(i =>
        {
            // Both item templates get a Button and InterestInfo so the manager can clone clickable
            // rows. The form is wired back to the manager, and its date picker gets a fixed date.
            foreach (var item in new[] { "interestItem_Your", "interestItem_Choose" })
            {
                i.Get<GameObject>(item).AddComponent<Button>();
                Stage.Fill(i.Get<GameObject>(item).AddComponent<InterestInfo>());
            }
            Stage.Fill(i.Get<ProfileData>("profile"));
            var form = i.Get<GameObject>("profileEdit").AddComponent<ProfileEditScreenManager>();
            form.profileScreenController = i;
            Stage.Fill(form);
            Stage.Fill(form.profileScreen);
            form.datePicker.AddComponent<DatePicker>().Date = new DateTime(1991, 5, 3);
        });

        static ProfileEditScreenManager Form(ProfileInterestManager i) => i.Get<GameObject>("profileEdit").GetComponent<ProfileEditScreenManager>();
        static Text Header(ProfileInterestManager i) => i.Get<ProfileData>("profile").Get<Text>("name");

        [Fact] // C14, C16
        public void TheFullFormSavesEveryFieldOnceAndShowsTheNameOnTheHeaderCard()
        {
            var i = Interests();
            var (m, f) = (Form(i), Form(i).profileScreen);
            // One step loads ana's stored values into the form, including the birthdate 1990-04-12
            // and the female toggle.
            EngineHost.Step();
            Assert.Equal(("Ana Alvarez", "ana", "1990-04-12", true, "84043", "ana.pay@seek.test"),
                (f.firstName.text, f.nickname.text, f.birthdate.text, f.female.isOn, f.postalCode.text, f.email.text));
            var values = new[] { "Anna", "anna", "1 Elm", "Apt 2", "10115", "DE", "Berlin", "BE", "anna@pay.test" };
            var fields = new[] { f.firstName, f.nickname, f.address1, f.address2, f.postalCode, f.country, f.city, f.state, f.email };
            // values and fields are aligned by index, and the server assertion reads them back in
            // the same order, followed by the birthdate and the gender.
            for (var k = 0; k < values.Length; k++) fields[k].text = values[k];
            f.lastName.text = "Lee";
            f.male.isOn = true;
            // After closing the birthday panel, the saved birthdate is the picker's 1991-05-03
            // instead of the loaded 1990-04-12.
            m.BirthdayPanel(false);
            m.OnClickSave();
            // The city is changed after the save; the server still holding "Berlin" shows that the
            // values were taken when OnClickSave ran.
            f.city.text = "Zed";
            m.ProfileEditScreen(true);
            var header = Header(i);
            EngineHost.RunFor(1);
            Assert.Equal(values.Append("1991-05-03").Append("m"), new[] { "name", "nickname", "mailing_line_1", "mailing_line_2",
                "mailing_postal_code", "mailing_country", "mailing_city", "mailing_province", "cash_out_email", "birthdate", "gender" }.Select(Ana));
            // The header card joins the first and last names ("Anna Lee"), while CurrentUser's
            // name is the first name alone.
            Assert.Equal(("Anna Lee", "Anna", "FeedScene"), (header.text, CurrentUser.GetUser().name, Scene));
        }

        [Fact] // C14
        public void AnInvalidCashOutEmailSavesNothingUntilItIsMended()
        {
            var i = Interests();
            var (m, f) = (Form(i), Form(i).profileScreen);
            EngineHost.Step();
            f.firstName.text = "Anna";
            // "abc" fails the email check, so the dialog appears and not even the valid name
            // change is saved.
            f.email.text = "abc";
            m.OnClickSave();
            EngineHost.RunFor(1);
            Assert.Contains("Invalid Email", DialogTexts);
            Assert.Equal(("Ana Alvarez", "ana.pay@seek.test"), (Ana("name"), Ana("cash_out_email")));
            Stage.AnswerDialog("ButtonOne");
            // An empty email passes; both the name and the empty cash-out email are saved.
            f.email.text = "";
            m.OnClickSave();
            EngineHost.RunFor(1);
            Assert.Equal(("Anna", ""), (Ana("name"), Ana("cash_out_email")));
        }

        [Fact] // C14 refused (a taken nickname), C15, then C14 again: the interest picked in between stays
        public void AnInterestPickedAfterARefusedSaveSurvivesTheNextSave()
        {
            var i = Interests();
            var (m, f) = (Form(i), Form(i).profileScreen);
            EngineHost.RunFor(1);
            // "ben" is another user's nickname, so this save is refused with a dialog that
            // ButtonOne dismisses.
            f.nickname.text = "ben";
            m.OnClickSave();
            EngineHost.RunFor(1);
            Stage.AnswerDialog("ButtonOne");
            Tap(i, "chooseInterestParent", "Hiking");
            f.nickname.text = "anna";
            m.OnClickSave();
            EngineHost.RunFor(1);
            // The second save keeps Hiking, picked between the two saves, in the interests list.
            Assert.Equal(("anna", "1,3,4"), (Ana("nickname"), string.Join(",", CurrentUser.GetUser().interests)));
        }

        /// <summary>
        /// Joins the texts under the parent in child order, so a list compares as one string.
        /// </summary>
        static string List(ProfileInterestManager i, string parent) => string.Join(",", Stage.Texts(i.Get<GameObject>(parent)));

        static void Tap(ProfileInterestManager i, string parent, string name)
        {
            // First throws if no item has that name; RunFor(1) lets the move's server request
            // finish.
            i.Get<GameObject>(parent).GetComponentsInChildren<InterestInfo>().First(x => x.Get<Text>("nameOfItem").text == name)
                .GetComponent<Button>().onClick.Invoke();
            EngineHost.RunFor(1);
        }

        string ServerInterests() { lock (_host.Server.Data) return string.Join(",", Row("users", "user-ana")["interests"]); }

        [Fact] // C15
        public void InterestsComeSortedAndMoveBetweenTheListsAndTheServerKeepsThem()
        {
            var i = Interests();
            EngineHost.RunFor(1);
            Assert.Equal(("Gaming,Hiking,Sports", "Music,Art"),
                (List(i, "chooseInterestParent"), List(i, "yourInterestParent")));
            // Tapping moves the item to the end of the other list, and the server's list changes
            // to match.
            Tap(i, "chooseInterestParent", "Hiking");
            Assert.Equal(("Gaming,Sports", "Music,Art,Hiking", "1,3,4"),
                (List(i, "chooseInterestParent"), List(i, "yourInterestParent"), ServerInterests()));
            Tap(i, "yourInterestParent", "Music");
            Assert.Equal(("Gaming,Sports,Music", "Art,Hiking", "3,4"),
                (List(i, "chooseInterestParent"), List(i, "yourInterestParent"), ServerInterests()));
        }

        [Fact] // C16
        public void TheEditPanelTogglesAndThePreviousUserReturnsToTheHeaderCard()
        {
            var i = Interests();
            // Hides and shows the edit panel. After a second of running, LoadPreviousUser must put
            // ana's name back on the header card and share one sprite object for the picture in
            // the form and on the card.
            i.ProfileEditScreen(false);
            Assert.False(i.Get<GameObject>("profileEdit").activeSelf);
            i.ProfileEditScreen(true);
            EngineHost.RunFor(1);
            i.LoadPreviousUser();
            Assert.Equal((true, "Ana Alvarez"), (i.Get<GameObject>("profileEdit").activeSelf, Header(i).text));
            var picture = Form(i).profileScreen.profileImgeContainer.sprite;
            Assert.True(picture != null && picture == i.Get<ProfileData>("profile").Get<Image>("profileImage").sprite);
        }

        [Fact] // C17
        public void TheBioEditorTrimsToTheMaximumCountsDownSavesAndGoesBack()
        {
            // The bio panel is made first so it shows ana's stored bio.
            var bio = Stage.Make<BioPanelScript>();
            var b = Stage.Make<EditBioController>(e =>
            {
                // With a maximum of 10 and "Hi" already typed, the counter starts at 10 - 2 = 8.
                e.MaxBioCharacters = 10;
                e.BioText.text = "Hi";
                // Attached here so that later edits to the text reach OnValueChanged.
                e.BioText.onValueChanged.AddListener(e.OnValueChanged);
            });
            EngineHost.Step();
            Assert.Equal(("8", "Chest hunter from the valley."), (b.RemainingCountText.text, bio.BioText.text));
            // This 18-character text is cut to its first 10 characters, "Hello ther", and the
            // counter drops to 0.
            b.BioText.text = "Hello there, world";
            Assert.Equal(("Hello ther", "0"), (b.BioText.text, b.RemainingCountText.text));
            // Save stores the trimmed bio on the server and returns to FeedScene.
            b.OnClickSave();
            EngineHost.RunFor(1);
            Assert.Equal(("FeedScene", "Hello ther"), (Scene, Ana("bio")));
        }

        /// <summary>The followers scene, opened first after sign-in.</summary>
        static ViewFollowers Followers()
        {
            var v = Stage.Make<ViewFollowers>(s =>
            {
                // The row template gets its script with filled fields and a clickable image child,
                // then is hidden. Rows only finds active children, so the template itself is never
                // counted.
                Stage.Fill(s.ViewFollowersDataHolder.AddComponent<ViewFollowPrefabScript>());
                s.ViewFollowersDataHolder.transform.Find("_imageGo").gameObject.AddComponent<Button>().gameObject.AddComponent<Image>();
                s.ViewFollowersDataHolder.SetActive(false);
            });
            // Two steps let both follow directions load.
            EngineHost.Step(2);
            return v;
        }

        static ViewFollowPrefabScript[] Rows(ViewFollowers v) => v.GetComponentsInChildren<ViewFollowPrefabScript>();

        [Fact] // D1
        public void TheListShowsBothDirectionsAndFiltersByTheSearchText()
        {
            var v = Followers();
            // There is one row per follow: ben appears twice because ana and ben follow each
            // other. Each row shows a label, the name with a grey nickname, an action button and
            // an empty text.
            Assert.Equal(new[] { "You Followed", "Ben Brooks <color=#5B5B5Bff>@ben</color>", "Unfollow", "",
                "Ben Brooks <color=#5B5B5Bff>@ben</color>", "Followed You", "Remove", "",
                "Cy Chen <color=#5B5B5Bff>@cy</color>", "Followed You", "Remove", "" }, Stage.Texts(v.gameObject));
            // "CY" matches Cy's row even though its texts are "Cy Chen" and "@cy", so the search
            // ignores case.
            NavigationBar.GetInstance()._inputFieldSearch.text = "CY";
            v.FilterResults();
            EngineHost.Step();
            Assert.Equal("Cy Chen <color=#5B5B5Bff>@cy</color>", Rows(v).Single().Get<Text>("TextFollower").text);
        }

        [Fact] // D1: ben has no nickname
        public void TheSearchPassesOverAUserWithoutANickname()
        {
            // ben's nickname is cleared on the server before the list loads; filtering must still
            // work and return only Cy.
            lock (_host.Server.Data) Row("users", "user-ben")["nickname"] = null;
            var v = Followers();
            NavigationBar.GetInstance()._inputFieldSearch.text = "CY";
            v.FilterResults();
            EngineHost.Step();
            Assert.Equal("Cy Chen <color=#5B5B5Bff>@cy</color>", Rows(v).Single().Get<Text>("TextFollower").text);
        }

        [Fact] // D2
        public void RemoveAndUnfollowDeleteTheFollowsOnTheServer()
        {
            var v = Followers();
            // Clicks RemoveFollow on each row whose TextFollower is not ben's. Afterwards only
            // follow-ben-ana remains on the server and a single row is left.
            foreach (var row in Rows(v).Where(r => r.Get<Text>("TextFollower").text != "Ben Brooks <color=#5B5B5Bff>@ben</color>"))
                row.Get<Button>("RemoveFollow").onClick.Invoke();
            EngineHost.Step(2);
            Assert.Equal(("follow-ben-ana", 1), (string.Join(",", Follows()), Rows(v).Length));
        }

        [Fact] // D3, then C2 on a mutual follow: the profile's unfollow deletes the user's own follow
        public void AFollowedYouRowOpensThatUsersProfileWhereUnfollowDeletesTheUsersFollow()
        {
            // Row 1 is ben's "Followed You" row in the order D1 shows. Tapping its image sets
            // UserForProfile to ben and loads ProfileScene, whose controller the test then builds
            // itself.
            Rows(Followers())[1].Get<GameObject>("_imageGo").GetComponent<Button>().onClick.Invoke();
            EngineHost.RunFor(1);
            Assert.Equal(("user-ben", "ProfileScene"), (StaticMethodsSeek.UserForProfile.id, Scene));
            var p = ProfileScene();
            EngineHost.RunFor(1);
            // ana and ben follow each other, so this tap unfollows by deleting ana's own follow,
            // follow-ana-ben.
            p.OnClickFollowers();
            EngineHost.RunFor(1);
            Assert.Equal(("Follow", "follow-ben-ana,follow-cy-ana"), (FollowText(p), string.Join(",", Follows())));
            p.OnClickFollowers(); // follow again, then unfollow that new follow
            EngineHost.RunFor(1);
            p.OnClickFollowers();
            EngineHost.RunFor(1);
            Assert.Equal("follow-ben-ana,follow-cy-ana", string.Join(",", Follows()));
        }

        [Fact] // D4
        public void ABlockedRowShowsTheUserAndUnblockLiftsTheBlock()
        {
            var row = Stage.Make<ViewHolderRowBlocked>();
            // The blocked user is fetched from the server the same way the app receives it.
            row.StartSetUi(new BlockInstance { id = "block-ana-dan", blocked_user = Other("user-dan") });
            EngineHost.RunFor(1);
            Assert.Equal("Dan Dorsey", row.Get<Text>("_tBlocked").text);
            Assert.NotNull(row.Get<Image>("_imUser").sprite);
            row.Get<Button>("_bUnblock").onClick.Invoke();
            EngineHost.RunFor(1);
            // Unity's overloaded == reports the row as null once its object is destroyed, so
            // unblocking removes the row from the scene as well as deleting the block on the
            // server.
            Assert.True(row == null);
            Assert.Null(Row("blocks", "block-ana-dan"));
        }
    }
}
