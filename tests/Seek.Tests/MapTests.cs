/*
 * Drives the map, chest and AR experience features end to end, using ServerHost for server data
 * and EngineHost to run frames, time, location, camera and input. The constructor gives each test
 * a fresh ServerHost. Helpers then assemble what a test needs: the map scene with its navigation
 * bar, one fetched point signed in as a user, a chest screen with a chest handler, and a tap on
 * it. Each test then advances frames or seconds and checks the active scene, the visible texts,
 * the server's JSON data or component state. Members are reached by name through the Get, Set and
 * Call helpers, and the experience manager is reached through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppScenes.Map.Scripts;
using AppScenes.Prize.Scripts;
using AppScenes.QRCode;
using Assets.Scripts.Network;
using CyvoTec;
using Dormerex.BundleManager;
using Dormerex.Portal;
using Newtonsoft.Json.Linq;
using NotificationsLibrary.UTNotifications.Src;
using Objects.stash;
using Seek.Telemetry;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Seek.Tests
{
    /// <summary>Map, chests and AR experiences (I0–I16) on the server stand-in and the engine's devices.</summary>
    public class MapTests : EngineTest
    {
        // The seed's wooden chest (40 m radius); the bonus chest is 170 m east, another chest 37 km north.
        const double Lat = 40.428, Lon = -111.892;
        /// <summary>
        /// xUnit builds a new MapTests instance for each test, so every test starts with its own
        /// host and its own copy of the server data that tests edit.
        /// </summary>
        readonly ServerHost _host;

        public MapTests()
        {
            // The host is created first, because Point and the sign-ins in the tests talk to it.
            _host = new ServerHost();
            foreach (var played in new[] { "ChestOpenAr", "Commuter" }) EngineHost.RegisterScene(played, () => { }); // as if their bundles were loaded
        }

        /// <summary>
        /// Releases this test's host.
        /// </summary>
        public override void Dispose() => _host.Dispose();

        /// <summary>
        /// Name of the active scene, which tests compare after a capture, a restart or a
        /// navigation.
        /// </summary>
        static string Scene => SceneManager.GetActiveScene().name;
        static Location Loc(double lat, double lon) => new Location { latitude = lat, longitude = lon };
        /// <summary>
        /// The type is looked up by name in the assembly that defines ArPoint, and its static
        /// parameterless GetInstance is invoked on every access. If either name stops resolving,
        /// this throws a NullReferenceException before any assert runs.
        /// </summary>
        static MonoBehaviour Ar => // ARExperienceManager is internal to the app
            (MonoBehaviour)typeof(ArPoint).Assembly.GetType("ARExperienceManager").GetMethod("GetInstance").Invoke(null, null);
        /// <summary>
        /// Assigning this puts the manager into an experience without going through
        /// BeginExperience, so ending and restarting can be tested on their own.
        /// </summary>
        static ArExperience Playing { get => Ar.Get<ArExperience>("ArExperience"); set => Ar.Set("ArExperience", value); }
        /// <summary>
        /// Runs EndExperience as a coroutine on the manager itself. The first argument decides
        /// whether navigation goes back, and the second is always false here.
        /// </summary>
        static void End(bool back) => Ar.StartCoroutine((IEnumerator)Ar.Call("EndExperience", back, false));
        /// <summary>
        /// The default loading title "Forest Walk" is the text that the prize-screen tests look for
        /// in Shown().
        /// </summary>
        static ArExperience Experience(ArPoint point, string scene = "Forest") =>
            new ArExperience { ArPoint = point, SceneName = scene, LoadingTitle = "Forest Walk" };
        /// <summary>
        /// Serves both server lists: ar_points rows match on "id", inventory rows on "loot". First
        /// throws when nothing matches, which fails the calling test.
        /// </summary>
        static JToken Row(JToken list, string id) => list.First(r => (string)r["id"] == id || (string)r["loot"] == id);
        /// <summary>
        /// ana's coin count as stored on the server, so a reward is checked where it was recorded
        /// rather than in the UI.
        /// </summary>
        int Coins => (int)Row(_host.Server.Data["inventories"]["user-ana"], "coin")["amount"];
        /// <summary>
        /// A snapshot of every Text under an active hierarchy, used to check what the user can
        /// currently read.
        /// </summary>
        static string[] Shown() => Object.FindObjectsOfType<Text>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.text).ToArray();
        /// <summary>
        /// Clicks the last matching active button found. The null-conditional skips buttons without
        /// a Text child. Last throws InvalidOperationException when no active button carries the
        /// label.
        /// </summary>
        static void Click(string label) => Object.FindObjectsOfType<Button>()
            .Last(b => b.gameObject.activeInHierarchy && b.GetComponentInChildren<Text>()?.text == label).onClick.Invoke();
        /// <summary>
        /// Five seconds of engine time at most; running out fails the test instead of hanging it.
        /// </summary>
        static void Until(Func<bool> condition) => Assert.True(EngineHost.RunUntil(condition, 5));

        static void At(double lat, double lon)
        {
            // Sets the device position before the LocationManager singleton is touched, then runs
            // two frames so code that reads the location sees the new position.
            EngineHost.SetLocation(lat, lon);
            LocationManager.GetInstance();
            EngineHost.Step(2);
        }

        static NavigationBar Bar()
        {
            // Restarts with MapScene and steps once so the scene is active. Tests that navigate
            // back or read "_backStack" use the NavigationBar instance this returns.
            NavigationBar.RestartWithScene("MapScene");
            EngineHost.Step();
            Stage.Canvas();
            return NavigationBar.GetInstance();
        }

        ArPoint Point(string id, string user = "ana")
        {
            _host.SignIn(user + "@seek.test", user + "-pass");
            var points = new List<ArPoint>();
            // Always fetches around the seed chest's coordinates, whatever location the test has
            // set.
            ServerHost.Run(API.FetchArPoints(points, Loc(Lat, Lon), false));
            // Single throws when the id is absent or appears twice in the fetched list.
            return points.Single(p => p.id == id);
        }

        static ChestScreenController ChestScreen() => Stage.Make<ChestScreenController>(s =>
        {
            // The cell is a template that the screen fills per loot item. It is deactivated so the
            // template itself never shows as an item.
            var cell = Stage.Go("Cell");
            Stage.Fill(cell.AddComponent<ChestItemView>());
            cell.AddComponent<Button>();
            cell.SetActive(false);
            s.Set("chestItemCellView", cell);
            // Both dropdowns get a caption Text, so anything the screen writes to captionText
            // lands on a real component.
            foreach (var list in new[] { "numberOfChest", "reasonForReport" })
                s.Get<Dropdown>(list).captionText = Stage.Add<Text>("Caption", s.Get<Dropdown>(list).transform);
        });

        static ArPointHandler Chest(ArPoint point, ChestScreenController screen)
        {
            ArPointHandler chest = null;
            // The handler is created and wired inside EngineHost.Build. Its particle system, point
            // and screen are therefore set before control returns to the caller.
            EngineHost.Build(() =>
            {
                chest = Stage.Add<ArPointHandler>("Chest");
                chest.Ps = chest.gameObject.AddComponent<ParticleSystem>();
                chest.ArPoint = point;
                chest.MyChestScreenController = screen;
            });
            return chest;
        }

        /// <summary>Taps the chest and waits for the chest screen to list its contents.</summary>
        static ChestScreenController Tap(ArPointHandler chest)
        {
            // A press and release one frame apart counts as a tap; a longer hold or a drag does
            // not (see AHoldOrADragOpensNothing).
            chest.OnPointerDown(null);
            EngineHost.Step();
            chest.OnPointerUp(null);
            var screen = chest.MyChestScreenController;
            // The wait's result is not asserted. The screen is returned even if no item appears
            // within three seconds, and later asserts decide the outcome.
            EngineHost.RunUntil(() => screen.Get<GameObject>("chestScrollParent").transform.childCount > 0, 3);
            return screen;
        }

        [Fact] // I0
        public void PointsComeOncePerAreaNearestFirstCappedWithoutThoseCoolingDown()
        {
            _host.SignIn("ana@seek.test", "ana-pass");
            // Caps the map to one point, so each fetch shows which point ranks nearest.
            PlayerPrefsSeek.SaveMapArPointAmount(1);
            var points = new List<ArPoint>();
            // About 0.002° east of the seed, the bonus chest is the nearer one, so it fills the
            // single slot.
            ServerHost.Run(ArPointManager.GetPoints(points, Loc(Lat, Lon + 0.002)));
            Assert.Equal("point-bonus", Assert.Single(points).id);

            ((JArray)_host.Server.Data["ar_points"]).Clear();
            ArPointManager.StoreCoolDown(points[0]);
            ServerHost.Run(ArPointManager.GetPoints(points, Loc(Lat, Lon)));
            Assert.Equal("point-wooden", Assert.Single(points).id);
        }

        [Fact] // I0b
        public void ACooldownIsCachedAndReadBackAndABonusChestSchedulesItsReminder()
        {
            var bonus = ArPoint.CreateFromJson("{\"id\":\"b1\",\"type\":{\"internal_name\":\"bonus_chest\",\"cooldown\":600}}");
            ArPointManager.StoreCoolDown(bonus);
            // The reminder fires 28800 s (8 h) after storing, not at the end of the 600 s
            // cooldown. The cooldown is also written to the cache file, keyed by the point id.
            Assert.Equal(28800, Assert.Single(((LocalNotificationsManager)Manager.Instance).Scheduled).TriggerInSeconds);
            Assert.Contains("\"b1\"", File.ReadAllText(Application.persistentDataPath + "/cache/arPointCooldown.json"));

            // Clearing the in-memory cache makes GetPoints reload it from the file. The reloaded
            // end time then lies between 590 and 600 s ahead, which allows for the time spent
            // since storing.
            ArPointManager.CooldownCacheData.Clear();
            ServerHost.Run(ArPointManager.GetPoints(new List<ArPoint>(), new Location()));
            Assert.InRange((ArPointManager.CooldownCacheData["b1"] - DateTime.Now).TotalSeconds, 590, 600);
            Assert.False(bonus.shouldShow());

            // The next start reads a cooldown that has ended since; collecting the chest again starts a new one.
            File.WriteAllText(Application.persistentDataPath + "/cache/arPointCooldown.json", "{\"b1\":\"" + DateTime.Now.AddHours(-1) + "\"}");
            ArPointManager.CooldownCacheData.Clear();
            ServerHost.Run(ArPointManager.GetPoints(new List<ArPoint>(), new Location()));
            // Storing again replaces the expired entry with a fresh 600 s cooldown, so the point
            // is hidden again.
            ArPointManager.StoreCoolDown(bonus);
            Assert.False(bonus.shouldShow());
        }

        [Theory] // I0: the time window and the cooldown's end
        [InlineData(-1, 1, 0, true)]
        [InlineData(1, 2, 0, false)]
        [InlineData(-2, -1, 0, false)]
        [InlineData(-1, 1, 1, false)]
        [InlineData(-1, 1, -1, true)]
        public void APointShowsOnlyWhileOpenAndNotCoolingDown(int opens, int closes, int cooldownEnds, bool shown)
        {
            // Round-trip "o" format, so the parsed times keep their offset and precision.
            string In(int hours) => DateTime.Now.AddHours(hours).ToString("o");
            var point = new ArPoint { id = "p", opens_at = In(opens), closes_at = In(closes) };
            // Zero leaves no cache entry. In the rows: (-1, 1, 1) is open but cooling down for
            // another hour, so it is hidden; (-1, 1, -1) has a cooldown that ended an hour ago, so
            // it is shown; (1, 2) has not opened yet and (-2, -1) has already closed.
            if (cooldownEnds != 0) ArPointManager.CooldownCacheData["p"] = DateTime.Now.AddHours(cooldownEnds);
            Assert.Equal(shown, point.shouldShow());
        }

        [Fact] // I1
        public void TappingAChestShowsItsDetailsAndContents()
        {
            // 0.0005° of latitude is about 55.6 m, which the title rounds to "56m".
            At(Lat + 0.0005, Lon);
            Stage.Canvas();
            var screen = Tap(Chest(Point("point-wooden"), ChestScreen()));
            Assert.Equal(("Wooden Chest\n56m", true), (screen.Get<Text>("chestDetailsTitle").text, screen.Get<Button>("ButtonBoost").interactable));
            var cells = screen.Get<GameObject>("chestScrollParent").GetComponentsInChildren<ChestItemView>();
            Assert.Equal(new[] { "Coin", "Map Piece 2" }, cells.Select(c => c.Get<Text>("name").text));

            // The second cell is the map piece; clicking it shows that item's description.
            cells[1].GetComponent<Button>().onClick.Invoke();
            EngineHost.Step();
            Assert.Contains("The map's middle part.", Shown());
            screen.Cancel();
            // Closing takes a few frames, so the screen is checked as inactive only after three
            // steps.
            EngineHost.Step(3);
            Assert.False(screen.gameObject.activeSelf);
        }

        [Theory] // I1: a hold longer than half a second or a drag over 10 px is no tap
        [InlineData(0.6f, 0f)]
        [InlineData(0.1f, 11f)]
        public void AHoldOrADragOpensNothing(float hold, float drag)
        {
            var screen = ChestScreen();
            // The screen starts hidden, so an active screen afterwards could only come from a tap.
            screen.ChestScreen(false);
            var chest = Chest(new ArPoint { id = "p", type = new ArPointType(), location = Loc(Lat, Lon) }, screen);
            chest.OnPointerDown(null);
            // Rows: a 0.6 s hold exceeds the 0.5 s limit; a 0.1 s press with an 11 px drag exceeds
            // the 10 px limit.
            EngineHost.RunFor(hold);
            EngineHost.SetMouse(new Vector3(drag, 0, 0), false);
            chest.OnPointerUp(null);
            EngineHost.Step(2);
            Assert.False(screen.gameObject.activeSelf);
        }

        [Theory] // I2: in range thanks to the booster; out of range in m and km; staging skips the check
        [InlineData(0.0005, 20f, false, null)]
        [InlineData(0.0005, 0f, false, "You need to move 16m closer to capture this chest")]
        [InlineData(0.02, 0f, false, "You need to move 2.18km closer to capture this chest")]
        [InlineData(0.02, 0f, true, null)]
        public void CaptureInRangeStartsTheRewardSceneElseSaysHowMuchCloser(double north, float booster, bool staging, string message)
        {
            // Setting this variable turns on the staging path, which skips the distance check.
            Environment.SetEnvironmentVariable("SEEK_STAGING", staging ? "1" : null);
            // The booster adds to the chest's 40 m radius. In the first row, 40 + 20 = 60 m covers
            // the 56 m distance.
            PlayerPrefsSeek.saveRadiusBoosterAmount(booster);
            Bar();
            // Row traces: 0.0005° north is about 56 m, which is 16 m beyond the 40 m radius. 0.02°
            // north is about 2224 m, and 2224 − 40 ≈ 2184 m shows as "2.18km".
            At(Lat + north, Lon);
            var point = Point("point-wooden");
            Tap(Chest(point, ChestScreen())).Capture();
            EngineHost.Step(5);
            // Cleared as soon as the steps that depend on it have run, so the asserts below cannot
            // leave staging on for later tests.
            Environment.SetEnvironmentVariable("SEEK_STAGING", null);
            if (message == null)
            {
                // The experience keeps the same ArPoint instance that the chest handler was given,
                // not a copy that was fetched again.
                Assert.Equal(("scene_brivira_reward", "ChestOpenAr", point), (Scene, Playing.SceneName, Playing.ArPoint));
                return;
            }
            Assert.Equal("MapScene", Scene);
            // Joining the shown texts with "|" checks that the title comes directly before the
            // message.
            Assert.Contains("Out of Range|" + message, string.Join("|", Shown()));
        }

        [Theory] // I3: the boost is recorded, then the chest captured; a refused boost stops there
        [InlineData(true)]
        [InlineData(false)]
        public void BoostIsRecordedOnTheServerThenTheChestCaptured(bool chestStillThere)
        {
            Bar();
            At(Lat, Lon);
            var chest = Chest(Point("point-wooden"), ChestScreen());
            var screen = Tap(chest);
            // Removing the row makes the server refuse the boost for this point.
            if (!chestStillThere) Row(_host.Server.Data["ar_points"], "point-wooden").Remove();
            screen.Boost();
            EngineHost.Step(5);
            if (!chestStillThere)
            {
                Assert.Contains("No such AR point: point-wooden", Shown());
                // After a refused boost the map stays active and the chest's particle emission is
                // off.
                Assert.Equal(("MapScene", false), (Scene, chest.Ps.emission.enabled));
                return;
            }
            // A boost that succeeds leaves an expiry on the server's point row before the reward
            // scene opens.
            Assert.NotNull((string)Row(_host.Server.Data["ar_points"], "point-wooden")["boost_expires"]);
            Assert.Equal(("scene_brivira_reward", true), (Scene, chest.Ps.emission.enabled));
        }

        [Fact] // I4, I5
        public void TheReportFormAndTheChestPanelsOpenAndClose()
        {
            var screen = ChestScreen();
            EngineHost.Step();
            // The two dropdowns' options are joined in order. Each list ends with an empty option.
            Assert.Equal(new[] { "Single Chest", "Multiple Chests", "", "Dangerous Location", "Private Property", "Unreachable",
                "Uneven Chest Cluster", "" }, new[] { "numberOfChest", "reasonForReport" }.SelectMany(d => screen.Get<Dropdown>(d).options.Select(o => o.text)));
            var form = screen.Get<GameObject>("informationScreen");
            screen.InfoScreen(true);
            Assert.True(form.activeSelf);
            // Sending the report also closes the form.
            screen.InfoReportButton();
            Assert.False(form.activeSelf);

            screen.ChestDetailsInfo(true);
            Assert.True(screen.Get<GameObject>("chestDetailsInfo").activeSelf);
            screen.ChestDetailsInfo(false);
            screen.ChestScreen(false);
            Assert.False(screen.Get<GameObject>("chestDetailsInfo").activeSelf || screen.gameObject.activeSelf);
        }

        [Fact] // I6: ana holds the key but not the compass; both requirements are listed
        public void UnmetRequirementsShowBothDialogsAndGoToShopOpensTheShop()
        {
            Bar();
            var point = Point("point-bonus");
            // The appended compass requirement is one that ana does not meet.
            point.requirements = point.requirements.Append(new ArPointRequirement { loot_name = "golden_compass", amount_required = 1 }).ToArray();
            Ar.Call("BeginExperience", Experience(point));
            // Each requirement is listed as "name:amount" followed by a newline and a tab.
            Assert.Contains("key:1\n\tgolden_compass:1\n\t", Shown());
            Click("Proceed");
            // The failure dialog appears only after a short delay, so time is run before checking
            // it.
            EngineHost.RunFor(0.5f);
            Assert.Contains("You don't meet the requirements!", Shown());
            Click("Go To Shop");
            EngineHost.RunFor(0.4f);
            Assert.Equal("ShopScene", Scene);
        }

        [Fact] // I6 right after sign-in: the requirement met (2 keys held) (DownloadTests launches one without requirements)
        public void WithARequirementMetTheSceneLoadsFromItsBundle()
        {
            var bar = Bar();
            SeekBundleManager.GetInstance();
            // The bundle manager must be ready before the experience starts, or the "Forest" scene
            // could not load from its bundle.
            Until(() => SeekBundleManager.IsReady);
            var point = Point("point-bonus");
            point.requirements[0].amount_required = 2;
            Ar.Call("BeginExperience", Experience(point));
            Click("Proceed");
            Until(() => Scene == "Forest");
            // While the experience runs, the frame rate is 60, and the back stack holds only the
            // map to return to.
            Assert.Equal((60, "MapScene"), (Application.targetFrameRate, bar.Get<List<string>>("_backStack").Single()));
        }

        [Fact] // I7: ended from the experience scene, which Close leaves; the manager still cleans up
        public void EndingWithARewardOpensThePointAndShowsItsLoot()
        {
            // A saved 24 FPS preference, which must be restored after the experience closes.
            PlayerPrefsSeek.savePlayerSelectedFPS(24);
            var bar = Bar();
            At(Lat, Lon);
            Playing = Experience(Point("point-wooden"), "ChestOpenAr");
            // Pushes MapScene so that Close has a scene to go back to.
            bar.PushCurrentSceneToNavigateBackStack();
            SceneManager.LoadScene("ChestOpenAr");
            EngineHost.Step();
            // With a zero delay the end runs right away, from inside the experience scene.
            Stage.Make<ArExperienceController>().EndExperienceAfter(0);
            Until(() => Shown().Contains("Close"));
            var loot = new[] { "Wooden Chest", "x25", "x1" };
            Assert.Equal(loot, Shown().Intersect(loot));
            // Coins are checked on the server, so the reward was recorded there and not only
            // displayed.
            Assert.Equal(1225, Coins);

            Click("Close");
            EngineHost.Step(3);
            Assert.Equal(("MapScene", 24), (Scene, Application.targetFrameRate));
            // The manager's GameObject is gone after closing, even though the experience scene was
            // left first.
            Assert.Null(GameObject.Find("Seek Experience Manager"));
        }

        [Fact] // I7, I8: the end button ends without a reward: the prize screen offers to share
        public void EndingWithoutARewardShowsTheSharePrizeScreen()
        {
            Bar();
            _host.SignIn("ana@seek.test", "ana-pass");
            // Without an ArPoint there is nothing to open, so the prize screen offers to share
            // instead of showing loot.
            Playing = Experience(null);
            Stage.Make<ExperienceBaseFunctions>().EndExperience();
            EngineHost.Step(2);
            Assert.Contains("Forest Walk", Shown());
            Click("Share");
            EngineHost.Step(3);
            // Share creates a post on the server with the fixed text.
            Assert.Contains(_host.Server.Data["posts"], p => (string)p["text"] == "Check out this AR experience I just played!");
        }

        [Fact] // I7: without experience data, back to the download list; not navigating back drops the last stack entry
        public void EndingWithoutDataOpensTheDownloadScreen()
        {
            var bar = Bar();
            // No experience data is set in this test, so ending with back = false goes to
            // DownloadScreen and pops the pushed entry.
            bar.PushCurrentSceneToNavigateBackStack();
            End(false);
            EngineHost.Step(3);
            Assert.Equal("DownloadScreen", Scene);
            Assert.Empty(bar.Get<List<string>>("_backStack"));
        }

        [Fact] // I8
        public void RestartAndEndFireAfterTheirDelays()
        {
            Bar();
            Playing = Experience(null, "Commuter");
            Stage.Make<ArExperienceController>().RestartExperienceAfter(2);
            // Rows of time around each delay: at 1.9 s the map is still active, and by 2.1 s the
            // restart has loaded Commuter.
            EngineHost.RunFor(1.9f);
            Assert.Equal("MapScene", Scene);
            EngineHost.RunFor(0.2f);
            Assert.Equal("Commuter", Scene);

            Stage.Make<ArExperienceController>().EndExperienceAfter(1);
            EngineHost.RunFor(0.9f);
            // The end fires between 0.9 and 1.1 s; the prize screen with the loading title appears
            // only after that.
            Assert.DoesNotContain("Forest Walk", Shown());
            EngineHost.RunFor(0.2f);
            Assert.Contains("Forest Walk", Shown());
        }

        [Fact] // I9 (O15, O16)
        public void TheChestFollowsTheCameraAndATapOpensItOnceWithItsReward()
        {
            PlayerPrefsSeek.SaveArEnabled(false);
            Bar();
            At(Lat, Lon);
            Playing = Experience(Point("point-wooden"), "ChestOpenAr");
            var model = Stage.Go("Capsule", Stage.Go("Assets").transform);
            // The prefab's parent is inactive, so only the instantiated "Capsule(Clone)" is
            // visible in the scene.
            model.transform.parent.gameObject.SetActive(false);
            model.AddComponent<Animator>();
            model.AddComponent<AudioSource>();
            Stage.Add<ChestOpener>("Lid", model.transform);
            Stage.Make<ChestOpenAr>(c => c.ChestTypes = new[] { new ChestOpenAr.ChestObjectType { ChestPrefab = model, Scale = 2 } });
            EngineHost.Step();
            var chest = GameObject.Find("Capsule(Clone)");
            // The camera is turned 90° about y, so its forward is +x and the chest is expected 8
            // units along x.
            Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
            EngineHost.Step();
            Assert.True(chest.transform.position == new Vector3(8, 0, 0) && chest.transform.localScale == Vector3.one * 2);
            // Yaw 270 turns the chest toward the camera at the origin, opposite to the camera's
            // 90° facing.
            Assert.Equal(270, chest.transform.eulerAngles.y, 3); // facing the camera

            var lid = chest.GetComponentInChildren<ChestOpener>().gameObject;
            // Two clicks in a row must open the chest once: one prize screen and a single coin
            // reward.
            EngineHost.Send(lid, "OnMouseDown");
            EngineHost.Send(lid, "OnMouseDown");
            Until(() => Shown().Contains("Close"));
            EngineHost.Step(3);
            Assert.Equal(("Take 001", 1225, 1), (chest.GetComponent<Animator>().CurrentState, Coins,
                Object.FindObjectsOfType<PrizeScreenController>().Length));
        }

        [Fact] // I9 with AR on: 8 units ahead on the level, 2.5 below the ground plane (which is 1.5 below the camera)
        public void WithArTheChestStandsAheadBelowTheGroundPlane()
        {
            PlayerPrefsSeek.SaveArEnabled(true);
            var model = Stage.Go("Capsule");
            Stage.Make<ChestOpenAr>(c => c.ChestTypes = new[] { new ChestOpenAr.ChestObjectType { ChestPrefab = model } });
            EngineHost.Step();
            // Camera at the origin: y = −1.5 − 2.5 = −4, and z = 8 ahead.
            Assert.Equal(new Vector3(0, -4, 8), GameObject.Find("Capsule(Clone)").transform.position);
        }

        [Fact] // I10, on to the chest scene from its bundle
        public void AQrCodeInTheCameraStartsTheChestExperienceOnce()
        {
            var bar = Bar();
            SeekBundleManager.GetInstance();
            Until(() => SeekBundleManager.IsReady);
            var qr = Stage.Make<QRCode>();
            EngineHost.Step();
            // The text is arbitrary: the assert below expects the same point id and scene whatever
            // the code contains.
            var code = new ZXing.MultiFormatWriter().encode("any text", ZXing.BarcodeFormat.QR_CODE, 120, 120);
            var frame = Enumerable.Range(0, 120 * 120)
                .Select(i => code[i % 120, 119 - i / 120] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255)).ToArray();
            EngineHost.PushWebCamFrame(frame, 120, 120);
            EngineHost.Step(3);

            // A retrieval radius of int.MaxValue puts this point in range from any distance.
            Assert.Equal(("ChestOpenAr", "f622fd32-345a-4384-ac5d-b6738caec8f2", int.MaxValue),
                (Playing.SceneName, Playing.ArPoint.id, Playing.ArPoint.type.retrieval_radius));
            // Once a code is read, the webcam stops, so scanning cannot start the experience a
            // second time.
            Assert.False(((WebCamTexture)qr.BackgroundTexture.texture).isPlaying);
            Assert.Single(bar.Get<List<string>>("_backStack"));
            Until(() => Scene == "ChestOpenAr");
        }

        [Theory] // I11 (O18): the map drops the server's chests around the player; the overlay feeds the nearest 100 (or all there are) to the material
        [InlineData(99, 100)]
        [InlineData(1, 2)]
        public void TheRadiusOverlayFeedsTheMapMaterial(int copies, int fed)
        {
            PlayerPrefsSeek.SaveShouldShowRadiusOnMap(true);
            PlayerPrefsSeek.saveRadiusBoosterAmount(10);
            _host.SignIn("ana@seek.test", "ana-pass");
            var points = (JArray)_host.Server.Data["ar_points"];
            // The loop adds copies − 1 clones of the first server point, each 0.00001° (about 1.1
            // m) further north. With 99, the 98 clones and the 2 points the single-copy row feeds
            // make 100.
            for (var i = 1; i < copies; i++)
            {
                var copy = (JObject)points[0].DeepClone();
                copy["id"] = "copy" + i;
                copy["location"]["latitude"] = Lat + i * 0.00001;
                points.Add(copy);
            }
            At(Lat, Lon);
            var material = new Material(Shader.Find("Map/Radius"));
            var drop = Stage.Make<DropArPointsBehaviour>(d =>
            {
                var chest = d.Get<ArPointHandler>("_chestTemplate");
                chest.Ps = chest.gameObject.AddComponent<ParticleSystem>();
                chest.gameObject.SetActive(false);
            });
            var overlay = Stage.Make<ChestRangeIndicator>(r => r.Set("material", material));
            EngineHost.Step(3);
            // 0.0001° south is about 11.1 m, so the player's z should come to about −11 map
            // meters.
            EngineHost.SetLocation(Lat - 0.0001, Lon);
            // Runs past ten seconds so the map and the overlay have caught up with the new
            // location.
            EngineHost.RunFor(10.1f);

            var k = ChestRangeIndicator.UnityUnitsPerMeter;
            // The first vector's w is that point's radius (the wooden chest's 40 m) in Unity
            // units; the player's bonus radius is the 10 m booster.
            Assert.Equal((fed, fed, 40 * k, 10 * k), (drop.GetComponentsInChildren<ArPointHandler>().Length, material.GetInt("_Points_Length"),
                material.GetVectorArray("_Points")[0].w, material.GetFloat("_PlayerBonusRadius")));
            Vector3 at = material.GetVector("_PlayerPosition");
            Assert.Equal(drop.Get<MapCharacterLocationController>("_player").transform.position, at);
            // Dividing by k turns Unity units back into meters: about −11.1 m, inside the −11.5 to
            // −10.5 range.
            Assert.InRange(at.z / k, -11.5, -10.5);
            // The overlay sits 0.05 units above the player.
            Assert.Equal(at + new Vector3(0, 0.05f, 0), overlay.transform.position);
        }

        [Fact] // I11: off unless chosen in the settings
        public void TheRadiusOverlayIsOffUnlessChosen()
        {
            var overlay = Stage.Make<ChestRangeIndicator>();
            EngineHost.Step();
            Assert.False(overlay.gameObject.activeSelf);
        }

        [Fact] // I12
        public void PuzzleFlagsAndCountersAreKeptUntilReset()
        {
            var state = Stage.Make<ArExperienceState>();
            EngineHost.Step();
            state.SetFlagTrue("a");
            state.SetFlagFalse("b");
            state.IncrementCounter("c");
            state.IncrementCounter("c");
            Assert.Equal((true, false, 2), (state.Flags["a"], state.Flags["b"], state.Counters["c"]));
            // ResetData empties both dictionaries; it does not only zero the values.
            state.ResetData();
            Assert.Equal((0, 0), (state.Flags.Count, state.Counters.Count));
        }

        [Fact] // I13 (BehaviourTests unlocks the grate)
        public void AWrongCommuterSolutionRestartsAfterTenSeconds()
        {
            Bar();
            Playing = Experience(null, "Commuter");
            var state = Stage.Make<ArExperienceState>();
            Stage.Make<ArExperienceController>();
            var check = Stage.Make<CommuterCheckSuccess>(c => c.Set("_failureMessage", "Try again."));
            EngineHost.Step();
            // Name solution right, bag solution wrong: the check fails.
            state.SetFlagTrue("NameSolutionCorrect");
            state.SetFlagFalse("BagSolutionCorrect");
            check.CheckSuccess();
            Assert.Equal("Try again.", check.Get<Text>("_text").text);
            // The restart waits ten seconds; the map is still shown at 9.9 s and Commuter at 10.1
            // s.
            EngineHost.RunFor(9.9f);
            Assert.Equal("MapScene", Scene);
            EngineHost.RunFor(0.2f);
            Assert.Equal("Commuter", Scene);
        }

        [Fact] // I14 (BehaviourTests snaps the gems)
        public void GemsInBothEyesRaiseTheCabinForNineSecondsThenYouWin()
        {
            var cabin = Stage.Make<ShowCabinBehaviour>(c => Stage.Add<EllipsoidParticleEmitter>("Dust", c.Get<GameObject>("_sandStorm").transform));
            var won = cabin.TempYouWonImage;
            won.SetActive(false);
            Stage.Go("Moai");
            // Two gems at the x positions of the two eye sockets, at the same height and depth.
            foreach (var x in new[] { -0.29f, 0.35f })
                Stage.Make<SocketGemBehaviour>(g =>
                {
                    g.gameObject.AddComponent<PickupInteractionBehaviour>();
                    g.gameObject.AddComponent<Rigidbody>();
                    g.transform.position = new Vector3(x, 1.52f, 0.12f);
                });
            // At 4.5 s the cabin is rising, through y = 1.5, with dust and vibration.
            EngineHost.RunFor(4.5f);
            var dust = cabin.GetComponentInChildren<EllipsoidParticleEmitter>();
            Assert.InRange(cabin.transform.position.y, 1.4f, 1.6f);
            Assert.True(dust.emit && EngineHost.VibrateCount > 0);
            // At 9.5 s it has reached about y = 3, and the dust has stopped. The win image only
            // appears once 11.5 s have passed.
            EngineHost.RunFor(5);
            Assert.InRange(cabin.transform.position.y, 2.9f, 3.05f);
            Assert.False(dust.emit || won.activeSelf);
            EngineHost.RunFor(2);
            Assert.True(won.activeSelf);
        }

        [Theory] // I15: a video that storage doesn't hold either leaves no file and doesn't play
        [InlineData("portal-360.mp4", true)]
        [InlineData("gone.mp4", false)]
        public void AMissing360VideoIsDownloadedThenPreparedAndPlayed(string file, bool held)
        {
            var video = Stage.Make<Portal360VideoPlayback>(p =>
            {
                p.VideoFile = file;
                p.gameObject.AddComponent<VideoPlayer>();
            }).GetComponent<VideoPlayer>();
            // The held file plays within five seconds; a missing one never plays.
            Assert.Equal(held, EngineHost.RunUntil(() => video.isPlaying, 5));
            Assert.Equal(held, File.Exists(video.url));
            // The downloaded file must match the test asset byte for byte.
            if (held) Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "files/experiences/portal-360.mp4")), File.ReadAllBytes(video.url));
        }

        [Fact] // I16
        public void APortalTeleportsToItsTwinWhichStaysLockedUntilLeft()
        {
            UniversalArCharacterController player = null;
            CyvoTecPortal a = null, b = null;
            EngineHost.Build(() =>
            {
                player = Stage.Add<UniversalArCharacterController>("Player");
                Stage.Add<BoxCollider>("Body", player.transform);
                // Each portal has a trigger mesh collider and a renderer, and sits on the x axis
                // turned by the given yaw.
                CyvoTecPortal Portal(float x, float turn)
                {
                    var portal = Stage.Add<CyvoTecPortal>("Portal");
                    portal.gameObject.AddComponent<MeshCollider>().isTrigger = true;
                    portal.gameObject.AddComponent<MeshRenderer>();
                    portal.transform.position = new Vector3(x, 0, 0);
                    portal.transform.rotation = Quaternion.Euler(0, turn, 0);
                    return portal;
                }
                a = Portal(0, 0);
                b = Portal(10, 180);
                a.Set("_connectedPortal", b);
                b.Set("_connectedPortal", a);
                // Only the twin has Depth; the player camera taking Depth shows it picked up the
                // exit portal's clear flags.
                b.ClearFlags = CameraClearFlags.Depth;
            });
            var body = player.GetComponentInChildren<BoxCollider>();
            // Two trigger calls give the portal a before and an after position, from z1 to z2,
            // while the body stays inside.
            void Walk(CyvoTecPortal portal, float x, float z1, float z2)
            {
                player.transform.position = new Vector3(x, 0, z1);
                EngineHost.Send(portal.gameObject, "OnTriggerStay", body);
                player.transform.position = new Vector3(x, 0, z2);
                EngineHost.Send(portal.gameObject, "OnTriggerStay", body);
            }
            // Crossing a from z −0.5 to −0.2 puts the player at (10, 0, −0.2) and locks b.
            Walk(a, 0, -0.5f, -0.2f);
            Assert.Equal((new Vector3(10, 0, -0.2f), CameraClearFlags.Depth, true),
                (player.transform.position, player.GetComponent<Camera>().clearFlags, b.TeleportLocked));
            // While b is locked, walking through it does not teleport.
            Walk(b, 10, -0.2f, -0.5f);
            Assert.Equal(new Vector3(10, 0, -0.5f), player.transform.position);
            // Leaving b's trigger unlocks it, so the same walk now returns the player to (0, 0,
            // −0.5).
            EngineHost.Send(b.gameObject, "OnTriggerExit", body);
            Walk(b, 10, -0.2f, -0.5f);
            Assert.Equal(new Vector3(0, 0, -0.5f), player.transform.position);

            // Leaving a first, so a is not locked for the next walk.
            EngineHost.Send(a.gameObject, "OnTriggerExit", body);
            b.transform.rotation = Quaternion.Euler(0, 90, 0); // the twin turned a quarter right: the player comes out a quarter left
            Walk(a, 0, -0.5f, -0.2f);
            // Yaw 270 is a quarter turn left.
            Assert.Equal(270, player.transform.eulerAngles.y, 3);
        }
    }
}
