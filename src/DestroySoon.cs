/*
 * Destroys its own GameObject three seconds after Start.
 */
using UnityEngine;

public class DestroySoon : MonoBehaviour
{
    void Start()
    {
        Destroy(gameObject, 3f);
    }
}
