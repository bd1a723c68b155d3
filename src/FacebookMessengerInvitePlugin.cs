/// <summary>
/// GetSocial's "facebookmessenger" provider: the invite goes out as a Facebook app request, like
/// the "facebook" one; SocialShareManager leaves the invite link out of its text.
/// </summary>
public class FacebookMessengerInvitePlugin : FacebookInvitePlugin
{
}
