/*
 * Toggles this object's AudioSource on click or tap, pausing it while it plays and calling Play
 * otherwise.
 */
using UnityEngine;

public class RadioBehaviors : MonoBehaviour
{
    void OnMouseDown()
    {
        AudioSource asource = GetComponent<AudioSource>();

        if (asource.isPlaying)
        {
            asource.Pause();
        }
        else
        {
            asource.Play();
        }
    }
}
