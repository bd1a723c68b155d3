namespace Clicker.Core
{
    /// <summary>
    /// A location raiders can enter: its index and which of its rooms (floors) are open.
    /// </summary>
    public interface IRaidEnvironment
    {
        int Index { get; }
        int RoomsUnlockedCount();
        bool FloorIsUnlocked(int roomIndex);
    }
}
