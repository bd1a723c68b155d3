using System.Collections.Generic;

/// <summary>
/// The shots in flight of one side of a raid: RaidManager keeps the defenders', each raiding party
/// its raiders'. RaidManager's OnProjectileAdded and OnProjectileRemoved tell the views of each
/// shot; a defender killed by a shot counts for the raid missions.
/// </summary>
public class ProjectileManager
{
	private readonly List<Projectile> m_projectiles = new List<Projectile>();
	private int m_nextProjectileIndex;
	private int m_hits;

	/// <summary>
	/// The shots that have hit their target since the last Clear.
	/// </summary>
	public int Hits { get { return m_hits; } }

	public void Spawn(Character attacker, Character target)
	{
		Projectile projectile = new Projectile(attacker, target, m_nextProjectileIndex++);
		m_projectiles.Add(projectile);

		RaidManager raidManager = ManagerCollection.Get<RaidManager>();
		if (raidManager.OnProjectileAdded != null)
		{
			raidManager.OnProjectileAdded(projectile);
		}
	}

	public void Update(double deltaTime)
	{
		for (int i = 0; i < m_projectiles.Count; i++)
		{
			m_projectiles[i].Update(deltaTime);
		}

		for (int i = m_projectiles.Count - 1; i >= 0; i--)
		{
			Projectile projectile = m_projectiles[i];
			if (projectile.IsFinished)
			{
				if (projectile.HasHitTarget)
				{
					m_hits++;
				}
				if (projectile.HasKilledTarget && projectile.Target is Defender)
				{
					ManagerCollection.Get<MissionManager>().Tracker.OnRaidDefenderKilled(projectile.Target);
				}
				Remove(i);
			}
		}
	}

	/// <summary>
	/// Takes every shot away and starts the hit count again.
	/// </summary>
	public void Clear()
	{
		for (int i = m_projectiles.Count - 1; i >= 0; i--)
		{
			Remove(i);
		}
		m_hits = 0;
	}

	private void Remove(int index)
	{
		Projectile projectile = m_projectiles[index];
		m_projectiles.RemoveAt(index);

		RaidManager raidManager = ManagerCollection.Get<RaidManager>();
		if (raidManager.OnProjectileRemoved != null)
		{
			raidManager.OnProjectileRemoved(projectile);
		}
	}
}
