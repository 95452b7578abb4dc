/*
 * Raises this object out of the ground once ShouldRise is set, either directly or through
 * setShouldRiseToYes. Over nine seconds it climbs three units while shaking, vibrating the device,
 * emitting sand and playing the earthquake and sand clips. Two seconds after that it shows
 * TempYouWonImage. TriggerSceneChange ends the AR experience.
 */
using Objects;
using System.Collections;
using UnityEngine;

public class ShowCabinBehaviour : MonoBehaviour
{
    public bool ShouldRise = false;

    private Vector3 _targetPosition;

    private float _movementCursor = 0;

    private const float AnimationTime = 9f;
    [SerializeField]
    private GameObject _sandStorm;

    public GameObject TempYouWonImage;

    private AudioSource eqSource;
    private AudioSource sandSource;
    [SerializeField]
    private AudioClip _earthquakeClip;
    [SerializeField]
    private AudioClip _sandFallingClip;

    void Start()
    {
        // The target is fixed from the position at Start, three units up. Two separate
        // AudioSources let both clips play at the same time.
        _targetPosition = new Vector3(transform.position.x, transform.position.y + 3, transform.position.z);
        eqSource = gameObject.AddComponent<AudioSource>();
        sandSource = gameObject.AddComponent<AudioSource>();
        SandstormEmission(false);
    }

    void Update()
    {
        if (!ShouldRise)
            return;

        // Clearing the flag first means one request starts exactly one rise.
        ShouldRise = false;

        StartCoroutine(Rise(transform.position));
        if (_earthquakeClip)
        {
            eqSource.clip = _earthquakeClip;
            eqSource.Play();
        }
        if (_sandFallingClip)
        {
            sandSource.clip = _sandFallingClip;
            sandSource.Play();
        }

    }

    // Rises the floor during 9 seconds and then shows the won image
    private IEnumerator Rise(Vector3 startingPosition)
    {
        var elapsedTime = 0f;
        Vector3 startingPos = this.transform.position;
        SandstormEmission(true);
        while (elapsedTime < AnimationTime)
        {
            Handheld.Vibrate();
            // Progress is elapsed divided by 9, so at 4.5 s the object is 1.5 units up, plus
            // jitter within 0.02 units. The loop stops once elapsed reaches 9, leaving the last
            // lerped position in place rather than snapping to the target.
            this.transform.position = Vector3.Lerp(startingPos, _targetPosition, (elapsedTime / AnimationTime)) + Random.insideUnitSphere * 0.02f;
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        SandstormEmission(false);
        yield return new WaitForSeconds(2);

        TempYouWonImage.SetActive(true);
    }

    public void TriggerSceneChange()
    {
        StartCoroutine(ARExperienceManager.GetInstance().EndExperience(true, false));
    }

    /// <summary>
    /// Turn ON or OFF de emitters of the children of the SandStorm GameObject
    /// </summary>
    /// <param name="active"> TRUE = ON |
    /// FALSE = OFF</param>
    private void SandstormEmission(bool active)
    {
        EllipsoidParticleEmitter[] emitters = _sandStorm.GetComponentsInChildren<EllipsoidParticleEmitter>();
        foreach (EllipsoidParticleEmitter emitter in emitters)
        {
            emitter.emit = active;
        }
    }

    public void setShouldRiseToYes()
    {
        ShouldRise = true;
    }
}
