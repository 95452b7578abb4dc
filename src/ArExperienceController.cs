using System.Collections;
using UnityEngine;

/*
    The ArExperienceController class contains public methods that can be called by the ArTriggerActionBehaviour class.
    It's main purpose is to provide a simple interface that can be used to trigger EndExperience and RestartExperience
    coroutines, after a specific time delay.
 */
public class ArExperienceController : MonoBehaviour
{
    // -----------------------------------------------------------------------
    /// <summary> Public interface, ends the experience after a given number of seconds elapses. </summary>
    /// <param name="seconds"> Seconds before this EndExperience coroutine is called. </param>
    public void EndExperienceAfter(float seconds)
    {
        // Each call starts its own coroutine, so two calls schedule two endings. The wait uses
        // scaled time and is dropped if this object is disabled or destroyed first.
        StartCoroutine(EndExperienceCoro(seconds));
    }

    // -----------------------------------------------------------------------
    /// <summary> Public interface, restarts the experience after a given number of seconds elapses. </summary>
    /// <param name="seconds"> Seconds before this RestartExperience coroutine is called. </param>
    public void RestartExperienceAfter(float seconds)
    {
        // As above, repeated calls stack. The restart never happens if this component's GameObject
        // is deactivated before the delay ends.
        StartCoroutine(RestartExperienceCoro(seconds));
    }

    // -----------------------------------------------------------------------
    /// <summary> Ends the experience after a given number of seconds elapses. </summary>
    /// <param name="seconds"> Seconds before this EndExperience coroutine is called. </param>
    private IEnumerator EndExperienceCoro(float seconds)
    {
        // Wait for the given number of seconds
        yield return new WaitForSeconds(seconds);

        // Ends the experience
        yield return ARExperienceManager.GetInstance().EndExperience(true, true);
    }

    // -----------------------------------------------------------------------
    /// <summary> Restarts the experience after a given number of seconds elapses. </summary>
    /// <param name="seconds"> Seconds before this RestartExperience coroutine is called. </param>
    private IEnumerator RestartExperienceCoro(float seconds)
    {
        // Wait for the given number of seconds
        yield return new WaitForSeconds(seconds);

        // Restarts the experience
        yield return ARExperienceManager.GetInstance().RestartExperience();
    }
}
