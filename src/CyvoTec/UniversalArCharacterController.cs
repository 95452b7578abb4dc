using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyvoTec
{
    /// <summary>
    /// The player's character in an AR experience: the AR camera rig, its ground plane and moving
    /// between portals. It sits on the player's camera. With AR on, the device's orientation (gyroscope)
    /// turns the camera; the ground plane lies EyeHeight below the camera as it started.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class UniversalArCharacterController : MonoBehaviour
    {
        private const float EyeHeight = 1.5f;

        private static UniversalArCharacterController _instance;

        /// <summary>While true, the camera is kept EyeHeight above the ground plane.</summary>
        public bool GroundToTerrain;

        [SerializeField]
        private Transform _groundPlane;

        private bool _arActive;
        private readonly List<Camera> _portalCameras = new List<Camera>();

        /// <summary>The scene's character, or a new one (a camera tagged MainCamera) when it has none.</summary>
        public static UniversalArCharacterController GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<UniversalArCharacterController>();
            }
            if (_instance == null)
            {
                var rig = new GameObject("UniversalArCharacter");
                rig.tag = "MainCamera";
                _instance = rig.AddComponent<UniversalArCharacterController>();
            }
            return _instance;
        }

        public void SetArActive(bool active)
        {
            _arActive = active;
            Input.gyro.enabled = active;
        }

        public Transform GetGroundPlaneTransform()
        {
            if (_groundPlane == null)
            {
                _groundPlane = new GameObject("GroundPlane").transform;
                _groundPlane.position = transform.position + Vector3.down * EyeHeight;
            }
            return _groundPlane;
        }

        /// <summary>Moves the rig to position; the ground plane travels with it.</summary>
        public void TeleportTo(Vector3 position)
        {
            var ground = GetGroundPlaneTransform();
            ground.position += position - transform.position;
            transform.position = position;
        }

        /// <summary>
        /// Registers a portal's camera (which renders into the portal's material), so that from the next
        /// frame on it sees with this camera's field of view.
        /// </summary>
        public IEnumerator AddCamera(Camera camera, Material material)
        {
            yield return null;
            _portalCameras.Add(camera);
        }

        private void Update()
        {
            if (_arActive)
            {
                // The gyro's right-handed attitude, as a left-handed rotation, turned to face the horizon.
                var q = Input.gyro.attitude;
                transform.rotation = Quaternion.Euler(90, 0, 0) * new Quaternion(q.x, q.y, -q.z, -q.w);
            }
        }

        private void LateUpdate()
        {
            if (GroundToTerrain)
            {
                var position = transform.position;
                position.y = GetGroundPlaneTransform().position.y + EyeHeight;
                transform.position = position;
            }

            var fieldOfView = GetComponent<Camera>().fieldOfView;
            _portalCameras.RemoveAll(c => c == null);
            foreach (var portalCamera in _portalCameras)
            {
                portalCamera.fieldOfView = fieldOfView;
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
