/*
 * Shows or hides ToggleObject to match the Toggle on the same GameObject, once at Start and again
 * on every change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleActivateObject : MonoBehaviour {

    public GameObject ToggleObject;

    private Toggle _toggle;
	
    private void Start ()
    {
        _toggle = GetComponent<Toggle>();

        // Without a Toggle component nothing is wired, and ToggleObject keeps its state.
        if(_toggle != null)
        {
            _toggle.onValueChanged.AddListener( delegate { SwitchToggleObject(_toggle.isOn); } );

            SwitchToggleObject(_toggle.isOn);
        }
    }

    private void SwitchToggleObject(bool isOn)
    {
        // SetActive is called only when the object's state differs.
        if (isOn && !ToggleObject.activeSelf)
        {
            ToggleObject.SetActive(true);
        }
        else if(!isOn && ToggleObject.activeSelf)
        {
            ToggleObject.SetActive(false);
        }
    }

}
