/*
 * Runs the shop screen: it shows the player's coin, dust and key balances, lists market sections
 * with their offers, and carries out purchases through a sale panel. Init reads balances from the
 * cached inventory, fetching it first when the cache is empty or a fetch is forced, then rebuilds
 * the market list. Pull-to-refresh and a successful purchase both call Init with a forced fetch.
 * OfferView cells open the panel and choose the current offer, and BuySaleItem then runs the
 * purchase, guarded by a flag so that only one runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using AppScenes.Maps;
using Assets.Scripts.Network;
using AppScenes.Profile.Scripts;
using Objects;
using Objects.stash;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Utils;

public class ShopScreenController : MonoBehaviour, IPullToRefreshListener
{
    [Header("Shop Screen")]
    [SerializeField]
    private GameObject scrollParent;
    [SerializeField]
    private GameObject header;
    [SerializeField]
    private GameObject grid;
    [SerializeField]
    private GameObject gridContent;
    [SerializeField]
    private Text CoinText;
    [SerializeField]
    private Text DustText;
    [SerializeField]
    private Text keyText;
    [SerializeField]
    private Image CoinImage;
    [SerializeField]
    private Image DustImage;
    [SerializeField]
    private Image KeyImage;

    [Header("Sale Panel")]
    [SerializeField]
    private GameObject salePanel;
    [SerializeField]
    private Image saleItemImage;
    [SerializeField]
    private Text saleItemTittle;
    [SerializeField]
    private Text saleItemDescription;

    /// <summary>
    /// Replaced in Init and filled by FetchMarket, and each entry becomes a header plus, if it has
    /// offers, a grid.
    /// </summary>
    private List<ShopMarket> _markets;
    private ShopOffer currentShopOffer;
    /// <summary>
    /// Balances from the last inventory read, used for the local affordability check. A loot type
    /// absent from the inventory leaves its count as it was.
    /// </summary>
    private double CoinCount;
    private double DustCount;
    private double KeyCount;
    int marktRootNode = 0;
    int offerNode = 0;
    bool purchaseInProcess = false;

    public PullToRefresh PullToRefreshScript;

    private void Start()
    {
        // Registered before the first load so that pull gestures reach PulledNowRefresh.
        PullToRefreshScript.Listener = this;
        StartCoroutine(Init(false));
    }

    private void OnDestroy()
    {
        // A coroutine started on this object would stop with it, so the inventory fetch runs on
        // the navigation bar instance.
        NavigationBar.GetInstance().StartCoroutine(API.FetchUsersInventory(null, null, false, true, true));
    }

    public IEnumerator Init(bool forceUpdate, bool showApiLoadingIndicator = true)
    {
        BoolWrapper successChecker = new BoolWrapper { WasSuccessful = true };
        // The inventory is fetched only when the cache is empty or a refresh is forced. When the
        // fetch is skipped, the checker stays true and the balances come from the cache.
        if (StaticMethodsSeek.InventoryItems.Count == 0 || forceUpdate)
        {
            var successChecker1 = successChecker;
            yield return API.FetchUsersInventory(null, successChecker1, showApiLoadingIndicator, false, true);
        }

        if (successChecker.WasSuccessful)
        {
            // Names are compared in lower case, and the first matching item wins.
            InventoryItem coin = StaticMethodsSeek.InventoryItems.FirstOrDefault(item => item.loot_type.internal_name.ToLower().Equals("coin"));
            InventoryItem dust = StaticMethodsSeek.InventoryItems.FirstOrDefault(item => item.loot_type.internal_name.ToLower().Equals("seek_dust"));
            InventoryItem keys = StaticMethodsSeek.InventoryItems.FirstOrDefault(item => item.loot_type.internal_name.ToLower().Equals("key"));
             
            if (coin != null)
            {
                CoinCount = coin.amount;
                CoinText.text = CoinCount.ToString();
                StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(CoinImage, coin.loot_type.icon_url, false, -1, true, true));
            }

            if (dust != null)
            {
                DustCount = dust.amount;
                DustText.text = DustCount.ToString();
                StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(DustImage, dust.loot_type.icon_url, false, -1, true, true));
            }

            if (keys != null)
            {
                KeyCount = keys.amount;
                keyText.text = KeyCount.ToString();
                StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(KeyImage, keys.loot_type.icon_url, false, -1, true, true));
            }
        }

        // A fresh list is made each time, so a reload does not add to earlier markets.
        _markets = new List<ShopMarket>();
        yield return GetMarket(showApiLoadingIndicator);
    }


    public IEnumerator GetMarket(bool showApiLoadingIndicator = true)
    {
        BoolWrapper successChecker = new BoolWrapper();
        yield return API.FetchMarket(_markets, successChecker, showApiLoadingIndicator);
        // On failure the existing cells stay, because clearing comes only after a successful
        // fetch.
        if (!successChecker.WasSuccessful)
        {
            yield return CustomUI.Dialog.Show(null, "Oops!", "Could not load shop itmes at this time", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, true, false, TouchScreenKeyboardType.Default);
            yield break;
        }

        // Removes every header and grid from the previous build.
        foreach (Transform transform in scrollParent.transform)
        {
            Destroy(transform.gameObject);
        }

        for (int i = 0; i < _markets.Count; i++)
        {
            InstantiateData(_markets[i]);
        }
    }

    public void InstantiateData(ShopMarket rootObject)
    {
        // Two markets, the first with 3 offers and the second with none, give a header, a grid of
        // 3 cells, then a header.
        GameObject headerObj = Instantiate(header);
        headerObj.transform.GetChild(0).GetComponent<Text>().text = rootObject.name;
        headerObj.transform.SetParent(scrollParent.transform);
        // SetParent keeps the world transform by default, so scale is reset to one after
        // reparenting.
        headerObj.transform.localScale = Vector3.one;

        if (rootObject.offers.Length > 0)
        {
            GameObject gridObj = Instantiate(grid);
            gridObj.transform.SetParent(scrollParent.transform);
            gridObj.transform.localScale = Vector3.one;
            for (int j = 0; j < rootObject.offers.Length; j++)
            {
                GameObject gridContentObj = Instantiate(gridContent);
                // offer must be set before ShowData, which reads it.
                gridContentObj.GetComponent<OfferView>().offer = rootObject.offers[j];
                gridContentObj.GetComponent<OfferView>().ShowData();
                gridContentObj.transform.SetParent(gridObj.transform);
                gridContentObj.transform.localScale = Vector3.one;
            }
        }
    }

    internal void FillSalePanelDetails(ShopOffer shopOffer, Sprite itemImage, string titleText, string descriptionText)
    {
        // Remembered as the offer that the next BuySaleItem buys.
        currentShopOffer = shopOffer;
        saleItemTittle.text = titleText;
        saleItemImage.sprite = itemImage;
        saleItemDescription.text = descriptionText;
    }

    public void BuySaleItem()
    {
        if (!purchaseInProcess)
        {
            StartCoroutine(MakeSaleTransaction());
        }
    }
    IEnumerator MakeSaleTransaction()
    {
        string sellLoot = currentShopOffer.sell_loot.ToLower();
        // Set before the first yield, so it is already true when StartCoroutine returns and a
        // second tap is ignored.
        purchaseInProcess = true;
        // The local balance check covers only "coin" and "seek_dust". Any other sell_loot goes straight
        // to the server. For example, 150 coin against a CoinCount of 100 is refused here.
        if (sellLoot.Equals("coin"))
        {
            if (currentShopOffer.sell_loot_amount > CoinCount)
            {
                yield return CustomUI.Dialog.Show(null, "Oops!", "Not enough Coin to complete this offer.", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, false, false, TouchScreenKeyboardType.Default);
                purchaseInProcess = false;
                yield break;
            }
        }
        else if (sellLoot.Equals("seek_dust"))
        {
            if (currentShopOffer.sell_loot_amount > DustCount)
            {
                yield return CustomUI.Dialog.Show(null, "Oops!", "Not enough Dust to complete this offer.", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, false, false, TouchScreenKeyboardType.Default);
                purchaseInProcess = false;
                yield break;
            }
        }

        BoolWrapper succesChecker = new BoolWrapper();
        yield return API.PostMarketPurchase(succesChecker, currentShopOffer.id, string.Empty, string.Empty);
        // The panel closes whatever the result, and a failed purchase shows no dialog here.
        SalePanel(false);
        if (succesChecker.WasSuccessful)
        {
            yield return CustomUI.Dialog.Show(null, "Success", "Your purchase was successful!", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false, true, false, false, TouchScreenKeyboardType.Default);
            // Balances and market are fetched fresh before the flag clears, so another purchase
            // waits for the refresh.
            yield return Init(true);
        }
        purchaseInProcess = false;
    }

    public void SalePanel(bool state)
    {
        salePanel.SetActive(state);
    }

    public IEnumerator PulledNowRefresh()
    {
        // Forces a fetch without the API loading indicator.
        yield return Init(true, false);
    }
}
