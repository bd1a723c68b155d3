using System.Collections.Generic;
using Clicker.Core;
using UnityEngine;

/// <summary>
/// The trap collection: one Trap per row of the TrapDatabase, levelled by the
/// CharacterLevelDatabase. It recharges traps for gems, ticks their charges back with time and
/// keeps each trap's state in the profile.
/// </summary>
public class TrapManager : MonoBehaviour, ICollectableManager, IDataLoadable, IProfileDelegate, IUpdatable
{
	/// <summary>
	/// Gems asked for each minute of recharge time skipped.
	/// </summary>
	[SerializeField]
	private float m_rechargeCostPerMinute = 1.0f;

	private TrapDatabase m_trapDatabase;
	private TrapVisualDatabase m_visualDatabase;
	private CharacterLevelDatabase m_levelDatabase;
	private readonly List<Trap> m_traps = new List<Trap>();
	private readonly List<ICollectable> m_collectables = new List<ICollectable>();

	public List<Trap> Traps { get { return m_traps; } }
	public List<ICollectable> Collectables { get { return m_collectables; } }
	public CharacterLevelDatabase LevelDatabase { get { return m_levelDatabase; } }
	public float RechargeCostPerMinute { get { return m_rechargeCostPerMinute; } }

	public void LoadData(IDataLoader loader)
	{
		loader.Load(TrapDatabase.ResourcesDataFile, ref m_trapDatabase);
		loader.Load(CharacterLevelDatabase.ResourcesDataFile, ref m_levelDatabase);
		loader.Load(TrapVisualDatabase.ResourcesDataFile, ref m_visualDatabase);

		m_traps.Clear();
		m_collectables.Clear();
		for (int i = 0; i < m_trapDatabase.Count; i++)
		{
			TrapDefinition definition = m_trapDatabase[i];
			var trap = new Trap(this, definition, m_visualDatabase.GetDefinitionByStringId(definition.ID));
			m_traps.Add(trap);
			m_collectables.Add(trap);
		}
	}

	public ICollectable GetCollectableById(string id)
	{
		return GetTrapByStringId(id);
	}

	public Trap GetTrapByStringId(string id)
	{
		return m_traps.Find(t => t.Id == id);
	}

	public int OwnedTrapsCount()
	{
		return m_traps.FindAll(t => t.IsOwned).Count;
	}

	/// <summary>
	/// Brings every charge of the trap back now, for the gems its remaining recharge time costs.
	/// False for a full trap or when the gems are not there.
	/// </summary>
	public bool RechargeTrap(Trap trap, string cause)
	{
		if (trap == null || trap.Charges >= trap.MaxCharges)
		{
			return false;
		}

		int cost = trap.CalculateTotalRechargePrice();
		if (!Profile.Instance.GetWallet(Currency.PremiumCurrency).Spend(cost, EconomyTracking.Context.None, "RechargeTrap " + cause))
		{
			return false;
		}

		Tracking.TrackRechargeTrapAnalytics(trap, cause);
		trap.Recharge();
		return true;
	}

	/// <summary>
	/// Gives the traps of a remote dungeon its levels, as a list of trap id and level; the others
	/// keep theirs. Save the profile first; RestoreLocalDungeon reads it back.
	/// </summary>
	public void LoadRemoteDungeon(List<AppServer.Trap> remoteTraps)
	{
		foreach (AppServer.Trap remoteTrap in remoteTraps)
		{
			Trap trap = GetTrapByStringId(remoteTrap.id);
			if (trap != null)
			{
				trap.SetRemoteState(remoteTrap.lvl);
			}
		}
	}

	public void RestoreLocalDungeon()
	{
		LoadProfile();
	}

	public void SaveProfile()
	{
		foreach (Trap trap in m_traps)
		{
			trap.SaveProfile();
		}
	}

	public void LoadProfile()
	{
		foreach (Trap trap in m_traps)
		{
			trap.LoadProfile();
		}
	}

	public void PostLoadProfile()
	{
	}

	public void UpdateTime(double deltaTime)
	{
		foreach (Trap trap in m_traps)
		{
			trap.UpdateTime(deltaTime);
		}
	}

	public void AddTime(double deltaTime)
	{
		UpdateTime(deltaTime);
	}
}
