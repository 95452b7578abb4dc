/*
 * Serializable market with a name and an array of ShopOffer entries.
 */
using System.Collections.Generic;
[System.Serializable]

public class ShopMarket
{
    public ShopOffer[] offers;
    public string name;

}
