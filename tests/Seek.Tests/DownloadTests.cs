/*
 * Tests the download screen, its rows and the bundle manager against a local server host: list
 * building, row text for each package state, retry after an error, queueing and cancelling,
 * removal, loading scenes from bundles, reuse of a video by MD5, and restoring downloads after a
 * restart. Tests build their UI through Stage, advance the engine with EngineHost.Step, RunFor or
 * RunUntil, and read or set private fields by name. MapBundles points bundle requests at the
 * host's server for success, at a refusing loopback port for errors, or at a listener that never
 * answers so a download stays running. Dispose stops that listener, if any, and then the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Dormerex.BundleManager;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Seek.Tests
{
    /// <summary>Downloadable experiences (K1–K8): manifests and bundles come from the server stand-in's files.</summary>
    public class DownloadTests : EngineTest
    {
        /// <summary>
        /// Serves the manifests and bundle files; a fresh one is made for each test and disposed
        /// with it.
        /// </summary>
        private readonly ServerHost _host;
        /// <summary>
        /// Only set by StallBundles; null otherwise, which is why Dispose uses a null-conditional
        /// stop.
        /// </summary>
        private TcpListener _stall;

        public DownloadTests()
        {
            _host = new ServerHost();
        }

        public override void Dispose()
        {
            _stall?.Stop();
            _host.Dispose();
        }

        /// <summary>
        /// Sends every later bundle and manifest request to the given base URL, so a test can
        /// switch between failing and working downloads mid-test.
        /// </summary>
        void MapBundles(string to) => _host.MapHosts(to);
        static string Scene => SceneManager.GetActiveScene().name;
        static string Info(DownloadEntryController row) => row.Get<Text>("_experienceInfo").text;
        static string Data(params string[] path) => Path.Combine(Application.persistentDataPath, Path.Combine(path));

        /// <summary>
        /// Waits up to 5 seconds of engine time for the manager to become ready and fails the test
        /// otherwise; pass true when the code under test needs a NavigationBar in the scene.
        /// </summary>
        static void Ready(bool navigationBar = false)
        {
            if (navigationBar)
            {
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar"));
            }
            SeekBundleManager.GetInstance();
            Assert.True(EngineHost.RunUntil(() => SeekBundleManager.IsReady, 5));
        }

        static DownloadEntryController Row(Transform parent = null) => Stage.Make<DownloadEntryController>(r =>
        {
            // The row is built with an Image on each action button before any test uses it.
            r.Get<Button>("_primaryActionButton").gameObject.AddComponent<Image>();
            r.Get<Button>("_secondaryActionButton").gameObject.AddComponent<Image>();
        }, parent);

        /// <summary>The screen as its scene holds it: the row prefab (an asset, so outside the active scene) and the footer in the list.</summary>
        static DownloadScreenController Screen()
        {
            var prefabs = Stage.Go("Prefabs");
            // Inactive, so the row template under it sits outside the live list the way a prefab
            // asset would.
            prefabs.SetActive(false);
            var row = Row(prefabs.transform);
            return Stage.Make<DownloadScreenController>(s =>
            {
                s.Set("_downloadEntryPrefab", row.gameObject);
                // The footer starts inside the list content, so the screen has to keep it after
                // the rows it adds.
                s.Get<GameObject>("_downloadListFooter").transform.SetParent(s.Get<GameObject>("_downloadListContent").transform);
            });
        }

        /// <summary>Bundle requests hang: the listener takes the connection and never answers.</summary>
        void StallBundles()
        {
            // Stops engine steps from waiting on web requests, since these requests never finish.
            EngineHost.WaitForWebRequests = false;
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the mapping.
            _stall = new TcpListener(IPAddress.Loopback, 0);
            _stall.Start();
            MapBundles("http://127.0.0.1:" + ((IPEndPoint)_stall.LocalEndpoint).Port);
        }

        [Fact] // K1
        public void ScreenListsOneRowPerPublishedExperience()
        {
            Ready();
            var screen = Screen();
            EngineHost.Step(2);
            var content = screen.Get<GameObject>("_downloadListContent").transform;
            var battle = screen.GetDownloadEntry("SpaceBattle");
            Assert.Equal(new[] { "Space Battle", "Defend the beach", "Shoot down the ships before they land.", "", "Forest Walk" },
                Stage.Texts(content.gameObject)[..5]);
            // Two rows come before the footer, so the footer stays last.
            Assert.Equal("_downloadListFooter", content.GetChild(2).name);
            Assert.False(screen.Get<GameObject>("_emptyDownloadWarning").activeSelf);
            Assert.NotNull(battle.Get<Image>("_experienceImage").sprite);
        }

        [Fact] // K1, K7: manifests that cannot be loaded leave the manager unready and the list empty
        public void ScreenWarnsWhenNothingIsListed()
        {
            // Nothing answers on this port, so the manifest download fails and the manager never
            // becomes ready.
            MapBundles("http://127.0.0.1:1");
            SeekBundleManager.GetInstance();
            var screen = Screen();
            // Cleared first so the assertion proves the screen turned the warning on itself.
            screen.Get<GameObject>("_emptyDownloadWarning").SetActive(false);
            EngineHost.Step(3);
            Assert.True(screen.Get<GameObject>("_emptyDownloadWarning").activeSelf);
            Assert.False(SeekBundleManager.IsReady);
            Assert.Contains(EngineHost.Errors, e => e.StartsWith("DownloadManager: Unable to load download-manifest.json"));
        }

        [Theory] // K2
        [InlineData(null, "")]
        [InlineData("queued", "Download Queued...  0.00 B / 10.00 MB")]
        [InlineData("downloading", "Downloading...  2.50 MB / 10.00 MB")]
        [InlineData("error", "Error Downloading!  2.50 MB / 10.00 MB")]
        [InlineData("ready", "10.00 MB")]
        public void RowStateAndTextFollowThePackage(string state, string text)
        {
            var row = Row();
            var bundle = new CachedSeekBundle();
            // 10 << 20 bytes is 10.00 MB; with DownloadProgress 0.25 the row shows 2.50 MB
            // received, except when queued, where it shows 0.00 B.
            bundle.SetBundleHeader(new BundleHeader { filesize = 10UL << 20 });
            // Started is true for every state but queued, so error and ready also count as
            // started; a null package stands for a row with nothing downloaded.
            var package = state == null ? null : new DownloadPackage { Header = new DownloadHeader(), BundleList = { bundle }, DownloadProgress = 0.25f,
                DownloadStarted = state != "queued", DownloadError = state == "error", DownloadComplete = state == "ready" };
            row.SetPackage(package);
            row.SetFilesize(package?.GetFilesize() ?? 0);
            EngineHost.Step();
            Assert.Equal(text, Info(row));
            // The secondary (cancel or remove) button shows only when the row has a package.
            Assert.Equal(state != null, row.Get<Button>("_secondaryActionButton").gameObject.activeSelf);
        }

        [Fact] // K3, K2 (O24: the row updates each frame)
        public void DownloadRetriesAfterAnErrorThenFetchesDependenciesAndLaunches()
        {
            Ready(true);
            var screen = Screen();
            EngineHost.Step();
            var row = screen.GetDownloadEntry("SpaceBattle");
            // Downloads now fail to connect.
            MapBundles("http://127.0.0.1:1");
            row.OnClickPrimaryAction();
            EngineHost.Step(3);
            Assert.Equal("Error Downloading!  0.00 B / 295.00 B", Info(row)); // K2: a refused download received nothing

            // Back to the working server: the second click on the same row retries the failed
            // package.
            MapBundles(_host.Server.BaseUrl);
            row.OnClickPrimaryAction();
            // An info line holding only the size means the package is ready; 295.00 B is the total
            // size of the SpaceBattle download.
            Assert.True(EngineHost.RunUntil(() => Info(row) == "295.00 B", 5));
            // The spaceships dependency is cached along with the experience's own bundle.
            Assert.True(Directory.Exists(Data("BundleCache", "spacebattle")) && Directory.Exists(Data("BundleCache", "spaceships")));

            // A third click on the ready row launches its scene.
            row.OnClickPrimaryAction();
            Assert.True(EngineHost.RunUntil(() => Scene == "SpaceBattle", 5));
        }

        [Fact] // K5, K6
        public void CancellingAQueuedOrRunningDownloadClearsItsRow()
        {
            Ready();
            var screen = Screen();
            EngineHost.Step();
            StallBundles();
            var battle = screen.GetDownloadEntry("SpaceBattle");
            var forest = screen.GetDownloadEntry("Forest");
            battle.OnClickPrimaryAction();
            forest.OnClickPrimaryAction();
            EngineHost.Step(2);
            // The first download holds the stalled connection, so the second one waits in the
            // queue.
            Assert.Equal("Downloading...  0.00 B / 295.00 B", Info(battle));
            Assert.Equal("Download Queued...  0.00 B / 164.00 B", Info(forest));
            // A queued download is cancelled at once, with no pop-up.
            forest.OnClickSecondaryAction();
            EngineHost.Step();
            Assert.Equal("", Info(forest));
            Assert.Null(DownloadManager.GetDownloadPackage("Forest"));

            // A running download asks for confirmation before cancelling.
            battle.OnClickSecondaryAction();
            Assert.Equal("Are you sure you want to cancel?", screen.Get<Text>("_popupBodyText").text);
            screen.OnClickPopUpNo();
            EngineHost.RunFor(1);
            battle.OnClickSecondaryAction(); // asked again while the last pop-up shrinks: it stays
            EngineHost.RunFor(2.1f);
            // By 2.1 seconds the dialog is open at full scale, so the second request was not
            // swallowed by the closing of the first.
            Assert.Equal((true, Vector3.one), (screen.Get<GameObject>("_popupPanel").activeSelf, screen.Get<GameObject>("_popupDialog").transform.localScale));
            screen.OnClickPopUpNo();
            EngineHost.RunFor(2.1f);
            Assert.False(screen.Get<GameObject>("_popupPanel").activeSelf);
            // Answering no leaves the download running.
            Assert.StartsWith("Downloading...", Info(battle));
            battle.OnClickSecondaryAction();
            screen.OnClickPopUpYes();
            EngineHost.Step();
            Assert.Equal("", Info(battle));
            Assert.Null(DownloadManager.GetDownloadPackage("SpaceBattle"));
        }

        [Fact] // K5, K6
        public void RemovingAReadyExperienceDeletesItsFiles()
        {
            Ready();
            var screen = Screen();
            EngineHost.Step();
            var forest = screen.GetDownloadEntry("Forest");
            // Opening the details panel does not stop the primary action from starting the
            // download.
            forest.OnToggleDetails();
            Assert.True(forest.Get<GameObject>("_detailsPanel").activeSelf);
            forest.OnClickPrimaryAction();
            Assert.True(EngineHost.RunUntil(() => Info(forest) == "164.00 B", 5));
            Assert.True(File.Exists(Data("videos", "forest-intro.mp4")));
            // A finished download is saved under its title in the PlayerPrefs download list.
            Assert.Contains("Forest Walk", PlayerPrefs.GetString(PlayerPrefsSeek.KeyDownloadList));

            forest.OnClickSecondaryAction();
            EngineHost.Step();
            Assert.Equal("", Info(forest));
            // Removing deletes both the downloaded video and the experience's bundle cache folder.
            Assert.False(File.Exists(Data("videos", "forest-intro.mp4")) || Directory.Exists(Data("BundleCache", "forest")));
            Assert.DoesNotContain("Forest Walk", PlayerPrefs.GetString(PlayerPrefsSeek.KeyDownloadList));
        }

        [Fact] // K7, K4
        public void ManagerLoadsSceneBundlesAndUnloadsThemOnTheNextScene()
        {
            // With SEEK_STAGING set, scene URLs use the Staging path instead of Production.
            Environment.SetEnvironmentVariable("SEEK_STAGING", "1");
            Assert.Equal("https://bundles.example/AssetBundles/Staging/Android/arexperiences/forest/forest", SeekBundleManager.GetSceneUrl("Forest"));
            Environment.SetEnvironmentVariable("SEEK_STAGING", null);
            Assert.False(SeekBundleManager.IsReady);
            Ready(true);
            // Readiness also downloads the app's own seek-app package.
            Assert.True(EngineHost.RunUntil(() => DownloadManager.GetDownloadPackage("seek-app")?.DownloadComplete == true, 5));
            MapBundles("http://127.0.0.1:1");
            SeekBundleManager.GetInstance().LoadSceneFromBundle("SpaceBattle");
            EngineHost.Step(3);
            // A refused connection is logged as a download error whose message starts with the
            // cause.
            Assert.Contains(EngineHost.Errors, e => e.StartsWith("SeekBundleManager.LoadSceneFromBundle: Error downloading bundle! (Cannot connect"));

            MapBundles(_host.Server.BaseUrl);
            // With no bundle known for the scene, the error is logged with an empty cause.
            SeekBundleManager.GetInstance().LoadSceneFromBundle("Ghost"); // no manifest lists it: no bundle to load it from
            EngineHost.Step(3);
            Assert.Equal("SeekBundleManager.LoadSceneFromBundle: Error downloading bundle! ()", EngineHost.Errors[^1]);
            SeekBundleManager.GetInstance().LoadSceneFromBundle("SpaceBattle");
            Assert.True(EngineHost.RunUntil(() => Scene == "SpaceBattle", 5));
            var ships = DownloadManager.GetDownloadPackage("SpaceBattle").BundleList[0];
            // Loading the scene has loaded its dependency bundle, so an asset from it can be read.
            Assert.NotNull(ships.LoadAsset<Material>("spaceship"));
            SceneManager.LoadScene("FeedScene");
            EngineHost.Step();
            // After another scene loads, the bundle is unloaded and the asset lookup gives null.
            Assert.Null(ships.LoadAsset<Material>("spaceship"));
        }

        [Theory] // K8
        [InlineData(true)]
        [InlineData(false)]
        public void AVideoOnDiskIsKeptOnlyWhenItsMd5Matches(bool matching)
        {
            Ready();
            var served = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "files/AssetBundles/Production/Android/videos/forest-intro.mp4"));
            var video = Data("videos", "forest-intro.mp4");
            Directory.CreateDirectory(Path.GetDirectoryName(video));
            // A matching file is left in place; a mismatching one is replaced by the served bytes.
            File.WriteAllBytes(video, matching ? served : new byte[] { 1, 2, 3 });
            var written = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The older write time tells whether the file was kept (time unchanged) or rewritten.
            File.SetLastWriteTimeUtc(video, written);
            var package = SeekBundleManager.GetInstance().StartSceneBundleDownload("Forest");
            Assert.True(EngineHost.RunUntil(() => package.DownloadComplete, 5));
            Assert.Equal(served, File.ReadAllBytes(video));
            Assert.Equal(matching, File.GetLastWriteTimeUtc(video) == written);
        }

        [Fact] // the saved download list brings back, after a restart, the experiences whose files are still cached
        public void SavedDownloadsComeBackReadyWhileTheirFilesAreCached()
        {
            Ready();
            var package = SeekBundleManager.GetInstance().StartSceneBundleDownload("SpaceBattle");
            Assert.True(EngineHost.RunUntil(() => package.DownloadComplete, 5));
            // The manager's private static package table; clearing it below mimics a restart where
            // packages are known only from the saved list.
            var held = (Dictionary<string, DownloadPackage>)typeof(DownloadManager).GetField("_packages", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            held.Clear();
            SeekBundleManager.Initialize();
            EngineHost.Step();
            var restored = DownloadManager.GetDownloadPackage("SpaceBattle");
            // A restored package is cached and marked as from stored history, but not started
            // again.
            Assert.True(restored.DownloadCached && restored.Header.stored_history && !restored.DownloadStarted);

            held.Clear();
            // With a dependency's cache gone, the saved SpaceBattle entry is dropped instead of
            // restored.
            Directory.Delete(Data("BundleCache", "spaceships"), true);
            SeekBundleManager.Initialize();
            EngineHost.Step();
            Assert.Null(DownloadManager.GetDownloadPackage("SpaceBattle"));
        }
    }
}
