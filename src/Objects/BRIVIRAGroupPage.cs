using System;
using System.Collections.Generic;

namespace Objects
{
    /// <summary>
    /// One page of a group listing; next is the URL of the following page, empty on the last.
    /// </summary>
    [Serializable]
    public class BRIVIRAGroupPage
    {
        public string next;
        public List<BRIVIRAGroup> results = new List<BRIVIRAGroup>();
    }
}
