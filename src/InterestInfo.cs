/*
 * Shows one interest's name in a text label through ShowData.
 */
using UnityEngine;
using UnityEngine.UI;

public class InterestInfo : MonoBehaviour
{

    [SerializeField]
    private Text nameOfItem;
    [SerializeField]
    private Button clickToAdd;
    private bool state = false;

    public void ShowData(string text)
    {
        nameOfItem.text = text;
    }

    void ToggleInterests(bool state)
    {

    }
}
