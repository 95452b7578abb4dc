using System;

namespace Objects.stash
{
    /// <summary>
    /// The loot type of a fragment the player has won (Won.loot_type).
    /// </summary>
    [Serializable]
    public class LootTypeFragment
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
