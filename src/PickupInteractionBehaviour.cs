using UnityEngine;

/// <summary>
/// Lets the player pick up and carry this object in an AR experience, unless it is locked.
/// A tap picks it up: it then stays in front of the camera until the next tap drops it.
/// </summary>
public class PickupInteractionBehaviour : MonoBehaviour
{
    [SerializeField]
    private bool _locked;

    private const float HoldDistance = 0.5f;

    private bool _held;
    private bool _wasKinematic;

    public void SetLock(bool locked)
    {
        _locked = locked;
        if (locked && _held)
        {
            Drop();
        }
    }

    void OnMouseDown()
    {
        if (_held)
        {
            Drop();
            return;
        }
        if (_locked)
        {
            return;
        }

        _held = true;
        // A held body is moved by hand, not by physics.
        var body = GetComponent<Rigidbody>();
        if (body != null)
        {
            _wasKinematic = body.isKinematic;
            body.isKinematic = true;
        }
    }

    void Update()
    {
        if (!_held || Camera.main == null)
        {
            return;
        }

        var cam = Camera.main.transform;
        transform.position = cam.position + cam.forward * HoldDistance;
    }

    private void Drop()
    {
        _held = false;
        var body = GetComponent<Rigidbody>();
        if (body != null)
        {
            body.isKinematic = _wasKinematic;
        }
    }
}
