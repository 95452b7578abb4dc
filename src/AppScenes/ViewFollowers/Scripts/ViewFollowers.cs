/*
 * Builds the followers screen from the shared lists of people the current user follows and people
 * following them, with one prefab row per follow. FilterResults destroys every row and reloads
 * both lists. It then shows either all follows or only those matching the navigation bar's search
 * text. Because FilterResults is public, it can rebuild the list again after Start.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Objects;
using UnityEngine;
using Utils;

namespace AppScenes.ViewFollowers.Scripts
{
    public class ViewFollowers : MonoBehaviour
    {
        public GameObject ViewFollowersDataHolder;

        [SerializeField] private GameObject _nothingToSeeHereText;

        private string _searchBarText = string.Empty;

        private List<Follow> _follows = new List<Follow>();

        /// <summary>
        /// Every row created by SetupRow, kept so that ClearList can destroy them before a rebuild.
        /// </summary>
        private List<GameObject> items = new List<GameObject>();

        private void Start()
        {
            // The fetch runs on the navigation bar's object. FilterResults then runs at once on
            // whatever the two shared lists hold, without waiting for the fetch.
            NavigationBar.GetInstance().StartCoroutine(API.FetchFollows(false, false, null));
            FilterResults();
        }

        public void FilterResults()
        {
            ClearList();
            _follows.AddRange(StaticMethodsSeek.PeopleCurrentUserFollows);
            _follows.AddRange(StaticMethodsSeek.PeopleCurrentlyFollowingUser);


            NavigationBar navigationBar = NavigationBar.GetInstance();
            if (navigationBar != null)
            {
                // Without a navigation bar the previous search text is kept. Empty text shows
                // every follow.
                _searchBarText = navigationBar._inputFieldSearch.text;
            }

            if (_searchBarText.Length > 0)
            {
                // Case-insensitive substring match on the name or nickname of either side of the
                // follow. A missing (null) name or nickname matches nothing.
                IEnumerable<Follow> query = _follows.Where(follow =>
                {
                    return (follow.target.name ?? string.Empty).ToLower().Contains(_searchBarText.ToLower())
                           || (follow.target.nickname ?? string.Empty).ToLower().Contains(_searchBarText.ToLower())
                           || (follow.user.name ?? string.Empty).ToLower().Contains(_searchBarText.ToLower())
                           || (follow.user.nickname ?? string.Empty).ToLower().Contains(_searchBarText.ToLower());
                });
                SetupFilteredTable(query);
            }
            else
            {
                SetupTable(_follows);
            }
        }

        private void SetupFilteredTable(IEnumerable<Follow> followers)
        {
            foreach (Follow item in followers)
            {
                SetupRow(item);
            }
        }

        private void SetupTable(List<Follow> followers)
        {
            foreach (Follow item in followers)
            {
                SetupRow(item);
            }
        }

        private void ClearList()
        {
            _follows.Clear();
            Debug.Log("This should log");
            foreach (GameObject item in items)
            {
                Destroy(item);
            }
            items.Clear();
        }

        private void SetupRow(Follow item)
        {
            // The template may be inactive, so each copy is activated before LayoutCell fills it.
            // SetParent with false keeps the row's local layout values.
            GameObject cell = Instantiate(ViewFollowersDataHolder, transform);
            cell.SetActive(true);
            cell.GetComponent<ViewFollowPrefabScript>().LayoutCell(item);
            items.Add(cell);

            if (cell != null)
            {
                cell.transform.SetParent(this.gameObject.transform, false);
            }
        }
    }
}
