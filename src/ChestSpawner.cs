/*
 * Every frame, spawns a copy of chestObject with an added Rigidbody at this object's position.
 * Once 100 copies exist, it destroys them all and starts a fresh list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChestSpawner : MonoBehaviour
{
    public GameObject chestObject;

    List<GameObject> chests = new List<GameObject>();

    void Start()
    {

    }

    void Update()
    {
        GameObject chest = Instantiate(chestObject, gameObject.transform.position, chestObject.transform.rotation);
        chest.AddComponent<Rigidbody>();
        chests.Add(chest);

        if(chests.Count >= 100)
        {
            foreach(GameObject go in chests)
            {
                Destroy(go);
            }
            chests = new List<GameObject>();
        }
    }
}
