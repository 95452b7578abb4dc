/*
 * Shows a message once both puzzle flags are checked. If both are true, the success text appears
 * and the grate unlocks. Otherwise the failure text appears and the experience restarts after ten
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommuterCheckSuccess : MonoBehaviour
{
    [TextArea(3, 10)]
    [SerializeField] private string _successMessage;
    [TextArea(3, 10)]
    [SerializeField] private string _failureMessage;
    [SerializeField] private Text _text;
    [SerializeField] private PickupInteractionBehaviour _lockedGrate;
  
    public void CheckSuccess()
    {
        _text.gameObject.SetActive(true);
        var flags = FindObjectOfType<ArExperienceState>().Flags;
        if(flags["NameSolutionCorrect"] && flags["BagSolutionCorrect"])
        {
            _text.text = _successMessage;
            _lockedGrate.SetLock(false);
        }
        else
        {
            _text.text = _failureMessage;
            // The grate stays locked on failure, so the only way forward is the restart.
            FindObjectOfType<ArExperienceController>().RestartExperienceAfter(10f);
        }
    }
}
