/*
 * Checks where the welcome screen sends the user and how PlayerPrefsSeek stores and clears
 * settings. With no stored login, the welcome screen loads SignIn after one step. With a stored
 * token and user, it waits two seconds and loads the last saved tab, or FeedScene when none is
 * saved.
 */
using AppScenes.Login.Scripts;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Xunit;

namespace Seek.Tests
{
    public class StartTests : EngineTest
    {
        static string Scene => SceneManager.GetActiveScene().name;

        [Fact] // A1
        public void WelcomeSendsANewUserToSignInAtOnce()
        {
            Stage.Make<ControllerWelcome>();
            EngineHost.Step();
            Assert.Equal("SignIn", Scene);
        }

        [Theory] // A1
        [InlineData("StashScreen", "StashScreen")]
        [InlineData("", "FeedScene")]
        public void WelcomeSendsAStoredUserToTheLastTabAfterTwoSeconds(string lastTab, string expected)
        {
            using var host = new ServerHost();
            PlayerPrefsSeek.saveAuthorizationToken("token-ana");
            PlayerPrefsSeek.saveCurrentUserJson("{\"id\":\"user-ana\"}");
            // In the second row an empty saved tab falls back to FeedScene.
            PlayerPrefsSeek.saveLastMainNavBarScene(lastTab);
            Stage.Make<ControllerWelcome>();
            EngineHost.RunFor(1.9f);
            // At 1.9 s the start scene, named "Untitled", is still active; 0.2 s more passes the
            // two-second mark.
            Assert.Equal("Untitled", Scene);
            EngineHost.RunFor(0.2f);
            Assert.Equal(expected, Scene);
        }

        [Fact]
        public void SettingsHaveTheirDefaultsAndKeepWhatIsSaved()
        {
            // Fresh preferences: not logged in, 150 AR points, frame rate 0, radius booster 0, and
            // a fixed set of switches on and off.
            Assert.False(PlayerPrefsSeek.isUserLoggedIn());
            Assert.Equal("https://api.treasure-hunt.example/", PlayerPrefsSeek.getUrlBase());
            Assert.Equal(150, PlayerPrefsSeek.GetPlayerSelectedNumberOfArPoints());
            Assert.Equal(0, PlayerPrefsSeek.getPlayerSelectedFPS());
            Assert.Equal(0f, PlayerPrefsSeek.getRadiusBoosterAmount());
            Assert.True(PlayerPrefsSeek.GetShouldShowChestBoost() && PlayerPrefsSeek.GetShouldAnimateMapModels() && PlayerPrefsSeek.GetArEnabled());
            Assert.False(PlayerPrefsSeek.GetShouldShowRadiusOnMap() || PlayerPrefsSeek.GetEnableExperimentalMap());
            Assert.Empty(PlayerPrefsSeek.getHiddenPostList());

            PlayerPrefsSeek.saveCurrentUserJson("{}");
            PlayerPrefsSeek.saveAuthorizationToken("t1");
            PlayerPrefsSeek.saveLastMainNavBarScene("ShopScene");
            PlayerPrefsSeek.SaveMapArPointAmount(20);
            PlayerPrefsSeek.saveRadiusBoosterAmount(2.5f);
            PlayerPrefsSeek.SaveArEnabled(false);
            PlayerPrefsSeek.SavePostToDoNotShow("p1");
            PlayerPrefsSeek.SavePostToDoNotShow("p1");
            PlayerPrefsSeek.SavePostToDoNotShow("p2");
            // The user counts as logged in once both a user JSON and a token are saved; the JSON
            // here is just an empty object.
            Assert.True(PlayerPrefsSeek.isUserLoggedIn());
            Assert.Equal(("t1", 20, 2.5f, false), (PlayerPrefsSeek.getAuthorizationToken(),
                PlayerPrefsSeek.GetPlayerSelectedNumberOfArPoints(), PlayerPrefsSeek.getRadiusBoosterAmount(), PlayerPrefsSeek.GetArEnabled()));
            // Saving the same post twice keeps one entry, in order of first save.
            Assert.Equal(new[] { "p1", "p2" }, PlayerPrefsSeek.getHiddenPostList());

            // Clearing login data drops the login, the last tab and the hidden posts, but keeps
            // the AR point setting of 20.
            PlayerPrefsSeek.clearUserLoginData();
            Assert.False(PlayerPrefsSeek.isUserLoggedIn());
            Assert.Equal("", PlayerPrefsSeek.getLastMainNavBarScene());
            Assert.Empty(PlayerPrefsSeek.getHiddenPostList());
            Assert.Equal(20, PlayerPrefsSeek.GetPlayerSelectedNumberOfArPoints());
        }
    }
}
