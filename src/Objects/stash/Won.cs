using System;

namespace Objects.stash
{
    /// <summary>
    /// A fragment of a group that the player has won, and how many of it.
    /// </summary>
    [Serializable]
    public class Won
    {
        public LootTypeFragment loot_type;
        public int amount;
    }
}
