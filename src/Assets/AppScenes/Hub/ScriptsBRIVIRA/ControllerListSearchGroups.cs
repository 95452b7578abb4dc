/*
 * Shows pages of groups as rows and fetches the next page as the user nears the bottom.
 * LoadNewSearchResults clears or appends, then sorts and ranks the page, and SetGroups creates one
 * RowItemScript row per group. Scrolling triggers GetNextGroups, which follows the page's next
 * link and appends through the same path.
 */
using System.Collections;
using System.Collections.Generic;
using AppScenes.Hub.ScriptsBRIVIRA;
using Assets.Scripts.Network;
using Objects;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Assets.AppScenes.Hub.ScriptsBRIVIRA
{
	public class ControllerListSearchGroups : MonoBehaviour
	{
		private List<BRIVIRAGroup> _groups;

		/// <summary>
		/// Holds the page's next link; empty or whitespace means there are no more pages to fetch.
		/// </summary>
		private string _nextSetOfGroupsUrl = string.Empty;

		[SerializeField]
		private GameObject _rowItem; 

		[SerializeField] 
		private GameObject _noItemsText;

		private BoolWrapper _alreadyRunningChecker;

		[SerializeField]
		private ScrollRect _scroll;

		/// <summary>
		/// Last row created. It stays null until the first non-empty page, which keeps
		/// OnScrollChange from fetching.
		/// </summary>
		private GameObject _bottomFeedItem;

		private void Awake()
		{
			_alreadyRunningChecker = new BoolWrapper();

			if (_scroll != null)
			{
				this._scroll.onValueChanged.AddListener(OnScrollChange);
			}
		}

		public IEnumerator LoadNewSearchResults(BRIVIRAGroupPage briviRaGroupPage, bool clearListNewSearch = true)
		{
			if (clearListNewSearch)
			{
				StaticMethodsSeek.ClearListObjects(gameObject);
			}

			_nextSetOfGroupsUrl = briviRaGroupPage.next;

			// Sorting covers only this page. Example: with 10 rows shown, an appended page of 5
			// gets ranks 11 to 15. An empty appended page leaves the no-items text as it was.
			if (briviRaGroupPage.results.Count > 0)
			{
				_noItemsText.SetActive(false);

				// Highest points first; SetGroups then writes each group's rank as its position
				// in the whole list, so an appended page goes on from the rows already shown.
				briviRaGroupPage.results.Sort((x, y) => y.points.CompareTo(x.points));

				yield return SetGroups(briviRaGroupPage, clearListNewSearch ? 0 : transform.childCount);
			}
			else if (clearListNewSearch)
			{
				_noItemsText.SetActive(true);
			}
		}

		private IEnumerator SetGroups(BRIVIRAGroupPage briviRaGroupPage, int rowsShown)
		{
			for (int row = 0; row < briviRaGroupPage.results.Count; row++)
			{
				GameObject rowItemObject = Instantiate(_rowItem);

				briviRaGroupPage.results[row].rank = rowsShown + row + 1;

				rowItemObject.GetComponent<RowItemScript>().SetUi(briviRaGroupPage.results[row], rowsShown + row + 1);

				rowItemObject.transform.SetParent(transform, false);

				if (row == briviRaGroupPage.results.Count - 1)
				{
					_bottomFeedItem = rowItemObject;
				}
			}

			yield break;
		}

		private void OnScrollChange(Vector2 vector)
		{
			if (_bottomFeedItem == null || _alreadyRunningChecker.AlreadyRunning) {
				return;
			}

			// Example: a bottom row at y -2400 gives 2400, so a fetch starts once the content's y
			// passes 1800. Scrolls are ignored while the checker reports a fetch already running.
			float listLeftInAbsValue = Mathf.Abs(_bottomFeedItem.transform.localPosition.y);

			float localPositionCurrentY = gameObject.transform.localPosition.y;

			if (!(localPositionCurrentY > listLeftInAbsValue - 600)) {
				return;
			}

			StartCoroutine(
				StaticMethodsSeek.RunIEnumeratorWithCheck(GetNextGroups(), _alreadyRunningChecker));
		}

		private IEnumerator GetNextGroups()
		{
			if (_nextSetOfGroupsUrl.ThisStringIsNullOrWhiteSpace())
			{
				yield break;
			}

			BoolWrapper successChecker = new BoolWrapper();
			BRIVIRAGroupPage nextBRIVIRAGroupPage = new BRIVIRAGroupPage();

			yield return API.FetchNextGroups(_nextSetOfGroupsUrl, nextBRIVIRAGroupPage, successChecker);

			// On failure the stored link is kept, so the next qualifying scroll retries the same
			// page.
			if (!successChecker.WasSuccessful)
			{
				yield break;
			}

			_nextSetOfGroupsUrl = nextBRIVIRAGroupPage.next;

			yield return LoadNewSearchResults(nextBRIVIRAGroupPage, false);
		}
	}
}
