using Clicker.Core;

/// <summary>
/// One effect of a cast spell. It waits out its delay, is applied, then lasts its levelled duration:
/// a negative duration lasts until stopped, zero applies it once. Lasting effects get an Id above
/// 0; one-off effects keep 0. Its visuals show from when it is applied until it stops.
/// </summary>
public class OngoingEffect
{
	private static ulong s_nextId;

	private readonly ulong m_id;
	private readonly SpellEffectDefinition m_definition;
	private readonly SpellDefinition m_spellDefinition;
	private readonly ISpellCaster m_caster;
	private readonly int m_castEnvironmentIndex;
	private readonly int m_castRoomIndex;
	private int m_level;
	private double m_duration;
	private double m_delayRemaining;
	private double m_timeRemaining;
	private bool m_applied;
	private bool m_done;
	private CurrencyGeneratorMultiplier[] m_roomMultipliers;

	public OngoingEffect(SpellEffectDefinition definition, SpellDefinition spellDefinition, ISpellCaster caster)
	{
		m_definition = definition;
		m_spellDefinition = spellDefinition;
		m_caster = caster;
		m_castEnvironmentIndex = caster.EnvironmentIndex;
		m_castRoomIndex = caster.RoomIndex;
		m_level = caster.Level;
		m_duration = SpellEffects.LevelledDuration(definition, m_level);
		m_delayRemaining = definition.DelaySeconds;
		m_timeRemaining = m_duration;
		m_id = IsActuallyOngoing() ? ++s_nextId : 0;
	}

	public ulong Id { get { return m_id; } }
	public SpellEffectDefinition Definition { get { return m_definition; } }
	public SpellDefinition SpellDefinition { get { return m_spellDefinition; } }
	public ISpellCaster Caster { get { return m_caster; } }
	public int CastEnvironmentIndex { get { return m_castEnvironmentIndex; } }
	public int CastRoomIndex { get { return m_castRoomIndex; } }
	public bool IsApplied { get { return m_applied; } }
	public bool IsDone { get { return m_done; } }
	public double DelayRemaining { get { return m_delayRemaining; } }
	public double TimeRemaining { get { return m_timeRemaining; } }

	/// <summary>
	/// True when the effect lasts beyond the moment it is applied.
	/// </summary>
	public bool IsActuallyOngoing()
	{
		return m_duration != 0;
	}

	public float LevelledValue(float value)
	{
		return SpellEffects.LevelledMultiply(value, m_definition, m_level);
	}

	/// <summary>
	/// Time past the delay counts against the duration, so 3 s on a 1 s delay leaves 2 s less to
	/// run.
	/// </summary>
	public void UpdateTime(double deltaTime)
	{
		if (m_done)
		{
			return;
		}
		if (!m_applied)
		{
			m_delayRemaining -= deltaTime;
			if (m_delayRemaining > 0)
			{
				return;
			}
			deltaTime = -m_delayRemaining;
			m_delayRemaining = 0;
			m_applied = true;
			SpellEffects.Apply(this);
			PutInForce();
			ManagerCollection.Get<SpellVisualsManager>().SpawnSpellVisuals(this, null, SpellVisualTriggers.BeginEffect_Caster, null);
			m_caster.OnSpellEffectApplied(this, null);
		}
		if (m_duration >= 0)
		{
			m_timeRemaining -= deltaTime;
			if (m_timeRemaining <= 0)
			{
				Stop();
			}
		}
	}

	/// <summary>
	/// A recast starts the duration again; an effect still in its delay keeps waiting.
	/// </summary>
	public void Restart()
	{
		m_timeRemaining = m_duration;
		Refresh();
	}

	/// <summary>
	/// Continues an effect saved earlier with the time it had left.
	/// </summary>
	public void Resume(double delayRemaining, double timeRemaining)
	{
		m_delayRemaining = delayRemaining;
		m_timeRemaining = timeRemaining;
		UpdateTime(0);
	}

	public void RecalculateLevel()
	{
		m_level = m_caster.Level;
		m_duration = SpellEffects.LevelledDuration(m_definition, m_level);
		Refresh();
	}

	public void Stop()
	{
		TakeOutOfForce();
		ManagerCollection.Get<SpellVisualsManager>().End(this);
		m_done = true;
	}

	private void PutInForce()
	{
		if (IsActuallyOngoing())
		{
			m_roomMultipliers = SpellEffects.PutInForce(this);
		}
	}

	private void TakeOutOfForce()
	{
		if (m_roomMultipliers != null)
		{
			SpellEffects.TakeOutOfForce(m_roomMultipliers);
			m_roomMultipliers = null;
		}
	}

	/// <summary>
	/// An effect in force takes its new value and time left to the rooms.
	/// </summary>
	private void Refresh()
	{
		if (m_roomMultipliers != null)
		{
			TakeOutOfForce();
			PutInForce();
		}
	}
}
