/*
 * Spawns ships from one prefab at random points on a sphere of radius 100 around the world origin:
 * six at start, then at most one per random 0.5–1.5 s interval. ShipCount starts at MaxShips and
 * drops as this spawner's ships explode. _spawnCount caps the ships this spawner ever creates at
 * MaxShips.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ShipSpawnerBehaviour: MonoBehaviour
{
	[SerializeField]public GameObject Ship;
	[SerializeField]public int MaxShips;

	[HideInInspector] public List<GameObject> ShipList = new List<GameObject>();
	[HideInInspector] public int ShipCount;
	[HideInInspector] public ShipSpawnerBehaviour[] SpawnerList;

	private int _spawnCount;
	private readonly int _startSpawn = 6;
	private readonly int _minSpawn = 3;
	private float _spawnCooldown;
	private float _spawnCooldownMin = 0.5f;
	private float _spawnCooldownMax = 1.5f;
	private float _lastSpawn;
	float _bounds = 100;

	// Use this for initialization
	private void Start () {

		ShipCount = MaxShips;
		
		_spawnCooldown = Random.Range(_spawnCooldownMin,  _spawnCooldownMax);
		SpawnerList = FindObjectsOfType<ShipSpawnerBehaviour>();

		for (var i = 0; i < _startSpawn; i++)
		{
			Spawn();
		}
	}

	// Update is called once per frame
	private void Update()
	{
		if ((Time.time - _lastSpawn) > _spawnCooldown)
		{
			_lastSpawn = Time.time;
			_spawnCooldown = Random.Range(_spawnCooldownMin,  _spawnCooldownMax);
        
			var spawnCount = 0;
			foreach (var spawner in SpawnerList)
			{
				spawnCount += spawner.ShipList.Count;
				// A spawner below three live ships spawns at once and skips the total check below.
				if (spawner == this && spawner.ShipList.Count < _minSpawn)
				{
					Spawn();
					return;
				}
			}

			// Otherwise a ship is added only while all spawners together hold fewer than twelve
			// live ships.
			if (spawnCount >= _startSpawn * 2) return;
			Spawn();
		}
	}

	private void Spawn()
	{
		if (_spawnCount >= MaxShips) return;
		
		var spawnPosition = Random.onUnitSphere * _bounds;
		
		var spaceShip = Instantiate(Ship, spawnPosition, transform.rotation);
        var behavior = spaceShip.GetComponent<SpaceShipBehaviour>();
        behavior.ShipSpawner = this;
        
		_spawnCount++;
		ShipList.Add(spaceShip);
	}
}
