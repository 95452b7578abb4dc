/*
 * Spins a UI element around its z axis while a flag is set, at 200 degrees per second scaled by
 * frame time. ShouldStart swaps in a spinner sprite and sets the flag; ShouldStop clears it and
 * turns the element back toward the rotation captured when the components were first fetched.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingImage : MonoBehaviour
{
    private RectTransform _rectComponent;
    private readonly float _rotateSpeed = 200f;
    private readonly float rotationResetSpeed = 1f;
    private bool shouldRotate = false;
    private Quaternion originalRotationValue;
    private Image _image;

    // Start is called before the first frame update
    void Start()
    {
        _rectComponent = GetComponent<RectTransform>();
        originalRotationValue = _rectComponent.rotation;
        _image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        // Re-fetches the components and the reference rotation whenever the cached RectTransform
        // is missing.
        if (!_rectComponent)
		{
            _rectComponent = GetComponent<RectTransform>();
            originalRotationValue = _rectComponent.rotation;
            _image = GetComponent<Image>();
        }

        if (shouldRotate)
		{
            _rectComponent.Rotate(0f, 0f, _rotateSpeed * Time.deltaTime);
		}
    }

    public void ShouldStop()
	{
        shouldRotate = false;
        _rectComponent.rotation = Quaternion.Slerp(transform.rotation, originalRotationValue, Time.time * rotationResetSpeed);
    }

    public void ShouldStart()
	{
        if (_image)
		{
            _image.sprite = Resources.Load<Sprite>("Images/ic_loading_spinner_bubbles");
        }
        shouldRotate = true;
    }
}
