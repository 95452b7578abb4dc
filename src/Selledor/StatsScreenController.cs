/*
 * Builds the stats screen by fetching the current user's personal stats and the global stats. It
 * then fills a personal list, a global list, the level label and an XP progress slider. Start
 * registers with PullToRefresh and runs the first load, and PulledNowRefresh runs it again. Each
 * row is an instance of scrollContent whose GlobalData component shows either a GlobalStats entry
 * or a per-type chest count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Network;
using AppScenes.Profile.Scripts;

namespace Selledor
{  
    public class StatsScreenController : Utils.CommonScrollable, IPullToRefreshListener
    {
        public Text UserName;
        public Text Level;

        [Header("Stats Screen")]
        [SerializeField] private GameObject personalDataScrollParent;
        [SerializeField] private GameObject globalDataScrollParent;
        [SerializeField] private GameObject scrollContent;
        [SerializeField] private Slider slider;
        [SerializeField] private Text sliderValueText;

        public PullToRefresh PullToRefreshScript;

        // Start is called before the first frame update
        void Start()
        {
            PullToRefreshScript.Listener = this;
            StartCoroutine(GetStatsData());
        }

        IEnumerator GetStatsData(bool showApiLoadingIndicator = true)
        {
            PersonalDataRootObject personalDataObject = new PersonalDataRootObject();
            GlobalStatsRootObject globalDataObject = new GlobalStatsRootObject();

            // The two fetches run one after the other, and both lists are cleared only after they
            // finish, so the old rows stay visible while loading.
            yield return API.FetchUserStats(personalDataObject, CurrentUser.GetUser().id, showApiLoadingIndicator);
            yield return API.FetchGlobalStats(globalDataObject, showApiLoadingIndicator);
            UserName.text = CurrentUser.GetUser().nickname;
            DestroyChilds(personalDataScrollParent);
            DestroyChilds(globalDataScrollParent);
            InstantiateData(globalDataObject, personalDataObject);
        }

        public void InstantiateData(GlobalStatsRootObject globalDataObject, PersonalDataRootObject personalData)
        {
            Level.text = personalData.latest_level.level.ToString();
            GameObject goCoin = Instantiate(scrollContent);
            goCoin.transform.SetParent(personalDataScrollParent.transform);
            goCoin.transform.localScale = Vector3.one;
            // Personal totals are wrapped in GlobalStats objects so the same row component and
            // ShowData can display them under a fixed label.
            goCoin.GetComponent<GlobalData>().rootObject = new GlobalStats() { type = "Total Coins", total = personalData.coins_collected };
            goCoin.GetComponent<GlobalData>().ShowData();

            GameObject goxp = Instantiate(scrollContent);
            goxp.transform.SetParent(personalDataScrollParent.transform);
            // SetParent keeps the world scale, so the local scale is reset to match the parent
            // list, as for every row added here.
            goxp.transform.localScale = Vector3.one;
            goxp.GetComponent<GlobalData>().rootObject = new GlobalStats() { type = "Total XP", total = personalData.xp_points };
            goxp.GetComponent<GlobalData>().ShowData();

            GameObject gochest = Instantiate(scrollContent);
            gochest.transform.SetParent(personalDataScrollParent.transform);
            gochest.transform.localScale = Vector3.one;
            gochest.GetComponent<GlobalData>().rootObject = new GlobalStats() { type = "Total Chests Opened", total = personalData.num_chest_opened};
            gochest.GetComponent<GlobalData>().ShowData();

            slider.maxValue = 1;
            slider.minValue = 0;
            // The float casts give a fractional ratio for the 0-to-1 slider: 150 of 600 XP sets
            // 0.25 and the label reads "150/600 XP".
            slider.value = ((float)personalData.towards_next_level / (float)personalData.xp_required);
            sliderValueText.text = personalData.towards_next_level + "/" + personalData.xp_required + " XP";

            for (int i = 0; i < personalData.agg_chest_opened.Count; i++)
            {
                // Only chest types the user has opened at least once get a row.
                if(personalData.agg_chest_opened[i].count > 0)
                {
                    GameObject goPersonalChestOpened = Instantiate(scrollContent);
                    goPersonalChestOpened.transform.SetParent(personalDataScrollParent.transform);
                    goPersonalChestOpened.transform.localScale = Vector3.one;
                    goPersonalChestOpened.GetComponent<GlobalData>().chestOpened = personalData.agg_chest_opened[i];
                    goPersonalChestOpened.GetComponent<GlobalData>().ShowPersonalData();
                }         
            }

            // Every global chest type gets a row; unlike the personal list, no count filter is
            // applied.
            if (globalDataObject.total_chests_opened_by_type.Count > 0)
            {
                for (int i = 0; i < globalDataObject.total_chests_opened_by_type.Count; i++)
                {
                    GameObject go = Instantiate(scrollContent);
                    go.transform.SetParent(globalDataScrollParent.transform);
                    go.transform.localScale = Vector3.one;
                    go.GetComponent<GlobalData>().rootObject = globalDataObject.total_chests_opened_by_type[i];
                    go.GetComponent<GlobalData>().ShowData();
                }
            }
            // Forces an immediate layout pass so the rows just added are sized before the next
            // frame.
            Canvas.ForceUpdateCanvases();
        }

        void DestroyChilds(GameObject parent)
        {
            Utils.StaticMethodsSeek.ClearListObjects(parent);
        }

        public IEnumerator PulledNowRefresh()
        {
            // Passing false suppresses the API loading indicator, which the first load from Start
            // shows by default.
            yield return GetStatsData(false);
        }
    }
}
