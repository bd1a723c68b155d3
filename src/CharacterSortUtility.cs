using System;

/// <summary>
/// Orders for monster tables, by the monster's definition; a table row of another kind (a visual)
/// is ordered by the definition of its id. Ties fall back to the id.
/// </summary>
public static class CharacterSortUtility
{
	public static int SortByName(DatabaseDefinition a, DatabaseDefinition b)
	{
		return string.CompareOrdinal(a.ID, b.ID);
	}

	public static int SortByRarity(DatabaseDefinition a, DatabaseDefinition b)
	{
		return Compare(a, b, d => (int)d.Rarity);
	}

	public static int SortByType(DatabaseDefinition a, DatabaseDefinition b)
	{
		int result = string.CompareOrdinal(Find(a).MonsterType, Find(b).MonsterType);
		return result != 0 ? result : SortByName(a, b);
	}

	/// <summary>
	/// By the location whose unlock finds the monster; monsters without one come last.
	/// </summary>
	public static int SortByLocation(DatabaseDefinition a, DatabaseDefinition b)
	{
		return Compare(a, b, UnlockLocation);
	}

	private static int Compare(DatabaseDefinition a, DatabaseDefinition b, Func<CharacterDefinition, int> key)
	{
		int result = key(Find(a)).CompareTo(key(Find(b)));
		return result != 0 ? result : SortByName(a, b);
	}

	private static CharacterDefinition Find(DatabaseDefinition definition)
	{
		return definition as CharacterDefinition ?? ManagerCollection.Get<CharacterManager>().CharacterDatabase.GetDefinitionByStringId(definition.ID);
	}

	private static int UnlockLocation(CharacterDefinition definition)
	{
		CharacterUnlockDefinition unlock = ManagerCollection.Get<CharacterManager>().CharacterUnlockDatabase.GetDefinitionByStringId(definition.ID);
		int location;
		return unlock != null && int.TryParse(unlock.UnlockLocation, out location) ? location : int.MaxValue;
	}
}
