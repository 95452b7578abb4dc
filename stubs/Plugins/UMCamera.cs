// Stand-in for the Ultimate Mobile image picker (UM_Camera / UM_ImagePickResult): the device's gallery and
// camera hand back the Texture2D that the host's part set as DevicePick, else a failed result, a frame after they
// open, as a device's picker answers only once the user has picked.
using System;
using System.Collections;
using UnityEngine;

public class UM_ImagePickResult
{
    public Texture2D image { get; private set; }

    public bool IsSucceeded { get; private set; }

    public UM_ImagePickResult(Texture2D image)
    {
        this.image = image;
        IsSucceeded = image != null;
    }
}

public class UM_Camera
{
    private static UM_Camera _instance;

    public static UM_Camera Instance
    {
        get
        {
            if (_instance == null) _instance = new UM_Camera();
            return _instance;
        }
    }

    /// <summary>Host's part: the image the user picks on the device (null: the user backs out).</summary>
    public Texture2D DevicePick;

    public event Action<UM_ImagePickResult> OnImagePicked;

    public void GetImageFromGallery()
    {
        Pick();
    }

    public void GetImageFromCamera()
    {
        Pick();
    }

    private void Pick()
    {
        var picker = new GameObject("UM_Camera picker").AddComponent<Picker>();
        picker.StartCoroutine(Answer(picker.gameObject, new UM_ImagePickResult(DevicePick)));
    }

    private IEnumerator Answer(GameObject picker, UM_ImagePickResult result)
    {
        yield return null;
        UnityEngine.Object.Destroy(picker);
        var handler = OnImagePicked;
        if (handler != null) handler(result);
    }

    private class Picker : MonoBehaviour
    {
    }
}
