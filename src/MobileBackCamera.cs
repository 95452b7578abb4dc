/*
 * Shows a device camera feed as a full-screen UI background. Start fixes the canvas scaling to a
 * 375 by 667 reference matched on width. After SetCameraTexture supplies the feed, Update keeps
 * the image's aspect ratio, flip and rotation in step with the camera every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class MobileBackCamera : MonoBehaviour
{
    public Canvas BackgroundCanvas;
    public RawImage BackgroundTexture;
    public AspectRatioFitter BackgroundFitter;

    private WebCamTexture _backCamera;
	
	private void Start ()
	{
		BackgroundCanvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(375f, 667f);
		BackgroundCanvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 0f;
	}

    private void Update()
    {
        if (_backCamera == null)
        {
            return;
        }

        // For example, a 1280 by 720 feed gives a ratio of about 1.78.
        var ratio = (float) _backCamera.width/_backCamera.height;
        BackgroundFitter.aspectRatio = ratio;

        var scaleX = 1f;
        var scaleY = !_backCamera.videoVerticallyMirrored ? 1f : -1f;
        BackgroundTexture.rectTransform.localScale = new Vector3(scaleX, scaleY, 1f);

        // Rotating by the negative of the reported angle undoes the camera's rotation.
        var orientation = -_backCamera.videoRotationAngle;
        BackgroundTexture.rectTransform.localEulerAngles = new Vector3(0, 0, orientation);
    }

    public void SetCameraTexture(WebCamTexture cameraTexture)
    {
        _backCamera = cameraTexture;
        BackgroundTexture.texture = _backCamera;
    }
}
