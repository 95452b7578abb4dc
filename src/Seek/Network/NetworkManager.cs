using System;

namespace Seek.Network
{
    /// <summary>
    /// The signed-in session's token (PlayerPrefsSeek.saveAuthorizationToken keeps it here too) and
    /// whether the app runs against the staging setup: the environment variable SEEK_STAGING set to
    /// "1" or "true" turns it on; it is off by default.
    /// </summary>
    public static class NetworkManager
    {
        public static string AuthorizationToken { get; set; }

        public static bool isStaging()
        {
            var staging = Environment.GetEnvironmentVariable("SEEK_STAGING");
            return staging == "1" || string.Equals(staging, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
