using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Initialise must run before any Authenticate call.
/// </summary>
public class PlatformServices : Singleton<PlatformServices>
{
    public Action<bool> OnAuthenticated;
    public Action OnQuittingGame;

    private const string GPGSRequestedSignInKey = "GPG_RequestedSignIn";
    private const string GPGSHasSignedInKey = "GPG_HasSignedIn";
    private const string GameCenterAuthenticateOnLaunchKey = "GameCenterAuthenticateOnLaunch";

    public void Initialise()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();

        // The configuration must be installed before Activate is called.
        PlayGamesPlatform.InitializeInstance(config);

        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();
    }

    public void Authenticate(Action<bool> onAuthenticated)
    {
        Authenticate(false, onAuthenticated);
    }

    public void Authenticate(bool onLaunch, Action<bool> onAuthenticatedCallback)
    {
        // This is read before the flag is set below, so it shows whether any earlier call asked
        // for sign-in.
        bool hasCalledSignInBefore = PlayerPrefs.GetInt(GPGSRequestedSignInKey, 0) == 1;

        // we always silently sign in at start-up
        PlayerPrefs.SetInt(GPGSRequestedSignInKey, 1);

        // The second argument is true only when sign-in was requested before and this call comes
        // from launch. The very first call always passes false.
        PlayGamesPlatform.Instance.Authenticate((success) =>
        {
            if (success)
            {
                PlayerPrefs.SetInt(GPGSHasSignedInKey, 1);

                // Watch for sign-out only while actually authenticated. Otherwise the wait would
                // end at once and clear both flags.
                if (PlayGamesPlatform.Instance.IsAuthenticated())
                {
                    StartCoroutine(CheckForSignOut());
                }
            }

            // This runs on failure too. The passed callback fires before the OnAuthenticated
            // listeners.
            FireOnAuthenticatedCallbacks(onAuthenticatedCallback, success);
        },
        // if we haven't logged into gamecenter for the first time use the passed in status
        // which indicates if a user manually logged out.
        // However if we HAVE logged into gamecenter before, at this point we could be either
        // authenticating in the background, or attempting to log back in so always auto sign in.
        (!hasCalledSignInBefore) ? false : onLaunch);
    }

    private void FireOnAuthenticatedCallbacks(Action<bool> onAuthenticatedCallback, bool success)
    {
        if (onAuthenticatedCallback != null)
        {
            onAuthenticatedCallback.Invoke(success);
        }

        if (OnAuthenticated != null)
        {
            OnAuthenticated.Invoke(success);
        }
    }

    IEnumerator CheckForSignOut()
    {
        yield return new WaitWhile(() =>
        {
            return PlayGamesPlatform.Instance.IsAuthenticated();
        });

        // only reset sign-in status when we're 100% sure we've signed out, ie: User has
        // signed out.  the may also be the case that we've signed into a new account
        PlayerPrefs.SetInt(GPGSRequestedSignInKey, 0);
        PlayerPrefs.SetInt(GPGSHasSignedInKey, 0);
    }

    public void QuitGame()
    {
        StartCoroutine(QuitGameCoroutine());
    }

    IEnumerator QuitGameCoroutine()
    {
        // With no listeners the game quits at once. Otherwise each listener must unsubscribe
        // itself, or the quit never happens.
        if (OnQuittingGame != null)
        {
            OnQuittingGame.Invoke();
            // wait until all of the callbacks have completed
            yield return new WaitUntil(() => OnQuittingGame == null || OnQuittingGame.GetInvocationList().Length == 0); ;
        }
        Application.Quit();
    }
}
