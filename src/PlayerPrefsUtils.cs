using System;
using System.Text;
using UnityEngine;

/// <summary>
/// 
/// Example use:
/// MyClass myClass = new MyClass();
/// PlayerPrefsUtils.ConvertAndSaveJson(myClass, MyClassKey);
/// 
/// MyClass myClass = PlayerPrefsUtils.GetSavedJson<MyClass>(MyClassKey);
/// 
/// PlayerPrefsUtils.ConvertAndSaveToBinary(myClass, MyClassKey);
/// 
/// MyClass myClass = PlayerPrefsUtils.GetSavedBinary<MyClass>(MyClassKey);
/// </summary>
public class PlayerPrefsUtils
{

    /// <summary>
    /// Convert to And Save To Preferences as Json
    /// </summary>
    public static void ConvertAndSaveJson<T>(T classObj, string preferenceName) where T : class
    {
        // The T : class constraint lets the missing-value result below be null.
        PlayerPrefs.SetString(preferenceName, JsonUtility.ToJson(classObj));
    }

    /// <summary>
    /// Get the Saved Json stored in Preferences and Convert it to class type defined
    /// </summary>
    /// <returns>Returns a class based on ClassName with Saved Prefrence data</returns>
    public static T GetSavedJson<T>(string preferenceName) where T : class
    {
        string json = PlayerPrefs.GetString(preferenceName);

        // An unset key reads as an empty string, which returns null instead of attempting a parse.
        if (!string.IsNullOrEmpty(json))
        {
            return JsonUtility.FromJson<T>(json);

        }
        return default(T);
    }

    /// <summary>
    /// Convert to And Save To Preferences as Base64 encoded bytes
    /// </summary>
    public static void ConvertAndSaveToBinary<T>(T classObj, string preferenceName) where T: class
    {
        // Serialize to Json bytes
        byte[] serializedBytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(classObj));

        // Convert to 64 bitstream
        PlayerPrefs.SetString(preferenceName, Convert.ToBase64String(serializedBytes));
    }

    /// <summary>
    /// Get Savded Binary data in our PlayerPreferences
    /// </summary>
    public static T GetSavedBinary<T>(string preferenceName) where T: class
    {
        // Retrieve data as string
        var data = PlayerPrefs.GetString(preferenceName);

        // Base64 only changes the encoding: "{}" becomes the bytes 7B 7D and is stored as "e30=".
        if (!string.IsNullOrEmpty(data))
        {
            // A value saved by ConvertAndSaveJson cannot be read here under the same key. "{" is
            // not a Base64 character, so FromBase64String throws FormatException.
            byte[] bytes = Convert.FromBase64String(data);

            // Stream base on Base64 => Json
            string json = Encoding.UTF8.GetString(bytes);

            // Deserialize back to our class
            return JsonUtility.FromJson<T>(json);
        }

        return default(T);
    }
}
