/// <summary>
/// Marketplace offer read from server data; imageUrl stays null when no image is given.
/// </summary>
[System.Serializable]
public class Offer
{
    public int id;
    public int buyLootAmount;
    public int sellLootAmount;
    public string buyLoot;
    public string sellLoot;
    public string priorityMessage;
    public string imageUrl = null;

}
