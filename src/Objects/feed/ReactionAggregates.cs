using System;

namespace Objects.feed
{
    /// <summary>
    /// How many users gave a post each reaction.
    /// </summary>
    [Serializable]
    public class ReactionAggregates
    {
        public int happy;
        public int cry;
        public int mad;
        public int shocked;

        public int TotalReactions()
        {
            return happy + cry + mad + shocked;
        }
    }
}
