/*
 * Logs the app into the PCubed user service from a coroutine, then saves the resulting user
 * locally and tags crash reports with its id. Run first waits for the manager to be ready. It then
 * takes the static s_busy flag so that only one run proceeds at a time. It reuses an already
 * authenticated user; otherwise it loads the stored user or creates an anonymous one and logs in.
 * On an invalid Facebook or Google token it re-authenticates with that service and logs in again.
 * The static save and load helpers keep the user in key-value storage, with the numeric id also
 * mirrored in PlayerPrefs.
 */
using System;
using System.Collections;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using UnityEngine;
using MelriLor.PCubed.AppIntegration;
using MelriLor.PCubed.Services;

namespace AppServer
{
    public class PCubedLoginRequest
    {
        /// <summary>
        /// Set from the last login request's status; left unchanged when an already authenticated
        /// user is reused or when Run leaves before logging in.
        /// </summary>
        public MelriLor.PCubed.Error Error;

        /// <summary>
        /// Shared by every instance, so overlapping Run coroutines queue behind each other; both
        /// exits after it is taken clear it again.
        /// </summary>
        static bool s_busy = false;

        public IEnumerator Run(PCubedManager pcubed, float timeout = 10f)
        {
            User user = null;
            // Counted down with unscaled frame time, so a slowed or paused timescale does not
            // stretch the wait; with the default 10 the run gives up after roughly ten real
            // seconds.
            float timeRemaining = timeout;

            while (!pcubed.IsReady)
            {
                if (timeRemaining < 0.0f)
                {
                    DKCLog.Warning("Login failed: pcubed took to long to become ready.");
                    // Leaves before s_busy is taken, so nothing needs resetting.
                    yield break;
                }
                yield return 0;
                timeRemaining -= Time.unscaledDeltaTime;
            }

            if (s_busy)
            {
                // Waits until another run releases the flag, which this run then claims right
                // below.
                yield return new WaitWhile(() => s_busy);
            }

            s_busy = true;

            var userService = pcubed.GetService<MelriLor.PCubed.Services.UserService>();

            // If pcubed has already authenticated a user, use that
            if (userService.CurrentUser != null && userService.IsCurrentUserAuthenticated)
            {
                user = userService.CurrentUser;
            }
            else
            {
                // Check if we've already got a user saved to disk
                user = LoadPCubedUserFromDisk();

                // If we've no user stored, create an anonymous one
                if (user == null)
                {
                    var anonRequest = userService.CreateAnonymousUser(null);
                    yield return anonRequest.Wait();

                    if (anonRequest.Data.User != null)
                    {
                        user = anonRequest.Data.User;
                    }
                }

                // Null here only when nothing was stored and anonymous creation returned no user;
                // the flag is released before leaving.
                if (user == null)
                {
                    s_busy = false;
                    yield break;
                }

                // First time (anon) login. This procedure will occupy more than 1 frame
                Error = MelriLor.PCubed.Error.None;
                // user is set here; when none was available the coroutine returned above.
                var loginRequest = userService.Login(null, user.PrimaryAuthService.Type, user.PrimaryAuthService.Token);
                // Waits for the server reply; the user sent may be the stored one or the freshly
                // created anonymous one.
                yield return loginRequest.Wait();

                if (loginRequest.IsSuccessful && loginRequest.Data.User != null)
                {
                    // Set the result received from pcubed
                    user = loginRequest.Data.User;
                }
                else if (
                    loginRequest.Data.RequestStatus.PCubedError == MelriLor.PCubed.Error.InvalidFacebookToken ||
                    loginRequest.Data.RequestStatus.PCubedError == MelriLor.PCubed.Error.InvalidGoogleToken)
                {
                    // The fallback runs only for the two token errors; the handler is looked up by
                    // the auth type stored on the user, and re-login is skipped when none is
                    // found.
                    var handler = AuthServiceManager.Instance.GetAuthService(user.PrimaryAuthService.Type);
                    if (handler)
                    {
                        // Refresh authentication with the service using the saved token
                        bool handlerSuccess = false;
                        bool handlerAuthenticated = false;
                        string handlerToken = string.Empty;
                        // handlerAuthenticated is set whatever the outcome, so the WaitUntil below
                        // ends once the callback fires; success also requires a non-empty token.
                        handler.AuthenticateUser(true, (success, token) =>
                        {
                            handlerSuccess = success && !string.IsNullOrEmpty(token);
                            handlerToken = token;
                            handlerAuthenticated = true;
                        });

                        yield return new WaitUntil(() => handlerAuthenticated);

                        if (handlerSuccess)
                        {
                            // Logs in again with the handler's service name and the fresh token;
                            // if this fails, user keeps the stored user.
                            loginRequest = userService.Login(null, handler.AuthServiceName, handlerToken);
                            yield return loginRequest.Wait();

                            if (loginRequest.Data.User != null)
                            {
                                user = loginRequest.Data.User;
                            }
                        }
                    }
                }
                // Holds the retry's error when a retry was made, otherwise the first login's
                // error.
                Error = loginRequest.Data.RequestStatus.PCubedError;
            }

            // Save user data if we got any back and set the crashlytics ID
            if (user != null)
            {
                // user is non-null here whenever one was found or created, even if the login
                // request failed, so that user is logged and saved as well.
                DKCLog.Log("<color=#ff0000>PCubedLoginRequest: </color>Logged in with user " + user.PCubedID);
                SavePCubedUserToDisk(user);
                
                Fabric.Crashlytics.Crashlytics.SetUserIdentifier(user.PCubedID.ToString());
            }

            // Released on the normal path, which the authenticated-user branch also takes.
            s_busy = false;
        }

