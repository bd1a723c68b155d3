/// <summary>
/// A defender's part in a raid: it fires at the raiders in its room.
/// </summary>
public partial class Defender
{
	/// <summary>
	/// Besides the regen and cooldown, a living defender fires at the first raider that can be hit
	/// in its room.
	/// </summary>
	public override void RaidUpdate(double deltaTime)
	{
		base.RaidUpdate(deltaTime);
		if (!IsAttackReady())
		{
			return;
		}

		int environmentIndex = EnvironmentIndex;
		PredicateEnumerator<Raider, int> raiders = ManagerCollection.Get<RaidManager>().RaidersInRoom(environmentIndex, RoomIndex);
		while (raiders.MoveNext())
		{
			Raider raider = raiders.Current;
			if (raider.EnvironmentIndex == environmentIndex && raider.IsTargetable())
			{
				Attack(raider);
				return;
			}
		}
	}
}
