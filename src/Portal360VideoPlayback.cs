using System.Collections;
using UnityEngine;
using UnityEngine.Video;

public class Portal360VideoPlayback : MonoBehaviour
{
    public string VideoFile;

    private VideoPlayer _videoPlayer;
    private const string ServerRootUrl = "https://storage.example/experiences/";

    /// <summary>
    /// Points the player at VideoFile under the persistent data path, stopping any clip already
    /// playing before the URL is swapped.
    /// </summary>
    private void Start()
    {
        // get device media location
        _videoPlayer = GetComponent<VideoPlayer>();
        if (_videoPlayer.isPlaying)
            _videoPlayer.Stop();
        var deviceVideoFile = Application.persistentDataPath + "/" + VideoFile;
        _videoPlayer.url = deviceVideoFile;
        
        StartCoroutine(PrepareAndPlayVideo());
    }

    private void Update()
    {
    }

    private IEnumerator PrepareAndPlayVideo()
    {
        if (!System.IO.File.Exists(_videoPlayer.url))
        {
            yield return DownloadVideoFile();
        }

        // Playback starts only from the prepareCompleted callback, once preparation has finished.
        _videoPlayer.prepareCompleted += WaitForPrepared;
        
        _videoPlayer.Prepare();
    }

    void WaitForPrepared(VideoPlayer videoPlayer)
    {
        videoPlayer.Play();
    }

    private IEnumerator DownloadVideoFile()
    {
        yield return null;
    }
}
