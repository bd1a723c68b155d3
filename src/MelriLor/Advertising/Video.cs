namespace MelriLor.Advertising
{
    /// <summary>
    /// A rewarded video from a provider; its states are in the order a video goes through them.
    /// </summary>
    public class Video
    {
        public enum AdState
        {
            Undefined,
            Invalid,
            Loading,
            Ready,
            Displaying,
            Shown,
            CompletedWatching,
            Finished
        }

        public AdState State { get; set; }
        public string PlacementId { get; protected set; }

        /// <summary>
        /// Whether the player earned the reward: set when the video ends, unless it was skipped.
        /// </summary>
        public bool AwardUser { get; private set; }

        public virtual bool Show() { return false; }

        public void Skipped(bool skipped)
        {
            AwardUser = !skipped;
        }
    }
}
