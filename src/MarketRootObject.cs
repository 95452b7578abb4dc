using System.Collections.Generic;
/// <summary>
/// Top-level market payload: a name plus its list of offers.
/// </summary>
[System.Serializable]

public class MarketRootObject
{
    public List<Offer> offers;
    public string name;

}
