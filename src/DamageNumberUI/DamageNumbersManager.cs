/*
 * Spawns pooled damage-number popups for damage events and clears them when the environment
 * changes or a raid cleans up. SpawnNumbers picks a prefab by DamageType, takes an instance from
 * the pool, places it, sets its amount and starts its animation. Each instance the pool creates is
 * wired in Awake so that its OnFinished despawns it back to the pool. The environment and raid
 * subscriptions are made lazily on the first spawn and removed in Shutdown, with
 * m_eventHandlersAttached recording whether they are currently attached.
 */
namespace DamageNumberUI
{
	using UnityEngine;

	public class DamageNumbersManager : MonoBehaviour, IInitialised
	{
		[SerializeField] private DamageNumbers m_tapTemplate;
		[SerializeField] private DamageNumbers m_tapBuffedTemplate;
		[SerializeField] private DamageNumbers m_raiderTemplate;
		[SerializeField] private DamageNumbers m_defenderTemplate;
		[SerializeField] private DamageNumbers m_healTemplate;
		[SerializeField] private DamageNumbers m_spellTemplate;
		[SerializeField] private DamageNumbers m_spell2Template;
		[SerializeField] private DamageNumberPool m_pool;
		private bool m_eventHandlersAttached;				// Set to true once first damage number spawns

		private void Awake()
		{
			m_pool.OnInstantiateNew += OnInstantiateNew;
		}

		/// <summary>
		/// Only resets the flag; it detaches nothing, so handlers are removed through Shutdown.
		/// </summary>
		public void Initialise()
		{
			m_eventHandlersAttached = false;
		}

		public void Shutdown()
		{
			if (m_eventHandlersAttached == true)
			{
				m_eventHandlersAttached = false;
				if (SingletonInstance< EnvironmentManager >.Instance!= null)
				{
					SingletonInstance< EnvironmentManager >.Instance.OnEnvironmentIndexChanged -= DestroyAllNumbers;
				}
				if (ManagerCollection.Get<RaidManager>() != null)
				{
					ManagerCollection.Get<RaidManager>().OnRaidCleanUp -= HandleRaidCleanUp;
				}
			}
		}

		public void DestroyAllNumbers()
		{
			m_pool.DespawnAll();
		}

		private void HandleRaidCleanUp(Raid raid)
		{
			DestroyAllNumbers();
		}

		/// <summary>
		/// Hooked to the pool's creation event, so the OnFinished handler is added when an instance
		/// is first created rather than on each spawn.
		/// </summary>
		private void OnInstantiateNew(DamageNumbers numbers)
		{
			numbers.OnFinished += DamageNumberFinished;
		}

		private void DamageNumberFinished(DamageNumbers numbers)
		{
			m_pool.Despawn(numbers);
		}

		public DamageNumbers SpawnNumbers(DamageInfo damageInfo, Transform parent, Vector3 position)
		{
			if (m_eventHandlersAttached == false)
			{
				m_eventHandlersAttached = true;
				SingletonInstance< EnvironmentManager >.Instance.OnEnvironmentIndexChanged += DestroyAllNumbers;
				ManagerCollection.Get<RaidManager>().OnRaidCleanUp += HandleRaidCleanUp;
			}

			// A null template (None or an unmapped type) skips the spawn and returns null to the
			// caller.
			DamageNumbers template = GetTemplate(damageInfo.Type);
			if (template == null)
			{
				return null;
			}
			DamageNumbers numbers = m_pool.Spawn(template, parent, true);
			numbers.transform.position = position;
			numbers.Initialize(damageInfo.Amount);
			numbers.StartAnimating();
			return numbers;
		}

		private DamageNumbers GetTemplate(DamageType type)
		{
			switch (type)
			{
				case DamageType.Tap:
					return m_tapTemplate;
				case DamageType.TapBuffed:
					return m_tapBuffedTemplate;
				case DamageType.Raider:
					return m_raiderTemplate;
				case DamageType.Defender:
					return m_defenderTemplate;
				case DamageType.Heal:
					return m_healTemplate;
				case DamageType.Spell:
				case DamageType.Curse:
					return m_spellTemplate;
				case DamageType.None:
				default:
					return null;
			}
		}
	}
}
