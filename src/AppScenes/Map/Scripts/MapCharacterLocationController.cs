using UnityEngine;

namespace AppScenes.Map.Scripts
{
    /// <summary>
    /// Moves the player's character on the map to the device's location.
    /// </summary>
    public class MapCharacterLocationController : MonoBehaviour
    {
    }
}
