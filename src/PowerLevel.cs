/*
 * Adds up power levels that characters, spell cards, traps and defence setups supply themselves;
 * nothing here computes a level. Attackers are rated for the attack side and dungeon defenders for
 * the defence side. The setup methods pass their side through to the setup that
 * DefenseSetupManager returns. An empty list gives 0.
 */
using System.Collections.Generic;

/// <summary>
/// The power of monsters, traps and defence setups, which matchmaking compares.
/// </summary>
public static class PowerLevel
{
	public static float CalculateForAttackers(List<Character> attackers)
	{
		float power = 0.0f;
		for (int i = 0; i < attackers.Count; i++)
		{
			power += attackers[i].DeterminePowerLevel(Character.Side.Attack);
		}
		return power;
	}

	public static float CalculateForSpellCards(List<SpellCard> spellCards)
	{
		float power = 0.0f;
		for (int i = 0; i < spellCards.Count; i++)
		{
			power += spellCards[i].DeterminePowerLevel();
		}
		return power;
	}

	public static float CalculateForSetup(DefenseSetupType type, Character.Side side)
	{
		// Looks the setup up through the ManagerCollection on every call; nothing is cached.
		return ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(type).CalculatePowerLevel(side);
	}

	public static float CalculateForLocation(DefenseSetupType type, int environmentIndex, Character.Side side)
	{
		return ManagerCollection.Get<DefenseSetupManager>().GetDefenseSetup(type).CalculatePowerLevelForLocation(environmentIndex, side);
	}

	/// <summary>
	/// The defence power of every owned monster and trap, placed or not.
	/// </summary>
	public static float CalculateForDungeon()
	{
		float power = 0.0f;
		foreach (Defender defender in ManagerCollection.Get<CharacterManager>().Defenders)
		{
			if (defender.IsOwned)
			{
				power += defender.DeterminePowerLevel(Character.Side.Defense);
			}
		}
		foreach (Trap trap in ManagerCollection.Get<TrapManager>().Traps)
		{
			if (trap.IsOwned)
			{
				power += trap.DeterminePowerLevel();
			}
		}
		return power;
	}
}
