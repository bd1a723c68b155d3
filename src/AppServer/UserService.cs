/*
 * Runs the game's own server calls for login, state upload and profile submission as coroutines.
 * Each builds a POST Request tied to the current user and wraps it in an operation that parses the
 * reply. It sends the request through m_requestManager and waits for it. Login and UpdateUserState
 * then replace the cached user and set IsLoggedIn from whether a user came back.
 */
using System.Collections;
using System.Collections.Generic;
using AppServer;
using Clicker.Core;
using MelriLor.Core;
using UnityEngine;

namespace AppServer
{
    public sealed class UserService : OnlineService
    {
        /// <summary>
        /// True only when the last login or state update returned a parsed user.
        /// </summary>
        private bool m_isLoggedIn;
        private OnlineServiceUser m_user;
        /// <summary>
        /// Chest result parsed from the login reply; it keeps its value until the next login.
        /// </summary>
        private EventService.OpenChestResult m_attackChestStatusOnLogin;

        public UserService() : base()
        {
        }

        public bool IsLoggedIn
        {
            get { return m_isLoggedIn; }
        }

        public OnlineServiceUser User
        {
            get { return m_user; }
        }

        public EventService.OpenChestResult AttackChestStatusOnLogin
        {
            get { return m_attackChestStatusOnLogin; }
        }

        private static LoginResult ParseLoginResult(Request request)
        {
            LoginResult result = new LoginResult();

            // A failed request yields a default result whose User is null, which Login reads as
            // logged out.
            if (request.IsSuccessful)
            {
                result.User = ParseUserStateResult(request);
                result.AttackChestStatus = EventService.ParseOpenChestResult(request);
            }

            return result;
        }

        private static OnlineServiceUser ParseUserStateResult(Request request)
        {
            OnlineServiceUser result = null;

            if (request.IsSuccessful)
            {
                // The reply's "user" object is handed to OnlineServiceUser.Parse.
                var dict = request.ResponseData["user"] as IDictionary<string, object>;
                result = OnlineServiceUser.Parse(dict);
            }

            return result;
        }

        public struct LoginResult
        {
            public OnlineServiceUser User;
            public EventService.OpenChestResult AttackChestStatus;
        }

        public IEnumerator Login()
        {
            // The request is tied to the current user even when that is null; alias is added only
            // when a user exists.
            var request = new Request("/2/user/login", m_userService.CurrentUser, Request.Type.POST);

            if (m_userService.CurrentUser != null)
            {
                request.SetArgument("alias", m_userService.CurrentUser.Alias);
            }

            request.SetArgument("ts", DKCTime.UtcNowTimestamp);

            var operation = new AsyncOperation<LoginResult>(m_requestManager, request, ParseLoginResult);
            m_requestManager.SendRequest(request);

            yield return operation.Wait();

            // Overwritten on every login, so a failed login clears a previously cached user and
            // marks the service logged out.
            m_user = operation.Data.User;
            m_isLoggedIn = (operation.Data.User != null);
            m_attackChestStatusOnLogin = operation.Data.AttackChestStatus;

            DKCLog.Debug("Logged in to DKC server, got user: {0}", m_user);
            // The store manager receives the same request whether or not the login succeeded.
            ManagerCollection.Get<FomoStoreManager>().ProcessStoreResponse(request);

            // User is logged into the server and we can retrieve items.
            yield break;
        }

        public IEnumerator UpdateUserState()
        {
            var request = new Request("/2/user/update", m_userService.CurrentUser, Request.Type.POST);
            request.SetArgument("ts", DKCTime.UtcNowTimestamp);

            // Rooms
            int[][] roomLevels;
            ManagerCollection.Get<CurrencyGeneratorManager>().SaveUserState(out roomLevels);
            // Room levels are sent as nested arrays under "loc".
            request.SetArgument("loc", roomLevels);

            // Defense location (obsolete)
            int defenseLocationIndex = EnvironmentManager.PvPDefenseLocationIndex;
            request.SetArgument("dloc", defenseLocationIndex);

            // Player level
            int level = ManagerCollection.Get<PlayerLevel>().DetermineLevel();
            request.SetArgument("lvl", level);

            // Monsters and traps
            var defManager = ManagerCollection.Get<DefenseSetupManager>();
            var defenseSetup = defManager.GetDefenseSetup(DefenseSetupType.OwnPvPDefense);
            List<Monster> assignedDefenders;
            defenseSetup.SaveCharactersForUserState(out assignedDefenders);
            request.SetArgument("mon", assignedDefenders);

            List<Trap> assignedTraps;
            defenseSetup.SaveTrapsForUserState(out assignedTraps);
            request.SetArgument("tra", assignedTraps);

            // Artifacts
            List<Relic> ownedRelics;
            ManagerCollection.Get<ArtifactManager>().SaveUserState(out ownedRelics);
            request.SetArgument("rel", ownedRelics);

            // Defense power
            int defensePower = (int)PowerLevel.CalculateForSetup(DefenseSetupType.OwnPvPDefense, Character.Side.Defense);
            // The cast truncates the power values to int before sending.
            request.SetArgument("def_pow", defensePower);

            // Dungeon power
            int dungeonPower = (int)PowerLevel.CalculateForDungeon();
            request.SetArgument("dun_pow", dungeonPower);

            // Player alias
            string alias = m_userService.CurrentUser.Alias;
            request.SetArgument("alias", alias);

            // Is VIP Investor?
            var investorManager = ManagerCollection.Get<InvestorManager>();
            bool isSubscriber = investorManager.IsInvestor;
            request.SetArgument("sub", isSubscriber);

            var operation = new AsyncOperation<OnlineServiceUser>(m_requestManager, request, ParseUserStateResult);
            m_requestManager.SendRequest(request);

            yield return operation.Wait();

            // A failed update sets m_user to null and IsLoggedIn to false.
            m_user = operation.Data;
            m_isLoggedIn = (operation.Data != null);

            DKCLog.Debug("Updated dungeon state, got user: {0}", m_user);
        }

        public IEnumerator SubmitProfileDataAfterProfileLoss(string data)
        {
            var request = new Request("/user/profile_loss", m_userService.CurrentUser, Request.Type.POST);
            request.SetArgument("profile", data);
            // The profile calls only wait for completion; no result is parsed or stored, and
            // failures are not reported back to the caller.
            var operation = new BasicAsyncOperation(m_requestManager, request);
            m_requestManager.SendRequest(request);

            yield return operation.Wait();

            yield break;

        }

        public IEnumerator SubmitProfileData(string data)
        {
            var request = new Request("/user/profile", m_userService.CurrentUser, Request.Type.POST);
            request.SetArgument("profile", data);
            var operation = new BasicAsyncOperation(m_requestManager, request);
            m_requestManager.SendRequest(request);

            yield return operation.Wait();

            yield break;
        }
    }
}
