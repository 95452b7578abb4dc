/*
 * Fills one competition row: name and description go straight into their Text fields, and the icon
 * loads through StaticMethodsSeek.LoadImageFromUrl as a coroutine of this object. Each placement
 * bracket gets its own copy of the reward prefab under rewardListParent, is given its reward and
 * is asked to show it.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Hub.Scripts.UI.SteekHub.CompitionScreen
{
    /// <summary>
    /// One row of the competition list: name, description, icon and one RewardView row per
    /// placement bracket.
    /// </summary>
    public class CompetetionCellView : MonoBehaviour
    {
        [Header("Competition View")]
        [SerializeField] private Text title;
        [SerializeField] private Text description;
        [SerializeField] private Image icon;
        [SerializeField] private GameObject rewardListParent;
        [SerializeField] private GameObject rewardItemPrefab;

        /// <summary>
        /// Each call adds rows and does not remove rows already under rewardListParent.
        /// </summary>
        public void UpdateData(Competition competition)
        {
            title.text = competition.name;
            description.text = competition.description;
            StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(icon, competition.icon_url));
            foreach (Reward reward in competition.placementbracket_set)
            {
                GameObject go = Instantiate(rewardItemPrefab);
                // Passing false keeps the prefab's local position and scale rather than its world
                // position, so the row lays out inside the list.
                go.transform.SetParent(rewardListParent.transform, false);
                RewardView rewardView = go.GetComponent<RewardView>();
                rewardView.reward = reward;
                rewardView.ShowData();
            }
        }
    }
}
