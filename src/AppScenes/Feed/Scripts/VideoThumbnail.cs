using UnityEngine;

namespace AppScenes.Feed.Scripts
{
    /// <summary>
    /// Shows a video post's thumbnail and opens the video.
    /// </summary>
    public class VideoThumbnail : MonoBehaviour
    {
        public void SetVideoUrl(string url)
        {
        }
    }
}
