using System.Collections;
using UnityEngine;

namespace Seek.Telemetry
{
    /// <summary>
    /// Follows the device's location and compass heading. One instance lives across scenes, made on
    /// first use.
    /// </summary>
    public class LocationManager : MonoBehaviour
    {
        private const float MaxWaitSeconds = 20f;

        private static LocationManager _instance;

        public Location Location = new Location();
        public float Heading;

        public static LocationManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LocationManager>();
            }
            if (_instance == null)
            {
                _instance = new GameObject("LocationManager").AddComponent<LocationManager>();
            }
            return _instance;
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            Input.location.Start();
            Input.compass.enabled = true;
        }

        private void Update()
        {
            Heading = Input.compass.trueHeading;
            if (Input.location.status == LocationServiceStatus.Running)
            {
                Location = new Location
                {
                    latitude = Input.location.lastData.latitude,
                    longitude = Input.location.lastData.longitude
                };
            }
        }

        /// <summary>
        /// Waits until the device has a fix (at most 20 seconds, and not when location is off), then copies
        /// it into location.
        /// </summary>
        public IEnumerator WaitForLocation(Location location)
        {
            for (var waited = 0f; waited < MaxWaitSeconds && Input.location.status != LocationServiceStatus.Failed
                                  && !Location.IsValid(); waited += Time.deltaTime)
            {
                yield return null;
            }
            location.latitude = Location.latitude;
            location.longitude = Location.longitude;
        }
    }
}
