/*
 * Shows one leaderboard entry: the caller sets the leaderboard field, then ShowData writes its
 * nickname, score and placement into the three Text fields.
 */
using UnityEngine;
using Seek.Telemetry;
using Newtonsoft.Json;
using Assets.Scripts.Network;
using UnityEngine.UI;

namespace AppScenes.Hub.Scripts.UI.SteekHub.CompitionScreen
{
    public class LeaderboardView : MonoBehaviour
    {
        internal Leaderboard leaderboard;

        [Header("Leaderboard View")]
        [SerializeField] private Text title;
        [SerializeField] private Text value;
        [SerializeField] private Text rank;


        public void ShowData()
        {
            title.text = leaderboard.nickname;
            value.text = leaderboard.score.ToString();
            rank.text = leaderboard.placement.ToString();
        }
    }
}
