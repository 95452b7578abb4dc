/// <summary>
/// Asks the API for a user by id and carries back the user's JSON.
/// </summary>
public class UserJson
{
    public string id;
    public string json;

    public UserJson()
    {
    }

    public UserJson(string id)
    {
        this.id = id;
    }
}
