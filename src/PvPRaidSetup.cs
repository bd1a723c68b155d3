/*
 * Carries the settings for a PvP raid and serves as its raid environment, exposing
 * EnvironmentIndex as Index and NumberOfUnlockedRooms as the unlocked room count.
 */
using System;
using Clicker.Core;

public sealed class PvPRaidSetup : IRaidEnvironment
{
    public int EnvironmentIndex;
    public int NumberOfUnlockedRooms;
    public int AttackerLevel;
    public int AttackerPowerLevel;
    public string OpponentName;
    public int OpponentLevel;
    public int OpponentPowerLevel;
    public float TimeLimit;

    public int Index { get { return EnvironmentIndex; } }

    public int RoomsUnlockedCount() { return NumberOfUnlockedRooms; }
    /// <summary>
    /// Rooms are counted from zero. With 3 unlocked, indices 0 to 2 return true and 3 returns
    /// false. A negative index also returns true.
    /// </summary>
    public bool FloorIsUnlocked(int roomIndex) { return roomIndex < NumberOfUnlockedRooms; }
}
