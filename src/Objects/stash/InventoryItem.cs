using System;
using System.Collections.Generic;

namespace Objects.stash
{
    /// <summary>
    /// Loot the player holds: its type and amount, and for unique-code loot the codes not yet used.
    /// </summary>
    [Serializable]
    public class InventoryItem
    {
        public LootType loot_type;
        public int amount;
        public List<string> unused_codes = new List<string>();
    }
}
