/*
 * Fetches the competition list for a fixed location and turns each competition into a cell under
 * one of three parent lists: expired, active or upcoming. Start registers the controller with
 * PullToRefresh and runs the first fetch. A pull calls PulledNowRefresh, which clears the lists
 * and fetches again without the API loading indicator. InstantiateData also clears all three lists
 * before filling them, so each render replaces the previous one.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Network;
using System.Collections;
using Utils;
using AppScenes.Profile.Scripts;

namespace AppScenes.Hub.Scripts.UI.SteekHub.CompitionScreen
{
    public class CompetitionScreenController : CommonScrollable, IPullToRefreshListener
    {
        [Header("UI References")]
        [SerializeField] private GameObject activeListHeaderPrefab;
        [SerializeField] private GameObject nextListHeaderPrefab;
        [SerializeField] private GameObject experiedListHeaderPrefab;
        [SerializeField] private GameObject listItemPrefab;

        [SerializeField] private GameObject leaderboardScreen;
        
        public PullToRefresh PullToRefreshScript;
        
        void Start()
        {
            PullToRefreshScript.Listener = this;
            StartCoroutine(GetCompetitionData());
        }
        IEnumerator GetCompetitionData(bool showApiLoadingIndicator = true)
        {
            // API.FetchCompetitions fills this list in place; InstantiateData reads it only after
            // the yield, once the fetch coroutine has finished.
            List<Competition> _competitiondata = new List<Competition>();
            Seek.Telemetry.Location location = new Seek.Telemetry.Location();
            location.latitude = 40.4279;
            location.longitude = -111.8919;
            yield return API.FetchCompetitions(_competitiondata, location, showApiLoadingIndicator);
            InstantiateData(_competitiondata);
        }
        public void InstantiateData(List<Competition> list)
        {
            DestoryAllItems(experiedListHeaderPrefab);
            DestoryAllItems(activeListHeaderPrefab);
            DestoryAllItems(nextListHeaderPrefab);
            for (int i = 0; i < list.Count; i++)
            {

                System.TimeSpan difference_start = list[i].GetStartDifference();
                System.TimeSpan difference_end = list[i].GetEndDifference();
                GameObject go = Instantiate(listItemPrefab);
                // The first matching branch wins. A non-positive end difference puts the cell
                // under expired even if its start difference is also non-positive; otherwise a
                // non-positive start difference means active, and anything else goes to the
                // upcoming list.
                if (difference_end.TotalSeconds <= 0)
                {
                    go.transform.SetParent(experiedListHeaderPrefab.transform);
                }
                else if (difference_start.TotalSeconds <= 0)
                {
                    go.transform.SetParent(activeListHeaderPrefab.transform);
                }
                else if (difference_start.TotalSeconds >= 0)
                {
                    go.transform.SetParent(nextListHeaderPrefab.transform);
                }


                if (go != null)
                {
                    // SetParent keeps the world transform by default, so the parent's scale would
                    // otherwise carry into the cell; resetting to one makes the cell match the
                    // list.
                    go.transform.localScale = Vector3.one;
                    go.GetComponent<CompetetionCellView>().UpdateData(list[i]);
                }

            }
        }
        public void DestoryAllItems(GameObject parent)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // the transform does not disturb the loop; the child at sibling index 0 is always
            // kept.
            foreach (Transform child in parent.transform)
            {
                if(child.GetSiblingIndex() != 0)
                Destroy(child.gameObject);
            }
        }
        public IEnumerator PulledNowRefresh()
        {
            DestoryAllItems(experiedListHeaderPrefab);
            DestoryAllItems(activeListHeaderPrefab);
            DestoryAllItems(nextListHeaderPrefab);
            yield return GetCompetitionData(false);
        }

        public void DisableLeaderboardScreen()
        {
            NavigationBar.GetInstance().ShowHeaderBar(true, false);
            leaderboardScreen.SetActive(false);
        }
    }
}
