using System.Collections.Generic;
using UnityEngine;

/*
    The ArExperienceState class contains state information for an AR experience.
    It is used by the ArTriggerEvaluator class to keep track of the state of the
    AR experience.
 */
public class ArExperienceState : MonoBehaviour
{
    /// <summary>
    /// These are null until Start runs, so calls made earlier throw.
    /// </summary>
    public Dictionary<string, bool> Flags;
    public Dictionary<string, int> Counters;

    /// <summary> This method is called by the Unity Engine when the script instance is being loaded. </summary>
    private void Start()
    {
        ResetData();
    }

    /// <summary> 
    /// Records that a specific event that has happened (flag is true). 
    /// i.e. the correct AR image has just been scanned.
    /// </summary>
    /// <param name="key"> The name of the event. </param>
    public void SetFlagTrue(string key)
    {
        // The indexer adds a missing key or overwrites an existing one, so no registration is
        // needed.
        Flags[key] = true;
    }

    /// <summary> 
    /// Records that a specific event that has not happened (flag is false).
    /// </summary>
    /// <param name="key"> The name of the event. </param>
    public void SetFlagFalse(string key)
    {
        // The user may have lost tracking on a previously tracked image we need to
        // set the flag for this image to not tracked
        Flags[key] = false;
    }

    /// <summary> 
    /// Records that a specific event has occurred (counter incremented). 
    /// i.e. a new AR marker has been detected.
    /// </summary>
    /// <param name="key"> The name of the event. </param>
    public void IncrementCounter(string key)
    {
        // Initialize to Zero if it doesnt exits.
        if (!Counters.ContainsKey(key))
        {
            // A new key therefore reads 1 after its first increment.
            Counters[key] = 0;
        }

        // Increment the counter
        Counters[key] = Counters[key] + 1;
    }

    /// <summary> 
    /// Called when the ArExperience is restarted to reset all the flags and counters. 
    /// </summary>
    public void ResetData()
    {
        // This creates new dictionaries rather than clearing the old ones, so any outside
        // reference to the old ones keeps the old values.
        Flags = new Dictionary<string, bool>();
        Counters = new Dictionary<string, int>();
    }
}
