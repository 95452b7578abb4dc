using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// One row of the profile view: a fixed label, the current value and an edit button that
/// EditProfileScript wires up.
/// </summary>
public class ProfileInfoPrefab : MonoBehaviour {

    public Text TextStatic;
    public Text TextDynamic;
    public Button ButtonEdit;

    public ProfileInfoPrefabEnum info;
    public bool editable = true;
    public int MaxCharacters = 12;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
