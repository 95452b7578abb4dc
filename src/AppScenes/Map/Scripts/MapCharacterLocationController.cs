using System;
using Seek.Telemetry;
using UnityEngine;

namespace AppScenes.Map.Scripts
{
    /// <summary>
    /// Moves the player's character on the map to the device's location. The map is laid out around the
    /// device's location when it is first used: east along x, north along z, at
    /// ChestRangeIndicator.UnityUnitsPerMeter.
    /// </summary>
    public class MapCharacterLocationController : MonoBehaviour
    {
        private Location _origin;

        private void Update()
        {
            var location = LocationManager.GetInstance().Location;
            if (location.IsValid())
            {
                transform.position = MapPosition(location);
            }
        }

        public Vector3 MapPosition(Location location)
        {
            if (_origin == null)
            {
                var device = LocationManager.GetInstance().Location;
                _origin = new Location { latitude = device.latitude, longitude = device.longitude };
            }
            var north = _origin.DistanceTo(new Location { latitude = location.latitude, longitude = _origin.longitude },
                Location.UnitOfLength.Meters) * Math.Sign(location.latitude - _origin.latitude);
            var east = _origin.DistanceTo(new Location { latitude = _origin.latitude, longitude = location.longitude },
                Location.UnitOfLength.Meters) * Math.Sign(location.longitude - _origin.longitude);
            return new Vector3((float) east, 0, (float) north) * ChestRangeIndicator.UnityUnitsPerMeter;
        }
    }
}
