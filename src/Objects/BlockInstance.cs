using System;

namespace Objects
{
    /// <summary>
    /// A user the current user has blocked.
    /// </summary>
    [Serializable]
    public class BlockInstance
    {
        public string id;
        public MinimalUser blocked_user;
    }
}