        public static void SavePCubedUserToDisk(User user)
        {
            // A zero id falls back to the id already stored, so saving an id-less user keeps the
            // earlier one; e.g. PCubedID 0 with a stored 42 writes 42.
            long pcubedId = user.PCubedID == 0 ? LoadPCubedId(PCubedIDSource.Any) : user.PCubedID;

            var dict = new System.Collections.Generic.Dictionary<string, Value>();
            dict["type"] = user.PrimaryAuthService.Type;
            dict["token"] = user.PrimaryAuthService.Token;
            dict["id"] = user.PrimaryAuthService.ID;
            dict["pcubedid"] = pcubedId;

            // Legacy
            PlayerPrefs.SetString("pcubedid", pcubedId.ToString());

            // If the GUID user is included, copy that over too
            var guid = user.AllAuthServices.Find((auth) => { return auth.Type == "guid"; });
            if (guid != null)
            {
                // The GUID credentials go under prefixed keys so they do not overwrite the primary
                // type, token and id.
                dict["guid:type"] = guid.Type;
                dict["guid:token"] = guid.Token;
                dict["guid:id"] = guid.ID;
            }

            KeyValueStorage.SetDictionary("PCubedUser", dict);
            KeyValueStorage.Flush();

            App.SetPCubedIdTracker();
        }

        public static User LoadPCubedUserFromDisk()
        {
            DictionaryValue value;
            User user = null;

            if (KeyValueStorage.TryGetKeyValue("PCubedUser", out value))
            {
                // Only the primary type, id and token are rebuilt, with id passed before token;
                // the stored PCubed id and GUID entries are not put back on the User.
                user = new User((string)value["type"], (string)value["id"], (string)value["token"]);
            }

            // Null when nothing is stored, which Run treats as the cue to create an anonymous
            // user.
            return user;
        }

        public static long LoadPCubedId(PCubedIDSource source = PCubedIDSource.Any)
        {
            DictionaryValue value;
            long pcubedId = 0;

            // From persistent context.
            if (KeyValueStorage.TryGetKeyValue("PCubedUser", out value))
            {
                // Storage is checked first; a missing or zero value falls through to PlayerPrefs.
                value.TryGetValue<long>("pcubedid", out pcubedId);
            }

            // From playerprefs
            if (pcubedId == 0)
            {
                // A missing PlayerPrefs key reads as an empty string, which fails to parse and
                // leaves 0; e.g. storage 0 and PlayerPrefs "12345" returns 12345.
                Int64.TryParse(UnityEngine.PlayerPrefs.GetString("pcubedid"), out pcubedId);
            }

            // Zero means no id was found in either place.
            return pcubedId;
        }

        public enum PCubedIDSource
        {
            Any,
            KVS,
            PlayerPrefs
        }
    }
}
