using UnityEngine;

namespace AppScenes.Feed.Scripts
{
    /// <summary>
    /// Plays an animated GIF from a URL in a feed cell.
    /// </summary>
    public class GifRun : MonoBehaviour
    {
        public void SetGifUrl(string url)
        {
        }
    }
}
