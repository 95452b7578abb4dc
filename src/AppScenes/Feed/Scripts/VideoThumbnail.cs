using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AppScenes.Feed.Scripts
{
    /// <summary>
    /// Shows a YouTube video's thumbnail in this object's RawImage (kept as it was when it can't be
    /// loaded).
    /// </summary>
    public class VideoThumbnail : MonoBehaviour
    {
        /// <param name="url">The video's id, the part after "watch?v=".</param>
        public void SetVideoUrl(string url)
        {
            StartCoroutine(LoadThumbnail("https://img.youtube.com/vi/" + url + "/0.jpg"));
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
