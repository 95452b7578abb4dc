/*
 * Fills one group row and drives its join and leave buttons against the server API. SetUi binds
 * the row's text, image and button handlers. JoinGroup first leaves any other group held in the
 * shared StaticMethodsSeek.CurrentJoinedGroup, then sends the join. LeaveGroup and
 * LeaveGroupResetButtons clear that shared value only once the server reports success. After every
 * successful change the row updates the group's joined flag and asks ControllerListGroups to
 * rebuild its list.
 */
using System.Collections;
using Assets.AppScenes.Hub.ScriptsBRIVIRA;
using Assets.Scripts.Network;
using Objects;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AppScenes.Hub.ScriptsBRIVIRA
{
	public class RowItemScript : MonoBehaviour
	{
		[SerializeField] private Button _bJoinGroup;

		[SerializeField] private Button _bLeaveGroup;

		[SerializeField] private Image _imGroupPicImage;

		[SerializeField] private Text _tGroupName;

		[SerializeField] private Text _tNumPoints;

		[SerializeField] private Text _tRank;

		[SerializeField] private Text _tNumMembers;
		
		[SerializeField] private GameObject _listOfGroups;

		/// <summary>
		/// Set while a guarded join from the rankless SetUi is running, so repeated taps do not
		/// start a second join.
		/// </summary>
		private bool _joiningGroup;

		private bool _leavingGroup;

		/// <summary>
		/// AddListener appends, so each call adds another pair of handlers. These handlers call
		/// JoinGroup and LeaveGroup with no busy flag. A group already marked joined also becomes
		/// the shared current group here.
		/// </summary>
		public void SetUi(BRIVIRAGroup briviraGroup, int rank)
		{
			StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_imGroupPicImage, briviraGroup.image_url));
			_tGroupName.text = briviraGroup.name;
			_tNumPoints.text = "Points: " + briviraGroup.points;
			_tRank.text = "Rank: " + rank;
			_bJoinGroup.onClick.AddListener(() => StartCoroutine(JoinGroup(briviraGroup)));
			_bLeaveGroup.onClick.AddListener(() => StartCoroutine(LeaveGroup(briviraGroup)));

			if (!briviraGroup.joined)
			{
				return;
			}

			_bJoinGroup.gameObject.SetActive(false);
			StaticMethodsSeek.CurrentJoinedGroup = briviraGroup;
		}

		/// <summary>
		/// Binds the row the same way as the ranked overload, but without rank text. Taps are
		/// ignored while the matching StartJoiningGroup or StartLeavingGroup is still running. It
		/// does not touch CurrentJoinedGroup.
		/// </summary>
		public void SetUi(BRIVIRAGroup briviraGroup)
		{
			StartCoroutine(StaticMethodsSeek.LoadImageFromUrl(_imGroupPicImage, briviraGroup.image_url));
			_tGroupName.text = briviraGroup.name;
			_tNumPoints.text = "Points: " + briviraGroup.points;
			_bJoinGroup.onClick.AddListener(() =>
			{
				if (!_joiningGroup)
				{
					StartCoroutine(StartJoiningGroup(briviraGroup));
				}
			});
			_bLeaveGroup.onClick.AddListener(() =>
			{
				if (!_leavingGroup)
				{
					StartCoroutine(StartLeavingGroup(briviraGroup));
				}
			});

			if (!briviraGroup.joined)
			{
				return;
			}

			_bJoinGroup.gameObject.SetActive(false);
		}


		private IEnumerator StartJoiningGroup(BRIVIRAGroup group)
		{
			_joiningGroup = true;
			yield return JoinGroup(group);
			_joiningGroup = false;
		}

		private IEnumerator StartLeavingGroup(BRIVIRAGroup group)
		{
			_leavingGroup = true;
			yield return LeaveGroup(group);
			_leavingGroup = false;
		}

		private IEnumerator JoinGroup(BRIVIRAGroup group)
		{
			// Leaving first keeps the user in at most one group. Rejoining the same id skips the
			// leave and sends the join directly.
			if (StaticMethodsSeek.CurrentJoinedGroup != null &&
			    StaticMethodsSeek.CurrentJoinedGroup.id != group.id)
			{
				Debug.Log("trying to leave other briviraGroup");

				yield return LeaveGroupResetButtons(StaticMethodsSeek.CurrentJoinedGroup);

				// A failed leave keeps the user in the old group, so the join is not sent.
				if (StaticMethodsSeek.CurrentJoinedGroup != null)
				{
					yield break;
				}
			}
			else
			{
				Debug.Log("nothing happendzx");
			}
			
			var successChecker = new BoolWrapper();

			// The API reports its outcome through successChecker; on failure nothing local
			// changes.
			yield return API.JoinGroup(group, successChecker);

			if (!successChecker.WasSuccessful)
			{
				yield break;
			}

			StaticMethodsSeek.CurrentJoinedGroup = group;

			_bJoinGroup.gameObject.SetActive(false);

			group.joined = true;
	
			ControllerListGroups.GetInstance().GroupJoinChangeResetList(group);
		}
		
		
		private IEnumerator LeaveGroup(BRIVIRAGroup group)
		{
			var successChecker = new BoolWrapper();

			yield return API.LeaveGroup(group, successChecker);
			
			if (!successChecker.WasSuccessful)
			{
				yield break;
			}

			// Cleared only after the server accepts the leave.
			StaticMethodsSeek.CurrentJoinedGroup = null;

			_bJoinGroup.gameObject.SetActive(true);

			group.joined = false;
			
			ControllerListGroups.GetInstance().GroupJoinChangeResetList(group);
		}
		
		
		private IEnumerator LeaveGroupResetButtons(BRIVIRAGroup group)
		{
			BoolWrapper successChecker = new BoolWrapper();
			
			yield return API.LeaveGroup(group, successChecker);

			if (!successChecker.WasSuccessful)
			{
				yield break;
			}

			StaticMethodsSeek.CurrentJoinedGroup = null;

			Debug.Log("before for each");
			// Every sibling row must have a direct child named bJoinGroup, or Find yields null and
			// this throws. All of them get their join button back because the user no longer
			// belongs to any group.
			foreach (Transform transformThis in transform.parent.transform)
			{
				transformThis.Find("bJoinGroup").gameObject.SetActive(true);
			}
			Debug.Log("after for each");

			group.joined = false;

			ControllerListGroups.GetInstance().GroupJoinChangeResetList(group);
		}
	}
}
