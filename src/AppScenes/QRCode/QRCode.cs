/*
 * Shows the device camera full screen and checks every frame for a QR code using ZXing. Each
 * Update fits the background's aspect ratio, mirroring and rotation to the camera feed, then
 * decodes the current pixels. The first successful decode stops both scanning and the camera and
 * starts a chest-opening AR experience at a fixed point. Decode errors are logged, and scanning
 * goes on.
 */
using System;
using UnityEngine;
using ZXing;
using ZXing.QrCode;
using Random = UnityEngine.Random;
using Assets.Scripts.Network;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using AppScenes.ARExperience.Scripts;
using AppScenes._Nav.Scripts;
using UnityEngine.UI;
namespace AppScenes.QRCode 
{
public class QRCode : MonoBehaviour
{
    /// <summary>
    /// Cleared on the first decode, so Update stops scanning and no second experience starts.
    /// </summary>
    private bool _scanForQrCodes;
    private IBarcodeReader _barcodeReader;
    private WebCamTexture _camTexture;
    public RawImage BackgroundTexture;
    public AspectRatioFitter BackgroundFitter;


    private void Start()
    {
        _scanForQrCodes = true;
        _barcodeReader = new BarcodeReader();
        // Requests a camera texture the size of the screen; the device may deliver another size,
        // which Update reads each frame.
        _camTexture = new WebCamTexture(Screen.width, Screen.height);
        _camTexture.requestedFPS = 60;
        if (_camTexture != null)
        {
            _camTexture.Play();
        }
        BackgroundTexture.texture = _camTexture;
    }

    private void Update()
    {
        if (_camTexture == null || !_scanForQrCodes)
            return;

        //Calculate aspect ratio of camera
        float ratio = (float) _camTexture.width/ (float)_camTexture.height;
        BackgroundFitter.aspectRatio = ratio;

        //Calculate scale, set to -1.0 for mirroring if the image is vertically mirrored
        float scaleY = _camTexture.videoVerticallyMirrored ? -1f : 1f;
        BackgroundTexture.rectTransform.localScale = new Vector3(1f, scaleY, 1f);

        //Rotate Image in case of rotation of camera
        int orient = -_camTexture.videoRotationAngle;
        BackgroundTexture.rectTransform.localEulerAngles = new Vector3(0, 0, orient);

        //Check if QR Code is in Image
        try
        {
            // Decodes the whole frame on each Update; any result triggers the action, whatever its
            // text.
            Result result = _barcodeReader.Decode(_camTexture.GetPixels32(), _camTexture.width, _camTexture.height);
            if (result != null)
            {
                QRCodeAction();
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning(ex.Message);
        }

    }

    private void OnDestroy()
    {
        _camTexture.Stop();
    }

    private void QRCodeAction()
    {
        _scanForQrCodes = false;
        // The point is built from a fixed JSON description, not from the scanned code.
        ArPoint arPoint = ArPoint.CreateFromJson(
            "{ \"id\": \"f622fd32-345a-4384-ac5d-b6738caec8f2\", \"type\": { \"name\": \"QR Code 1\", \"internal_name\": \"qrcode1\", \"model_url\": \"https://assets.example/chests/assets/QR_code_for_QRpedia.png\", \"model_id\": \"\", \"icon_url\": \"https://assets.example/chests/assets/QR_code_for_QRpedia.png\", \"audio_url\": null, \"video\": \"\", \"cooldown\": 15, \"retrieval_radius\": 2147483647, \"color\": \"ffffff\", \"color_blind_color\": \"ffffff\", \"particle_settings\": {} }, \"location\": { \"latitude\": 1.704999, \"longitude\": -157.165869 }, \"boost_expires\": null, \"opens_at\": null, \"closes_at\": null, \"requirements\": [], \"double_expires\": null }"
        );

        ArExperience arExperience = new ArExperience
        {
            ArPoint = arPoint,
            ExperienceUrl = string.Empty,
            SceneName = "ChestOpenAr"
        };

        // The camera stops before the experience takes over.
        _camTexture.Stop();
        ARExperienceManager.GetInstance().BeginExperience(arExperience);
    }
}

}
