/*
 * Flies an AI ship that picks a targeting mode each frame, steers toward the chosen point at a
 * limited turn rate and fires at enemies close ahead. Enemies are the live ships of every other
 * spawner in its spawner's list, so ShipSpawner must be set before the first Update. Explode,
 * called by a hitting shot, takes the ship out of play and leaves a timed explosion effect with a
 * random sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

public class SpaceShipBehaviour : MonoBehaviour
{
    enum TargetBehavior
    {
        NearestTarget,
        RandomLocation,
        InFrontOfPlayer
    }

    [SerializeField]public GameObject Laser;
    [SerializeField]public GameObject Explosion;
    [SerializeField]public AudioClip[] ExplosionSfx;
    [HideInInspector] public ShipSpawnerBehaviour ShipSpawner;

    private float _turnSpeed = 2;
	private float _turnSpeedVariable = 0.2f;
	private float _speed = 50;
	private float _speedVariable = 5;
	private Vector3 _target;
	private float _lastUpdate;
	private float _shotCooldown = 0.5f;
	private float _lastShot;
    private bool _isDead;

    /// <summary>
    /// These are the weights, in enum order, for drawing a mode. A weight of 0 means that mode is
    /// never drawn.
    /// </summary>
    private readonly float[] _behaviorWeights = new[] { 500f, 5f, 0f };
    private float _totalWeight;
    private int _behaviorCount;
    private readonly float _behaviorSelectTime = 10;   // in seconds
    private float _behaviorTime = 0;
    private TargetBehavior _curBehavior;
    private TargetBehavior _prevBehavior;

    // Use this for initialization
    private void Start ()
    {
        // Each ship gets its own speed within 45–55 and turn rate within 1.8–2.2.
        _speed += Random.Range(-_speedVariable, _speedVariable);
        _turnSpeed += Random.Range(-_turnSpeedVariable, _turnSpeedVariable);

        _behaviorCount = Enum.GetNames(typeof(TargetBehavior)).Length;

        // Sums weights only for as many entries as the enum has, giving 505 with the weights here.
        for (int i = 0; i < _behaviorWeights.Length; i++)
        {
            if (i == _behaviorCount)
            {
                break;
            }
            _totalWeight += _behaviorWeights[i];
        }
    }
	
	// Update is called once per frame
	private void Update ()
    {
        if (_isDead) return;

        _prevBehavior = _curBehavior;
        _curBehavior = SelectBehavior();

        switch (_curBehavior)
        {
            case TargetBehavior.NearestTarget:
                _target = SelectNearestTarget();
                break;
            case TargetBehavior.RandomLocation:
                // A wandering ship keeps its point until it comes within 5 units, and picks a new
                // point on entering this mode.
                if (_prevBehavior != TargetBehavior.RandomLocation || Vector3.Distance(transform.position, _target) < 5)
                {
                    _target = SelectRandomLocation();
                }
                break;
	        case TargetBehavior.InFrontOfPlayer:
	            if (_prevBehavior != TargetBehavior.RandomLocation || Vector3.Distance(transform.position, _target) < 5)
	            {
	                _target = SelectLocationInFrontOfPlayer();
	            }
	            break;
        }

	    var lookRotation = Quaternion.LookRotation(_target - transform.position);
		// Slerp by deltaTime times the turn rate eases the nose toward the target instead of
		// snapping to it.
		transform.rotation = Quaternion.Slerp (transform.rotation, lookRotation, Time.deltaTime * _turnSpeed);

		transform.position += transform.forward * _speed * Time.deltaTime;

	    var shotCone = 10;

		// Only a chasing ship fires, and only when its aim point is under 100 units away and
		// within 10 degrees of its nose.
		if (_curBehavior == TargetBehavior.NearestTarget && Vector3.Distance(transform.position, _target) < 100 && Vector3.Angle(transform.forward, _target - transform.position) < shotCone)
		{
			Shoot();
		}
	}
	
    private void Shoot()
	{
	    // Shots are at least 0.5 s apart; sooner calls return without firing.
	    if ((Time.time - _lastShot) <= _shotCooldown) return;
	    
        _lastShot = Time.time;
	    
        var laser = Instantiate(Laser, transform.position, transform.rotation);
        var shot = laser.GetComponent<ShotBehavior>();
        shot.Owner = gameObject;
        Destroy(laser, 2.5f);
    }

    public void Explode()
    {
        // _isDead stops Update. Removal from ShipList takes the ship out of shot hit tests and
        // enemy targeting at once, while the object lives 2 s more.
        _isDead = true;
        gameObject.GetComponent<MeshRenderer>().enabled = false;
        ShipSpawner.ShipList.Remove(gameObject);
        Destroy(gameObject, 2);

        if (ShipSpawner.ShipCount > 0)
        {
            ShipSpawner.ShipCount -= 1;
        }


        var fx = Instantiate(Explosion, transform.position, transform.rotation);
        var fxDestroyTime = fx.GetComponent<ParticleSystem>().main.duration;

        AudioClip clip = null;
        if (ExplosionSfx != null && ExplosionSfx.Length > 0)
        {
            clip = ExplosionSfx[Random.Range(0, ExplosionSfx.Length)];
        }
        if (clip != null)
        {
            var fxSounds = fx.GetComponent<AudioSource>();

            if (fxSounds != null)
            {
                fxSounds.PlayOneShot(clip);
            }
            // keep the effect alive until the longer of the particles and the clip has finished
            fxDestroyTime = Mathf.Max(fxDestroyTime, clip.length);
        }
        Destroy(fx, fxDestroyTime);
    }

    /// <summary>
    /// Until 10 s have passed, the current mode, initially NearestTarget, is kept; after that it
    /// is kept until a re-pick draws a new one.
    /// </summary>
    private TargetBehavior SelectBehavior()
    {
        _behaviorTime += Time.deltaTime;
        if (_behaviorTime < _behaviorSelectTime)
        {
            return _curBehavior;
        }

        // After 10 s the chance of a re-pick grows linearly each frame: at 15 s it is 0.5, and
        // from 20 s on every frame re-picks.
        float randomTimeRatio = (_behaviorTime - _behaviorSelectTime) / _behaviorSelectTime;
        if (UnityEngine.Random.value < randomTimeRatio)
        {
            _behaviorTime = 0;  // reset timer
            // Example: a draw of 502 is not below 500 and leaves 2 after subtracting, and 2 is
            // below 5, so RandomLocation is chosen.
            float random = UnityEngine.Random.Range(0f, _totalWeight);

            for (int i = 0; i < _behaviorCount; i++)
            {
                if (random < _behaviorWeights[i])
                {
                    return (TargetBehavior) i;
                }
                random -= _behaviorWeights[i];
            }
        }
        return _curBehavior;
    }

    private Vector3 SelectNearestTarget()
    {
        var list = new List<GameObject>();
        foreach (var spawner in ShipSpawner.SpawnerList)
        {
            // Ships of this ship's own spawner are skipped, so team-mates are never targeted.
            if (spawner == ShipSpawner) continue;

            list.AddRange(spawner.ShipList);
        }

        GameObject closestTarget = null;
        var closestDist = float.PositiveInfinity;

        foreach (var item in list)
        {
            var dist = Vector3.Distance(item.transform.position, transform.position);
            if (dist < closestDist)
            {
                closestTarget = item;
                closestDist = dist;
            }
        }

        // With no enemy ships left, the ship wanders instead.
        if (closestTarget == null) return SelectRandomLocation();

        var offset = Random.value * Random.value * 4f;   // square to get a bias towards 8 within 8 - 12
        // Example: values 0.5 and 0.5 give an offset of 1, so the aim point sits 9 units ahead of
        // the enemy along its facing.
        return closestTarget.transform.position + (closestTarget.transform.forward * (8 + offset));
    }

    private Vector3 SelectRandomLocation()
    {
        return Camera.main.transform.position + (Random.insideUnitSphere * 250);
    }

    private Vector3 SelectLocationInFrontOfPlayer()
    {
        return Camera.main.transform.forward * 250 + (Random.insideUnitSphere * 50);
    }
}
