/*
 * On devices with a gyroscope, turns the camera with the gyro attitude under a created parent
 * tilted 90° about x. It also shows a Back button that loads scene 0.
 */
using UnityEngine;

public class HeadTrackingBehaviour : MonoBehaviour {

    private GameObject _camParent;
    
    // Use this for initialization
    void Start () {
		if (SystemInfo.supportsGyroscope)
		{
			_camParent = new GameObject("CamParent");
			_camParent.transform.position = this.transform.position;
			this.transform.parent = _camParent.transform;
			_camParent.transform.Rotate(Vector3.right, 90);
			Input.gyro.enabled = true;
		}
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	    if (SystemInfo.supportsGyroscope)
	    {
	        var q = Input.gyro.attitude;
	        // The gyro attitude is used with z and w negated as the local rotation beneath that
	        // tilted parent.
	        var camRotation = new Quaternion(q.x, Input.gyro.attitude.y, -Input.gyro.attitude.z, -Input.gyro.attitude.w);
	        this.transform.localRotation = camRotation;
	    }
	}

    void OnGUI()
    {
        if (GUILayout.Button("Back", GUILayout.Width(300), GUILayout.Height(100)))
        {
            SSceneManager.loadScene(0);
        }
    }
}
