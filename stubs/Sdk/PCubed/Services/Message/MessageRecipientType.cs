// Part of the PCubed backend client stand-in: whom a message is addressed to.
namespace MelriLor.PCubed.Services.Message
{
    public enum MessageRecipientType
    {
        User,
        ClientOnly,
        /// <summary>Sent to every player, such as an event's announcement.</summary>
        Broadcast
    }
}
