using Clicker.Core;
using UnityEngine;

/// <summary>
/// The super charger: the wheel's multiplier on the dungeon's income.
/// </summary>
public class SuperChargerManager : MonoBehaviour
{
    /// <summary>
    /// The wheel multiplier on the rooms' output now, as a whole number (1 when none runs).
    /// </summary>
    public int RawMultiplierBonus
    {
        get
        {
            var generators = CurrencyGeneratorManager.Instance;
            double now = DKCTime.UtcNowTimestamp;
            return (int)System.Math.Round(generators.ValueMultipliers.GetMultiplier(MultiplierTypes.Wheel, now)
                * generators.SpeedMultipliers.GetMultiplier(MultiplierTypes.Wheel, now));
        }
    }
}
