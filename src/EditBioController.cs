/*
 * Keeps a bio input within MaxBioCharacters and shows how many characters are left. Start and
 * every value change both run CalcRemainingCount, which also cuts overlong text. Saving sends the
 * bio and returns to the previous screen.
 */
using Assets.Scripts.Network;
using UnityEngine;
using UnityEngine.UI;

public class EditBioController : MonoBehaviour
{

    public InputField BioText;
    public Text RemainingCountText;
    public int MaxBioCharacters;
    private NavigationBar _navBar;

    private void Start()
    {
        if (_navBar == null)
            _navBar = NavigationBar.GetInstance();
        CalcRemainingCount(BioText.text.Length);
        BioText.ActivateInputField();
    }

    public void OnClickSave()
    {
        // Started on the nav bar, so the save outlives this scene.
        _navBar.StartCoroutine(API.SaveUserProfileData(bio: BioText.text));
        _navBar.NavigateBack();
    }

    public void OnValueChanged(string text)
    {
        CalcRemainingCount(text.Length);
    }

    void CalcRemainingCount(int curCount)
    {
        int remainingCount = MaxBioCharacters - curCount;
        if (remainingCount < 0)
        {
            // For example, with MaxBioCharacters 10 and 13 characters typed, remaining is -3. The
            // text is cut to its first 10 characters and remaining is recomputed as 0, so the
            // label never shows a negative count.
            BioText.text = BioText.text.Substring(0, MaxBioCharacters);
            remainingCount = MaxBioCharacters - BioText.text.Length;
        }
        RemainingCountText.text = remainingCount.ToString();
    }
}
