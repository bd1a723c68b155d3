// Part of the PCubed backend client stand-in: one limited-time event.
namespace MelriLor.PCubed.Services
{
    public class LimitedTimeEvent
    {
        public long ID;
    }
}
