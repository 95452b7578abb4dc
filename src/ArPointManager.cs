/*
 * Keeps a process-wide cache of map points and of per-point cooldown expiry times. GetPoints
 * fetches from the API only when the requested center is at least ReuseRadius meters from every
 * center already fetched, and merges the results into AllPoints. Otherwise it serves the nearest
 * visible points from that cache. Cooldowns are loaded from a JSON file when the dictionary is
 * empty, set by StoreCoolDown, and written back with expired entries dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AppScenes.Map.Scripts;
using Assets.Scripts.Network;
using Objects;
using Seek.Telemetry;
using UnityEngine;
using Utils;
using Mapbox.Json;
using Newtonsoft.Json.Linq;
using JsonConvert = Mapbox.Json.JsonConvert;


public static class ArPointManager
{
  private const float ReuseRadius = 1000.0f;
  private const int DefaultDisplayLimit = 100;
  private static readonly HashSet<ArPoint> AllPoints = new HashSet<ArPoint>();
  private static readonly List<Location> LoadedLocations = new List<Location>();

  public static IEnumerator GetPoints(List<ArPoint> newPoints, Location latlng)
  {
    // Runs whenever the cooldown dictionary is empty, so the file is read again after every entry
    // has been dropped.
    if (CooldownCacheData.Count == 0)
    {
      JsonCacheToCooldownDictionary();
    }
    
    newPoints.Clear();
    if (!latlng.IsValid())
    {
      yield break;
    }

    // we are recentering in a used location, return back points
    foreach (Location location in LoadedLocations)
    {
      // For example, a center 600 m from an earlier one reuses the cached points, while one 1200 m
      // away triggers a fetch.
      double distance = location.DistanceTo(latlng, Location.UnitOfLength.Meters);
      if (distance < ReuseRadius)
      {
        newPoints.AddRange(FilteredPoints(latlng));
        yield break;
      }
    }

    // we are recentering in an unseen location, fetch points now
    List<ArPoint> arPoints = new List<ArPoint>();
    yield return API.FetchArPoints(arPoints, latlng, true);
    LoadedLocations.Add(latlng);
    foreach (ArPoint point in arPoints)
    {
      AllPoints.Add(point);
    }

    newPoints.AddRange(FilteredPoints(latlng));
  }

  public static void MarkChestAsBoosted(string chestId)
  {
    for (int i = 0; i < AllPoints.Count; ++i)
    {
      if (AllPoints.ElementAt(i).id == chestId)
      {
        if (AllPoints.ElementAt(i).boost_expires.ThisStringIsNullOrWhiteSpace())
        {
          // Any non-empty value marks the point as boosted for the checks that test boost_expires,
          // so the current local time is written only when no value is set.
          AllPoints.ElementAt(i).boost_expires = System.DateTime.Now.ToString();
        }
        break;
      }
    }
  }
  
  public static Dictionary<string, DateTime> CooldownCacheData = new Dictionary<string, DateTime>();


  private static IEnumerable<ArPoint> FilteredPoints(Location location)
  {
    var arPointList = new List<ArPoint>();
    arPointList.Clear();
    
    // Sorts the whole cache by distance from the given location, keeps the points whose shouldShow
    // is true, and takes at most the player's chosen count.
    arPointList.AddRange(AllPoints.OrderBy(p => p.location.DistanceTo(location, Location.UnitOfLength.Meters))
      .Where(point => point.shouldShow())
      .Take(Math.Min(AllPoints.Count, PlayerPrefsSeek.GetPlayerSelectedNumberOfArPoints())));
    
    return arPointList;
  }


  public static void StoreCoolDown(ArPoint point)
  {
    if (point.type.internal_name == "bonus_chest")
    {
      NotificationsSeek.CreateScheduledNotificationsForBonusChest(28800);
    }
    
    // An unexpired cooldown is left unchanged and nothing is saved; a missing or expired one is
    // replaced.
    if (CooldownCacheData.ContainsKey(point.id) && CooldownCacheData[point.id] > DateTime.Now)
      return;


    // For example, a type cooldown of 3600 seconds sets the expiry one hour from now.
    CooldownCacheData[point.id] = DateTime.Now.AddSeconds(point.type.cooldown);
    
    SaveToJsonFile();
  }
  
  private static void JsonCacheToCooldownDictionary()
  {
    var jsonData = FileManager.ReadArPointCooldownData();
    CooldownCacheData.Clear();
    
    if (jsonData == string.Empty)
      return;
    
    var deserialized = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
    
    foreach (KeyValuePair<string, string> pair in deserialized)
    {
      // Dates are parsed with the current culture, which matches the ToString format
      // SaveToJsonFile writes them with.
      CooldownCacheData.Add(pair.Key, Convert.ToDateTime(pair.Value));
    }
  }

  private static void SaveToJsonFile()
  {
    var newDictionary = new Dictionary<string, string>();
    var dictionaryOfDates = new Dictionary<string, DateTime>();
    // Convert dictionary to have string dates
    foreach (KeyValuePair<string, DateTime> pair in CooldownCacheData)
    {
      // Expired entries are dropped from both the file and the in-memory dictionary, which is
      // replaced by the filtered copy.
      if (pair.Value < DateTime.Now)
        continue;
      
      newDictionary.Add(pair.Key, pair.Value.ToString());
      dictionaryOfDates.Add(pair.Key, pair.Value);
    }
    CooldownCacheData = dictionaryOfDates;
    FileManager.WriteOverArPointCooldownFile(JsonConvert.SerializeObject(newDictionary));
  }
}
