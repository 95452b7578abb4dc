/*
 * With an empty token and then with one the server never issued, the inventory fetch is expected
 * to leave its success flag false and its list empty, and the user lookup to leave its JSON empty.
 */
using System.Collections.Generic;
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
                // GetUser takes no success flag, so its failure shows only as json staying empty.
                Assert.Equal(string.Empty, userJson.json);
            }
        }

    }
}
