using System;

/// <summary>
/// The systems that show or hide the full screen darkenator and its spinner, one bit each.
/// </summary>
[Flags]
public enum DarkenatorFlag : uint
{
    None = 0,
    PurchaseManager = 1 << 0,
    AdvertisingManager = 1 << 1,
}
