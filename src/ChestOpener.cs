/*
 * Opens the chest on the first click or tap by playing the parent Animator's Take 001 state and
 * the parent audio, then ends the AR experience. The flag blocks any later clicks.
 */
using Objects;
using UnityEngine;

public class ChestOpener : MonoBehaviour
{
    public ArPoint ArPoint;
    [SerializeField]
    private bool _canBeOpened = true;

    void OnMouseDown()
    {
        if (!_canBeOpened)
        {
            return;
        }

        _canBeOpened = false;
        // Open Capsule
        GetComponentInParent<Animator>().Play("Take 001");
        GetComponentInParent<AudioSource>().Play();
        ARExperienceManager ARManager = ARExperienceManager.GetInstance();

        ARManager.StartCoroutine(ARManager.EndExperience(true, true));
    }
}
