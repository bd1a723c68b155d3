/*
 * Counts generator purchases since the count was last reset and saves that count through the
 * profile. Initialise registers with the profile and subscribes to purchases, and Shutdown undoes
 * both.
 */
using UnityEngine;

using MelriLor.Core;
using MelriLor.Core.Storage;
using Clicker;
using Clicker.Core;

public class TutorialStats : IProfileDelegate, IInitialised
{
	private int m_upgradesSinceLastStep = 0;
	
	public int UpgradesSinceLastStep { get { return m_upgradesSinceLastStep; } }

	public void Initialise()
	{
		SingletonInstance<Profile>.Instance.Register( this );
		ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += OnGeneratorPurchased;
	}

	public void Shutdown()
	{
		SingletonInstance<Profile>.Instance.Deregister( this );
		ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased -= OnGeneratorPurchased;
	}

	private void OnGeneratorPurchased(CurrencyGenerator generator, int count)
	{
		// Adds the purchased count, so buying 10 at once adds 10, then queues a save.
		m_upgradesSinceLastStep += count;
		SingletonInstance<Profile>.Instance.QueueSave( this );
	}

	#region IProfileDelegate

	public string Id
	{
		// The type name, so the value here is "TutorialStats".
		get { return this.GetType().Name; }
	}

	public void SaveProfile()
	{
		KeyValueStorage.SetValue( "Tutorial.UpgradesSinceLastStep", m_upgradesSinceLastStep );
	}

	public void LoadProfile()
	{
		m_upgradesSinceLastStep = (int)KeyValueStorage.GetValue( "Tutorial.UpgradesSinceLastStep", 0 );
	}

	public void PostLoadProfile()
	{
		// do nothing
	}

	public void ResetCount()
	{
		// The save is queued so the zero is persisted, not only held in memory.
		m_upgradesSinceLastStep = 0;
		SingletonInstance<Profile>.Instance.QueueSave( this );
	}
	#endregion
}
