/*
 * Builds hub screens from bare components rather than prefabs. Screen signs a user in, makes a
 * canvas and a "Templates" holder, lets a setup delegate wire private serialized fields through
 * Stage and the Set helper, then runs half a second so the screen's first server requests
 * complete. Templates live outside the lists, so a list clearing its own children never removes
 * them. Tests read rows, headers, stat lines and competition cells back as strings and compare
 * them with the server's seeded groups, stats and competitions, changing the server data to drive
 * refusals and reloads.
 */
using System.Linq;
using AppScenes.Hub.Scripts.UI.SteekHub.CompitionScreen;
using AppScenes.Hub.Scripts.UI.SteekHub.TabBar;
using AppScenes.Hub.ScriptsBRIVIRA;
using AppScenes.Profile.Scripts;
using Assets.AppScenes.Hub.ScriptsBRIVIRA;
using Newtonsoft.Json.Linq;
using Selledor;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Seek.Tests
{
    /// <summary>The hub (H1–H14): groups, stats, competitions and the tab bar against the server stand-in.</summary>
    public class HubTests : EngineTest
    {
        /// <summary>
        /// One server per test instance, seeded fresh for each test.
        /// </summary>
        readonly ServerHost _host;
        /// <summary>
        /// Holder for row templates; set by Screen before the setup delegate runs, because the
        /// setup calls Template.
        /// </summary>
        Transform _templates;

        public HubTests() { _host = new ServerHost(); }

        public override void Dispose() => _host.Dispose();

        /// <summary>
        /// Order matters: sign-in before Make, so the screen's start-up requests carry the user's
        /// token, and _templates before setup, because setup calls Template.
        /// </summary>
        T Screen<T>(string who, System.Action<T> setup) where T : Component
        {
            _host.SignIn(who + "@seek.test", who + "-pass");
            var canvas = Stage.Canvas();
            _templates = Stage.Go("Templates").transform;
            var screen = Stage.Make(setup, canvas.transform);
            EngineHost.RunFor(0.5f);
            return screen;
        }

        GameObject Template<T>(System.Action<T> setup = null) where T : Component => Stage.Make(setup, _templates).gameObject;

        /// <summary>Fills c's serialized fields with objects beside it, since the lists clear their own children.</summary>
        static T Lift<T>(T c) where T : Component
        {
            // Fill creates the component's serialized objects as its children; they are then moved
            // up beside it.
            Stage.Fill(c);
            // ToList snapshots the children first, because SetParent removes each one from the
            // collection being walked; false keeps their local position and scale.
            foreach (var child in c.transform.Cast<Transform>().ToList()) child.SetParent(c.transform.parent, false);
            return c;
        }

        ControllerListGroups Groups(string who) => Screen<ControllerListGroups>(who, g =>
        {
            // One row template serves both the group list and the search list.
            var row = Template<RowItemScript>(r => r.Get<Button>("_bJoinGroup").name = "bJoinGroup");
            Lift(g).Set("_rowItem", row);
            var header = Lift(g.Get<ControllerListJoinedGroups>("_controllerListJoinedGroups"));
            header.Set("_joinedRowItem", Template<RowJoinedGroupScript>());
            g.Set("_headerContent", header.gameObject);
            var search = Lift(g.Get<ControllerListSearchGroups>("_controllerListSearchGroups"));
            search.Set("_rowItem", row);
            g.Set("_searchList", search.gameObject);
            // Search results and header start hidden, so the tests see the screen itself turning
            // them on.
            search.gameObject.SetActive(false);
            g.Get<GameObject>("_header").SetActive(false);
        });

        /// <summary>
        /// Each row reads like "Rank: 2 Night Owls (joined)"; " (joined)" is added when the row's
        /// join button is hidden.
        /// </summary>
        static string[] Rows(Component list) => list.GetComponentsInChildren<RowItemScript>().Select(r =>
            r.Get<Text>("_tRank").text + " " + r.Get<Text>("_tGroupName").text +
            (r.Get<Button>("_bJoinGroup").gameObject.activeSelf ? "" : " (joined)")).ToArray();

        /// <summary>
        /// An inactive header counts as empty, so tests can assert it is not shown with
        /// Assert.Empty.
        /// </summary>
        static string[] Header(ControllerListGroups g) => g.Get<GameObject>("_header").activeSelf
            ? Stage.Texts(g.Get<GameObject>("_headerContent")) : new string[0];

        static void Click(Component list, int row, string button)
        {
            // Rows are indexed in hierarchy order, which matches the rank order shown.
            list.GetComponentsInChildren<RowItemScript>()[row].Get<Button>(button).onClick.Invoke();
            EngineHost.RunFor(0.5f);
        }

        static void Scroll(Component list, float y)
        {
            // Moving the transform alone raises no scroll event, so onValueChanged is invoked by
            // hand after the position is set.
            list.transform.localPosition = new Vector3(0, y);
            list.Get<ScrollRect>("_scroll").onValueChanged.Invoke(Vector2.zero);
            EngineHost.RunFor(0.5f);
        }

        /// <summary>
        /// Reads a group's member ids straight from the server's data, to check what joins and
        /// leaves actually changed.
        /// </summary>
        string[] Members(string group) =>
            _host.Server.Data["groups"].First(g => (string)g["id"] == group)["members"].Select(m => (string)m).ToArray();

        static string[] DialogTexts() => Stage.Texts(Object.FindObjectOfType<Canvas>().gameObject);

        [Fact] // H1, H7
        public void TheGroupListShowsTheServersGroupsByPointsWithTheJoinedOneInTheHeader()
        {
            var groups = Groups("ana");
            Assert.Equal(new[] { "Rank: 1 Fearless Foxes", "Rank: 2 Night Owls (joined)", "Rank: 3 Harbor Hawks" }, Rows(groups));
            Assert.Equal(new[] { "2", "900" }, Header(groups));
            Assert.DoesNotContain("Oops!", DialogTexts());
        }

        [Fact] // H1
        public void AUserInNoGroupIsAskedToJoinOne()
        {
            var groups = Groups("ben");
            Assert.Equal(3, Rows(groups).Length);
            Assert.Contains("Looks like you're not apart of a group yet! Join one now!", DialogTexts());
            Assert.Empty(Header(groups));
        }

        [Fact] // H2
        public void ScrollingWithin600UnitsOfTheLastRowAppendsTheNextPageRankedOn()
        {
            var groups = Groups("ana");
            // Placing the third row at -2000 fixes its depth: a scroll to 1300 leaves it 700 units
            // away, so no page is loaded, while 1500 leaves 500, under the 600 limit, and the next
            // page loads.
            groups.transform.GetChild(2).localPosition = new Vector3(0, -2000);
            Scroll(groups, 1300);
            Assert.Equal(3, Rows(groups).Length);
            Scroll(groups, 1500);
            Assert.Equal(new[] { "Rank: 4 Bold Bears", "Rank: 5 Lone Wolves" }, Rows(groups).Skip(3));
            // After the second page nothing more is appended, even far past the last row.
            Scroll(groups, 5000);
            Assert.Equal(5, Rows(groups).Length);
        }

        [Theory] // H3
        [InlineData("ea", "Rank: 1 Fearless Foxes|Rank: 2 Bold Bears", false)]
        [InlineData("zzz", "", true)]
        public void ASearchShowsTheMatchingGroupsRankedOrTheNoItemsText(string text, string rows, bool noItems)
        {
            var groups = Groups("ana");
            var search = groups.Get<ControllerListSearchGroups>("_controllerListSearchGroups");
            // "ea" matches two groups, numbered 1 and 2 within the results rather than by their
            // overall ranks.
            groups.SearchForGroup(text);
            EngineHost.RunFor(0.5f);
            Assert.True(search.gameObject.activeSelf);
            Assert.Equal(rows, string.Join("|", Rows(search)));
            // The no-items text shows only when the search found nothing.
            Assert.Equal(noItems, search.Get<GameObject>("_noItemsText").activeSelf);
        }

        [Fact] // H3
        public void AnEmptySearchHidesTheResults()
        {
            var groups = Groups("ana");
            groups.SearchForGroup("ea");
            EngineHost.RunFor(0.5f);
            groups.SearchForGroup(" ");
            EngineHost.RunFor(0.5f);
            Assert.False(groups.Get<GameObject>("_searchList").activeSelf);
        }

        [Fact] // H4
        public void SearchResultsPageOnScroll()
        {
            var groups = Groups("ana");
            var search = groups.Get<ControllerListSearchGroups>("_controllerListSearchGroups");
            // "o" matches more groups than one page holds, so three show first and scrolling
            // appends the rest, ranked 4 and 5.
            groups.SearchForGroup("o");
            EngineHost.RunFor(0.5f);
            Assert.Equal(3, Rows(search).Length);
            Scroll(search, 0);
            Assert.Equal(new[] { "Rank: 4 Bold Bears", "Rank: 5 Lone Wolves" }, Rows(search).Skip(3));
        }

        [Fact] // H5, H7
        public void JoiningAGroupLeavesTheCurrentOneFirst()
        {
            var groups = Groups("ana");
            // Row 0 is the top group; its members becoming cy then ana and the old group emptying
            // show the leave was sent before the join.
            Click(groups, 0, "_bJoinGroup");
            Assert.Equal(new[] { "user-cy", "user-ana" }, Members("group-foxes"));
            Assert.Empty(Members("group-owls"));
            Assert.Equal(new[] { "Rank: 1 Fearless Foxes (joined)", "Rank: 2 Night Owls", "Rank: 3 Harbor Hawks" }, Rows(groups));
            Assert.Equal(new[] { "1", "1200" }, Header(groups));
            Assert.Equal("group-foxes", StaticMethodsSeek.CurrentJoinedGroup.id);
        }

        [Fact] // H6, H7
        public void LeavingAGroupShowsJoinAgainAndHidesTheHeader()
        {
            var groups = Groups("ana");
            // Row 1 is the group ana is in, so its leave button is clicked.
            Click(groups, 1, "_bLeaveGroup");
            Assert.Empty(Members("group-owls"));
            Assert.Equal("Rank: 2 Night Owls", Rows(groups)[1]);
            Assert.Empty(Header(groups));
            Assert.Null(StaticMethodsSeek.CurrentJoinedGroup);
        }

        [Fact] // H6, H5: the server fails the leave (its group is gone)
        public void AFailedLeaveKeepsTheGroupSoAJoinElsewhereIsNotSent()
        {
            var groups = Groups("ana");
            var owls = _host.Server.Data["groups"].First(g => (string)g["id"] == "group-owls");
            // Removing ana's group from the server makes the leave request fail.
            owls.Remove();
            Click(groups, 1, "_bLeaveGroup");
            // Each failure opens an error dialog that is answered before the next step.
            Stage.AnswerDialog();
            Click(groups, 0, "_bJoinGroup");
            Stage.AnswerDialog();
            // With the leave refused, no join reaches the other group, and the old group is kept
            // both on screen and in CurrentJoinedGroup.
            Assert.Equal(new[] { "user-cy" }, Members("group-foxes"));
            Assert.Equal("Rank: 2 Night Owls (joined)", Rows(groups)[1]);
            Assert.Equal("group-owls", StaticMethodsSeek.CurrentJoinedGroup.id);
        }

        [Fact]
        public void ARefusedJoinChangesNothing()
        {
            var groups = Groups("ben");
            ((JArray)_host.Server.Data["groups"]).RemoveAt(2);
            Click(groups, 2, "_bJoinGroup");
            Assert.Equal("Rank: 3 Harbor Hawks", Rows(groups)[2]);
            Assert.Empty(Header(groups));
            Assert.Null(StaticMethodsSeek.CurrentJoinedGroup);
        }

        /// <summary>
        /// GlobalData serves as the template for each stat line.
        /// </summary>
        StatsScreenController Stats() => Screen<StatsScreenController>("ana", s => s.Set("scrollContent", Template<GlobalData>()));

        /// <summary>
        /// Each stat line reads "total type", e.g. "1200 Total Coins".
        /// </summary>
        static string[] StatRows(StatsScreenController s, string list) => s.Get<GameObject>(list).GetComponentsInChildren<GlobalData>()
            .Select(g => g.Get<Text>("total").text + " " + g.Get<Text>("type").text).ToArray();

        static void Pull(PullToRefresh pull)
        {
            Stage.Fill(pull);
            // Pulling the panel 60 units down and raising OnValueChanged by hand stands in for the
            // user's drag.
            pull.Get<RectTransform>("movingPanel").offsetMax = new Vector2(0, -60);
            pull.OnValueChanged();
            EngineHost.RunFor(1f);
        }

        [Fact] // H8
        public void StatsShowTheUsersTotalsLevelProgressAndChestRows()
        {
            var stats = Stats();
            // The slider holds the level progress as a fraction: 150 of 400 XP gives 0.375.
            Assert.Equal(("ana", "3", 0.375f, "150/400 XP"), (stats.UserName.text, stats.Level.text,
                stats.Get<Slider>("slider").value, stats.Get<Text>("sliderValueText").text));
            Assert.Equal(new[] { "1200 Total Coins", "1150 Total XP", "12 Total Chests Opened", "10 wooden_chest", "2 bonus_chest" },
                StatRows(stats, "personalDataScrollParent"));
            Assert.Equal(new[] { "120 wooden_chest", "15 bonus_chest" }, StatRows(stats, "globalDataScrollParent"));
        }

        [Fact] // H8: an achievement name without digits keeps the level that the server sends
        public void ALevelNamedWithoutDigitsShowsTheServersLevel()
        {
            var level = _host.Server.Data["user_stats"]["user-ana"]["latest_level"];
            (level["level"], level["achievement"]["name"]) = (2, "Newcomer");
            Assert.Equal("2", Stats().Level.text);
        }

        [Fact] // H9
        public void PullingTheStatsDownReloadsThem()
        {
            var stats = Stats();
            // Only the server's coin total changes, so the first line must reflect the reload.
            _host.Server.Data["user_stats"]["user-ana"]["coins_collected"] = 1500;
            Pull(stats.PullToRefreshScript);
            Assert.Equal("1500 Total Coins", StatRows(stats, "personalDataScrollParent")[0]);
            // Still five lines after the reload, so the rows are replaced and not appended.
            Assert.Equal(5, StatRows(stats, "personalDataScrollParent").Length);
        }

        /// <summary>
        /// Field names of the expired, active and upcoming list headers; each also serves as that
        /// header's title text.
        /// </summary>
        static readonly string[] Lists = { "experiedListHeaderPrefab", "activeListHeaderPrefab", "nextListHeaderPrefab" };

        CompetitionScreenController Competitions() => Screen<CompetitionScreenController>("ana", c =>
        {
            var reward = Template<RewardView>();
            // The cell template carries its own reward template, so each competition lists its
            // rewards inside its cell.
            c.Set("listItemPrefab", Template<CompetetionCellView>(cell => cell.Set("rewardItemPrefab", reward)));
            // A title Text named after each list lets Cells show which list a cell landed in.
            foreach (var list in Lists) Stage.Add<Text>("Title", c.Get<GameObject>(list).transform).text = list;
        });

        /// <summary>
        /// Per list: each child's texts joined with "|", children joined with " / ", the title
        /// first, so an empty list reads as its bare name.
        /// </summary>
        static string[] Cells(CompetitionScreenController c) => Lists.Select(list => string.Join(" / ",
            c.Get<GameObject>(list).transform.Cast<Transform>().Select(t => string.Join("|", Stage.Texts(t.gameObject))))).ToArray();

        [Fact] // H10, H13
        public void CompetitionsAreSortedIntoExpiredActiveAndUpcomingByTheirTimes()
        {
            var competitions = Competitions();
            Assert.Equal(new[]
            {
                "experiedListHeaderPrefab / Spring Sprint|Open the most chests in March.|1|A golden compass",
                "activeListHeaderPrefab / Endless Hunt|Collect coins, all year round.|1|$50 cash|2 - 5|5 keys",
                "nextListHeaderPrefab / Future Fest|A hunt yet to come."
            }, Cells(competitions));
        }

        [Fact] // H11
        public void PullingTheCompetitionsDownReloadsThem()
        {
            var competitions = Competitions();
            // Moving the second competition's end into the past should move it to the expired list
            // after the reload.
            _host.Server.Data["competitions"][1]["end"] = "2002-01-01T00:00:00";
            Pull(competitions.PullToRefreshScript);
            Assert.StartsWith("experiedListHeaderPrefab / Spring Sprint|", Cells(competitions)[0]);
            Assert.Contains(" / Endless Hunt|", Cells(competitions)[0]);
            // The active list now holds only its title.
            Assert.Equal("activeListHeaderPrefab", Cells(competitions)[1]);
        }

        [Fact] // H12
        public void ClosingTheLeaderboardHidesItAndBringsTheHeaderBack()
        {
            var competitions = Competitions();
            var nav = Stage.Make<NavigationBar>();
            // Hiding the header bar first shows that closing the leaderboard brings it back.
            nav.ShowHeaderBar(false, false);
            competitions.DisableLeaderboardScreen();
            EngineHost.RunFor(0.5f);
            Assert.False(competitions.Get<GameObject>("leaderboardScreen").activeSelf);
            Assert.True(nav.Get<CustomUI.SlideContentController>("_headerBar").gameObject.activeSelf);
        }

        [Fact] // H13
        public void ALeaderboardRowShowsNicknameScoreAndPlacement()
        {
            var row = Stage.Make<LeaderboardView>();
            row.Set("leaderboard", new Leaderboard { nickname = "ben", score = 42, placement = 3 });
            row.ShowData();
            Assert.Equal(new[] { "ben", "42", "3" }, Stage.Texts(row.gameObject));
        }

        static readonly string[] Tabs = { "compitionTabScreen", "statsTabScreen", "achievementTabScreen" };

        [Theory] // H14
        [InlineData("GotoCompitions", 0, -280)]
        [InlineData("GotoStats", 1, 0)]
        [InlineData("GotoAchievement", 2, 280)]
        public void ATabShowsItsScreenAloneAndMovesTheFooterMarkerUnderIt(string tab, int shown, float x)
        {
            var bar = Stage.Make<SeekHubTabBar>(b =>
            {
                foreach (var t in Tabs) Stage.Fill(b.Get<TabScreens>(t));
                var footer = (RectTransform)b.Get<GameObject>("footer").transform;
                footer.sizeDelta = new Vector2(300, 10);
                footer.localPosition = new Vector3(50, 7);
            });
            // Call invokes the named tab handler on the bar.
            bar.Call(tab);
            EngineHost.RunFor(0.5f);
            // Exactly one tab screen is active: the one at the chosen index.
            Assert.Equal(Tabs.Select((t, i) => i == shown), Tabs.Select(t => bar.Get<TabScreens>(t).sliderContent.gameObject.activeSelf));
            // The footer marker ends at the tab's x, with y 1 in every case.
            Assert.Equal(new Vector3(x, 1), bar.Get<GameObject>("footer").transform.localPosition);
        }
    }
}
