using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of prefabs. Spawn hands back a despawned instance of the same template when
/// there is one, otherwise makes a new one and raises OnInstantiateNew; Despawn deactivates an
/// instance and keeps it for the next Spawn.
/// </summary>
public class PrefabPool<T> : MonoBehaviour where T : Component
{
	public event Action<T> OnInstantiateNew = delegate { };

	private readonly Dictionary<T, List<T>> m_free = new Dictionary<T, List<T>>();
	private readonly Dictionary<T, T> m_spawned = new Dictionary<T, T>();

	public T Spawn(T template, Transform parent, bool startActive)
	{
		T instance;
		List<T> free;
		if (m_free.TryGetValue(template, out free) && free.Count > 0)
		{
			instance = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
			instance.transform.SetParent(parent, false);
		}
		else
		{
			instance = Instantiate(template, parent, false);
			OnInstantiateNew(instance);
		}
		m_spawned[instance] = template;
		instance.gameObject.SetActive(startActive);
		return instance;
	}

	public void Despawn(T instance)
	{
		T template;
		if (!m_spawned.TryGetValue(instance, out template))
		{
			return;
		}
		m_spawned.Remove(instance);
		instance.gameObject.SetActive(false);
		List<T> free;
		if (!m_free.TryGetValue(template, out free))
		{
			free = new List<T>();
			m_free[template] = free;
		}
		free.Add(instance);
	}

	public void DespawnAll()
	{
		foreach (var instance in new List<T>(m_spawned.Keys))
		{
			Despawn(instance);
		}
	}
}
