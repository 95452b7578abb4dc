/*
 * Toggles playback of an audio URL read from a Text, downloading it on the first click. Click
 * keeps a play flag and an AudioSource per URL in two dictionaries. The first click for a URL adds
 * a source, marks it playing and starts DownloadAndPlay, and later clicks flip the flag and pause
 * or resume. The loading, playing and playIcon objects show which of these states is current.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AudioRun : MonoBehaviour
{

    public Text audioUrl;
    public GameObject loading;
    public GameObject playing;
    public GameObject playIcon;
    /// <summary>
    /// Keyed by the URL text at click time, so a new URL gets its own AudioSource on this
    /// GameObject.
    /// </summary>
    Dictionary<string, bool> audioPlayerState = new Dictionary<string, bool>();
    Dictionary<string, AudioSource> audioPlayerInstances = new Dictionary<string, AudioSource>();
    // Use this for initialization
    void Start()
    {

    }
    System.Collections.IEnumerator DownloadAndPlay(string url, AudioSource audioPlay)
    {
        // Added before the first yield, so the source is already registered when StartCoroutine
        // returns to Click.
        audioPlayerInstances.Add(url, audioPlay);
        WWW www = new WWW(url);
        yield return www;
        audioPlay.clip = www.GetAudioClipCompressed();
        www.Dispose();
        // Sets the global listener state, so this affects all audio in the scene, not just this
        // clip.
        AudioListener.pause = false;
        AudioListener.volume = 1f;
        loading.SetActive(false);
        // A click during the download paused it, so the clip waits for the next click.
        if (audioPlayerState[url])
        {
            audioPlay.Play();
            playing.SetActive(true);
        }
    }
    public void Click()
    {
        string url = audioUrl.text;
        if (audioPlayerState.ContainsKey(url))
        {
            // Each later click inverts the flag: true to false pauses, false to true resumes.
            audioPlayerState[url] = !audioPlayerState[url];
        }
        else
        {
            loading.SetActive(true);
            playIcon.SetActive(false);
            audioPlayerState.Add(url, true);
            AudioSource audioPlay = gameObject.AddComponent<AudioSource>();
            StartCoroutine(DownloadAndPlay(url, audioPlay));
            // The first click returns here, and the coroutine decides whether to play once the
            // clip arrives.
            return;
        }
        bool isPlay = audioPlayerState[url];
        AudioSource audioTarget = audioPlayerInstances[url];
        if (isPlay == false)
        {
            audioTarget.Pause();
            playIcon.SetActive(true);
            playing.SetActive(false);
        }
        else if (isPlay == true)
        {
            audioTarget.Play();
            playIcon.SetActive(false);
            playing.SetActive(true);
        }
    }
}
