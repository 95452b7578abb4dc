using System;
using System.Collections.Generic;

namespace Objects.stash
{
    /// <summary>
    /// A fragment set: the fragments the player has won and those still missing.
    /// </summary>
    [Serializable]
    public class Group
    {
        public string id;
        public string name;
        public List<Won> won;
        public List<Missing> missing;
    }
}
