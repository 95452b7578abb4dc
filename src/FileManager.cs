/*
 * Keeps one JSON text file in a "cache" folder under the app's persistent data path, creating the
 * folder on demand; reading a missing file first writes an empty one, so a first read returns an
 * empty string instead of throwing.
 */
using System.IO;
using UnityEngine;

public class FileManager
{
    public FileManager()
    {
    }

    private static string GetArPointCooldownJsonFilePath()
	{
        string directoryPath = Application.persistentDataPath + "/cache";
        if (!Directory.Exists(directoryPath))
		{
            Directory.CreateDirectory(directoryPath);
		}
        return directoryPath + "/arPointCooldown.json";
    }

    public static void WriteOverArPointCooldownFile(string json)
	{
        File.WriteAllText(GetArPointCooldownJsonFilePath(), json);
    }

    public static string ReadArPointCooldownData()
	{
        if (!File.Exists(GetArPointCooldownJsonFilePath()))
		{
            WriteOverArPointCooldownFile(string.Empty);
        }
        return File.ReadAllText(GetArPointCooldownJsonFilePath());
    }
}
