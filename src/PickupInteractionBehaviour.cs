using UnityEngine;

/// <summary>
/// Lets the player pick up and carry this object in an AR experience, unless it is locked.
/// </summary>
public class PickupInteractionBehaviour : MonoBehaviour
{
    public void SetLock(bool locked)
    {
    }
}
