// Stand-in for the PoolManager plug-in: a scene pool that reuses despawned instances per prefab.
using System.Collections.Generic;
using UnityEngine;

public class SpawnPool : MonoBehaviour
{
	readonly Dictionary<Transform, Transform> _prefabOf = new Dictionary<Transform, Transform>();
	readonly Dictionary<Transform, List<Transform>> _despawned = new Dictionary<Transform, List<Transform>>();

	public Transform Spawn(Transform prefab)
	{
		return Spawn(prefab, Vector3.zero, Quaternion.identity);
	}

	// Returns an active instance under the pool, a despawned one when there is one.
	public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
	{
		List<Transform> free;
		if (!_despawned.TryGetValue(prefab, out free)) _despawned[prefab] = free = new List<Transform>();
		free.RemoveAll(x => x == null);
		Transform instance;
		if (free.Count > 0)
		{
			instance = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
			instance.position = pos;
			instance.rotation = rot;
			instance.gameObject.SetActive(true);
		}
		else
		{
			instance = (Transform)Instantiate(prefab, pos, rot);
			_prefabOf[instance] = prefab;
		}
		instance.parent = transform;
		instance.gameObject.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
		return instance;
	}

	public void Despawn(Transform instance)
	{
		// An instance this pool never spawned throws here, while PoolManager logs an error and
		// returns.
		List<Transform> free = _despawned[_prefabOf[instance]];
		if (free.Contains(instance)) return;
		instance.gameObject.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
		instance.gameObject.SetActive(false);
		instance.parent = transform;
		free.Add(instance);
	}
}
