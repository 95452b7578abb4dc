using System.Collections;
using Assets.Scripts.Network;
using Newtonsoft.Json;
using Utils;

/// <summary>
/// The signed-in user. After a restart it comes back from the user JSON that PlayerPrefsSeek stored
/// at sign-in.
/// </summary>
public static class CurrentUser
{
    private static User _user;

    public static User GetUser()
    {
        if (_user == null && PlayerPrefsSeek.isUserLoggedIn())
        {
            _user = CreateUserFromJSON(PlayerPrefsSeek.getCurrentUserJson());
        }
        return _user;
    }

    /// <summary>Parses the user and keeps it as the current user (null clears it).</summary>
    public static User CreateCurrentUserFromJSON(string json)
    {
        _user = CreateUserFromJSON(json);
        return _user;
    }

    public static User CreateUserFromJSON(string json)
    {
        return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<User>(json);
    }

    /// <summary>Fetches the user again, keeps the answer as the current user and stores it.</summary>
    public static IEnumerator RefreshUserData(string userId)
    {
        var userJson = new UserJson(userId);
        yield return API.GetUser(userJson);
        if (string.IsNullOrEmpty(userJson.json))
        {
            yield break;
        }
        CreateCurrentUserFromJSON(userJson.json);
        PlayerPrefsSeek.saveCurrentUserJson(userJson.json);
    }
}
