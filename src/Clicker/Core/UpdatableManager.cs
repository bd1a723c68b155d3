using Clicker.Core;
using UnityEngine;

namespace Clicker.Core
{
/// <summary>
/// Ticks every registered IUpdatable each frame and forwards catch-up time to them.
/// </summary>
public class UpdatableManager : ObservableManager<UpdatableManager, IUpdatable>
{
    /// <summary>
    /// m_isUpdating must be set to true in order for UpdatableManager to start updating.
    /// </summary>
    private bool m_isUpdating;
	/// <summary>
	/// A value of -1 is the initial state for both deltas; nothing in this class reads them, so the
	/// meaning of -1 is left to callers.
	/// </summary>
	private double m_constantDelta = -1;

	public double ConstantDelta
	{
		get { return m_constantDelta; }
		set { m_constantDelta = value; }
	}

	private double m_nextDelta = -1;
	public double NextDelta
	{
		get { return m_nextDelta; }
		set { m_nextDelta = value; }
	}

	private bool m_applicationActive = true;
	
    /// <summary>
    /// Set UpdatableManager to start updating. This is meant to prevent time-related issues during startup.
    /// </summary>
    public void StartUpdating()
    {
        m_isUpdating = true;
    }

	/// <summary>
	/// Losing focus pauses all ticking until focus returns; time spent away is expected to come in
	/// through AddTime instead.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		m_applicationActive = focus;
	}

	void Update()
    {
		if (!m_isUpdating || !m_applicationActive)
			return;

		double deltaTime = Time.deltaTime;
		// Indexed loop over the live list: an observer that registers during the tick is also
		// updated this frame.
		for (int i = 0; i < m_observables.Count; i++)
			m_observables[i].UpdateTime(deltaTime);
	}

	public void AddTime(double deltaTime)
	{
		// Zero or negative catch-up time is ignored so observers never run backwards.
		if (deltaTime <= 0) {
			return;
		}

		for (int i = 0; i < m_observables.Count; i++)
			m_observables[i].AddTime(deltaTime);
	}
}
}
