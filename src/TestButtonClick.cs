/*
 * Test buttons that start coroutines running the follows and unresolved-follows API calls; their
 * results are not used here.
 */
using Assets.Scripts.Network;
using UnityEngine;

public class TestButtonClick : MonoBehaviour {
	public TestButtonClick () {}

	public void GetFollows(){
		StartCoroutine(GetFollowsRoutine());
	}

	public void GetUnresolvedFollows(){
		StartCoroutine(GetUnresolvedFollowsRoutine());
	}

	private System.Collections.IEnumerator GetFollowsRoutine(){
		yield return API.FetchFollows(true, true, null);
	}

	private System.Collections.IEnumerator GetUnresolvedFollowsRoutine(){
		yield return API.GetUnresolvedFollows(true, true, null);
	}
}
