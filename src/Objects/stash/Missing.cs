using System;

namespace Objects.stash
{
    /// <summary>
    /// A fragment of a group that the player has not won yet.
    /// </summary>
    [Serializable]
    public class Missing
    {
        public string name;
        public string internal_name;
        public string description;
        public string icon_url;
        public string external_url_1;
        public string external_url_2;
        public int fragment_order;
    }
}
