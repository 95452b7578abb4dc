using UnityEngine;

namespace AppScenes.Feed.Scripts
{
    /// <summary>
    /// Sends the reaction the user picks on a feed cell for its post.
    /// </summary>
    public class ReactionSelected : MonoBehaviour
    {
        public void SetPostId(string postId)
        {
        }
    }
}
