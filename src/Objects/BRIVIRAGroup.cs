using System;

namespace Objects
{
    /// <summary>
    /// A group of the hub that players join and earn points for.
    /// </summary>
    [Serializable]
    public class BRIVIRAGroup
    {
        public string id;
        public string name;
        public string image_url;
        public int points;
        public int rank;
        public bool joined;
    }
}
