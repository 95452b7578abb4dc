/*
 * Snaps a grabbed object into one of two sockets on the object named Moai, then raises the cabin
 * once both are filled. Each frame, Update converts the object's position into Moai's local space
 * and checks it against two fixed socket points; Snap then reparents the object, removes its
 * pickup and physics components, and plays effects. The flags are static, so every instance shares
 * them.
 */
using UnityEngine;

public class SocketGemBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject _particlePrefab;
    [SerializeField]
    private AudioClip _audio;

    // the moai root object
    private Transform _moai;

    /// <summary>
    /// These are shared by all instances, so once any object fills a socket, no other object checks
    /// that socket.
    /// </summary>
    static bool _leftEyeAttached = false;
    static bool _rightEyeAttached = false;

    private Vector3 _targetLeft;
    private Vector3 _targetLeftRotation;

    private Vector3 _targetRight;
    private Vector3 _targetRightRotation;

    /// <summary>
    /// This radius is measured in Moai's local space, so the world-space distance scales with
    /// Moai's transform.
    /// </summary>
    private const float SnapRadius = 0.10f;

    static bool _questCompleted = false;

    void Start()
    {
        _moai = GameObject.Find("Moai").transform;

        _targetLeft = new Vector3(-0.2880541f, 1.516892f, 0.1188362f);
        _targetLeftRotation = new Vector3(-42.635f, -8.911f, 87.21001f);
        _targetRight = new Vector3(0.35f, 1.516892f, 0.1188362f);
        _targetRightRotation = new Vector3(-42.55f, 18.611f, 82.99f);
    }

    void Update()
    {
        if (!_leftEyeAttached && _moai != null)
        {
            Vector3 localPos = _moai.InverseTransformPoint(transform.position);
            Vector3 delta = localPos - _targetLeft;

            if (delta.magnitude < SnapRadius)
            {
                _leftEyeAttached = true;
                Snap(_targetLeft, _targetLeftRotation);
            }
        }
        // The two sockets are about 0.64 apart in local x (0.35 minus -0.288), so an object that
        // just snapped left lies outside this radius and cannot also claim the right socket.
        if (!_rightEyeAttached && _moai != null)
        {
            Vector3 localPos = _moai.InverseTransformPoint(transform.position);
            Vector3 delta = localPos - _targetRight;

            if (delta.magnitude < SnapRadius)
            {
                _rightEyeAttached = true;
                Snap(_targetRight, _targetRightRotation);
            }
        }

        if (_leftEyeAttached == true && _rightEyeAttached == true && !_questCompleted)
        {
            var ShowCabin = FindObjectOfType<ShowCabinBehaviour>();
            ShowCabin.ShouldRise = true;
            _questCompleted = true;
        }
    }

    void Snap(Vector3 localPos, Vector3 eulerRot)
    {
        transform.parent = _moai;
        transform.localPosition = localPos;
        transform.localRotation = Quaternion.Euler(eulerRot);

        transform.localScale = Vector3.one * 5f;

        // now destroy the interaction so the player can’t grab it again
        DestroyImmediate(GetComponent<PickupInteractionBehaviour>());
        // Removing the Rigidbody stops physics from pulling the object away from its new parent.
        Destroy(GetComponent<Rigidbody>());
        Instantiate(_particlePrefab, transform.position, transform.rotation);
        playAudioIfAttached();
    }

    public void playAudioIfAttached()
    {
        if (_audio == null) { return; }

        var audioSource = getOrCreateAudioSource();
        audioSource.clip = _audio;
        audioSource.Play();
    }

    private AudioSource getOrCreateAudioSource()
    {
        var audioSource = GetComponent<AudioSource>();
        var hasSource = audioSource != null;
        if (!hasSource) { audioSource = this.gameObject.AddComponent<AudioSource>(); }
        return audioSource;
    }
}
