/*
 * Shows one reward tier from the reward field, which must be set before ShowData is called.
 */
using UnityEngine;
using Seek.Telemetry;
using Newtonsoft.Json;
using Assets.Scripts.Network;
using UnityEngine.UI;
using System.Security.Principal;

namespace AppScenes.Hub.Scripts.UI.SteekHub.CompitionScreen
{
    public class RewardView : MonoBehaviour
    {
        internal Reward reward;

        [Header("Reward View")]
        [SerializeField] private Text title;
        [SerializeField] private Text description;

        public void ShowData()
        {
            // A tier covering a single place shows just that number, e.g. "3"; a tier for places 3
            // to 5 shows "3 - 5".
            if (reward.starting_place == reward.ending_place)
            {
                title.text = reward.starting_place.ToString();
            }else
            {
                title.text = reward.starting_place.ToString() +" - " + reward.ending_place.ToString();
            }

            description.text = reward.reward_description.ToString();
        }
    }
}
