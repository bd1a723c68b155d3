using System;

/// <summary>
/// The systems that may block input; input is enabled only while none of them blocks it.
/// </summary>
[Flags]
public enum InputBlockFlags
{
    None = 0,
    PopupLoading = 1 << 0,
    RaidResults = 1 << 1,
}
