using System.Collections;
using UnityEngine;

namespace Seek.Telemetry
{
    /// <summary>
    /// Follows the device's location and compass heading.
    /// </summary>
    public class LocationManager : MonoBehaviour
    {
        public Location Location;
        public float Heading;

        public static LocationManager GetInstance()
        {
            return default;
        }

        public IEnumerator WaitForLocation(Location location)
        {
            yield break;
        }
    }
}
