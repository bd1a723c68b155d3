/*
 * Drives the scene object for a raid projectile from its logic-side Projectile. One of two
 * initialisers picks the visuals, can report wind-up, destroy-on-hit and logical size back to the
 * projectile, then subscribes to its state events. State changes reparent and reposition the
 * object; on impact they hide it, hand an impact point to the raid manager and play a hit sound.
 * State updates reposition it and call Continue so the logic can advance, and the subscriptions
 * are removed on destroy.
 */
using UnityEngine;

public sealed class RaidProjectile : RaidCharacter, IAnimationStateCompleteListener
{
	private Projectile m_projectile;

	private IFloor m_floor;

	private ProjectileVisualComponents m_visuals;

	public Projectile Projectile => m_projectile;

	public void Initialise(Projectile projectile, Vector3 startPosition)
	{
		m_character = projectile;
		m_projectile = projectile;
		base.transform.localPosition = startPosition;
		m_floor = GetCurrentFloor();
		CharacterDefinition definitionByStringId = ManagerCollection.Get<CharacterManager>().CharacterDatabase.GetDefinitionByStringId(projectile.Attacker.Definition.ID, true);
		// Projectiles fired by a Defender face right; those of any other attacker face left.
		SpawnFacingDirection spawnFacingDirection = ((!(projectile.Attacker is Defender)) ? SpawnFacingDirection.Left : SpawnFacingDirection.Right);
		InitialiseVisualsFromDefinition(definitionByStringId.ID, spawnFacingDirection, CharacterType.Projectile);
		m_visuals = VisualComponents as ProjectileVisualComponents;
		if (m_visuals != null)
		{
			// Visuals that should not play in melee range are hidden when the target is in the
			// melee band; a Raider target must also have reached its attack slot.
			if (!m_visuals.PlayInMeleeRange)
			{
				if (projectile.Target is Raider && projectile.Target.GetCurrentAttackRangeBand() == Range.Melee)
				{
					if (((Raider)projectile.Target).HasReachedAttackSlot)
					{
						base.gameObject.SetActive(value: false);
					}
				}
				else if (projectile.Target.GetCurrentAttackRangeBand() == Range.Melee)
				{
					base.gameObject.SetActive(value: false);
				}
			}
			// A projectile hidden above reports no wind-up, even if its visuals have one.
			bool hasWindUp = base.gameObject.activeInHierarchy && m_visuals.HasWindUpAnimation;
			m_projectile.SetWindUp(hasWindUp);
			bool destroyOnHit = m_visuals.PlayType == ProjectileVisualComponents.PlayAnimType.DestroyOnHit;
			m_projectile.SetDestroyOnHit(destroyOnHit);
			// Mathf.Abs keeps the stored size non-negative whatever sign the converted width has.
			float size = EnvironmentManager.EnvironmentRaidManager.RaidLocators.GetLogicalSize(m_visuals.Bounds.GetWidth());
			m_projectile.SetSize(Mathf.Abs(size));
		}
		// A flying projectile always converts with false here, while InitialiseImpact passes
		// whether the attacker is a Raider.
		float logicalPosition = m_floor.RaidLocators.GetLogicalPosition(startPosition.x, false);
		projectile.SetRoomPosition(logicalPosition);
		m_projectile.OnStateChanged += OnStateChanged;
		m_projectile.OnStateUpdated += OnStateUpdated;
		// Running both handlers once applies the current state now instead of waiting for the next
		// event.
		OnStateChanged();
		OnStateUpdated();
	}

	/// <summary>
	/// m_visuals is not assigned here, so on a fresh instance the hit sound, the static-movement
	/// check and the mid-range hiding are skipped.
	/// </summary>
	public void InitialiseImpact(Projectile projectile, Vector3 startPosition)
	{
		m_character = projectile;
		m_projectile = projectile;
		base.transform.localPosition = startPosition;
		m_floor = GetCurrentFloor();
		CharacterDefinition definitionByStringId = ManagerCollection.Get<CharacterManager>().CharacterDatabase.GetDefinitionByStringId(projectile.Attacker.Definition.ID, true);
		SpawnFacingDirection spawnFacingDirection = ((!(projectile.Attacker is Defender)) ? SpawnFacingDirection.Left : SpawnFacingDirection.Right);
		InitialiseVisualsFromDefinition(definitionByStringId.ID, spawnFacingDirection, CharacterType.ProjectileImpact);
		bool isAttacker = projectile.Attacker is Raider;
		float logicalPosition = m_floor.RaidLocators.GetLogicalPosition(startPosition.x, isAttacker);
		projectile.SetRoomPosition(logicalPosition);
		m_projectile.OnStateChanged += OnStateChanged;
		m_projectile.OnStateUpdated += OnStateUpdated;
		OnStateChanged();
		OnStateUpdated();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// OnEnable can run before either initialiser, hence the null check; re-enabling reapplies
		// the current state.
		if (m_projectile != null)
		{
			OnStateChanged();
		}
	}

