using UnityEngine;

/// <summary>
/// One side's panel of a PvP result screen.
/// </summary>
public class PVPResultPlayerPopulator : MonoBehaviour
{
	/// <summary>
	/// What a side's panel shows: who played, with which monster, where, and how the raid went for
	/// them.
	/// </summary>
	public class Result
	{
		public bool IsLocal;
		public bool IsAttacker;
		public bool IsSubscribed;
		public string Name;
		public string MonsterID;
		public int Location;
		public int PlayerLevel;
		public int PowerLevel;
		public int Score;
		public int Casualties;
		public int TotalSent;
	}
}
