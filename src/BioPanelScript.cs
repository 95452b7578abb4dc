using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
public class BioPanelScript : MonoBehaviour {
    public Text BioText;
    // Use this for initialization
    void Start () {
        // The bio is read once at Start, so later profile changes don't appear here.
        BioText.text = CurrentUser.GetUser().bio;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
