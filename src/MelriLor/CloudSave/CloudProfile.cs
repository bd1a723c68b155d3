namespace MelriLor.CloudSave
{
    /// <summary>
    /// One save, on the device or in the cloud, with the identifier the game gives it to tell the
    /// saves apart for the player.
    /// </summary>
    public class CloudProfile
    {
        public CloudProfile(object cloudIdentifier)
        {
            CloudIdentifier = cloudIdentifier;
        }

        public object CloudIdentifier { get; private set; }
    }
}
