using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AppScenes.Feed.Scripts
{
    /// <summary>
    /// Shows a YouTube video's thumbnail in this object's RawImage (kept as it was when it can't be
    /// loaded) and opens the video when tapped (OpenVideo, the button's handler).
    /// </summary>
    public class VideoThumbnail : MonoBehaviour
    {
        private string _videoId;

        /// <param name="url">The video's id, the part after "watch?v=".</param>
        public void SetVideoUrl(string url)
        {
            _videoId = url;
            StartCoroutine(LoadThumbnail("https://img.youtube.com/vi/" + url + "/0.jpg"));
        }

        public void OpenVideo()
        {
            Application.OpenURL("https://www.youtube.com/watch?v=" + _videoId);
        }

        private IEnumerator LoadThumbnail(string url)
        {
            using (var request = UnityWebRequestTexture.GetTexture(url))
            {
                yield return request.SendWebRequest();
                var texture = DownloadHandlerTexture.GetContent(request);
                if (texture != null) GetComponent<RawImage>().texture = texture;
            }
        }
    }
}
