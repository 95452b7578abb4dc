/*
 * Lets the signed-in user pick interests from the full list fetched from the server. Interests the
 * user does not have yet appear as buttons in the choose area, and the user's own interests appear
 * in a second area. Tapping one moves it across by editing the user's interest ids, then rebuilds
 * both areas and saves the list. Both areas are laid out in rows of instantiated nextPanel
 * objects. The same component also toggles the profile edit panel and pushes a name and picture
 * into ProfileData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Assets.Scripts.Network;

public class ProfileInterestManager : MonoBehaviour {


    private Interests interests;
    /// <summary>
    /// Every interest fetched from the server; used to look up names by id.
    /// </summary>
    private List<Interest> possibleInterests = new List<Interest>();
    /// <summary>
    /// Candidates for the choose area, sorted by name at start; those the user already has are
    /// skipped when drawn.
    /// </summary>
    private List<Interest> chooseInterests = new List<Interest>();
    [SerializeField]
    GameObject nextPanel;
    [Header("Your Interests")]
    [SerializeField]
    GameObject yourInterestParent;
    [SerializeField]
    GameObject interestItem_Your;
    [Header("Choose Interests")]
    [SerializeField]
    GameObject chooseInterestParent;
    [SerializeField]
    GameObject interestItem_Choose;
    //Profile information
    [Header("Profile")]
    [SerializeField]
    ProfileData profile;
    [SerializeField]
    GameObject profileEdit;

    bool alreadyExists = false;
    private Sprite userImage;

    private User user;

    void Start() {
        user = CurrentUser.GetUser();
        StartCoroutine(InitializeInterests());
    }
    private IEnumerator InitializeInterests() {
        // GetAllInterests fills the list passed in.
        yield return API.GetAllInterests(possibleInterests);

        for (int i = 0; i < possibleInterests.Count; i++) {
            chooseInterests.Add(possibleInterests[i]);
        }

        // Sorts by name with string.CompareTo, which compares using the current culture.
        chooseInterests.Sort(
            delegate (Interest a, Interest b) {
                return a.name.CompareTo(b.name);
            }
        );
        // Both areas are drawn only after the fetch, because both look up names in the fetched
        // list.
        FillChooseInterestData();
        FillYourInterestData();

    }

    private void FillChooseInterestData() {
        DestroyChilds(chooseInterestParent);
        GameObject nextPanelInst = Instantiate(nextPanel);
        nextPanelInst.transform.SetParent(chooseInterestParent.transform);
        nextPanelInst.transform.localScale = Vector3.one;
        // Counts characters in the current row. Once adding a name brings the count to 10 or more,
        // a new row starts, that name becomes its first item, and the count resets to 0. For
        // example, Art (3) and Music (5) make 8; Sports (6) would make 14, so Sports opens a new
        // row.
        int widthChecker = 0;
        for (int i = 0; i < chooseInterests.Count; i++) {
            // Skips interests whose id is already in the user's list, so no interest appears in
            // both areas.
            if (!CurrentUser.GetUser().interests.Contains(chooseInterests[i].id)) {
                string interestName = chooseInterests[i].name;

                widthChecker += interestName.Length;

                if (widthChecker >= 10) {
                    widthChecker = 0;
                    nextPanelInst = Instantiate(nextPanel);
                    nextPanelInst.transform.SetParent(chooseInterestParent.transform);
                    nextPanelInst.transform.localScale = Vector3.one;

                }
                GameObject interestInst = Instantiate(interestItem_Choose);
                interestInst.GetComponent<InterestInfo>().ShowData(chooseInterests[i].name);
                // Copied inside the loop so each button's listener adds its own interest, not the
                // loop's last one.
                Interest interest = chooseInterests[i];
                interestInst.GetComponent<Button>().onClick.AddListener(() => AddYourNewInterest(interest));
                interestInst.transform.SetParent(nextPanelInst.transform);
                interestInst.transform.localScale = Vector3.one;

            }
        }
        // Moves the choose area to the end of its parent's children.
        chooseInterestParent.transform.SetAsLastSibling();
    }

    private void FillYourInterestData() {
        DestroyChilds(yourInterestParent);
        GameObject nextPanelInst = Instantiate(nextPanel);
        nextPanelInst.transform.SetParent(yourInterestParent.transform);
        nextPanelInst.transform.localScale = Vector3.one;
        int widthChecker = 0;
        for (int i = 0; i < CurrentUser.GetUser().interests.Count; i++) {
            int interestId = CurrentUser.GetUser().interests[i];
            // Looks up the name by id in the fetched list.
            string interestName = possibleInterests.Find(x => x.id == interestId).name;
            widthChecker += interestName.Length;

            if (widthChecker >= 10) {
                widthChecker = 0;
                nextPanelInst = Instantiate(nextPanel);
                nextPanelInst.transform.SetParent(yourInterestParent.transform);
                nextPanelInst.transform.localScale = Vector3.one;

            }
            GameObject interestInst = Instantiate(interestItem_Your);
            interestInst.GetComponent<InterestInfo>().ShowData(interestName);
            interestInst.GetComponent<Button>().onClick.AddListener(() => BackToChooseInterest(interestId));
            interestInst.transform.SetParent(nextPanelInst.transform);
            interestInst.transform.localScale = Vector3.one;

        }
        // Forces a canvas layout pass so the rebuilt rows are measured at once.
        Canvas.ForceUpdateCanvases();
    }


    private void AddYourNewInterest(Interest interest) {
        CurrentUser.GetUser().interests.Add(interest.id);
        // Removes by name, so every candidate sharing that name also leaves the choose area.
        chooseInterests.RemoveAll(x => x.name == interest.name);
        FillChooseInterestData();
        FillYourInterestData();
        // Each change is saved straight away.
        StartCoroutine(API.SaveUserInterestData());
    }

    private void BackToChooseInterest(int id) {
        CurrentUser.GetUser().interests.RemoveAll(x => x == id);
        // Removing first avoids a duplicate; the interest returns at the end of the list, not in
        // its sorted place.
        chooseInterests.RemoveAll(x => x.id == id);
        chooseInterests.Add(possibleInterests.Find(x => x.id == id));
        FillChooseInterestData();
        FillYourInterestData();
        StartCoroutine(API.SaveUserInterestData());
    }
    private void DestroyChilds(GameObject parent) {
        Utils.StaticMethodsSeek.ClearListObjects(parent);
    }



    // Profile Data Editing
    public void ProfileEditScreen(bool state) {
        profileEdit.SetActive(state);
    }

    public void UpdatedProfileEditScreen(ProfileScreen profileScreen) {
        profile.profileScreen = profileScreen;
        // Pushes the edited name and picture into the profile display.
        profile.UpdateProfileData();
    }
    public void LoadPreviousUser() {
        // The user's picture, as the edit form loaded it from the user's profile_image.
        userImage = profileEdit.GetComponent<ProfileEditScreenManager>().profileScreen.profileImgeContainer.sprite;
        // Rebuilds the display from the current user's name and the edit form's picture, then
        // writes that picture back to the form.
        ProfileScreen profileScreen = new ProfileScreen(CurrentUser.GetUser().name, userImage);
        profile.profileScreen = profileScreen;
        profile.UpdateProfileData();
        profileEdit.GetComponent<ProfileEditScreenManager>().profileScreen.profileImgeContainer.sprite = userImage;
    }
}
