/// <summary>
/// Serializable region with one private name that CopyFrom overwrites from another region.
/// </summary>
[System.Serializable]
public class Region
{
    string name;

    public void CopyFrom(Region copy)
    {
        // string -> string
        name = copy.name;

    }

}
