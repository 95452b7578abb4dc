// Stand-in for the PlayerPrefsX community script: bools and string arrays kept in PlayerPrefs under the
// given key (a bool as the int 1 or 0, an array as a JSON list).
using Newtonsoft.Json;
using UnityEngine;

public static class PlayerPrefsX
{
    public static bool SetBool(string name, bool value)
    {
        PlayerPrefs.SetInt(name, value ? 1 : 0);
        return true;
    }

    public static bool GetBool(string name)
    {
        return PlayerPrefs.GetInt(name, 0) == 1;
    }

    public static bool SetStringArray(string key, string[] stringArray)
    {
        PlayerPrefs.SetString(key, JsonConvert.SerializeObject(stringArray));
        return true;
    }

    /// <summary>An empty array when nothing is stored under the key.</summary>
    public static string[] GetStringArray(string key)
    {
        var json = PlayerPrefs.GetString(key, string.Empty);
        if (string.IsNullOrEmpty(json)) return new string[0];
        return JsonConvert.DeserializeObject<string[]>(json) ?? new string[0];
    }
}
