using System;

namespace Objects.stash
{
    /// <summary>
    /// A fragment of a group that the player has not won yet: the same record as a won fragment's
    /// loot type.
    /// </summary>
    [Serializable]
    public class Missing : LootTypeFragment
    {
    }
}
