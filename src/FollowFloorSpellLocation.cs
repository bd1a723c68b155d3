using System;

/// <summary>
/// A spell location that follows its caster from room to room, standing in the middle of the room
/// the caster is in now. Nothing there can be hurt.
/// </summary>
public class FollowFloorSpellLocation : ISpellLocation
{
	private readonly ISpellCaster m_caster;

	public FollowFloorSpellLocation(ISpellCaster caster)
	{
		m_caster = caster;
	}

	public event Action<DamageInfo> Hurt { add { } remove { } }

	public int EnvironmentIndex { get { return m_caster.EnvironmentIndex; } }
	public int RoomIndex { get { return m_caster.RoomIndex; } }
	public float RoomPosition { get { return 0.5f; } }
}
