/// <summary>
/// Marketplace offer read from server data; image_url stays null when no image is given.
/// </summary>
[System.Serializable]
public class ShopOffer
{
    public int id;
    public int buy_loot_amount;
    public int sell_loot_amount;
    public string buy_loot;
    public string sell_loot;
    public string priority_message;
    public string image_url = null;

}
