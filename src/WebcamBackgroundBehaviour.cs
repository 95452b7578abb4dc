/*
 * Shows the device's first camera as a full-screen background behind the scene. Start builds a
 * screen-space canvas with a RawImage that envelopes its parent, then plays a WebCamTexture kept
 * in a static field for reuse. Update corrects rotation, mirroring and aspect ratio from what the
 * camera reports.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Camera))]
public class WebcamBackgroundBehaviour : MonoBehaviour {

	static WebCamTexture _webcamTexture;
	private RawImage _rawImage;
	private AspectRatioFitter _aspectFitter;

	// Use this for initialization
	private void Start () {
		
		var canvas = CreateCanvas();
		CreateWebcamFeed(canvas);

	    if (_webcamTexture == null)
	    {
	        // Without a camera (or access to one) there is no feed to show.
	        if (WebCamTexture.devices.Length == 0) return;
            // Requests the screen's size at 30 frames per second.
            _webcamTexture = new WebCamTexture(WebCamTexture.devices[0].name, Screen.width, Screen.height, 30);
            
        }
        _rawImage.texture = _webcamTexture;
	    _rawImage.material.mainTexture = _webcamTexture;

        _webcamTexture.Play();
	}

	/// <summary>
	/// Stops the camera with the scene; Start plays the kept texture again.
	/// </summary>
	private void OnDestroy()
	{
	    if (_webcamTexture != null) _webcamTexture.Stop();
	}

    private GameObject CreateCanvas()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        var canvasComponent = canvas.AddComponent<Canvas>();
        canvasComponent.renderMode = RenderMode.ScreenSpaceCamera;
        canvasComponent.pixelPerfect = true;
        canvasComponent.worldCamera = GetComponent<Camera>();
        // Placing the canvas just inside the far clip plane makes scene geometry draw in front of
        // the feed.
        canvasComponent.planeDistance = canvasComponent.worldCamera.farClipPlane - 0.01f;
        canvas.AddComponent<CanvasScaler>();
        canvas.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    private void CreateWebcamFeed(GameObject canvas)
    {
        var webcamFeed = new GameObject("WebcamFeed", typeof(RectTransform));
        _rawImage = webcamFeed.AddComponent<RawImage>();
        _aspectFitter = webcamFeed.AddComponent<AspectRatioFitter>();
        _aspectFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
        webcamFeed.transform.SetParent(canvas.transform, false);

        var webcamTransform = webcamFeed.GetComponent<RectTransform>();
        webcamTransform.sizeDelta = new Vector2(Screen.height, Screen.width);
    }
	
	// Update is called once per frame
	private void Update ()
    {
        if (_webcamTexture == null) return;

	    // Until the camera reports a width of at least 100, no orientation or aspect is applied.
	    if (_webcamTexture.width < 100)
	    {
	        return;
	    }
	    
        
        var angle = -_webcamTexture.videoRotationAngle;
        // A vertically mirrored feed gets an extra half turn. Combined with the horizontal uvRect
        // flip below, the net effect is a vertical flip.
        if (_webcamTexture.videoVerticallyMirrored) angle += 180;

        _rawImage.rectTransform.localEulerAngles = new Vector3(0, 0, angle);
        // Example: a 1280 by 720 feed gives an aspect ratio of about 1.78.
        _aspectFitter.aspectRatio = (float)_webcamTexture.width / _webcamTexture.height;
        _rawImage.uvRect = _webcamTexture.videoVerticallyMirrored ? new Rect(1, 0, -1, 1) : new Rect(0, 0, 1, 1);

    }


}
