/*
 * Tests the shop screen against a ServerHost. The constructor signs in and adds a canvas for
 * dialogs, and Dispose shuts the host down. Open builds the screen from templates and runs for a
 * second so balances and markets load. The helpers then read header texts, shown offer texts, the
 * sale panel, dialog texts and the amounts stored on the server. Tests tap offers, buy, pull to
 * refresh or leave the screen, then compare the shown balances with the server's amounts.
 */
using System.Linq;
using Assets.Scripts.Network;
using Newtonsoft.Json.Linq;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Seek.Tests
{
    /// <summary>Shop (G1–G5) against the server stand-in, signed in as ana (coin 1200, seek_dust 300, key 2).</summary>
    public class ShopTests : EngineTest
    {
        readonly ServerHost _host;
        readonly Canvas _canvas;

        public ShopTests()
        {
            _host = new ServerHost();
            _host.SignIn("ana@seek.test", "ana-pass");
            _canvas = Stage.Canvas();
        }

        public override void Dispose() => _host.Dispose();

        /// <summary>The shop scene (header, grid and offer-cell templates, a closed sale panel), opened.</summary>
        static ShopScreenController Open()
        {
            // The priority text is moved under its badge so hiding the badge hides both; the sale
            // panel starts closed so tests can see that tapping an offer opens it.
            var shop = Stage.Make<ShopScreenController>(s =>
            {
                Stage.Add<Text>("Name", s.Get<GameObject>("header").transform);
                var cell = s.Get<GameObject>("gridContent").AddComponent<OfferView>();
                Stage.Fill(cell);
                var badge = cell.Get<GameObject>("priorityImage");
                cell.Get<Text>("priorityText").transform.SetParent(badge.transform);
                badge.SetActive(false);
                Stage.Fill(s.PullToRefreshScript);
                s.Get<GameObject>("salePanel").SetActive(false);
            }, name: "ShopScreen");
            // One second lets the inventory and market requests finish and the offer cells be
            // built.
            EngineHost.RunFor(1);
            return shop;
        }

        static string Text(ShopScreenController shop, string field) => shop.Get<Text>(field).text;
        static GameObject Panel(ShopScreenController shop) => shop.Get<GameObject>("salePanel");
        static string[] Shown(ShopScreenController shop) => Stage.Texts(shop.Get<GameObject>("scrollParent"));
        /// <summary>
        /// Texts are read from the whole canvas, so any open dialog's text is included.
        /// </summary>
        string[] Dialog => Stage.Texts(_canvas.gameObject);
        static OfferView[] Offers(ShopScreenController shop) =>
            shop.Get<GameObject>("scrollParent").GetComponentsInChildren<OfferView>();

        void Answer()
        {
            // ButtonOne confirms or dismisses the open dialog, and the following second lets the
            // resulting requests and animation finish.
            _canvas.GetComponentsInChildren<Button>().First(b => b.name == "ButtonOne").onClick.Invoke();
            EngineHost.RunFor(1);
        }

        JToken Ana(string loot) => _host.Server.Data["inventories"]["user-ana"].First(i => (string)i["loot"] == loot);

        /// <summary>
        /// Reads the server's stored amount under the same lock taken wherever the tests edit
        /// Server.Data.
        /// </summary>
        int Held(string loot) { lock (_host.Server.Data) return (int)Ana(loot)["amount"]; }

        [Fact] // G1
        public void OpeningShowsTheBalancesAndOneSectionPerMarketWithItsOffers()
        {
            var shop = Open();
            // Balances from sign-in: coin 1200, dust 300, key 2.
            Assert.Equal(("1200", "300", "2"), (Text(shop, "CoinText"), Text(shop, "DustText"), Text(shop, "keyText")));
            Assert.NotNull(shop.Get<Image>("KeyImage").sprite);
            // Each section name is followed, per offer, by what it gives, what it costs and any
            // badge; so offer 0 is 1 key for 100 coin, offer 2 is a satchel for 500 dust and offer
            // 3 is 5 keys for 5000 coin.
            Assert.Equal(new[] { "Keys and Dust", "1 key", "100 coin", "Best value", "50 seek_dust", "250 coin",
                "1 mystery_satchel", "500 seek_dust", "Specials", "5 key", "5000 coin", "Limited" }, Shown(shop));
            Assert.Equal(4, shop.Get<GameObject>("scrollParent").transform.childCount);
            Assert.All(Offers(shop), offer => Assert.NotNull(offer.Get<Image>("profileImage").sprite));
        }

        [Fact] // G1
        public void AMarketThatCannotLoadShowsOops()
        {
            // The user's inventory is fetched while the server still answers; stopping it
            // afterwards makes the market load fail and the error dialog appear.
            ServerHost.Run(API.FetchUsersInventory(null));
            _host.Server.Stop();
            Open();
            Assert.Contains("Could not load shop itmes at this time", Dialog);
        }

        [Fact] // G2
        public void PullingDownReloadsTheBalancesAndTheMarkets()
        {
            var shop = Open();
            // Server data is changed under its lock while the screen is open: coin becomes 900 and
            // market 1 is renamed.
            lock (_host.Server.Data)
            {
                Ana("coin")["amount"] = 900;
                _host.Server.Data["markets"][1]["name"] = "Deals";
            }
            var pull = shop.PullToRefreshScript;
            // Dragging the panel 60 units and reporting the change triggers the refresh, which
            // must re-read both balances and markets.
            pull.Get<RectTransform>("movingPanel").offsetMax = new Vector2(0, -60);
            pull.OnValueChanged();
            EngineHost.RunFor(1);
            Assert.Equal("900", Text(shop, "CoinText"));
            Assert.Contains("Deals", Shown(shop));
            Assert.DoesNotContain("Specials", Shown(shop));
        }

        [Fact] // G3
        public void TappingAnOfferOpensTheSalePanelWithItsQuestion()
        {
            var shop = Open();
            Offers(shop)[0].SaleItem();
            Assert.True(Panel(shop).activeSelf);
            Assert.Equal(("key", "Would you like to purchase 1 key for 100 coin"),
                (Text(shop, "saleItemTittle"), Text(shop, "saleItemDescription")));
        }

        [Fact] // G4, with a second tap while buying
        public void BuyingMovesTheCurrenciesShowsSuccessAndRefreshesTheBalances()
        {
            var shop = Open();
            Offers(shop)[0].SaleItem();
            // The second tap comes while the first purchase is still in flight; coin falls only
            // from 1200 to 1100 and keys rise from 2 to 3, so exactly one purchase was made.
            shop.BuySaleItem();
            shop.BuySaleItem();
            EngineHost.RunFor(1);
            Assert.Contains("Your purchase was successful!", Dialog);
            Answer();
            Assert.Equal((1100, 3), (Held("coin"), Held("key")));
            Assert.Equal(("1100", "3"), (Text(shop, "CoinText"), Text(shop, "keyText")));
            Assert.False(Panel(shop).activeSelf);
        }

        [Theory] // G4: offer 4 costs 5000 coin, offer 3 costs 500 seek_dust; afterwards a payable offer still buys
        [InlineData(3, "Coin")]
        [InlineData(2, "Dust")]
        public void AnOfferCostingMoreThanHeldIsRefusedWithoutAsking(int offer, string currency)
        {
            var shop = Open();
            // The refusal needs no confirmation. The panel stays open and the server keeps 1200
            // coin and 300 dust. After the answer, buying offer 0 still charges 100 coin.
            Offers(shop)[offer].SaleItem();
            shop.BuySaleItem();
            EngineHost.RunFor(1);
            Assert.Contains("Not enough " + currency + " to complete this offer.", Dialog);
            Assert.True(Panel(shop).activeSelf);
            Assert.Equal((1200, 300), (Held("coin"), Held("seek_dust")));

            Answer();
            Offers(shop)[0].SaleItem();
            shop.BuySaleItem();
            EngineHost.RunFor(1);
            Assert.Equal(1100, Held("coin"));
        }

        [Fact] // G5; then G1 and G4 on the second visit, from that cache
        public void TheSalePanelClosesAndLeavingTheShopRefreshesTheInventoryCacheThatTheNextVisitShowsAndBuysWith()
        {
            // The navigation bar prefab is instantiated before the shop opens.
            EngineHost.Build(() => Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar")));
            var shop = Open();
            Offers(shop)[0].SaleItem();
            shop.SalePanel(false);
            Assert.False(Panel(shop).activeSelf);

            lock (_host.Server.Data) Ana("coin")["amount"] = 900;
            // Destroying the shop refreshes StaticMethodsSeek.InventoryItems from the server, so
            // the cache picks up the 900 coin set just before.
            Object.Destroy(shop.gameObject);
            EngineHost.RunFor(1);
            Assert.Equal(900, StaticMethodsSeek.InventoryItems.First(i => i.loot_type.internal_name == "coin").amount);

            shop = Open();
            // The second visit shows 900 coin from that cache, and buying offer 0 takes coin to
            // 800 and keys to 3.
            Assert.Equal(("900", "300"), (Text(shop, "CoinText"), Text(shop, "DustText")));
            Offers(shop)[0].SaleItem();
            shop.BuySaleItem();
            EngineHost.RunFor(1);
            Assert.Equal((800, 3), (Held("coin"), Held("key")));
        }
    }
}
