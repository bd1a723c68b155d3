/*
 * Runs one spell for one caster. Each trigger call (timer, tap damage or player cast) reaches
 * TryCast. TryCast casts only when the definition's trigger matches, the cooldown has run out, and
 * the caster may cast and is alive. A cast starts the cooldown and fills each of the two effect
 * slots. UpdateTime counts the cooldown down and advances running effects, freeing a slot once its
 * effect is done. SaveProfile and LoadProfile carry the cooldown and each slot's remaining delay
 * and time, keyed by slot index.
 */
using MelriLor.Core.Storage;

namespace MelriLor.Assets.Scripts.Spells
{
	/// <summary>
	/// A caster's spell made from a SpellDefinition. Without a definition (or a caster) it never
	/// casts and saves nothing. A cast starts the cooldown and begins each effect; recasting while an
	/// effect still runs restarts that effect instead of adding another.
	/// </summary>
	public class Spell : ISpell
	{
		private const string CooldownKey = "spell:cd";
		/// <summary>
		/// The slot index fills {0}, so slot 0 saves under spell:e0:delay and spell:e0:time.
		/// </summary>
		private const string DelayKeyFormat = "spell:e{0}:delay";
		private const string TimeKeyFormat = "spell:e{0}:time";

		private readonly ISpellCaster m_caster;
		private readonly SpellDefinition m_definition;
		private readonly SpellEffectDefinition[] m_effectDefinitions;
		private readonly OngoingEffect[] m_effects;
		/// <summary>
		/// This keeps dropping below zero as time passes; any value at or below zero means ready.
		/// </summary>
		private double m_cooldownRemaining;

		public Spell(ISpellCaster caster, SpellDefinition definition, SpellEffectDefinition effect1, SpellEffectDefinition effect2)
		{
			m_caster = caster;
			m_definition = definition;
			m_effectDefinitions = new SpellEffectDefinition[] { effect1, effect2 };
			// m_effects[i] holds the running effect of m_effectDefinitions[i], and null means the
			// slot is idle.
			m_effects = new OngoingEffect[m_effectDefinitions.Length];
		}

		public SpellDefinition Definition { get { return m_definition; } }

		public void OnTimer()
		{
			TryCast(SpellDefinition.Triggers.Timer);
		}

		public void OnTapDamage()
		{
			TryCast(SpellDefinition.Triggers.TapDamage);
		}

		public void PlayerCast()
		{
			TryCast(SpellDefinition.Triggers.PlayerCast);
		}

		private void TryCast(SpellDefinition.Triggers trigger)
		{
			if (m_definition == null || m_caster == null || m_definition.Trigger != trigger || IsOnCooldown())
			{
				return;
			}
			if (!m_caster.IsAllowedToCastSpells() || !m_caster.IsAlive())
			{
				return;
			}

			// Example: a cooldown of 10 followed by updates of 4, 4 and 4 leaves 6, 2 and -2, so
			// the spell can cast again only after the third update.
			m_cooldownRemaining = m_definition.CooldownSeconds;
			for (int i = 0; i < m_effects.Length; ++i)
			{
				if (m_effectDefinitions[i] == null)
				{
					continue;
				}
				if (m_effects[i] != null)
				{
					m_effects[i].Restart();
				}
				else
				{
					// A new effect starts with the definition's delay and a duration levelled for
					// the caster's current level.
					BeginEffect(i, m_effectDefinitions[i].DelaySeconds, SpellEffects.LevelledDuration(m_effectDefinitions[i], m_caster.Level));
				}
			}
			m_caster.OnSpellCast(this);
		}

		private void BeginEffect(int index, double delay, double time)
		{
			var effect = new OngoingEffect(m_effectDefinitions[index], m_definition, m_caster);
			// The slot is filled before Resume and emptied again if the effect is already done, so
			// a finished effect never stays in a slot.
			m_effects[index] = effect;
			effect.Resume(delay, time);
			if (effect.IsDone)
			{
				m_effects[index] = null;
			}
		}

