/*
 * Feeds a material the positions and retrieval radii of the chests nearest the player, along with
 * the player's position and radius bonus. Every RefreshLimit seconds the nearest Count handlers
 * under the drop holder are chosen by squared distance. Every frame the object follows the player
 * and sends those positions, in Unity units, to the material.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using AppScenes.Map.Scripts;
using Utils;

public class ChestRangeIndicator : MonoBehaviour
{
  private int Count = 100;

  Vector4[] positions;
  [SerializeField] Material material;

  private DropArPointsBehaviour _holder;
  private MapCharacterLocationController _player;
  private ArPointHandler[] _points;

  private const float RefreshLimit = 10.0f;

  const double UnityUnitsPerTile = 80.0;
  const double MetersPerPixel = 9.547;
  const double PixelsPerTile = 256.0;
  /// <summary>
  /// For example, a retrieval radius of 50 m becomes about 1.64 Unity units.
  /// </summary>
  public const float UnityUnitsPerMeter = (float) (UnityUnitsPerTile / (MetersPerPixel * PixelsPerTile));
  //the final conversion is 0.032732796

  void Start()
  {
    // When the radius preference is off, the object disables itself before allocating the array or
    // starting the refresh loop, so Update never runs.
    if (!Utils.PlayerPrefsSeek.GetShouldShowRadiusOnMap())
    {
      gameObject.SetActive(false);
      return;
    }

    positions = new Vector4[Count];
    for (int i = 0; i < positions.Length; i++)
    {
      positions[i] = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
    }

    _holder = FindObjectOfType<DropArPointsBehaviour>();
    _player = FindObjectOfType<MapCharacterLocationController>();

    StartCoroutine(RefreshPeriodically());
  }

  public void UpdateArPoints()
  {
    Vector3 playerPos = _player.transform.position;
    var observers = _holder.transform.GetComponentsInChildren<ArPointHandler>();
    var sorted = observers.OrderBy(x => (x.transform.position - playerPos).sqrMagnitude);
    _points = sorted.Take(Count).ToArray();
  }

  void Update()
  {
    Vector3 playerLoc = _player.transform.position;
    playerLoc.y += 0.05f;
    transform.position = playerLoc;
    SetShaderValues();
  }

  IEnumerator RefreshPeriodically()
  {
    while (true)
    {
      yield return new WaitForSeconds(RefreshLimit);
      UpdateArPoints();
    }
  }

  private void SetShaderValues()
  {
    Vector3 playerLoc = _player.transform.position;
    float bonusRadius = PlayerPrefsSeek.getRadiusBoosterAmount();

    // Stays null until the first refresh, RefreshLimit seconds after Start, so nothing is sent to
    // the material before then.
    if (_points == null)
    {
      return;
    }

    //fill and send positions to shader
    for (int i = 0; i < _points.Length; i++)
    {
      ArPointHandler point = _points[i];
      // A destroyed handler compares equal to null and is skipped until the next refresh rebuilds
      // the list.
      if (point == null)
        continue;
      Vector3 worldPos = point.transform.position;
      var radiusInMeters = point.ArPoint.type.retrieval_radius;
      positions[i] = new Vector4
      (
        worldPos.x,
        0,
        worldPos.z,
        radiusInMeters * UnityUnitsPerMeter
      );
    }

    //send positions
    material.SetInt("_Points_Length", _points.Length);
    material.SetVectorArray("_Points", positions);
    material.SetVector("_PlayerPosition", playerLoc);
    // The booster is sent once as a separate value and is not added to each point's radius in w.
    material.SetFloat("_PlayerBonusRadius", (bonusRadius * UnityUnitsPerMeter));
  }
}
