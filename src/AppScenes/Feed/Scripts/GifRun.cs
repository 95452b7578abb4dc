using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AppScenes.Feed.Scripts
{
    /// <summary>
    /// Plays the GIF at a URL in this object's RawImage: its frames, decoded with StbImageSharp, are shown
    /// in turn for their delays, looping. A failed download or bytes that are not a GIF leave the RawImage
    /// as it was.
    /// </summary>
    public class GifRun : MonoBehaviour
    {
        public void SetGifUrl(string url)
        {
            StartCoroutine(Play(url));
        }

        private IEnumerator Play(string url)
        {
            var frames = new List<Texture2D>();
            var delays = new List<float>();
            using (var request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                try
                {
                    var stream = new MemoryStream(request.downloadHandler.data);
                    foreach (var frame in ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha))
                    {
                        frames.Add(ToTexture(frame));
                        delays.Add(frame.DelayInMs / 1000f);
                    }
                }
                catch (Exception)
                {
                    // Not a GIF the decoder reads: the frames decoded so far, if any, are shown.
                }
            }

            var rawImage = GetComponent<RawImage>();
            for (var i = 0; frames.Count > 0; i = (i + 1) % frames.Count)
            {
                rawImage.texture = frames[i];
                yield return new WaitForSeconds(delays[i]);
            }
        }

        /// <summary>The decoder reuses its buffer from frame to frame, so each frame is copied; its rows run
        /// top-down, a texture's bottom-up.</summary>
        private static Texture2D ToTexture(AnimatedFrameResult frame)
        {
            var pixels = new Color32[frame.Width * frame.Height];
            for (var y = 0; y < frame.Height; y++)
            {
                for (var x = 0; x < frame.Width; x++)
                {
                    var i = (y * frame.Width + x) * 4;
                    pixels[(frame.Height - 1 - y) * frame.Width + x] =
                        new Color32(frame.Data[i], frame.Data[i + 1], frame.Data[i + 2], frame.Data[i + 3]);
                }
            }
            var texture = new Texture2D(frame.Width, frame.Height);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }
    }
}
