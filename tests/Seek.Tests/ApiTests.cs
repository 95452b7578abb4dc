using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Objects;
using Objects.stash;
using Seek.Tests.Support;
using Utils;
using Xunit;

namespace Seek.Tests
{
    /// <summary>The API's rules and error paths that the jobs rest on, against the server stand-in.</summary>
    public class ApiTests : EngineTest
    {
        private readonly ServerHost _host;

        public ApiTests()
        {
            _host = new ServerHost();
        }

        public override void Dispose() => _host.Dispose();

        [Fact]
        public void RefusedSignInsStoreNoToken()
        {
            var wrongPassword = new AuthInfo();
            ServerHost.Run(API.LoginUser(wrongPassword, "ana@seek.test", "not-her-password"));
            Assert.True(wrongPassword.errorOccured);
            Assert.False(wrongPassword.IsValid());
            Assert.Equal(string.Empty, PlayerPrefsSeek.getAuthorizationToken());

            var facebookWithoutEmail = new AuthInfo();
            ServerHost.Run(API.FacebookLoginForUser(facebookWithoutEmail, "fb-fay", email: ""));
            Assert.True(facebookWithoutEmail.requiresEmail);
            Assert.False(facebookWithoutEmail.IsValid());
            Assert.Equal(string.Empty, PlayerPrefsSeek.getAuthorizationToken());

            var takenEmail = new UserJson(null);
            ServerHost.Run(API.SignUp(takenEmail, "ben@seek.test", "secret", username: "benji"));
            Assert.Equal(string.Empty, takenEmail.json);
            Assert.DoesNotContain(_host.Server.Data["users"], user => (string)user["nickname"] == "benji");
        }

        [Fact]
        public void CallsWithoutAValidTokenReportFailure()
        {
            foreach (var token in new[] { string.Empty, "token-nobody-was-given" })
            {
                PlayerPrefsSeek.saveAuthorizationToken(token);
                var items = new List<InventoryItem>();
                var success = new BoolWrapper();
                ServerHost.Run(API.FetchUsersInventory(items, success));
                Assert.False(success.WasSuccessful);
                Assert.Empty(items);

                var userJson = new UserJson("user-ana");
                ServerHost.Run(API.GetUser(userJson));
                Assert.Equal(string.Empty, userJson.json);
            }
        }

        [Fact]
        public void AGroupPagesNextUrlBringsTheNextPage()
        {
            _host.SignIn("ana@seek.test", "ana-pass");

            ServerHost.Run(API.FetchGroups());
            var first = StaticMethodsSeek.BRIVIRAGroupPageCache;
            Assert.Equal(new[] { "group-foxes", "group-owls", "group-hawks" }, first.results.Select(g => g.id));
            Assert.Equal("group-owls", StaticMethodsSeek.CurrentJoinedGroup.id);

            var second = new BRIVIRAGroupPage();
            var success = new BoolWrapper();
            ServerHost.Run(API.FetchNextGroups(first.next, second, success));
            Assert.True(success.WasSuccessful);
            Assert.Equal(new[] { "group-bears", "group-wolves" }, second.results.Select(g => g.id));
            Assert.True(string.IsNullOrEmpty(second.next));
        }
    }
}
