/*
 * Exercises the app's shared UI pieces: the slide-in dialog, the counted loading indicator, the
 * navigation bar (scene setup, search, back stack and compass), filter toggles carried between
 * screens, brand tinting, pull-to-refresh, input helpers, the progress bar, the back-camera
 * background and the prize screen. Each test builds its objects on Stage and starts coroutines on
 * a throwaway Runner. It then advances EngineHost by frames or seconds so that animations,
 * requests and scene loads can finish. Finally it checks positions, active flags and texts,
 * finding objects by their hierarchy path. Tests that need an account open a ServerHost and sign
 * in before anything loads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AppScenes._Nav.Scripts;
using AppScenes.Custom_UI_Prefabs;
using AppScenes.Profile.Scripts;
using AppScenes.Stash.Scripts;
using AssemblyCSharp;
using CustomUI;
using Objects;
using Objects.stash;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Seek.Tests
{
    public class SharedUiTests : EngineTest
    {
        /// <summary>
        /// Empty component whose only job is to host coroutines, because StartCoroutine needs a
        /// live MonoBehaviour to run on.
        /// </summary>
        class Runner : MonoBehaviour { }

        class Listener : IPullToRefreshListener
        {
            public int Calls;
            /// <summary>
            /// The counter rises only when the returned iterator is first advanced, so Calls counts
            /// refresh coroutines that were actually run, not ones merely requested.
            /// </summary>
            public IEnumerator PulledNowRefresh() { Calls++; yield break; }
        }

        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// StartCoroutine runs the routine up to its first yield at once, which is why a dialog's
        /// clone can be found right after Start without stepping the engine; each call adds another
        /// Runner object.
        /// </summary>
        static void Start(IEnumerator routine) => Stage.Add<Runner>("Runner").StartCoroutine(routine);
        /// <summary>
        /// Returns null when the path does not exist, which lets a test assert that an object is
        /// gone; TextAt and Click throw on a missing path instead.
        /// </summary>
        static GameObject At(Component root, string path) => root.transform.Find(path)?.gameObject;
        /// <summary>
        /// The true argument includes inactive children, so a label under a hidden object can still
        /// be read.
        /// </summary>
        static string TextAt(Component root, string path) => At(root, path).GetComponentInChildren<Text>(true).text;
        static void Click(Component root, string path) => At(root, path).GetComponent<Button>().onClick.Invoke();

        /// <summary>A scene opened with no bar yet: its NavBarSettings makes one, as RestartWithScene does.</summary>
        static NavigationBar Bar(string scene)
        {
            // The single step after RestartWithScene lets the new scene's NavBarSettings create
            // and set up the bar before GetInstance reads it.
            NavigationBar.RestartWithScene(scene);
            EngineHost.Step();
            return NavigationBar.GetInstance();
        }

        [Fact] // N1
        public void ADialogSlidesInAndReturnsTheTypedTextAndThePressedButton()
        {
            var canvas = Stage.Canvas();
            var answer = new DialogResolution();
            // The caller keeps the DialogResolution and reads the answer from it once the routine
            // ends; only the title, the placeholder and the first input are given here.
            Start(Dialog.Show(answer, "Name?", "Who are you?", inputOnePlaceholderText: "Your name", showInputOne: true));
            var dialog = canvas.transform.Find("Dialog(Clone)");
            // Before any frame runs, the dialog sits 1920 units below its resting place; 0.5 s of
            // animation brings y to 0.
            Assert.Equal(-1920, dialog.localPosition.y);
            EngineHost.RunFor(0.5f);
            Assert.Equal(0, dialog.localPosition.y);
            Assert.Equal(("Name?", "Your name"), (TextAt(dialog, "Panel/Title"), TextAt(dialog, "Panel/InputOne/Placeholder")));
            At(dialog, "Panel/InputOne").GetComponent<InputField>().text = "Ana";
            // ButtonOne resolves as Ok and carries the text typed into InputOne; 0.4 s later the
            // slide-out is over and the clone is destroyed.
            Click(dialog, "Panel/ButtonOne");
            EngineHost.RunFor(0.4f);
            Assert.Equal((DialogButtonOption.Ok, "Ana"), (answer.Option, answer.InputOneText));
            Assert.Null(canvas.transform.Find("Dialog(Clone)"));
        }

        [Fact] // N1
        public void ADialogWithoutACanvasAnswersCancel()
        {
            var answer = new DialogResolution();
            // No Stage.Canvas is made, so there is nothing to show the dialog on and the routine
            // resolves Cancel on its first step, before any frame runs.
            Start(Dialog.Show(answer, "Hi"));
            Assert.Equal(DialogButtonOption.Cancel, answer.Option);
        }

        [Fact] // N2
        public void TheLoadingIndicatorHidesOnlyWhenEveryShowIsDismissed()
        {
            var canvas = Stage.Canvas();
            // Shows are counted: two Shows need two Dismisses, and after the first Dismiss the
            // indicator must still be active.
            LoadingIndicator.Show();
            LoadingIndicator.Show();
            LoadingIndicator.Dismiss();
            // The object is looked up only after the first Dismiss, which proves it still exists
            // and is active at that point.
            var loading = At(canvas, "Loading(Clone)");
            Assert.True(loading.activeSelf);
            LoadingIndicator.Dismiss();
            Assert.False(loading.activeSelf);
        }

        [Fact] // B1
        public void NavBarSettingsMakeTheBarAndSetItUpForTheirScene()
        {
            using var host = new ServerHost();
            host.SignIn("ben@seek.test", "ben-pass");
            // The saved frame rate of 30 must come back as Application.targetFrameRate once the
            // scene's bar has been set up.
            PlayerPrefsSeek.savePlayerSelectedFPS(30);
            // The registered factory builds the scene's NavBarSettings with a header title, a
            // hidden bottom bar, a Back left button and a custom right button labelled "Cash out",
            // using a stash list view as its screen controller.
            EngineHost.RegisterScene("StashScreen", () => Stage.Make<NavBarSettings>(s =>
            {
                s.HeaderBarText = "Stash";
                s.hideNavBar = true;
                s.LeftButton = NavigationBar.LeftButtonStyle.Back;
                s.RightButton = NavigationBar.RightButtonStyle.Custom;
                s.CustomText = "Cash out";
                Stage.Fill(s.ScreenController.AddComponent<StashDataListView>());
            }));
            SceneManager.LoadScene("StashScreen");
            // Three steps cover loading the scene, creating the bar and applying the settings.
            EngineHost.Step(3);
            var bar = NavigationBar.GetInstance();
            Assert.Equal(("Stash", "Cash out"), (TextAt(bar, "Header/Title"), TextAt(bar, "Header/CustomButton")));
            // hideNavBar gives IsNavBarVisible false, the Back style turns BackButton on, and
            // search stays off because showSearch is never set.
            Assert.Equal((false, true, false), (bar.IsNavBarVisible, At(bar, "Header/BackButton").activeSelf, At(bar, "Header/Search").activeSelf));
            Assert.Equal(30, Application.targetFrameRate);
            // The custom right button acts on the screen controller's stash list; by the next step
            // a dialog has opened whose texts include the cash-out option.
            Click(bar, "Header/CustomButton");
            EngineHost.Step();
            Assert.Contains("Pay Pal", Stage.Texts(GameObject.Find("Dialog(Clone)")));
        }

        [Fact] // B1
        public void SearchSendsTheTextOnEachChangeOrWhenTheEditEndsAndEmptyOnlyWhenAllowed()
        {
            var bar = Bar("FeedScene");
            var sent = new List<string>();
            var search = new SearchBarUnityEvent();
            search.AddListener(sent.Add);
            var field = bar._inputFieldSearch;
            // With the third argument true, each change is sent. Here "an" is sent, but the
            // following "" is not, because an empty search is not allowed yet.
            bar.SetupNavBarSearch(true, search, true, "Find people");
            field.text = "an";
            field.text = "";
            // With the third argument false, typing "ana" sends nothing and only the end of the
            // edit sends it, so "ana" appears once. After allowsEmptySearch is set, ending an edit
            // on "" sends the empty string too.
            bar.SetupNavBarSearch(true, search, false, "Find people");
            field.text = "ana";
            field.onEndEdit.Invoke("ana");
            bar.allowsEmptySearch = true;
            field.onEndEdit.Invoke("");
            Assert.Equal(new[] { "an", "ana", "" }, sent);
            // The fourth argument becomes the search field's placeholder text.
            Assert.Equal("Find people", TextAt(field, "Placeholder"));
        }

        [Fact] // B2
        public void CloseSceneGoesBackThroughThePushedScenesThenToTheLastTab()
        {
            // The back stack holds MapScene when AvatarEditor loads, so the first close returns to
            // MapScene. The stack is then empty, so the second close goes to the last tab,
            // FeedScene.
            var bar = Bar("MapScene");
            var settings = Stage.Make<NavBarSettings>();
            bar.PushCurrentSceneToNavigateBackStack();
            bar.LoadSceneAsync("AvatarEditor");
            // Two steps let an asynchronous scene load finish before the next close.
            EngineHost.Step(2);
            settings.CloseScene();
            EngineHost.Step(2);
            Assert.Equal("MapScene", Scene);
            settings.CloseScene();
            EngineHost.Step(2);
            Assert.Equal("FeedScene", Scene);
            // Clicking the Stash tab makes it the last tab; pushing and then removing leaves the
            // stack empty again, so closing SettingsScene returns to StashScreen.
            Click(bar, "NavBar/StashScreen");
            bar.PushCurrentSceneToNavigateBackStack();
            bar.RemoveLastSceneFromNavigationBackStack();
            bar.LoadSceneAsync("SettingsScene");
            EngineHost.Step(2);
            settings.CloseScene();
            EngineHost.Step(2);
            Assert.Equal("StashScreen", Scene);
        }

        [Fact] // B3 (O19)
        public void TheCompassMenuOpensAndItsHubItemLoadsTheHub()
        {
            var bar = Bar("FeedScene");
            // This loading title is what the loading dialog shows while the Hub loads, even though
            // the tap is on the Hub item.
            bar.SetSceneLoadingTitle("Feed");
            bar.GetCompass().CompassTapped();
            // Half a second lets the compass menu animate open.
            EngineHost.RunFor(0.5f);
            Assert.True(At(bar, "CompassOverlay").activeSelf);
            Assert.Equal(new[] { "Hub", "Post", "Shop" }, bar.GetCompass().CompassActionItems.Select(b => TextAt(b, "Text")));
            // Item0, labelled Hub, shows the loading dialog at once; three steps later the Hub
            // scene is active and the dialog is hidden again.
            Click(bar, "CompassItems/Item0");
            Assert.Equal("Feed", TextAt(bar, "LoadingDialog/Title"));
            EngineHost.Step(3);
            Assert.Equal("HubSceneBRIVIRA", Scene);
            Assert.False(At(bar, "LoadingDialog").activeSelf);
        }

        [Fact] // B4 (O19)
        public void TheNeedleFollowsTheHeadingUntilTheButtonTurnsToClose()
        {
            var needle = Bar("FeedScene").GetCompass().transform;
            // Three seconds at a heading of 90° let the needle settle; the assertion compares its
            // z angle to one decimal place.
            EngineHost.SetHeading(90);
            EngineHost.RunFor(3);
            Assert.Equal(90, needle.localEulerAngles.z, 1);
            // Switching the compass button to the Close style returns the needle to 0° on the next
            // step, even though the heading is still 90°.
            NavigationBar.GetInstance().SetCompassButtonStyle(NavigationBar.CompassButtonStyle.Close);
            EngineHost.Step();
            Assert.Equal(0, needle.localEulerAngles.z, 1);
        }

        static (Toggle, Toggle) Filters()
        {
            // Builds a tagged group holding Rewards, switched on, and Chests, switched off; both
            // halves of the filter test build it the same way, so the second screen gets a fresh
            // pair.
            var group = Stage.Go("Filters");
            group.tag = "ToogleGroupName";
            var rewards = Stage.Add<Toggle>("Rewards", group.transform);
            rewards.isOn = true;
            return (rewards, Stage.Add<Toggle>("Chests", group.transform));
        }

        [Fact] // B5
        public void AFilterPickedBeforeGoingToAScreenIsTurnedOnThere()
        {
            var filter = Stage.Make<FilterClick>();
            var (rewards, chests) = Filters();
            // One step lets FilterClick take up the toggles before the choice is changed to
            // Chests.
            EngineHost.Step();
            chests.isOn = true;
            rewards.isOn = false;
            // GoToLevel loads MapScene and records the toggle that is on, Chests, in
            // SELECTED_FILTER.
            filter.GoToLevel("MapScene");
            EngineHost.Step();
            Assert.Equal(("MapScene", "Chests"), (Scene, Utils_Lorlafen.SELECTED_FILTER));
            // A new FilterClick with new toggles, where Rewards is again on by default, ends one
            // step later with Chests on and Rewards off, taken from the recorded filter.
            Stage.Make<FilterClick>();
            (rewards, chests) = Filters();
            EngineHost.Step();
            Assert.Equal((false, true), (rewards.isOn, chests.isOn));
        }

        [Theory] // B6
        [InlineData("#1EC8BD", "color_seek_white")]
        [InlineData(" ", null)]
        public void TheBrandColourTintsTextOnlyWhenTheUserHasOne(string brand, string material)
        {
            // A hex brand colour gives the text the color_seek_white material and that colour. A
            // blank brand leaves the text with the default material of a plain Text and white.
            StaticMethodsSeek.UserForProfile = new MinimalUser { branded_color = brand };
            var text = Stage.Make<BrandingHandler>(b =>
            {
                b.gameObject.AddComponent<Text>();
                b.setOnTextElement = true;
            }).GetComponent<Text>();
            // The expected default is read from a fresh Text, so no default material name is
            // written into the test.
            Assert.Equal(material ?? Stage.Add<Text>("Plain").material?.name, text.material?.name);
            Assert.Equal(material == null ? Color.white : ColorsUtils.HexToColor(brand), text.color);
        }

        [Fact] // B7
        public void TheTestButtonOpensAnEmptyDialogThatCloses()
        {
            var canvas = Stage.Canvas();
            // ShowDialog opens a dialog with no title or message and only ButtonOne and ButtonTwo
            // active; pressing ButtonTwo and waiting 0.4 s destroys it.
            Stage.Make<TestScript>().ShowDialog();
            var panel = canvas.transform.Find("Dialog(Clone)/Panel");
            Assert.Equal(new[] { false, false, true, true, false },
                new[] { "Title", "Message", "ButtonOne", "ButtonTwo", "ButtonThree" }.Select(n => At(panel, n).activeSelf));
            Click(panel, "ButtonTwo");
            EngineHost.RunFor(0.4f);
            Assert.Null(canvas.transform.Find("Dialog(Clone)"));
        }

        [Fact] // B8
        public void TheTestButtonsFetchWhomTheUserFollowsAndWhoFollowsThem()
        {
            using var server = new ServerHost();
            server.SignIn("ana@seek.test", "ana-pass");
            var test = Stage.Make<TestButtonClick>();
            test.GetFollows();
            test.GetUnresolvedFollows();
            // Both requests run while the engine advances; the loop waits up to 5 s for the
            // followers list to fill before checking both lists.
            EngineHost.RunUntil(() => StaticMethodsSeek.PeopleCurrentlyFollowingUser.Count > 0, 5);
            // Single requires exactly one followed account; followers are compared in the order
            // the lists hold them.
            Assert.Equal("user-ben", StaticMethodsSeek.PeopleCurrentUserFollows.Single().target.id);
            Assert.Equal(new[] { "user-ben", "user-cy" }, StaticMethodsSeek.PeopleCurrentlyFollowingUser.Select(f => f.user.id));
        }

        [Fact] // N3
        public void APullHeldPastTheThresholdRefreshesTheListenerOnce()
        {
            var listener = new Listener();
            // The panel is pulled to -60, past the threshold, then let back to -20. It is pulled
            // to -60 again, and two more change events follow. Three change events past the
            // threshold must add up to one call on the listener.
            var pull = Stage.Make<PullToRefresh>(p => p.Listener = listener);
            var panel = pull.Get<RectTransform>("movingPanel");
            panel.offsetMax = new Vector2(0, -60);
            pull.OnValueChanged();
            panel.offsetMax = new Vector2(0, -20);
            EngineHost.RunFor(0.5f);
            panel.offsetMax = new Vector2(0, -60);
            pull.OnValueChanged();
            EngineHost.RunFor(0.5f);
            pull.OnValueChanged();
            EngineHost.RunFor(0.5f);
            Assert.Equal(1, listener.Calls);
        }

        [Fact] // N4
        public void InputHelpersFloatThePlaceholderColourTheUnderlineAndToggleAnObject()
        {
            var label = Stage.Make<FloatingPlaceholderLabel>(l => l.placeholderText.fontSize = 30);
            var underline = Stage.Make<InputFieldEmptyColor>(c =>
            {
                c.gameObject.AddComponent<InputField>().text = "ana";
                c.Set("filledColor", Color.green);
            });
            var toggle = Stage.Make<ToggleActivateObject>(t => t.gameObject.AddComponent<Toggle>());
            EngineHost.Step();
            // Selecting shrinks the placeholder from 30 to 24 and deselecting restores 30; null
            // event data is enough for both calls.
            label.OnSelect(null);
            var selected = label.placeholderText.fontSize;
            label.OnDeselect(null);
            // The field holds "ana", so ending the edit sets the underline to filledColor, green.
            underline.OnEndEdit();
            Assert.Equal((24, 30), (selected, label.placeholderText.fontSize));
            Assert.Equal(Color.green, underline.Get<Image>("underlineImage").color);
            // The toggle starts off, so its object is hidden after the first step and shown as
            // soon as isOn is set.
            Assert.False(toggle.ToggleObject.activeSelf);
            toggle.GetComponent<Toggle>().isOn = true;
            Assert.True(toggle.ToggleObject.activeSelf);
        }

        [Fact] // N5
        public void TheProgressBarFillsToItsPercentAndIgnoresOnePointTwo()
        {
            var bar = Stage.Make<ProgressBar>();
            EngineHost.Step();
            // 0.5 is taken and 1.2 is ignored, so after 8 s of animation the fill's anchorMax.x is
            // 0.5 to three decimals.
            bar.ProgressPercent = 0.5f;
            bar.ProgressPercent = 1.2f;
            EngineHost.RunFor(8);
            Assert.Equal(0.5f, bar.ProgressArea.anchorMax.x, 3);
        }

        [Fact] // N6
        public void TheBackCameraFillsTheBackgroundAtTheFeedsAspect()
        {
            // A CanvasScaler is added so that the reference resolution the component sets can be
            // checked.
            var back = Stage.Make<MobileBackCamera>(m => m.BackgroundCanvas.gameObject.AddComponent<CanvasScaler>());
            var feed = new WebCamTexture();
            feed.Play();
            // A 1280×720 frame flagged as rotated 90° and mirrored is pushed before the texture is
            // handed over.
            EngineHost.PushWebCamFrame(new Color32[1280 * 720], 1280, 720, 90, true);
            back.SetCameraTexture(feed);
            EngineHost.Step();
            Assert.Equal(new Vector2(375, 667), back.BackgroundCanvas.GetComponent<CanvasScaler>().referenceResolution);
            // The fitter's aspect comes from the frame, 1280/720 ≈ 1.78, not from the 375×667
            // reference resolution.
            Assert.Equal((feed, 1280 / 720f), (back.BackgroundTexture.texture, back.BackgroundFitter.aspectRatio));
            var turned = back.BackgroundTexture.rectTransform; // a feed turned 90° and mirrored: turned back and flipped
            // The angle is rounded because the Euler z reads back as a float near 270.
            Assert.Equal((270, new Vector3(1, -1, 1)), (Mathf.RoundToInt(turned.localEulerAngles.z), turned.localScale));
        }

        [Fact] // F14
        public void ThePrizeScreenShowsEachPrizeAndClosesWithItsButton()
        {
            using var server = new ServerHost();
            var stashed = false;
            // Two prizes: 3 of one whose image the server has and 1 of one it lacks; the callback
            // records whether the stash button ran it.
            var prizes = new[] { (3, "placeholder.png"), (1, "missing.png") }.Select(p => new InventoryItem
                { amount = p.Item1, loot_type = new LootType { icon_url = server.Server.BaseUrl + "images/" + p.Item2 } });
            Start(PrizeDialog.Show("You won!", "Enjoy", prizes.ToList(), false, null, true, () => stashed = true));
            EngineHost.Step(3);
            var screen = GameObject.Find("RedemptionPrizeScreen(Clone)").transform.Find("Panel");
            // Only active rows are taken, in hierarchy order, so rows[0] is the 3-prize and
            // rows[1] the 1-prize.
            var rows = screen.Find("Prizes").Cast<Transform>().Where(r => r.gameObject.activeSelf).ToList();
            Assert.Equal(new[] { "You won!", "Enjoy", "x3", "x1" },
                new[] { TextAt(screen, "Header"), TextAt(screen, "Description"), TextAt(rows[0], "Amount"), TextAt(rows[1], "Amount") });
            // The first icon loads a sprite; the missing image leaves the second row without one.
            Assert.Equal(new[] { true, false }, rows.Select(r => r.Find("Icon").GetComponent<Image>().sprite != null));
            Assert.False(At(screen, "ShareButton").activeSelf);
            // The stash button runs the callback, and the screen is destroyed within two steps.
            Click(screen, "StashButton");
            EngineHost.Step(2);
            Assert.True(stashed);
            Assert.Null(GameObject.Find("RedemptionPrizeScreen(Clone)"));
        }
    }
}