		public void UpdateTime(double deltaTime)
		{
			m_cooldownRemaining -= deltaTime;
			for (int i = 0; i < m_effects.Length; ++i)
			{
				if (m_effects[i] != null)
				{
					m_effects[i].UpdateTime(deltaTime);
					if (m_effects[i].IsDone)
					{
						m_effects[i] = null;
					}
				}
			}
		}

		public void AddTime(double deltaTime)
		{
			// Same as UpdateTime: the cooldown and the effects advance together.
			UpdateTime(deltaTime);
		}

		public bool IsOnCooldown()
		{
			return m_cooldownRemaining > 0;
		}

		public bool HasOngoingEffects()
		{
			for (int i = 0; i < m_effects.Length; ++i)
			{
				if (m_effects[i] != null)
				{
					return true;
				}
			}
			return false;
		}

		public void StopAllEffects()
		{
			for (int i = 0; i < m_effects.Length; ++i)
			{
				if (m_effects[i] != null)
				{
					m_effects[i].Stop();
					m_effects[i] = null;
				}
			}
		}

		/// <summary>
		/// Stops the effect of that id, when this spell runs it.
		/// </summary>
		public void StopEffect(ulong id)
		{
			for (int i = 0; i < m_effects.Length; ++i)
			{
				if (m_effects[i] != null && m_effects[i].Id == id)
				{
					m_effects[i].Stop();
					m_effects[i] = null;
				}
			}
		}

		/// <summary>
		/// Each effect in force with a tap damage multiplier multiplies by 1 plus its levelled value.
		/// </summary>
		public float TapDamageMultiplier()
		{
			float multiplier = 1.0f;
			for (int i = 0; i < m_effects.Length; ++i)
			{
				OngoingEffect effect = m_effects[i];
				// Effects not yet applied, and multipliers that SpellHelper rejects, leave the
				// product alone, so with none the result stays 1.
				if (effect != null && effect.IsApplied && SpellHelper.IsValidMultiplier(effect.Definition.TapDamageMultiplier))
				{
					// Factors compound: levelled values 0.5 and 0.2 give 1.5 × 1.2 = 1.8, not 1.7.
					multiplier *= 1.0f + effect.LevelledValue(effect.Definition.TapDamageMultiplier);
				}
			}
			return multiplier;
		}

		public void RecalculateLevelMultipliers()
		{
			for (int i = 0; i < m_effects.Length; ++i)
			{
				if (m_effects[i] != null)
				{
					m_effects[i].RecalculateLevel();
				}
			}
		}

		public bool CanSaveProfile()
		{
			return m_definition != null;
		}

		/// <summary>
		/// Keeps the cooldown left and, for each running effect, its delay and time left.
		/// </summary>
		public void SaveProfile(DictionaryValue data)
		{
			if (m_definition == null)
			{
				return;
			}
			data.BulkSet(CooldownKey, m_cooldownRemaining);
			for (int i = 0; i < m_effects.Length; ++i)
			{
				if (m_effects[i] != null)
				{
					// Only running slots write keys; idle slots write none.
					data.BulkSet(string.Format(DelayKeyFormat, i), m_effects[i].DelayRemaining);
					data.BulkSet(string.Format(TimeKeyFormat, i), m_effects[i].TimeRemaining);
				}
			}
		}

		public void LoadProfile(DictionaryValue data)
		{
			// Running effects are stopped first, so nothing from before the load survives.
			StopAllEffects();
			m_cooldownRemaining = data.SafeGet(CooldownKey, 0.0);
			if (m_definition == null || data == null)
			{
				return;
			}
			for (int i = 0; i < m_effects.Length; ++i)
			{
				double delay;
				double time;
				// A slot resumes only when its definition exists and both saved keys are found. It
				// restarts with the saved delay and time, not the definition's values.
				if (m_effectDefinitions[i] != null
					&& data.TryGetValue(string.Format(DelayKeyFormat, i), out delay)
					&& data.TryGetValue(string.Format(TimeKeyFormat, i), out time))
				{
					BeginEffect(i, delay, time);
				}
			}
		}
	}
}
