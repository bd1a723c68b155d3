// Part of the PCubed backend client stand-in: the player's private state. The game only asks
// whether the service is there.
namespace MelriLor.PCubed.Services
{
    public class PrivateUserStateService
    {
        internal PrivateUserStateService()
        {
        }
    }
}
