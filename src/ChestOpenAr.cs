/*
 * Shows a chest model in front of the camera for an AR experience. Start reads the player's AR
 * setting, passes it to the AR character controller and creates one chest from the configured
 * types. If no types are configured, it ends the experience through the manager instead. With AR
 * on, the chest is placed once relative to the ground plane; with AR off, Update moves it every
 * frame so it stays ahead of the camera.
 */
using UnityEngine;

public class ChestOpenAr : MonoBehaviour
{
    /// <summary>
    /// Maps a chest id to its prefab and a scale factor applied on top of the prefab's own scale.
    /// </summary>
    [System.Serializable]
    public class ChestObjectType
    {
        public string ChestId;
        public GameObject ChestPrefab;
        public float Scale = 1f;
    }

    [SerializeField]
    public GameObject GroundPlane;
    public ChestObjectType[] ChestTypes;

    private ARExperienceManager _arManager;
    private GameObject _currentChest;
    private ChestObjectType _currentChestType;
    private Vector3 _startScale;
    private bool arEnabled;
	
	private void Start ()
	{
	    _arManager = ARExperienceManager.GetInstance();
        arEnabled = Utils.PlayerPrefsSeek.GetArEnabled();
        CyvoTec.UniversalArCharacterController.GetInstance().SetArActive(arEnabled);
	    InitializeChest();
	}

    private void Update()
    {
        // With no chest types none was made, so there is nothing to place.
        if (!arEnabled && _currentChest != null)
        {
            PlaceChest();
        }
    }

    private void InitializeChest()
    {
        if (ChestTypes == null || ChestTypes.Length == 0)
        {
            Debug.LogError("ChestOpenAr.InitializeChest: Unable to create the chest, no valid chest types defined!");
            _arManager.StartCoroutine(_arManager.EndExperience());
            return;
        }

        // Chest types whose id equals this value are chosen; if several match, the last one wins.
        var targetModel = "default";
        foreach (var chestType in ChestTypes)
        {
            if (!targetModel.Equals(chestType.ChestId)) continue;
            
            _currentChestType = chestType;
        }

        // With no matching id, the first configured type is used.
        if (_currentChestType == null)
        {
            Debug.LogWarning("ChestOpenAr.InitializeChest: Chest model_id (" + targetModel + ") not found, using default chest type");
            _currentChestType = ChestTypes[0];
        }
        
        _currentChest = Instantiate(_currentChestType.ChestPrefab, Vector3.zero, Quaternion.identity);
        // Kept so that PlaceChest sets the scale from the original each time instead of
        // compounding it on every frame.
        _startScale = _currentChest.transform.localScale;
        
        PlaceChest();
        InitGroundPlane(false);
    }

    public void PlaceChest()
    {
        var groundPlaneTransform = CyvoTec.UniversalArCharacterController.GetInstance().GetGroundPlaneTransform();

        // Forward is flattened onto the horizontal plane, so camera pitch does not change the
        // distance. If the camera looks straight down, this normalizes to zero and the chest sits
        // under the camera.
        Vector3 offset = Vector3.Normalize(new Vector3(
            Camera.main.transform.forward.x, 0, Camera.main.transform.forward.z)) * 8f;
        // With AR on, the chest sits 8 units ahead of the camera on the level and 2.5 units below
        // the ground plane's height.
        _currentChest.transform.position = new Vector3(Camera.main.transform.position.x,
            groundPlaneTransform.position.y - 2.5f, Camera.main.transform.position.z) + offset;

        // Without AR, the full forward vector is used, putting the chest 8 units along the view
        // direction at any pitch.
        if(!arEnabled)
        {
            offset = Vector3.Normalize(new Vector3(
                Camera.main.transform.forward.x, Camera.main.transform.forward.y,
                Camera.main.transform.forward.z)) * 8f;
			_currentChest.transform.position = new Vector3(Camera.main.transform.position.x,
			Camera.main.transform.position.y, Camera.main.transform.position.z) + offset;
		}

        // Camera yaw plus 180 degrees turns the chest to face the camera.
        _currentChest.transform.rotation = Quaternion.Euler(0, 180 + Camera.main.transform.eulerAngles.y, 0);
        _currentChest.transform.localScale = _startScale * _currentChestType.Scale;
    }

    /// <summary>
    /// With show false the plane is only hidden; with true it is moved under the camera at the
    /// ground plane's height.
    /// </summary>
    private void InitGroundPlane(bool show)
    {
        if (GroundPlane == null)
        {
            return;
        }

        GroundPlane.SetActive(show);
        if (!show)
        {
            return;
        }

        var groundPlaneTransform = CyvoTec.UniversalArCharacterController.GetInstance().GetGroundPlaneTransform();

        GroundPlane.transform.position = new Vector3(Camera.main.transform.position.x, groundPlaneTransform.position.y, Camera.main.transform.position.z);
    }
}
