using UnityEngine;
using UnityEngine.UI;

public class TextController : MonoBehaviour
{
    [SerializeField]public Text LinkedText;
	[SerializeField]public ShipSpawnerBehaviour UpdateText;
	
	// Use this for initialization
	private void Start () {

	}
	
	// Update is called once per frame
	private void Update () {
        // Rewritten every frame with the linked fleet's ShipCount.
        LinkedText.text = UpdateText.ShipCount.ToString();
    }
}
