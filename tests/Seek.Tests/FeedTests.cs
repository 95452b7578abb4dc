/*
 * Drives the feed screen against an in-process server host. Each test signs a seeded user in,
 * builds a canvas with a FeedScript and waits for cells before inspecting or clicking them. Cells
 * are identified by the post each FeedCellPrefabScript holds in its private _currentPost, so Ids
 * and Cell always reflect the feed's current child order. Option and report dialogs are found as
 * the newest "Dialog(Clone)" under the canvas. The AR test swaps in HalfServer, a raw TCP
 * responder that holds back the second half of each file until released, so download progress can
 * be seen mid-transfer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AppScenes.Feed.Scripts;
using Dormerex.BundleManager;
using Objects.feed;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Seek.Tests
{
    /// <summary>The feed (E1–E8) over the seeded posts: ben sees all seven, ana has blocked dan.</summary>
    public class FeedTests : EngineTest
    {
        /// <summary>
        /// One server per test instance; xUnit builds a new instance for every test, so each test
        /// starts from the seeded data.
        /// </summary>
        private readonly ServerHost _host;
        /// <summary>
        /// Set by Open; Cell, Ids and Dialog read these, so every test must call Open before using
        /// them.
        /// </summary>
        private Canvas _canvas;
        private FeedScript _feed;

        public FeedTests()
        {
            _host = new ServerHost();
        }

        public override void Dispose() => _host.Dispose();

        /// <summary>
        /// Child paths whose activeSelf tells which media a cell shows; E1 joins the active ones in
        /// this order, which is why the AR post reads "Media/ImageDisplay,LaunchReality".
        /// </summary>
        static readonly string[] Media = { "StickyHeader", "Media/ImageDisplay", "Media/Gif", "Media/Video", "Media/Audio", "LaunchReality" };
        /// <summary>
        /// Reads the cell's private _currentPost through the Get helper, so a cell is known by its
        /// post id rather than by its position.
        /// </summary>
        static string Id(Transform cell) => cell.GetComponent<FeedCellPrefabScript>().Get<Post>("_currentPost").id;
        static string Text(Transform root, string path) => root.Find(path).GetComponent<Text>().text;
        /// <summary>
        /// With no path the root's own Button is clicked; onClick.Invoke calls the listeners
        /// directly, without any pointer event.
        /// </summary>
        static void Click(Transform root, string path = null) => (path == null ? root : root.Find(path)).GetComponent<Button>().onClick.Invoke();
        string[] Ids => _feed.transform.Cast<Transform>().Select(Id).ToArray();
        /// <summary>
        /// Returns null when no cell holds the id, which E2 and E3 use to prove that a cell was
        /// removed.
        /// </summary>
        Transform Cell(string id) => _feed.transform.Cast<Transform>().FirstOrDefault(c => Id(c) == id);
        /// <summary>
        /// Last picks the most recently added dialog, so after a button in the options dialog opens
        /// a second dialog, this refers to the second one; it throws if no dialog exists.
        /// </summary>
        Transform Dialog => _canvas.transform.Cast<Transform>().Last(t => t.name == "Dialog(Clone)").Find("Panel");
        int ServerPosts => _host.Server.Data["posts"].Count();

        /// <summary>The feed scene for that seeded user, its cells laid out.</summary>
        void Open(string who)
        {
            // Signing in comes before the FeedScript is added, so the token is already stored when
            // the feed first loads.
            _host.SignIn(who + "@seek.test", who + "-pass");
            _canvas = Stage.Canvas();
            _feed = Stage.Add<FeedScript>("Feed", _canvas.transform);
            // Waits up to 5 s for the first cell; the extra Step afterwards lets the cells finish
            // their layout before any assertion reads sizes.
            Assert.True(EngineHost.RunUntil(() => _feed.transform.childCount > 0, 5));
            EngineHost.Step();
        }

        /// <summary>Taps the cell's "..." and then a button of the options dialog.</summary>
        void Options(string id, string button)
        {
            Click(Cell(id), "header/more");
            Click(Dialog, button);
            // Half a second of frames lets the chosen action's request and any follow-up dialog
            // complete.
            EngineHost.RunFor(0.5f);
        }

        [Fact] // E1
        public void EachPostLaysOutItsOwnMediaUserLineTextAndReaction()
        {
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar"));
            Open("ben");
            // Builds "id:active media" for each cell; the text post has no active media child, so
            // its entry ends in a bare colon, "post-text:".
            var shown = _feed.transform.Cast<Transform>().Select(c => Id(c) + ":" + string.Join(",", Media.Where(m => c.Find(m).gameObject.activeSelf)));
            Assert.Equal(new[] { "post-weblink:StickyHeader", "post-image:Media/ImageDisplay", "post-gif:Media/Gif", "post-video:Media/Video",
                "post-ar:Media/ImageDisplay,LaunchReality", "post-audio:Media/Audio", "post-text:" }, shown);

            // the gif plays its two frames: 6x4 red for 0.3 s, then blue
            var gif = Cell("post-gif").Find("Media/Gif/GifImage").GetComponent<RawImage>();
            // The gif's texture is assigned only after its download, so the frame checks wait for
            // it first.
            Assert.True(EngineHost.RunUntil(() => gif.texture != null, 5));
            Color32 Shown() => ((Texture2D)gif.texture).GetPixels32()[0];
            // Width, height and first pixel are compared together as one tuple: a 6x4 frame whose
            // first pixel is opaque red.
            Assert.Equal((6, 4, new Color32(255, 0, 0, 255)), (gif.texture.width, gif.texture.height, Shown()));
            EngineHost.RunFor(0.3f);
            Assert.Equal(new Color32(0, 0, 255, 255), Shown());

            var image = Cell("post-image");
            var photo = image.Find("Media/ImageDisplay/Image").GetComponent<Image>();
            // A loaded photo is sized to the full Screen.width.
            Assert.Equal((true, (float)Screen.width), (photo.sprite != null, photo.rectTransform.sizeDelta.x));
            Assert.Equal(("Ana Alvarez", "@ana", "Found this by the lake!", "2"),
                (Text(image, "header/name/Text"), Text(image, "header/nickname/Text"), Text(image, "text"), Text(image, "Footer/Reactions/count")));
            // Only the first of the four reaction toggles is on for this post.
            Assert.Equal(new[] { true, false, false, false }, image.Find("Footer/Reactions").GetComponentsInChildren<Toggle>().Select(t => t.isOn));

            var ar = Cell("post-ar");
            Assert.Equal((true, "SpaceBattle"), (ar.Find("Media/ImageDisplay/Image").GetComponent<Image>().sprite != null, ar.GetComponent<ARLauncher>().ArName));
            var thumbnail = Cell("post-video").Find("Media/Video").GetComponent<RawImage>().texture; // the video's JPG
            Assert.Equal((48, 36), (thumbnail.width, thumbnail.height));

            // Tapping the poster's name loads ProfileScene and records the poster in
            // StaticMethodsSeek.UserForProfile.
            Click(image, "header/name");
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "ProfileScene", 5));
            Assert.Equal("user-ana", StaticMethodsSeek.UserForProfile.id);
        }

        [Fact] // E2
        public void ADismissedStickyPostGoesAndStaysHidden()
        {
            Open("ben");
            // A single Step after the dismiss is enough for the cell to be gone.
            Click(Cell("post-weblink"), "StickyHeader/Dismiss");
            EngineHost.Step();
            Assert.Null(Cell("post-weblink"));
            // Refreshing fetches the feed again; the sticky post stays absent, so the dismissal
            // outlives the removed cell.
            _feed.RefreshFeed();
            EngineHost.Step(2);
            Assert.Equal(new[] { "post-image", "post-gif", "post-video", "post-ar", "post-audio", "post-text" }, Ids);
        }

        [Theory] // E3: the owner or a manager deletes; a refused delete (the post already gone) keeps the cell
        [InlineData("ana", true)]
        [InlineData("cy", true)]
        [InlineData("ana", false)]
        public void DeletingAPostRemovesItFromTheServerAndTheFeed(string who, bool onServer)
        {
            Open(who);
            // Removing the server's first post (the test expects it to be post-image) makes the
            // following delete refused, as the E3 comment describes.
            if (!onServer) ((Newtonsoft.Json.Linq.JArray)_host.Server.Data["posts"]).RemoveAt(0);
            Click(Cell("post-image"), "header/more");
            // The delete option is offered both to the post's owner and to a manager.
            Assert.Contains("Delete Post", Stage.Texts(Dialog.gameObject));
            Click(Dialog, "ButtonOne");
            EngineHost.RunFor(0.5f);
            // The cell disappears only when the server accepted the delete; a refused delete
            // leaves it in place.
            Assert.Equal(onServer, Cell("post-image") == null);
            Assert.DoesNotContain(_host.Server.Data["posts"], p => (string)p["id"] == "post-image");
        }

        [Theory] // E4: Inappropriate and Hateful thank the user, Cancel does nothing; nothing is sent
        [InlineData("ButtonOne", true)]
        [InlineData("ButtonTwo", true)]
        [InlineData("ButtonThree", false)]
        public void ReportingAPostThanksTheUser(string answer, bool thanked)
        {
            Open("ben");
            // For a post the user doesn't own, ButtonOne of the options dialog opens the report
            // dialog.
            Options("post-image", "ButtonOne");
            Assert.Equal(new[] { "Report Post", "Inappropriate", "Hateful", "Cancel" }, Stage.Texts(Dialog.gameObject));
            Click(Dialog, answer);
            EngineHost.RunFor(0.5f);
            Assert.Equal(thanked, Stage.Texts(_canvas.gameObject).Any(t => t.StartsWith("Thank you for your report.")));
            // The server still holds the seven seeded posts after any answer.
            Assert.Equal(7, ServerPosts);
        }

        [Theory] // E5: blocking ben hides his posts; the server refuses a block of oneself, and OK closes that dialog
        [InlineData("post-gif", "post-weblink,post-image,post-video,post-ar")]
        [InlineData("post-image", "Can't block user at this time")]
        public void BlockingThePosterRecordsTheBlockAndRefreshesTheFeed(string post, string shown)
        {
            Open("ana");
            // ButtonThree of the options dialog blocks the poster.
            Options(post, "ButtonThree");
            // The expected string is searched among the canvas texts plus the joined remaining
            // ids: a successful block matches the four ids still shown, a refused one matches the
            // error text.
            Assert.Contains(shown, Stage.Texts(_canvas.gameObject).Append(string.Join(",", Ids)));
            // A block record for user-ben exists only when the gif's poster was blocked.
            Assert.Equal(post == "post-gif", _host.Server.Data["blocks"].Any(b => (string)b["blocked_user"] == "user-ben"));
            if (post == "post-image") Stage.AnswerDialog();
            Assert.Null(GameObject.Find("Dialog(Clone)"));
        }

        [Fact] // E6
        public void SharingAPostPostsItsTextAndMediaAsTheUser()
        {
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar"));
            // The server's text is changed before the feed opens, so the cell picks it up on load.
            _host.Server.Data["posts"].First(p => (string)p["id"] == "post-ar")["text"] = "A portal by the lake";
            Open("cy");
            Cell("post-ar").GetComponent<FeedCellPrefabScript>().SharePost();
            EngineHost.Step(2);
            // The new post is appended to the end of the server's list.
            var shared = _host.Server.Data["posts"].Last();
            Assert.Equal(("user-cy", "A portal by the lake", _host.Server.BaseUrl + "images/placeholder.png", "ar", "SpaceBattle"),
                ((string)shared["user"], (string)shared["text"], (string)shared["media_url"], (string)shared["media_content_type"], (string)shared["ar_link"]));
        }

        /// <summary>The first tap downloads and plays, the next pauses, the next plays again.</summary>
        static void TapsPlayPauseAndPlay(GameObject player, Action tap, GameObject playIcon, GameObject loading = null)
        {
            AudioListener.pause = true;
            tap();
            // Right after the first tap the play icon is hidden and the loading indicator is
            // shown; without a loading object the ?? true lets this check pass.
            Assert.Equal((false, true), (playIcon.activeSelf, loading?.activeSelf ?? true));
            Assert.True(EngineHost.RunUntil(() => player.GetComponent<AudioSource>().isPlaying, 5));
            // Once playback starts the loading indicator is hidden; ?? false lets players without
            // one pass.
            Assert.False(loading?.activeSelf ?? false);
            Assert.Equal(("placeholder", false), (player.GetComponent<AudioSource>().clip.name, AudioListener.pause));
            tap();
            Assert.Equal((false, true), (player.GetComponent<AudioSource>().isPlaying, playIcon.activeSelf));
            tap();
            Assert.Equal((true, false), (player.GetComponent<AudioSource>().isPlaying, playIcon.activeSelf));
        }

        [Fact] // E7
        public void AnAudioPostPlaysThenPausesAndPlaysOnEachTap()
        {
            Open("ben");
            var audio = Cell("post-audio").Find("Media/Audio");
            // The feed cell's audio player has its own loading indicator; the standalone players
            // below have none.
            TapsPlayPauseAndPlay(audio.gameObject, () => Click(audio), audio.Find("PlayIcon").gameObject, audio.Find("Loading").gameObject);
            Assert.True(audio.Find("Playing").gameObject.activeSelf);

            // A standalone Audiotest pointed at the same server's audio file must follow the same
            // play, pause, play cycle.
            var test = Stage.Make<Audiotest>(a => a.audioUrl.text = _host.Server.BaseUrl + "audio/placeholder.wav");
            TapsPlayPauseAndPlay(test.gameObject, test.Click, test.playIcon);

            // A second tap while the audio still downloads pauses it: it comes paused, and the next tap plays it.
            var run = Stage.Make<AudioRun>(a => a.audioUrl.text = test.audioUrl.text);
            var second = Stage.Make<Audiotest>(a => a.audioUrl.text = test.audioUrl.text);
            // Both player types get two taps before the clip arrives, then must hold the clip
            // paused with the play icon shown, and start on the third tap.
            foreach (var (player, tap, playIcon) in new[] { (run.gameObject, (Action)run.Click, run.playIcon), (second.gameObject, second.Click, second.playIcon) })
            {
                tap();
                tap();
                Assert.True(EngineHost.RunUntil(() => player.GetComponent<AudioSource>().clip != null, 5));
                Assert.Equal((false, true), (player.GetComponent<AudioSource>().isPlaying, playIcon.activeSelf));
                tap();
                Assert.True(player.GetComponent<AudioSource>().isPlaying);
            }
        }

        /// <summary>Serves each file of the server's folder in two halves, the second once released.</summary>
        sealed class HalfServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS pick a free port; Url reads it back from the bound endpoint after
            /// Start.
            /// </summary>
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Completing Release lets every pending response send its second half.
            /// </summary>
            public readonly TaskCompletionSource Release = new TaskCompletionSource();
            public string Url => "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;

            public HalfServer()
            {
                _listener.Start();
                // Accept loop on a background task; each connection is served without being
                // awaited, so several requests can be held at once.
                Task.Run(async () => { while (true) _ = Serve(await _listener.AcceptTcpClientAsync()); });
            }

            async Task Serve(TcpClient client)
            {
                using var stream = client.GetStream();
                var reader = new StreamReader(stream);
                // The request line is "METHOD path VERSION", so element 1 is the path, which is
                // then looked up under the test output's "files" folder.
                var path = (await reader.ReadLineAsync()).Split(' ')[1];
                // Reads and discards the headers up to the blank line that ends them.
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                var body = File.ReadAllBytes(AppContext.BaseDirectory + "files" + path);
                // Content-Length announces the full size, so the client can report progress
                // against it while only half has arrived.
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n"));
                // Integer halving: a 101-byte body sends 50 bytes now and the remaining 51 after
                // Release.
                await stream.WriteAsync(body, 0, body.Length / 2);
                await Release.Task;
                await stream.WriteAsync(body, body.Length / 2, body.Length - body.Length / 2);
            }

            public void Dispose()
            {
                // TrySetResult rather than SetResult, since the test may already have released; it
                // also unblocks any response still waiting.
                Release.TrySetResult();
                _listener.Stop();
            }
        }

        /// <summary>Runs frames for up to 5 s of real time, while requests are not waited for.</summary>
        static bool Until(Func<bool> done)
        {
            // At most 500 rounds of one frame plus 10 ms sleep, about 5 s, since HalfServer runs
            // on other threads and needs real time to pass.
            for (var i = 0; i < 500 && !done(); i++)
            {
                EngineHost.Step();
                System.Threading.Thread.Sleep(10);
            }
            // Checks once more, so a condition met on the last round still counts.
            return done();
        }

        [Fact] // E8
        public void TheArButtonDownloadsTheRealityThenLaunchesIt()
        {
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar"));
            SeekBundleManager.GetInstance();
            // The bundle manager must be ready before the AR button shows its download label.
            Assert.True(EngineHost.RunUntil(() => SeekBundleManager.IsReady, 5));
            Open("ben");
            var button = Cell("post-ar").Find("LaunchReality/Button");
            Assert.Equal("Download Reality", Text(button, "Text"));

            using (var half = new HalfServer())
            {
                // Requests are sent to HalfServer so the bundle download stalls at half.
                _host.MapHosts(half.Url);
                // Frames must not wait for web requests here, or stepping would block on the
                // withheld second half.
                EngineHost.WaitForWebRequests = false;
                Click(button);
                // With half the bytes delivered, the button shows 50%.
                Assert.True(Until(() => Text(button, "Text") == "Downloading...  50%"));
                half.Release.SetResult();
                Assert.True(Until(() => Text(button, "Text") == "Launch Experience"));
            }
            // Restored after the using block, whose Dispose has already released and stopped
            // HalfServer.
            EngineHost.WaitForWebRequests = true;
            Click(button);
            // Launching loads the scene named by the post's AR link.
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "SpaceBattle", 5));
        }
    }
}
