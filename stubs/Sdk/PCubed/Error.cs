// Part of the PCubed backend client stand-in: the backend's error codes.
namespace MelriLor.PCubed
{
    public enum Error
    {
        None = 0,
        UnknownError = 1,
        NetworkError = 2,
        InvalidToken = 3,
        InvalidFacebookToken = 4,
        InvalidGoogleToken = 5,
        InvalidSession = 6,
        InvalidReceipt = 7,
        NotFound = 8,
    }
}
