using System;

/// <summary>
/// The parts of the top and bottom bars that a UI state shows; UserInterfaceManager shows the parts
/// whose flags are set and hides the rest.
/// </summary>
[Flags]
public enum UIStateFlags
{
    None = 0,
    Menu = 1 << 0,
    Currency = 1 << 1,
    Dante = 1 << 2,
    Wheel = 1 << 3,
    BottomBar = 1 << 4,
    Cog = 1 << 5,
    CurrencyPoison = 1 << 6,
}
