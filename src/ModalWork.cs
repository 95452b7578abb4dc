/*
 * Hides the redemption modal when its NextLevel handler runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Mapbox.Scripts.MapMarkers;

public class ModalWork : MonoBehaviour {

    Text DescriptionText;
    public GameObject RedemptionModal;

    public void NextLevel(string loadScreen)
    {
        
        RedemptionModal.SetActive(false);
    }
}
