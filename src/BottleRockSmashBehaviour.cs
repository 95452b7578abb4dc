/*
 * Replaces this object with the broken-bottle prefab, at the same position and rotation, when it
 * collides with an object named exactly Stone.
 */
using UnityEngine;

public class BottleRockSmashBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject _brokenBottle;

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.name == "Stone")
        {
            Instantiate(_brokenBottle, transform.position, transform.rotation);
            Destroy(gameObject);
        }
    }
}
