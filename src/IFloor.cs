using UnityEngine;

/// <summary>
/// A floor of the dungeon view that raids, spells and damage numbers are placed on.
/// </summary>
public interface IFloor
{
    RaidLocators RaidLocators { get; }
    Transform RoomUIContainer { get; }
    Transform DamageNumberContainer { get; }
}
