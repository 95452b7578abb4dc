using System;
using System.Collections;
using System.IO;
using Assets.Scripts.Network;
using Objects;
using UnityEngine;
using Utils;

namespace Seek.Tests.Support
{
    /// <summary>
    /// The host's part for the game server: starts the server stand-in in-process on a fresh load of
    /// stubs/SeekServer/seed.json, points PlayerPrefsSeek's UrlBase and the fixed hosts it serves at it, and
    /// stops it on dispose.
    /// Create it after EngineHost.Reset(). SignIn leaves the app as a login does.
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        public SeekServer.Server Server { get; } = new SeekServer.Server();

        public ServerHost()
        {
            Server.Start(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            PlayerPrefsSeek.saveUrlBase(Server.BaseUrl);
            MapHosts();
            CurrentUser.CreateCurrentUserFromJSON(null);
        }

        /// <summary>Points the fixed hosts that the code names (UNITY_HOST_MAP) at the server, bundles.example at bundles when given.</summary>
        public void MapHosts(string bundles = null) => Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "bundles.example=" +
            (bundles ?? Server.BaseUrl) + ",img.youtube.com=" + Server.BaseUrl + ",storage.example=" + Server.BaseUrl);

        /// <summary>
        /// Signs a seeded user in through API.LoginUser and API.GetUser: the token and the user JSON are
        /// stored, CurrentUser is set and the start-up caches are filled, as ControllerLogin leaves them.
        /// </summary>
        public User SignIn(string email, string password)
        {
            var authInfo = new AuthInfo();
            Run(API.LoginUser(authInfo, email, password));
            if (!authInfo.IsValid()) throw new InvalidOperationException("Sign-in refused for " + email);
            var userJson = new UserJson(authInfo.id);
            Run(API.GetUser(userJson));
            PlayerPrefsSeek.saveCurrentUserJson(userJson.json);
            var user = CurrentUser.CreateCurrentUserFromJSON(userJson.json);
            Run(NavigationBar.FillUserCaches());
            return user;
        }

        /// <summary>Runs a coroutine on a fresh GameObject through the engine's frame loop until it ends.</summary>
        public static void Run(IEnumerator routine, float maxSeconds = 30)
        {
            var done = false;
            var runner = new GameObject("Test coroutine runner").AddComponent<CoroutineRunner>();
            runner.StartCoroutine(RunThenMark(routine, () => done = true));
            if (!EngineHost.RunUntil(() => done, maxSeconds)) throw new TimeoutException("The coroutine did not end.");
            UnityEngine.Object.Destroy(runner.gameObject);
        }

        private static IEnumerator RunThenMark(IEnumerator routine, Action mark)
        {
            yield return routine;
            mark();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
            Server.Stop();
        }

        private class CoroutineRunner : MonoBehaviour
        {
        }
    }
}
