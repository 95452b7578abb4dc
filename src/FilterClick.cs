using AssemblyCSharp;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FilterClick : MonoBehaviour {
	Toggle[] toogleObject;

    public GameObject myFilterCanvas;
	// Use this for initialization
	void Start () {
		try{
		print("1");
        // If no object has this tag, the call throws, the catch below swallows it, and
        // toogleObject stays null.
        toogleObject = GameObject.FindGameObjectWithTag ("ToogleGroupName").GetComponentsInChildren<Toggle> ();
		print("2");
		if(toogleObject!= null && toogleObject.Length>0)
		{
			for (int i = 0; i < toogleObject.Length; i++) {
                Toggle toggle = toogleObject [i];
				// Every toggle is cleared until the one named after the saved filter, which is
				// switched on. The loop stops there.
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

		if(toogleObject!= null && toogleObject.Length>0)
		{
			for (int i = 0; i < toogleObject.Length; i++) {
				Toggle toggle = toogleObject [i];
				// The first toggle that is on becomes the saved filter. If none is on, the
				// previous value is kept.
				if (toggle.isOn) {
					string toogleSelected= toggle.name;
					Utils_Lorlafen.SELECTED_FILTER = toogleSelected;
					print ("on: "+toogleSelected);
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
