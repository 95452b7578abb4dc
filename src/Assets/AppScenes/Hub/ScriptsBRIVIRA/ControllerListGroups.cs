/*
 * Lists groups sorted by points with infinite scroll, keeps a header of joined groups and runs
 * group searches. Start renders the cached group page, calls API.FetchGroups, warns when no joined
 * group is set, then renders the cache again. Scrolling near the last row loads the page at
 * _nextSetOfGroupsUrl and appends it, with ranks continuing from the rows already shown; each
 * rendered page replaces that URL. Join and leave events come in through GroupJoinChangeResetList,
 * which updates the header rows through ControllerListJoinedGroups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using AppScenes.Hub.ScriptsBRIVIRA;
using CustomUI;
using Objects;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;

namespace Assets.AppScenes.Hub.ScriptsBRIVIRA
{
    public class ControllerListGroups : MonoBehaviour
    {
        [SerializeField] private GameObject _rowItem;
        [SerializeField] private GameObject _noItemsText;
        [SerializeField] private GameObject _header;
        [SerializeField] private GameObject _headerContent;
        [SerializeField] private GameObject _searchList;
        [SerializeField] private ControllerListJoinedGroups _controllerListJoinedGroups;
        [SerializeField] private ControllerListSearchGroups _controllerListSearchGroups;
        [SerializeField] private ScrollRect _scroll;

        private static ControllerListGroups _curControllerListGroups;
        private List<BRIVIRAGroup> _groupsJoined;
        private string _nextSetOfGroupsUrl = string.Empty;
        /// <summary>
        /// Keeps a second next-page load from starting while one is running;
        /// _alreadySearchingChecker does the same for searches.
        /// </summary>
        private BoolWrapper _alreadyRunningChecker;
        private BoolWrapper _alreadySearchingChecker;
        /// <summary>
        /// Last row of the most recently rendered page; OnScrollChange measures the scroll position
        /// against it.
        /// </summary>
        private GameObject _bottomFeedItem;

        private void Awake()
        {
            _alreadyRunningChecker = new BoolWrapper();
            _alreadySearchingChecker = new BoolWrapper();
            // Seeding the next-page URL from the cache lets scrolling continue from where the
            // cached page ended.
            if (StaticMethodsSeek.BRIVIRAGroupPageCache != null)
            {
                _nextSetOfGroupsUrl = StaticMethodsSeek.BRIVIRAGroupPageCache.next;
            }

            // Cleared so that the check after FetchGroups in GetGroups finds a joined group only
            // if one is set after this point.
            StaticMethodsSeek.CurrentJoinedGroup = null;

            if (_scroll != null)
            {
                _scroll.onValueChanged.AddListener(OnScrollChange);
            }
        }

        void Start()
        {
            StartCoroutine(GetGroups());

            // The singleton is set after the coroutine starts; an older instance's GameObject is
            // destroyed immediately, as in ControllerListJoinedGroups.
            if (_curControllerListGroups != null && _curControllerListGroups != this)
            {
                DestroyImmediate(_curControllerListGroups.gameObject);
                _curControllerListGroups = this;
            }

            if (_curControllerListGroups == null)
            {
                _curControllerListGroups = this;
            }
        }

        public static ControllerListGroups GetInstance()
        {
            return _curControllerListGroups;
        }

        IEnumerator GetGroups()
        {
            // The cached page is shown first so the list is filled before the network call
            // returns; the second SetGroupsUp reads the cache again after the fetch and clears the
            // first rows.
            yield return SetGroupsUp(StaticMethodsSeek.BRIVIRAGroupPageCache);
            yield return API.FetchGroups();
            if (StaticMethodsSeek.CurrentJoinedGroup == null)
            {
                StartCoroutine(Dialog.Show(null, "Oops!",
                    "Looks like you're not apart of a group yet! Join one now!", string.Empty, string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, false, false,
                    true));
            }
            yield return SetGroupsUp(StaticMethodsSeek.BRIVIRAGroupPageCache);
        }

        private IEnumerator GetNextGroups()
        {
            // With no next URL there is no further page, so nothing is fetched.
            if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_nextSetOfGroupsUrl))
            {
                yield break;
            }
            BoolWrapper successChecker = new BoolWrapper();
            BRIVIRAGroupPage nextBRIVIRAGroupPage = new BRIVIRAGroupPage();
            yield return API.FetchNextGroups(_nextSetOfGroupsUrl, nextBRIVIRAGroupPage, successChecker);

            if (!successChecker.WasSuccessful)
            {
                yield break;
            }
            // An appended page keeps the existing rows and header and never shows the no-items
            // text, even when it comes back empty.
            yield return SetGroupsUp(nextBRIVIRAGroupPage, false, false, false);
        }

        private IEnumerator SetGroupsUp(BRIVIRAGroupPage briviRaGroupPage, bool shouldSetupHeader = true, bool showNoItemsText = true, bool clearOutList = true)
        {
            if (clearOutList)
            {
                StaticMethodsSeek.ClearListObjects(gameObject);
            }

            if (briviRaGroupPage != null && briviRaGroupPage.results.Count > 0)
            {
                _noItemsText.SetActive(false);
                // Sorts by points in descending order, but only within this page, so an appended
                // page is not merged with rows already shown.
                briviRaGroupPage.results.Sort((BRIVIRAGroup x, BRIVIRAGroup y) => y.points.CompareTo(x.points));
                // Ranks start at 1 after a clear; when appending, they continue from the current
                // child count.
                yield return SetGroups(briviRaGroupPage, clearOutList ? 0 : transform.childCount);                

                if (shouldSetupHeader)
                {
                    yield return SetGroupsJoinedHeader();
                }
            }
            else if (showNoItemsText)
            {
                _noItemsText.SetActive(true);
            }
        }

        IEnumerator SetGroups(BRIVIRAGroupPage briviRaGroupPage, int rowsShown)
        {
            // Each rendered page sets the URL the scroll handler fetches next. For example, with
            // 20 rows shown, a page of 10 groups gets ranks 21 to 30.
            _nextSetOfGroupsUrl = briviRaGroupPage.next;
            for (int i = 0; i < briviRaGroupPage.results.Count; i++)
            {
                GameObject rowItemObject = Instantiate(_rowItem);
                // Rank is the 1-based position in the whole list: an appended page goes on from the
                // rows already shown.
                briviRaGroupPage.results[i].rank = (rowsShown + i + 1);
                rowItemObject.GetComponent<RowItemScript>().SetUi(briviRaGroupPage.results[i], (rowsShown + i + 1));
                rowItemObject.transform.SetParent(transform, false);
                {
                    if (i == briviRaGroupPage.results.Count - 1)
                    {
                        _bottomFeedItem = rowItemObject;
                    }
                }
            }
            yield break;
        }

        private IEnumerator SetGroupsJoinedHeader()
        {
            // The header is built from the cached page, not the page just rendered, and joined
            // groups are ordered by the rank SetGroups gave them.
            _groupsJoined = StaticMethodsSeek.BRIVIRAGroupPageCache.results.Where(group => group.joined).ToList();
            _groupsJoined.Sort((BRIVIRAGroup x, BRIVIRAGroup y) => x.rank.CompareTo(y.rank));
            // With no joined groups, the header's visibility and contents are left as they were.
            if (_groupsJoined.Count > 0)
            {
                _header.SetActive(true);
                StaticMethodsSeek.ClearListObjects(_headerContent);
                _controllerListJoinedGroups.SetJoinedGroups(_groupsJoined);
            }
            yield break;
        }

        public void GroupJoinChangeResetList(BRIVIRAGroup group)
        {            
            // On join, the tracked list is reset to hold only this group; on leave, the group is
            // removed from it.
            if (group.joined)
            {
                if (_groupsJoined == null)
                {
                    _groupsJoined = new List<BRIVIRAGroup>();
                }
                else
                {
                    _groupsJoined.Clear();
                }

                _groupsJoined.Add(group);
            }
            else if (_groupsJoined != null)
            {
                _groupsJoined.Remove(group);
            }

            // A hidden header is emptied before it is shown, so old rows do not appear alongside
            // the new one.
            if (!_header.activeSelf)
            {
                _header.SetActive(true);
            StaticMethodsSeek.ClearListObjects(_headerContent);
            }

            if (group.joined)
            {
                _controllerListJoinedGroups.AddToJoinedGroups(group);
            }
            else
            {
                _controllerListJoinedGroups.RemoveFromJoinedGroups(group);                
            }
            // The header hides once the tracked list is empty, for example after leaving the only
            // joined group.
            if (_groupsJoined != null && _groupsJoined.Count <= 0)
            {
                _header.SetActive(false);
            }
        }

        private void OnScrollChange(Vector2 vector)
        {
            if (_bottomFeedItem == null || _alreadyRunningChecker.AlreadyRunning || StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(_nextSetOfGroupsUrl))
            {
                return;
            }
            // The content's y is compared with the last row's depth minus 600. With the last row
            // at y -2400 and the content at y 1900, 1900 > 1800, so the next page loads.
            float yPointOfBottomFeedItem = System.Math.Abs(_bottomFeedItem.transform.localPosition.y);
            float yPointOfBottomOfScrollableContent = gameObject.transform.localPosition.y;
            if (yPointOfBottomOfScrollableContent > yPointOfBottomFeedItem - 600)
            {
                // The checker tested in the guard above is passed along with the load.
                StartCoroutine(StaticMethodsSeek.RunIEnumeratorWithCheck(GetNextGroups(), _alreadyRunningChecker));
            }
        }

        public void SearchForGroup(string searchString)
        {
            Debug.Log("I am in SearchForGroup");
            // A blank query hides the search results instead of searching.
            if (StaticMethodsSeek.ThisStringIsNullOrWhiteSpace(searchString))
            {
                _searchList.SetActive(false);
                return;
            }

            StartCoroutine(StaticMethodsSeek.RunIEnumeratorWithCheck(StartSearching(searchString), _alreadySearchingChecker));
        }

        private IEnumerator StartSearching(string searchString)
        {
            BRIVIRAGroupPage briviRaGroupPage = new BRIVIRAGroupPage();
            BoolWrapper successChecker = new BoolWrapper();
            yield return API.SearchForGroups(briviRaGroupPage, searchString, successChecker);
            // After a failed search, the search list keeps its previous visibility and contents.
            if (!successChecker.WasSuccessful)
            {
                yield break;
            }

            _searchList.SetActive(true);
            yield return _controllerListSearchGroups.LoadNewSearchResults(briviRaGroupPage, true);
        }
    }   
}
