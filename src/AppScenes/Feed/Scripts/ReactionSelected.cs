using UnityEngine;

namespace AppScenes.Feed.Scripts
{
    /// <summary>
    /// The reactions bar of a feed cell; it holds the id of the post it belongs to.
    /// </summary>
    public class ReactionSelected : MonoBehaviour
    {
        private string _postId;

        public void SetPostId(string postId)
        {
            _postId = postId;
        }
    }
}
