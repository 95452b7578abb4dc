using UnityEngine;

namespace AppScenes.Map.Scripts
{
    /// <summary>
    /// Places the AR points around the player on the map, as children of this object.
    /// </summary>
    public class DropArPointsBehaviour : MonoBehaviour
    {
    }
}
