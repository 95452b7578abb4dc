/*
 * Shows one shop offer as a grid cell and opens the shop's sale panel for it. The shop controller
 * sets offer before calling ShowData. SaleItem looks up the controller through the object named
 * ShopScreen and hands it the offer, the current image sprite and a confirmation text.
 */
using AppScenes.Maps;
using Assets.Scripts.Network;
using Mapbox.Scripts.ObjectData;
using Newtonsoft.Json;
using Objects;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;

public class OfferView : MonoBehaviour
{
    internal ShopOffer offer;
    [SerializeField]
    private Image profileImage;
    [SerializeField]
    private Text nameOfItem;
    [SerializeField]
    private Text coinsRequired;
    [SerializeField]
    private Text priorityText;
    [SerializeField]
    private GameObject priorityImage;
    [SerializeField]
    private Button saleButton;
    public void ShowData()
    {
        StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(profileImage,offer.image_url,false,-1f,true,true));
        nameOfItem.text = offer.buy_loot_amount + " " + offer.buy_loot;
        coinsRequired.text = offer.sell_loot_amount + " " + offer.sell_loot;
        // The priority badge is only ever switched on here, so with no message it keeps its prefab
        // state.
        if(!string.IsNullOrEmpty(offer.priority_message))
        {
            priorityImage.SetActive(true);
            priorityText.text = offer.priority_message.ToString();
        }
    }
    public void SaleItem()
    {
        ShopScreenController shopScreenController =  GameObject.Find("ShopScreen").GetComponent<ShopScreenController>();
        // This reads, for example, "Would you like to purchase 5 gem for 100 coin".
        string detailText =  "Would you like to purchase " + offer.buy_loot_amount+ " " + offer.buy_loot + " for " + offer.sell_loot_amount + " "+ offer.sell_loot;
        shopScreenController.SalePanel(true);
        shopScreenController.FillSalePanelDetails(offer, profileImage.sprite, offer.buy_loot, detailText);
    }
}
