using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Seek.Telemetry;
using UnityEngine;

namespace AppScenes.Map.Scripts
{
    /// <summary>
    /// Places the AR points around the player on the map, as children of this object: every few seconds
    /// it asks ArPointManager for the points near the device's location and keeps one copy of the chest
    /// template for each point it gets.
    /// </summary>
    public class DropArPointsBehaviour : MonoBehaviour
    {
        private const float RefreshSeconds = 5f;

        [Tooltip("An inactive chest on the map, copied for each point.")]
        [SerializeField]
        private ArPointHandler _chestTemplate;
        [SerializeField]
        private ChestScreenController _chestScreen;
        [SerializeField]
        private MapCharacterLocationController _player;

        private readonly Dictionary<string, ArPointHandler> _dropped = new Dictionary<string, ArPointHandler>();

        private IEnumerator Start()
        {
            var points = new List<ArPoint>();
            while (true)
            {
                var location = LocationManager.GetInstance().Location;
                if (location.IsValid())
                {
                    yield return ArPointManager.GetPoints(points, location);
                    Drop(points);
                }
                yield return new WaitForSeconds(RefreshSeconds);
            }
        }

        private void Drop(List<ArPoint> points)
        {
            foreach (var id in _dropped.Keys.Where(id => points.All(point => point.id != id)).ToList())
            {
                Destroy(_dropped[id].gameObject);
                _dropped.Remove(id);
            }

            foreach (var point in points.Where(point => !_dropped.ContainsKey(point.id)))
            {
                var chest = Instantiate(_chestTemplate, transform);
                chest.ArPoint = point;
                chest.MyChestScreenController = _chestScreen;
                chest.transform.position = _player.MapPosition(point.location);
                chest.gameObject.SetActive(true);
                _dropped.Add(point.id, chest);
            }
        }
    }
}
