/*
 * Routes the app from the welcome screen. A logged-in user goes to the last stored main scene, or
 * to FeedScene, once the caches fill and the hold is released; anyone else goes straight to
 * SignIn.
 */
using System.Collections;
using Assets.Scripts.Network;
using Objects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace AppScenes.Login.Scripts
{
	public class ControllerWelcome : MonoBehaviour
	{
		/// <summary>
		/// Holds a logged-in user on this screen until the user's caches are filled and 2 seconds pass
		/// or GoToLoginScreenUpdateUser is called.
		/// </summary>
		private bool _waitingForUserApproval = true;

		private void Awake()
		{
			StartCoroutine(CompleteGoToLoginScreen());
			StartCoroutine(delayToLoadContent());
		}

		public IEnumerator delayToLoadContent()
		{
			yield return new WaitForSeconds(2);
			_waitingForUserApproval = false;
		}

		public void GoToLoginScreenUpdateUser()
		{
			_waitingForUserApproval = false;
		}

		private IEnumerator CompleteGoToLoginScreen()
		{
			if (PlayerPrefsSeek.isUserLoggedIn())
			{
				yield return NavigationBar.FillUserCaches();

				// Checked once per frame. If the caches took more than 2 seconds, the flag is
				// already false and the scene loads at once.
				while (_waitingForUserApproval)
				{
					yield return new WaitForEndOfFrame();
				}

				string storedStartingScene = PlayerPrefsSeek.getLastMainNavBarScene();

				SceneManager.LoadScene(!storedStartingScene.ThisStringIsNullOrWhiteSpace() ? storedStartingScene : "FeedScene");
			}
			else
			{
				SceneManager.LoadScene("SignIn");
			}
		}
	}
}
