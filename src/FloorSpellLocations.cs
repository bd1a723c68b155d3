using System;
using System.Collections.Generic;

/// <summary>
/// One spell location per room of each environment, standing in the middle of the room, so a room
/// always gives the same location. A room the shown environment has no floor for gives null.
/// </summary>
public static class FloorSpellLocations
{
	private sealed class FloorLocation : ISpellLocation
	{
		public FloorLocation(int environmentIndex, int roomIndex)
		{
			EnvironmentIndex = environmentIndex;
			RoomIndex = roomIndex;
		}

		public event Action<DamageInfo> Hurt { add { } remove { } }

		public int EnvironmentIndex { get; private set; }
		public int RoomIndex { get; private set; }
		public float RoomPosition { get { return 0.5f; } }
	}

	private static readonly Dictionary<KeyValuePair<int, int>, ISpellLocation> s_locations = new Dictionary<KeyValuePair<int, int>, ISpellLocation>();

	public static ISpellLocation GetLocation(int environmentIndex, int roomIndex)
	{
		if (EnvironmentManager.GetFloor(roomIndex) == null)
		{
			return null;
		}
		var key = new KeyValuePair<int, int>(environmentIndex, roomIndex);
		ISpellLocation location;
		if (!s_locations.TryGetValue(key, out location))
		{
			location = new FloorLocation(environmentIndex, roomIndex);
			s_locations[key] = location;
		}
		return location;
	}
}