	private void OnDestroy()
	{
		if (m_projectile != null)
		{
			m_projectile.OnStateChanged -= OnStateChanged;
			m_projectile.OnStateUpdated -= OnStateUpdated;
		}
	}

	public override bool ShouldShow(int environmentIndex)
	{
		return environmentIndex == m_projectile.EnvironmentIndex;
	}

	private void OnStateChanged()
	{
		switch (m_projectile.CurrentState)
		{
		case Projectile.State.Launch:
		case Projectile.State.InFlight:
			// Parenting with worldPositionStays false makes later local positions relative to the
			// attacker locator.
			base.transform.SetParent(m_floor.RaidLocators.AttackerLocator, worldPositionStays: false);
			base.transform.localScale = Vector3.one;
			UpdatePositionForCurrentState();
			break;
		case Projectile.State.Impact:
			// The flight object is hidden, and the impact point is computed from its room position
			// before that position is updated.
			base.gameObject.SetActive(value: false);
			SpawnImpact();
			UpdatePositionForCurrentState();
			if (m_visuals != null)
			{
				SoundController.PlaySoundAtPoint(CollectionAudioKey.Hit, m_projectile.Attacker, base.transform.position);
			}
			break;
		case Projectile.State.Death:
			break;
		}
	}

	private void OnStateUpdated()
	{
		UpdatePositionForCurrentState();
		// InFlight gets no Continue call here, so it advances by other means.
		switch (m_projectile.CurrentState)
		{
		case Projectile.State.Launch:
			m_projectile.Continue(Projectile.State.Launch);
			break;
		case Projectile.State.Impact:
			m_projectile.Continue(Projectile.State.Impact);
			break;
		case Projectile.State.Death:
			m_projectile.Continue(Projectile.State.Death);
			break;
		}
	}

	private void UpdatePositionForCurrentState()
	{
		Projectile.State currentState = m_projectile.CurrentState;
		// A dead or static projectile keeps its current position.
		if (currentState == Projectile.State.Death || (m_visuals != null && m_visuals.MoveType == ProjectileVisualComponents.MovementType.Static))
		{
			return;
		}
		Vector3 localPosition = m_floor.RaidLocators.StartLocator.localPosition;
		Vector3 localPosition2 = m_floor.RaidLocators.EndLocator.localPosition;
		Vector3 localPosition3 = base.transform.localPosition;
		// Start and end take this object's own y and z, so only their x differs and the projectile
		// slides horizontally at its current height.
		localPosition.y = localPosition3.y;
		localPosition2.y = localPosition.y;
		localPosition.z = base.transform.localPosition.z;
		localPosition2.z = localPosition.z;
		MoveToWorldPositionBetween(localPosition, localPosition2, m_projectile.RoomPosition);
	}

	private void SpawnImpact()
	{
		Vector3 localPosition = m_floor.RaidLocators.StartLocator.localPosition;
		Vector3 localPosition2 = m_floor.RaidLocators.EndLocator.localPosition;
		// Unlike the flight path, the impact point is at y = 0 rather than the projectile's
		// height.
		localPosition.y = 0f;
		localPosition2.y = 0f;
		localPosition.z = base.transform.localPosition.z;
		localPosition2.z = localPosition.z;
		Vector3 arg = CalculatePosition(localPosition, localPosition2, m_projectile.RoomPosition);
		ManagerCollection.Get<RaidManager>().OnProjectileImpactAdded(Projectile, arg);
	}

	/// <summary>
	/// Empty on purpose, so the base class applies no sorting offset to projectiles.
	/// </summary>
	protected override void SetSortingOffset()
	{
	}

	public override string ToString()
	{
		return $"PROJECTILE #{m_projectile.ProjectileIndex}";
	}

	public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		m_projectile.OnAnimationComplete();
		if (m_visuals != null && m_visuals.HideInMidRange)
		{
			// The band comes from the target if it is a Raider, otherwise from the attacker; bands
			// up to Midfield hide the projectile.
			Range arg = ((!(m_projectile.Target is Raider)) ? ((Raider)m_projectile.Attacker).SlotRangeBand : ((Raider)m_projectile.Target).SlotRangeBand);
			if (arg <= Range.Midfield)
			{
				base.gameObject.SetActive(value: false);
			}
		}
	}
}
