using System;
using UnityEngine;

/// <summary>
/// A shot of an attacker at a target in its room: it winds up (Launch), flies along the room at
/// the attacker's projectile speed (InFlight; a speed of 0 hits at once), hits for the attacker's
/// damage when it reaches the target (Impact) and ends (Death). Its view (RaidProjectile) may hold
/// it in Launch while a wind-up plays and in Impact while the impact plays; without a view it runs
/// through on time alone. Its position is counted from the room's start, as a defender's is; a
/// raider's counts from the end.
/// </summary>
public class Projectile : Character
{
	public enum State
	{
		Launch,
		InFlight,
		Impact,
		Death
	}

	private readonly Character m_attacker;
	private readonly Character m_target;
	private readonly int m_projectileIndex;
	private State m_state = State.Launch;
	private bool m_windUp;
	private bool m_destroyOnHit = true;
	private bool m_impactAnimationComplete;
	private float m_size;
	private bool m_isFinished;

	public Action OnStateChanged;
	public Action OnStateUpdated;

	public Projectile(Character attacker, Character target, int projectileIndex)
		: base(attacker.Definition, attacker.Level)
	{
		m_attacker = attacker;
		m_target = target;
		m_projectileIndex = projectileIndex;
		SetRoomPosition(PositionFromStart(attacker));
	}

	public Character Attacker { get { return m_attacker; } }
	public Character Target { get { return m_target; } }
	public int ProjectileIndex { get { return m_projectileIndex; } }
	public State CurrentState { get { return m_state; } }

	public override int EnvironmentIndex { get { return m_attacker.EnvironmentIndex; } }
	public override int RoomIndex { get { return m_attacker.RoomIndex; } }

	/// <summary>
	/// Set when the shot reached its target and damaged it.
	/// </summary>
	public bool HasHitTarget { get; private set; }

	/// <summary>
	/// Set when that hit killed the target.
	/// </summary>
	public bool HasKilledTarget { get; private set; }

	/// <summary>
	/// Past Death: the shot can go.
	/// </summary>
	public bool IsFinished { get { return m_isFinished; } }

	/// <summary>
	/// A shot is never a target of taps or shots.
	/// </summary>
	public override bool IsTargetable()
	{
		return false;
	}

	public void SetWindUp(bool windUp)
	{
		m_windUp = windUp;
	}

	public void SetDestroyOnHit(bool destroyOnHit)
	{
		m_destroyOnHit = destroyOnHit;
	}

	/// <summary>
	/// The shot's length in room units: it hits once the target is within half of it.
	/// </summary>
	public void SetSize(float size)
	{
		m_size = size;
	}

	/// <summary>
	/// The view's animation of the current state has ended: the wind-up in Launch, the impact in
	/// Impact.
	/// </summary>
	public void OnAnimationComplete()
	{
		if (m_state == State.Launch)
		{
			m_windUp = false;
		}
		else if (m_state == State.Impact)
		{
			m_impactAnimationComplete = true;
		}
	}

	public void Update(double deltaTime)
	{
		if (m_state == State.InFlight)
		{
			Fly(deltaTime);
		}
		else
		{
			Continue(m_state);
		}

		if (OnStateUpdated != null)
		{
			OnStateUpdated();
		}
	}

	/// <summary>
	/// Moves on from state, unless it is no longer the current one or something still holds it
	/// there: a wind-up still playing holds Launch, an impact still playing holds Impact (when the
	/// shot is not destroyed on hit).
	/// </summary>
	public void Continue(State state)
	{
		if (state != m_state)
		{
			return;
		}

		switch (state)
		{
		case State.Launch:
			if (!m_windUp)
			{
				ChangeState(State.InFlight);
			}
			break;
		case State.Impact:
			if (m_destroyOnHit || m_impactAnimationComplete)
			{
				ChangeState(State.Death);
			}
			break;
		case State.Death:
			m_isFinished = true;
			break;
		}
	}

	/// <summary>
	/// The target is only hit while it can still be hit and stands in the shot's room; otherwise
	/// the shot lands on nothing.
	/// </summary>
	private void Fly(double deltaTime)
	{
		float targetPosition = PositionFromStart(m_target);
		float speed = m_attacker.Definition.AttackProjectileSpeed;
		float position = speed > 0.0f ? Mathf.MoveTowards(RoomPosition, targetPosition, (float)(speed * deltaTime)) : targetPosition;
		SetRoomPosition(position);

		if (Mathf.Abs(targetPosition - position) > m_size * 0.5f)
		{
			return;
		}

		if (m_target.IsTargetable() && m_target.RoomIndex == RoomIndex && m_target.EnvironmentIndex == EnvironmentIndex)
		{
			DamageType type = m_attacker is Raider ? DamageType.Raider : DamageType.Defender;
			m_target.Damage(new DamageInfo(Mathf.FloorToInt(m_attacker.GenerateRandomUnmodifiedAttackDamage() * m_attacker.RoomEffect(CharacterEffectManager.EffectType.AttackDamage)), type));
			HasHitTarget = true;
			HasKilledTarget = !m_target.IsAlive();
		}
		ChangeState(State.Impact);
	}

	private void ChangeState(State state)
	{
		m_state = state;
		if (OnStateChanged != null)
		{
			OnStateChanged();
		}
	}

	private static float PositionFromStart(Character character)
	{
		return character is Raider ? 1.0f - character.RoomPosition : character.RoomPosition;
	}
}
