/*
 * Tests the stash screen against a ServerHost, with the navigation bar prefab built in the
 * constructor. Open signs in the chosen account and wires a scene by hand. It builds the list view
 * and its cell template and a single item modal, which has redeem, trash and two link buttons. It
 * adds the redemption process and the fragments panel, which stay hidden until used, and nav-bar
 * settings whose custom right button is the cash-out. Tests tap cells, press modal buttons and
 * answer dialogs, then compare the list, modal and dialog texts with the amounts the server holds.
 */
using System.Globalization;
using System.Linq;
using AppScenes._Nav.Scripts;
using AppScenes.Stash.Scripts;
using Newtonsoft.Json.Linq;
using Objects.stash;
using Seek.Tests.Support;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZXing;
using Object = UnityEngine.Object;

namespace Seek.Tests
{
    /// <summary>
    /// Stash (F1–F14) against the server stand-in: ana holds one item of each pathway, $12.50 and the
    /// whole map set; ben holds $4.20, map piece 1 only and has no cash-out e-mail.
    /// </summary>
    public class StashTests : EngineTest
    {
        readonly ServerHost _host;
        /// <summary>
        /// These references are set by Open each time it builds the scene and are used by the
        /// helpers below.
        /// </summary>
        StashDataListView _list;
        RedemptionProcess _rp;
        ControllerGridFragsLeft _frags;
        Button _redeem, _trash, _urlOne;

