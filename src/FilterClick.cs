/*
 * Keeps a set of filter toggles in step with a stored filter name. On start, only the toggle named
 * like the stored filter is turned on, and before a scene loads, the name of the first toggle that
 * is on is stored. Opening the filter canvas is a separate handler.
 */
using AssemblyCSharp;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FilterClick : MonoBehaviour {
	Toggle[] toggles;

    public GameObject myFilterCanvas;
	// Use this for initialization
	void Start () {
		try{
		print("1");
        // If no object has this tag, the call throws, the catch below swallows it, and
        // toggles stays null.
        toggles = GameObject.FindGameObjectWithTag ("ToogleGroupName").GetComponentsInChildren<Toggle> ();
		print("2");
		if(toggles!= null && toggles.Length>0)
		{
			for (int i = 0; i < toggles.Length; i++) {
                Toggle toggle = toggles [i];
				// Toggles before the match are switched off, and the loop stops at the match, so
				// later toggles keep their state.
				toggle.isOn = false;
                if(toggle.name.Equals(Utils_Lorlafen.SELECTED_FILTER))
                {
                    toggle.isOn = true;
                    break;
                }
			}

		}
		else
		{
			print("very null");
		}

		}catch(System.Exception)
		{
			print("exception thrown");
		}

    }

    public void GoToLevel (string screenname)
    {

		// With no toggles, or none of them on, the stored filter stays unchanged and the scene
		// loads anyway.
		if(toggles!= null && toggles.Length>0)
		{
			for (int i = 0; i < toggles.Length; i++) {
				Toggle toggle = toggles [i];
				if (toggle.isOn) {
					string selectedFilter= toggle.name;
					Utils_Lorlafen.SELECTED_FILTER = selectedFilter;
					print ("on: "+selectedFilter);
					break;

				} else {
					print ("is off: "+toggle.name);
				}
			}

		}
		else
		{
			print("failed: toogleObject != null && toogleObject.Length > 0");
		}
        SceneManager.LoadScene(screenname);
    }

    public void GoToChooseFilterOption(string screenname)
    {
            myFilterCanvas.SetActive(true);
    }

}
