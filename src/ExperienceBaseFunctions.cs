using UnityEngine;
using TMPro;

/*
    The ExperienceBaseFunctions class contains public methods that are called by the a button,
    to end the experience.
 */
public class ExperienceBaseFunctions : MonoBehaviour
{

    // Start is called before the first frame update.
    void Start()
    {
    }

    // Update is called once per frame.
    void Update()
    {
    }

    // Called when the End Experience Button is pressed, 
    // we call the EndExperience Coroutine immediately after.
    public void EndExperience()
    {
        // This ends the experience with no delay and passes false as the second argument, unlike
        // ArExperienceController.
        StartCoroutine(ARExperienceManager.GetInstance().EndExperience(true, false));
    }
}