        public StashTests()
        {
            _host = new ServerHost();
            // Built once per test so NavigationBar.GetInstance works in every test, including the
            // ones that never open the stash.
            EngineHost.Build(() => Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar")));
        }

        public override void Dispose() => _host.Dispose();

        /// <summary>
        /// The stash scene, after the user's sign-in: the list (its other objects moved out, as every child
        /// of the list is a cell) and its cell template, the shared item modal (hidden) with its redemption
        /// process, the fragments panel (hidden) with its cell template, and the nav-bar settings.
        /// </summary>
        void Open(string who = "ana")
        {
            _host.SignIn(who + "@seek.test", who + "-pass");
            EngineHost.Build(() =>
            {
                var shelf = Stage.Go("Shelf").transform;
                _list = Stage.Make<StashDataListView>(l =>
                {
                    foreach (var child in l.transform.Cast<Transform>().ToList()) child.SetParent(shelf, false);
                    // Gives the scroll rect a viewport of its own, since the list's original
                    // children were just moved to the shelf.
                    l.Scroll.viewport = Stage.Go("Viewport", l.Scroll.transform).GetComponent<RectTransform>();
                });
                // The redemption process is given the list view it acts on.
                _rp = Stage.Make<RedemptionProcess>(r => r.DataListView = _list);
                var modal = Modal.transform;
                var urls = Stage.Go("Urls", modal);
                Button Labelled(string name, Transform parent)
                {
                    // Each button carries Text and URL labels; Redeem and Trash sit on the modal,
                    // while One and Two sit under Urls, so hiding Urls hides both links.
                    var b = Stage.Add<Button>(name, parent);
                    Stage.Add<Text>("Text", b.transform);
                    Stage.Add<Text>("URL", b.transform);
                    return b;
                }
                (_redeem, _trash, _urlOne) = (Labelled("Redeem", modal), Labelled("Trash", modal), Labelled("One", urls.transform));
                // Only Redeem gets a listener here; the other buttons are handed to the cells and
                // fragments through their fields.
                _redeem.onClick.AddListener(_rp.RedeemStashItemClick);
                var urlTwo = Labelled("Two", urls.transform);
                var text = Stage.Add<Text>("Description", modal);
                var image = Stage.Add<Image>("Image", modal);
                _frags = Stage.Make<ControllerGridFragsLeft>(c =>
                {
                    c.Set("_stashDataListView", _list);
                    var frag = c.Get<GameObject>("_holderFragment").AddComponent<ViewHolderFragment>();
                    // The fragment cell template gets the same description, image and buttons as
                    // the stash cells, so a fragment opens the very modal the stash items use.
                    foreach (var (field, value) in new (string, object)[] { ("_descriptionText", text), ("_imageLoot", image),
                                 ("_buttonRedeem", _redeem), ("_canvasRedemption", modal.gameObject), ("_buttonsUrl", urls),
                                 ("_bUrlOne", _urlOne), ("_bUrlTwo", urlTwo), ("_bTrash", _trash), ("_dataListView", _list) })
                        frag.Set(field, value);
                    Stage.Fill(frag);
                    // The missing cover starts hidden; fragments not held turn it on.
                    frag.Get<Image>("_imageMissingCover").gameObject.SetActive(false);
                });
                // The stash cell template is wired to the same redemption process, modal pieces,
                // fragments panel and trash button.
                var cell = _list.ItemPrefab.AddComponent<StashViewHolder>();
                Stage.Add<Image>("ItemImage", cell.transform);
                (cell.RedemptionProcessScript, cell.DescriptionText, cell.ImageLoot, cell.ButtonRedeem) = (_rp, text, image, _redeem);
                (cell.BUrlOne, cell.BUrlTwo, cell.ButtonsUrl, cell.CanvasRedemption) = (_urlOne, urlTwo, urls, modal.gameObject);
                cell.Set("_panelFragmentsLeft", _frags.gameObject);
                cell.Set("_controllerGridFragsLeft", _frags);
                cell.Set("_bTrash", _trash);
                Stage.Fill(cell);
                // The modal, the barcode view and the fragments panel start hidden, so activeSelf
                // shows which one a tap opened.
                foreach (var hidden in new[] { Modal, _rp.BarcodeView, _frags.gameObject }) hidden.SetActive(false);
                var nav = Stage.Add<NavBarSettings>("NavBarSettings");
                (nav.RightButton, nav.showSearch, nav.ScreenController) = (NavigationBar.RightButtonStyle.Custom, true, _list.gameObject);
            });
            // One second lets the inventory load and the cells build.
            EngineHost.RunFor(1);
        }

        /// <summary>
        /// Matches a part of any dialog text, so tests need not repeat whole messages.
        /// </summary>
        static void Says(string part) => Assert.Contains(Stage.Texts(GameObject.Find("Dialog(Clone)")), t => t.Contains(part));

        static void Press(Button button)
        {
            button.onClick.Invoke();
            EngineHost.RunFor(1);
        }

        StashViewHolder[] Cells => _list.GetComponentsInChildren<StashViewHolder>();
        /// <summary>
        /// Null when no cell carries the name, which is how a removed item is asserted.
        /// </summary>
        string Amount(string name) => Cells.FirstOrDefault(c => c.NameLabel.text == name)?.NumberOfItemsText.text;
        GameObject Modal => _rp.RootModalView;
        string Description => Modal.transform.Find("Description").GetComponent<Text>().text;
        static string Scene => SceneManager.GetActiveScene().name;
        ViewHolderFragment[] Fragments => _frags.Get<Transform>("_transformFragsLeft").GetComponentsInChildren<ViewHolderFragment>();

        void Tap(string name)
        {
            // Calls the cell's click handler directly; half a second lets the modal or panel open.
            Cells.First(c => c.NameLabel.text == name).OnClickHolder();
            EngineHost.RunFor(0.5f);
        }

        JToken Item(string who, string loot)
        {
            // Null for an item the account does not hold; read under the server's lock.
            lock (_host.Server.Data) return _host.Server.Data["inventories"]["user-" + who].FirstOrDefault(i => (string)i["loot"] == loot);
        }

        /// <summary>
        /// An item that is not held counts as 0.
        /// </summary>
        int Held(string who, string loot) => (int?)Item(who, loot)?["amount"] ?? 0;

        [Fact] // F1
        public void TheListShowsEachItemWithItsIconAndAmountAndFiltersByTheSearchText()
        {
            Open();
            // The top label reads "Pull to refresh" but stays hidden until pulled, and the second
            // canvas is off.
            Assert.Equal(("Pull to refresh", false, false), (_list.TopLabel.text, _list.TopLabel.gameObject.activeSelf, _list.MySecondCanvas.activeSelf));
            Assert.Equal(11, Cells.Length);
            // Cash shows in cents, 1250 for $12.50; Map Piece 1 shows how many of its set's three
            // kinds are held.
            Assert.Equal(("1250", "2", "3/3"), (Amount("Cash"), Amount("Game Voucher"), Amount("Map Piece 1")));
            Assert.NotNull(Cells[0].transform.Find("ItemImage").GetComponent<Image>().sprite);
            // The text typed into the bar's search field is applied when DataContainer runs again,
            // leaving only Cinema Ticket.
            NavigationBar.GetInstance()._inputFieldSearch.text = "STAR";
            _list.StartCoroutine(_list.DataContainer());
            EngineHost.RunFor(1);
            Assert.Equal(new[] { "Cinema Ticket" }, Cells.Select(c => c.NameLabel.text));
        }

        [Fact] // F2, F3
        public void TappingAnItemOpensItsModalWhoseLinkOpensItsUrl()
        {
            Open();
            Tap("Coin");
            // Coin shows neither redeem nor links, and its description begins with a newline.
            Assert.Equal((true, false, false, "\nThe game's coin."),
                (Modal.activeSelf, _redeem.gameObject.activeSelf, _urlOne.transform.parent.gameObject.activeSelf, Description));
            // Cinema Ticket shows redeem and its loaded image, and its first link opens the item's
            // URL.
            Tap("Cinema Ticket");
            Assert.Equal((true, "\nShow this code at the box office."), (_redeem.gameObject.activeSelf, Description));
            Assert.NotNull(Modal.transform.Find("Image").GetComponent<Image>().sprite);
            _urlOne.onClick.Invoke();
            Assert.Equal(new[] { "https://www.example.org/star-cinema" }, EngineHost.OpenedUrls);
        }

        [Fact] // F4
        public void DeleteAsksFirstCancelKeepsTheItemAndDeleteRemovesEveryUnit()
        {
            Open();
            Tap("Game Voucher");
            // ButtonTwo cancels, closing the modal and leaving both vouchers; confirming removes
            // the item from the server and its cell from the list.
            Press(_trash);
            Says("This will remove ALL Game Vouchers from your stash.");
            Stage.AnswerDialog("ButtonTwo");
            Assert.Equal((false, 2), (Modal.activeSelf, Held("ana", "game_voucher")));
            Tap("Game Voucher");
            Press(_trash);
            Stage.AnswerDialog();
            Says("All \"Game Voucher\" have been deleted");
            Stage.AnswerDialog();
            Assert.Equal((false, null, null), (Modal.activeSelf, Item("ana", "game_voucher"), Amount("Game Voucher")));
        }

        [Fact] // F5: the checks (ben has $4.20 and no redemption e-mail)
        public void TooLittleCashAndAMissingRedemptionEmailStopTheRedemption()
        {
            // 420 cents is under the 500-cent minimum, so redeeming stops with the minimum
            // message; once answered, no dialog or modal remains and nothing is spent.
            Open("ben");
            Tap("Cash");
            Press(_redeem);
            Says("You must have at least $5.00 to cash out.");
            Stage.AnswerDialog();
            Assert.Equal((false, 420, null), (Modal.activeSelf, Held("ben", "cash"), GameObject.Find("Dialog(Clone)")));
            Tap("Seek T-Shirt");
            Press(_redeem);
            // With no redemption e-mail, answering the prompt loads EditProfileScreen two steps
            // later, and the T-shirt stays held.
            Says("Please fill out your paypal/redemption email");
            Stage.AnswerDialog();
            EngineHost.Step(2);
            Assert.Equal(("EditProfileScreen", 1), (Scene, Held("ben", "seek_tshirt")));
        }

        [Fact] // F5 satchel, F14
        public void ASatchelIsOpenedAtOnceAndItsContentsShownOnThePrizeScreen()
        {
            Open();
            Tap("Mystery Satchel");
            // A satchel redeems without a confirmation; the prize screen lists its contents and
            // the server shows one satchel left, coin 1300 and key 3.
            Press(_redeem);
            var screen = GameObject.Find("RedemptionPrizeScreen(Clone)").transform;
            // Empty texts are skipped, and the first four of the rest are compared.
            Assert.Equal(new[] { "Your Collected Prizes", "x100", "x1", "x25" }, Stage.Texts(screen.gameObject).Where(t => t != "").Take(4));
            Assert.Equal((1, 1300, 3), (Held("ana", "mystery_satchel"), Held("ana", "coin"), Held("ana", "key")));
            Press(screen.Find("Panel/ExitButton").GetComponent<Button>());
            Assert.Null(GameObject.Find("RedemptionPrizeScreen(Clone)"));
            // After exiting, the list shows the new satchel and coin amounts.
            Assert.Equal(("1", "1300"), (Amount("Mystery Satchel"), Amount("Coin")));
        }

        [Theory] // F5 code pathways, F6
        [InlineData("Cinema Ticket", "cinema_ticket", "SEEK-CINEMA-2024", null)]
        [InlineData("Game Voucher", "game_voucher", "", "GV-1001")]
        public void ACodeIsShownAfterTheRedeemDialogAndRedeemedFromTheBarcode(string name, string loot, string text, string barcode)
        {
            Open();
            var before = Held("ana", loot);
            Tap(name);
            Press(_redeem);
            // The confirmation shows the item name followed by a blank line.
            Says(name + "\n\n");
            Stage.AnswerDialog();
            // When a barcode texture exists it is decoded with ZXing. The cinema row shows its
            // code as text with no barcode, and the voucher row shows empty text and a CODE_128
            // barcode.
            var texture = (Texture2D)_rp.BarcodeImageRawImage.texture;
            var read = texture == null ? null : new BarcodeReader().Decode(texture.GetPixels32(), texture.width, texture.height);
            // Showing the code spends nothing; the held amount drops by one only after
            // RedeemFromBarcode.
            Assert.Equal((true, text, barcode, before), (_rp.BarcodeView.activeSelf, _rp.CodeText.text, read?.Text, Held("ana", loot)));
            Assert.Equal(barcode == null ? null : BarcodeFormat.CODE_128, read?.BarcodeFormat);
            _rp.RedeemFromBarcode();
            EngineHost.RunFor(1);
            Assert.Equal((false, before - 1), (_rp.BarcodeView.activeSelf, Held("ana", loot)));
            // When the last unit goes the cell disappears, so a null amount is read as "0".
            Assert.Equal((before - 1).ToString(), Amount(name) ?? "0");
        }

        [Fact] // F5 cashier (mail differs only in its success text); Cancel redeems nothing
        public void CashierRedeemsAfterTheRedeemDialogAndShowsItsSuccess()
        {
            Open();
            Tap("Cash");
            Press(_redeem);
            // ButtonTwo cancels and cash stays at 1250; confirming shows the success text and
            // redeems one unit, leaving 1249 cents.
            Stage.AnswerDialog("ButtonTwo");
            Assert.Equal(1250, Held("ana", "cash"));
            Tap("Cash");
            Press(_redeem);
            Stage.AnswerDialog();
            Says("Your Cash will be paid to your redemption email.");
            Stage.AnswerDialog();
            Assert.Equal((1249, "1249"), (Held("ana", "cash"), Amount("Cash")));
        }

        [Theory] // F5 fragment branch: a complete set is combined, an incomplete one stops
        [InlineData("ana", 1)]
        [InlineData("ben", 0)]
        public void RedeemingAFragmentCombinesOnlyACompleteSet(string who, int compasses)
        {
            Open(who);
            var piece = Cells.First(c => c.NameLabel.text == "Map Piece 1");
            // The item is set directly rather than tapped, because tapping a fragment opens the
            // fragments panel instead of the modal.
            _rp.SetInventoryItemAndLootType(piece.Get<InventoryItem>("_inventoryItemObject"), piece.gameObject);
            _rp.RedeemStashItemClick();
            EngineHost.RunFor(1);
            // A complete set (3/3) answers with a combine dialog; an incomplete one ends with no
            // dialog and no Golden Compass.
            if (compasses == 1)
            {
                Says("Your fragments have been combined!");
                Stage.AnswerDialog();
            }
            Assert.Null(GameObject.Find("Dialog(Clone)"));
            Assert.Equal((compasses, compasses == 1), (Held(who, "golden_compass"), Amount("Golden Compass") != null));
        }

        [Fact] // F7
        public void CashOutFromTheNavBarSendsTheTypedAmountAndShowsTheServersAnswer()
        {
            Open();
            void CashOut(string amount)
            {
                Press(NavigationBar.GetInstance().Get<Button>("_customRightButton"));
                GameObject.Find("Dialog(Clone)/Panel/InputOne").GetComponent<InputField>().text = amount;
            }
            // At 4.99 the first dialog shows 12.5 formatted as currency for the current culture;
            // confirming it is then refused against the $5.00 minimum.
            CashOut("4.99");
            Says("You have <color=teal>" + 12.5.ToString("C", CultureInfo.CurrentCulture) + "</color> to cash out. Your cashout info is <color=teal>ana.pay@seek.test<");
            Stage.AnswerDialog();
            Says("The minimum cash-out is $5.00.");
            Stage.AnswerDialog();
            // 5.00 succeeds: 1250 − 500 leaves 750 cents, both on the server and in the list.
            CashOut("5.00");
            Stage.AnswerDialog();
            Says("Your cashout was successful");
            Stage.AnswerDialog();
            Assert.Equal(("750", 750), (Amount("Cash"), Held("ana", "cash")));
            // An empty amount answered with ButtonTwo loads EditProfileScreen.
            CashOut("");
            Stage.AnswerDialog("ButtonTwo");
            EngineHost.Step(2);
            Assert.Equal("EditProfileScreen", Scene);
        }

        [Fact] // F7: cy holds no cash
        public void CashOutWithNoCashHeldShowsNone()
        {
            Open("cy");
            // With no cash item held, the first dialog shows $0.00.
            Press(NavigationBar.GetInstance().Get<Button>("_customRightButton"));
            Says("You have <color=teal>$0.00</color> to cash out.");
        }

        [Fact] // F8 (from F2's fragment branch)
        public void AFragmentOpensItsSetWithWonAndMissingCellsInFragmentOrder()
        {
            Open("ben");
            Tap("Map Piece 1");
            // Tapping a fragment opens the fragments panel, not the modal; the title shows the set
            // name and 1/3 kinds held.
            Assert.Equal((true, false, "Treasure Map\n\n1/3"), (_frags.gameObject.activeSelf, Modal.activeSelf, _frags.Get<Text>("_textFragsLeftTitle").text));
            // Cells follow fragment order: the held piece shows x2 with no cover, and the two
            // missing ones show x0 with the cover on.
            Assert.Equal(new[] { ("Map Piece 1", "x2", false, "The map's north part."), ("Map Piece 2", "x0", true, "The map's middle part."),
                    ("Map Piece 3", "x0", true, "The map's south part.") },
                Fragments.Select(f => (f.Get<Text>("_textFragName").text, f.Get<Text>("_textAmount").text,
                    f.Get<Image>("_imageMissingCover").gameObject.activeSelf, f.Get<string>("_description"))));
            Assert.All(Fragments, f => Assert.NotNull(f.Get<Image>("_fragImage").sprite));
        }

        [Theory] // F9: an incomplete set is refused locally, a complete one combines on the server; one the server refuses
        [InlineData("ben", "Looks like you don't have all the framgments.", null)]
        [InlineData("ana", null, null)]
        [InlineData("ana", "We were unable to comine your fragments at this time.", "map_piece_3")]
        public void CombineNeedsEveryFragmentThenCombinesOnTheServerAndReloads(string who, string oops, string lost)
        {
            Open(who);
            Tap("Map Piece 1");
            // Only the third row removes map_piece_3 on the server, after the panel has opened.
            // The local check still sees a complete set, but the server refuses. With lost null,
            // Item finds nothing and nothing is removed.
            lock (_host.Server.Data) Item(who, lost ?? "")?.Remove();
            _frags.CombineFragments();
            EngineHost.RunFor(1);
            if (oops != null) Says(oops);
            // The panel stays open only when an error is shown, and a Golden Compass exists only
            // after a successful combine.
            Assert.Equal((oops != null, oops == null ? 1 : 0), (_frags.gameObject.activeSelf, Held(who, "golden_compass")));
            // After a combine Map Piece 1 is gone from the list. After a refusal it keeps its
            // count: 1/3 for the incomplete set, 3/3 for the one the server refused.
            Assert.Equal(oops == null ? null : lost == null ? "1/3" : "3/3", Amount("Map Piece 1"));
        }

        [Fact] // F10, F11, F3 for a fragment
        public void AFragmentsModalShowsItsDetailsAndItsDeleteRemovesThatFragment()
        {
            // Gives map piece 1 a first link before the stash opens, so the fragment modal's link
            // can be checked.
            lock (_host.Server.Data)
                _host.Server.Data["loot_types"].First(l => (string)l["internal_name"] == "map_piece_1")["external_url_1"] = "https://www.example.org/map";
            Open("ben");
            Tap("Map Piece 1");
            // ClickFrag opens the shared modal without redeem, showing the fragment's description.
            Fragments[0].ClickFrag();
            Assert.Equal((true, false, "The map's north part."), (Modal.activeSelf, _redeem.gameObject.activeSelf, Description));
            _urlOne.onClick.Invoke();
            Assert.Equal(new[] { "https://www.example.org/map" }, EngineHost.OpenedUrls);
            Press(_trash);
            // Cancelling keeps both pieces; the later confirmation deletes all of them.
            Stage.AnswerDialog("ButtonTwo");
            Assert.Equal((false, 2), (Modal.activeSelf, Held("ben", "map_piece_1")));
            Fragments[0].ClickFrag();
            Press(_trash);
            Says("This will remove ALL Map Piece 1s from your stash.");
            Stage.AnswerDialog();
            Says("All \"Map Piece 1\" have been deleted");
            Stage.AnswerDialog();
            // After deletion the modal is closed, the server holds none, the panel lists two cells
            // and the list no longer shows the item.
            Assert.Equal((false, 0, 2, null), (Modal.activeSelf, Held("ben", "map_piece_1"), Fragments.Length, Amount("Map Piece 1")));
        }

        [Fact] // F12
        public void TheTooltipShowsOnlyWhileHeld()
        {
            var tip = Stage.Make<ButtonToolTip>();
            // The tooltip's object is on only between pointer down and pointer up.
            tip.OnPointerDown();
            var url = tip.Get<GameObject>("_url");
            Assert.True(url.activeSelf);
            tip.OnPointerUp();
            Assert.False(url.activeSelf);
        }

        [Fact] // F13
        public void ModalWorkClosesTheRedemptionModal()
        {
            var work = Stage.Make<ModalWork>();
            // NextLevel leaves the redemption modal inactive.
            work.NextLevel("StashScreen");
            Assert.False(work.RedemptionModal.activeSelf);
        }
    }
}
