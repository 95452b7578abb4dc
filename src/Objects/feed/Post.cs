using System;

namespace Objects.feed
{
    /// <summary>
    /// One post of the feed.
    /// </summary>
    [Serializable]
    public class Post
    {
        public string id;
        public string user_id;
        public MinimalUser user;
        public string text;
        /// <summary>
        /// "image", "video", "ar", "audio" or "weblink"; anything else is a post without media.
        /// </summary>
        public string media_content_type;
        public string media_url;
        public string ar_link;
        public bool is_sticky;
        public ReactionAggregates reaction_aggregates = new ReactionAggregates();
        /// <summary>
        /// The emoji the current user reacted with, empty when none.
        /// </summary>
        public string requesting_user_reaction;
    }
}
