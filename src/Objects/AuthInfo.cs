using System;

namespace Objects
{
    /// <summary>
    /// The outcome of a sign-in, filled by the API: the user's id, or what went wrong or is still needed.
    /// </summary>
    [Serializable]
    public class AuthInfo
    {
        public string id;
        public bool errorOccured;
        public bool requiresEmail;
        public bool requiresUsername;

        public bool IsValid()
        {
            return !errorOccured && !string.IsNullOrEmpty(id);
        }
    }
}
