namespace Clicker.Core
{
    /// <summary>
    /// Ticked by UpdatableManager each frame, and given catch-up time after a pause or a restart.
    /// </summary>
    public interface IUpdatable
    {
        void UpdateTime(double deltaTime);
        void AddTime(double deltaTime);
    }
}
