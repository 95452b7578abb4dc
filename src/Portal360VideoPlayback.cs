/*
 * Plays a 360 video from the app's persistent data folder, downloading it there first when the
 * file is absent. Start points the player at the local path. A coroutine then waits for any
 * download to finish before preparing, and playback begins from the prepared callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

public class Portal360VideoPlayback : MonoBehaviour
{
    public string VideoFile;

    private VideoPlayer _videoPlayer;
    private const string ServerRootUrl = "https://storage.example/experiences/";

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
        // The player's url holds a plain file path here, so File.Exists can test it directly.
        if (!System.IO.File.Exists(_videoPlayer.url))
        {
            yield return DownloadVideoFile();
        }

        // The handler is attached before Prepare so the completion event cannot be missed.
        _videoPlayer.prepareCompleted += WaitForPrepared;
        
        _videoPlayer.Prepare();
    }

    void WaitForPrepared(VideoPlayer videoPlayer)
    {
        videoPlayer.Play();
    }

    /// <summary>
    /// Fetches VideoFile from the experiences' storage into the player's file; a failed download leaves
    /// no file behind, so the next start tries again.
    /// </summary>
    private IEnumerator DownloadVideoFile()
    {
        var request = UnityWebRequest.Get(ServerRootUrl + VideoFile);
        request.downloadHandler = new DownloadHandlerFile(_videoPlayer.url);
        // The coroutine resumes only when the transfer has finished or failed, so preparation
        // waits for it.
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogError("Portal360VideoPlayback: " + VideoFile + " could not be downloaded: " + request.error);
            System.IO.File.Delete(_videoPlayer.url);
        }
        request.Dispose();
    }
}
