// Part of the PCubed backend client stand-in: one sign-in service an account is known by.
namespace MelriLor.PCubed
{
    public class AuthServiceInfo
    {
        public AuthServiceInfo(string type, string id, string token)
        {
            Type = type;
            ID = id;
            Token = token;
        }

        public string Type { get; private set; }
        public string ID { get; private set; }
        public string Token { get; private set; }
    }
}
