// Part of the PCubed backend client stand-in: the SDK's core objects; ServiceManager is the
// PCubedManager holding the backend's services, the last one made.
namespace MelriLor.PCubed
{
    public static class CoreObjectManager
    {
        public static PCubedManager ServiceManager { get; internal set; }
    }
}
