using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using CyvoTec;

namespace Dormerex.Portal
{
    public class CyvoTecPortal : MonoBehaviour
    {

        // Control whether portal instantly teleports. If you are not already inside of a
        // portal, you can do this if you really want to move it.
        [Header("Portal Function")]
        public bool TeleportLocked;

        // Set this to the thing you want to teleport to, and this will teleport both ways
        [SerializeField]
        private CyvoTecPortal _connectedPortal;

        // Camera clear flags used. You may want to change to SolidColor to improve performance.
        [SerializeField]
        public CameraClearFlags ClearFlags = CameraClearFlags.Skybox;

        public bool PortalEnabled = true;

        [SerializeField]
        public bool GroundToTerrain = false;

        private CyvoTec.UniversalArCharacterController _player;
        private Camera _camera;
        private Vector3 _normal;
        private Dictionary<Collider, Vector3> _previousPositions;

        private void Start()
        {
            if (!GetComponent<MeshCollider>().isTrigger)
            {
                Debug.LogWarning("Quad needs Mesh Collider to be a trigger");
            }

            if (!GetComponent<Rigidbody>())
            {
                Debug.LogWarning("Quad needs Rigidbody to be a trigger. Set to kinematic if you don't want collisions.");
            }
        }

        private void Awake()
        {
            // The normal is read once, so rotating the portal after Awake does not change which
            // direction teleports.
            _normal = transform.forward;
            _previousPositions = new Dictionary<Collider, Vector3>();
            // CreateCamera below uses _player and _connectedPortal without null checks, so both
            // must exist before Awake.
            _player = FindObjectOfType<CyvoTec.UniversalArCharacterController>();
            CreateCamera();
        }

        private void CreateCamera()
        {
            // Create a camera as a child of the portal, mirroring the player camera
            GameObject go = new GameObject("RenderTextureCamera");
            go.transform.parent = gameObject.transform;
            Camera camera = go.AddComponent<Camera>();
            camera.fieldOfView = _player.GetComponent<Camera>().fieldOfView;
            // This camera shows the connected side, so it clears like that portal.
            camera.clearFlags = _connectedPortal.ClearFlags;

            // Have it render to a render texture, then onto our portal quad.
            RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
            rt.Create();
            camera.targetTexture = rt;

            Shader subTractiveShader = Shader.Find("Dormerex/Portals/ScreenspaceShader");
            Material rMaterial = new Material(subTractiveShader);
            rMaterial.mainTexture = rt;

            Renderer quadRenderer = GetComponent<Renderer>();
            quadRenderer.material = rMaterial;
            quadRenderer.shadowCastingMode = ShadowCastingMode.Off;
            quadRenderer.receiveShadows = false;

            // Register the camera with the player when the connected portal only clears depth.
            if (_connectedPortal.ClearFlags == CameraClearFlags.Depth)
            {
                StartCoroutine(_player.AddCamera(camera, rMaterial));
            }
            _camera = camera;
        }

        /*
         * Teleport the player, and camera clear mode
         */
        private void Teleport()
        {
            Debug.Log("Teleport from " + name + " to " + _connectedPortal.name);
            // Calc the angle we should rotation our player at
            float angle = _connectedPortal.transform.eulerAngles.y - this.transform.eulerAngles.y;
            // The signed yaw from this portal to the connected one. Portals facing opposite ways
            // give 180, so the turn is a full 360; portals with the same rotation give 0, so the
            // player turns 180 degrees; a connected portal turned 90 right turns the player 90 left.
            angle += 180;

            // Calculate the distance from our player to the portal
            Vector3 posDelta = this.transform.position - _player.transform.position;

            // Rotate our player
            _player.transform.Rotate(Vector3.up, angle);

            // Teleport our player to the position of the connected portal +
            // the distance between our player and our portal
            _player.TeleportTo(_connectedPortal.transform.position - posDelta);

            // Update the camera clear setting
            _player.GetComponent<Camera>().clearFlags = _connectedPortal.ClearFlags;

            // Ground the player to the terrain
            _player.GroundToTerrain = _connectedPortal.GroundToTerrain;
            // Lock teleport on the connected portal, otherwise we'll get teleported
            // instantly back
            _connectedPortal.TeleportLocked = true;
        }

        /*
         * If the portal colliders with something, capture it's movement vector
         * if that vector is in the direction of the portal, teleport that object.
         */
        private void OnTriggerStay(Collider other)
        {
            // ignore colliders that don't belong to the player
            if (other.GetComponentInParent<CyvoTec.UniversalArCharacterController>() == null)
            {
                Debug.Log(other);
                return;
            }

            // On the first stay callback for a collider there is no previous position, so movement
            // stays zero and that step never teleports.
            Vector3 movementVector = Vector3.zero;

            if (_previousPositions.ContainsKey(other))
            {
                movementVector = other.transform.position - _previousPositions[other];
            }

            _previousPositions[other] = other.transform.position;
            Vector3 normalizedProjection = Vector3.Project(movementVector, _normal).normalized;

            // Vector3 equality is approximate, so this holds only when the movement points along
            // the portal's forward direction. Moving backward projects to the opposite normal, and
            // zero movement normalizes to zero, so neither teleports.
            if (normalizedProjection == _normal && !TeleportLocked && PortalEnabled)
            {
                Teleport();
            }
        }

        /*
         * Clear our stuff up when we exit a portal.
         */
        private void OnTriggerExit(Collider other)
        {
            _previousPositions.Remove(other);
            // Leaving this portal lifts the lock set when the player arrived through its connected
            // portal. Other colliders leaving do not.
            if (other.GetComponentInParent<CyvoTec.UniversalArCharacterController>() != null)
            {
                TeleportLocked = false;
            }
        }

        /*
         * Release the render texture and material made for this portal in CreateCamera.
         */
        private void OnDestroy()
        {
            Material portalMaterial = GetComponent<Renderer>().material;
            Destroy(portalMaterial.mainTexture);
            Destroy(portalMaterial);
        }

        private void LateUpdate()
        {
            if (_camera == null || _connectedPortal == null || _player == null)
            {
                return;
            }

            // Updates our portal camera every frame to follow our player camera,
            // offset to the connected portal.
            Vector3 targetPosition = _connectedPortal.transform.position + _player.transform.position - this.transform.position;
            // The player's offset from this portal is reapplied at the connected one. For example,
            // this portal at (0,0,0), player at (0,0,-2) and connected portal at (10,0,0) give a
            // camera at (10,0,-2).
            _camera.transform.position = targetPosition;
            _camera.transform.rotation = _player.transform.rotation;
        }
    }
}
