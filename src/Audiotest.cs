/*
 * Same per-URL play toggle as AudioRun, with only a play icon and debug logging. Here the global
 * listener is unpaused and set to full volume on every click rather than after a download. Click
 * adds an AudioSource and starts DownloadAndPlay for a new URL, and for a known URL flips its flag
 * and pauses or resumes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Assets.Scripts.Animations;
using Assets.Scripts.Input;
using UnityEngine.EventSystems;


public class Audiotest : MonoBehaviour
{

    public Text audioUrl;
    public GameObject playIcon;
    Dictionary<string, bool> audioPlayerState = new Dictionary<string, bool>();
    Dictionary<string, AudioSource> audioPlayerInstances = new Dictionary<string, AudioSource>();
    // Use this for initialization
    void Start()
    {

    }
    System.Collections.IEnumerator DownloadAndPlay(string url, AudioSource audioPlay)
    {
        // Registered before the first yield, so a click arriving during the download finds the
        // source.
        audioPlayerInstances.Add(url, audioPlay);
        WWW www = new WWW(url);
        yield return www;
        audioPlay.clip = www.GetAudioClipCompressed();
        www.Dispose();
        // A click during the download paused it, so the clip waits for the next click.
        if (audioPlayerState[url])
        {
            audioPlay.Play();
        }
    }
    public void Click()
    {
        // Runs on every click before any state change, affecting all scene audio.
        AudioListener.pause = false;
        AudioListener.volume = 1f;
        string url = audioUrl.text;
        if (audioPlayerState.ContainsKey(url))
        {
            audioPlayerState[url] = !audioPlayerState[url];
        }
        else
        {
            playIcon.SetActive(false);
            audioPlayerState.Add(url, true);
            Debug.Log(url);
            // Each new URL adds another AudioSource component to this GameObject, and none is
            // removed here.
            AudioSource audioPlay = gameObject.AddComponent<AudioSource>();
            StartCoroutine(DownloadAndPlay(url, audioPlay));
            // The first click stops here, and playback starts in the coroutine once the clip has
            // loaded.
            return;
        }
        bool isPlay = audioPlayerState[url];
        AudioSource audioTarget = audioPlayerInstances[url];
        if (isPlay == false)
        {
            audioTarget.Pause();
            Debug.Log("paused");
            playIcon.SetActive(true);
        }
        else if (isPlay == true)
        {
            audioTarget.Play();
            Debug.Log("play");
            playIcon.SetActive(false);
        }
    }
}
