/*
 * Moves a laser 100 units per second along its facing. Each frame it tests its position against
 * the box collider bounds of every live ship in the spawners' lists and explodes the first hit
 * ship other than its owner. Owner must be set before Start, which takes the spawner list from a
 * ship's spawner or from the camera.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShotBehavior : MonoBehaviour
{
    public GameObject Owner;

    private ShipSpawnerBehaviour[] _spawnerList;

    // Use this for initialization
    void Start ()
    {
		var shipBehaviour = Owner.GetComponent<SpaceShipBehaviour>();
		var cameraBehavior = Owner.GetComponent<CameraGunBehaviour>();

		if (shipBehaviour != null)
        {
            _spawnerList = shipBehaviour.ShipSpawner.SpawnerList;
        }

        if (cameraBehavior != null)
        {
            _spawnerList = cameraBehavior.SpawnerList;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        transform.position += transform.forward * Time.deltaTime * 100;

        var shipList = new List<GameObject>();
        foreach (var spawner in _spawnerList)
        {
            shipList.AddRange(spawner.ShipList);
        }

        foreach (var go in shipList)
        {
            if (go == Owner) continue;

            var collider = go.GetComponent<BoxCollider>();

            if (collider.bounds.Contains(transform.position))
            {
                go.GetComponent<SpaceShipBehaviour>().Explode();
                // Destroyed immediately and the loop broken, so one shot cannot hit a second ship.
                DestroyImmediate(gameObject);
                break;
            }
        }
    }
}
