using System.Collections;
using UnityEngine;

namespace CyvoTec
{
    /// <summary>
    /// The player's character in an AR experience: the AR camera rig, its ground plane and moving
    /// between portals.
    /// </summary>
    public class UniversalArCharacterController : MonoBehaviour
    {
        public bool GroundToTerrain;

        public static UniversalArCharacterController GetInstance()
        {
            return default;
        }

        public void SetArActive(bool active)
        {
        }

        public Transform GetGroundPlaneTransform()
        {
            return default;
        }

        public void TeleportTo(Vector3 position)
        {
        }

        public IEnumerator AddCamera(Camera camera, Material material)
        {
            yield break;
        }
    }
}
