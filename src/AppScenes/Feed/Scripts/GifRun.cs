using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AppScenes.Feed.Scripts
{
    /// <summary>
    /// Shows the GIF at a URL in this object's RawImage, as far as the engine can decode it; an
    /// image it cannot read (or a failed download) leaves the RawImage as it was.
    /// </summary>
    public class GifRun : MonoBehaviour
    {
        public void SetGifUrl(string url)
        {
            StartCoroutine(Load(url));
        }

        private IEnumerator Load(string url)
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
