using System;
using GetSocialSdk.Core;
using MelriLor.Social;

/// <summary>
/// GetSocial's "facebook" provider: the invite goes out as a Facebook app request (its text as
/// the message, its subject as the friend selector's title) through FacebookRequestQueue. An app
/// request carries no image.
/// </summary>
public class FacebookInvitePlugin : IInvitePlugin
{
    public void InviteFriends(string subject, string text, byte[] image, Action onComplete, Action<string> onFailure)
    {
        var config = new FacebookAppRequestConfig(text, friendSelectorTitle: subject);
        FacebookRequestQueue.Add(new FacebookAppRequest(config, request =>
        {
            if (string.IsNullOrEmpty(request.Result.Error))
            {
                onComplete();
            }
            else
            {
                onFailure(request.Result.Error);
            }
        }));
    }
}
