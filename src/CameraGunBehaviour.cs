/*
 * Fires a pair of lasers from the camera on each left mouse press and plays the shot sound from
 * the camera's AudioSource. The spawner list found at start is read by ShotBehavior whenever the
 * camera owns a shot.
 */
using UnityEngine;


public class CameraGunBehaviour : MonoBehaviour {

	[SerializeField]public GameObject Laser;
	
	[HideInInspector] public ShipSpawnerBehaviour[] SpawnerList;

	// Use this for initialization
	private void Start ()
	{
	    SpawnerList = FindObjectsOfType<ShipSpawnerBehaviour>();
	}
	
	// Update is called once per frame
	private void Update () {
		if (Input.GetMouseButtonDown(0))
		{
			Fire();
		}
	}

	private void Fire()
	{
        // Both shots aim at this point 100 units ahead, so they converge there.
        var end = transform.position + transform.forward * 100;

	    var trans = transform;
	    // The muzzles sit half a unit left and right of the camera, and half a unit below it.
	    var startLeft = trans.position - trans.right * 0.5f - trans.up * 0.5f;
	    var startRight = trans.position + trans.right * 0.5f - trans.up * 0.5f;

        
        PewPew(startLeft, end);
        PewPew(startRight, end);

	    var sound = GetComponent<AudioSource>();
	    sound.PlayOneShot(sound.clip);
	}

    private void PewPew(Vector3 start, Vector3 end)
    {
        var laser = Instantiate(Laser, start, transform.rotation);
        laser.transform.LookAt(end);
        var shot = laser.GetComponent<ShotBehavior>();
        shot.Owner = gameObject;
        Destroy(laser, 2.5f);
    }
}
