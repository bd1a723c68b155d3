/*
 * Every frame, rebuilds a multi-line debug readout of online status from the service managers:
 * internet and PCubed connectivity, network state, authentication, refresher step, message and
 * event counts, leaderboard event ID, time left until the next refresh and the current user's
 * PCubed ID. Awake keeps the display alive across scene loads.
 */
using MelriLor.Core;
using MelriLor.PCubed.Services;
using System;
using UnityEngine;
using UnityEngine.UI;

public class OnlineStateDisplay : SingletonInstance<OnlineStateDisplay>
{
	public Text m_displayText;

	private void Awake()
	{
		DontDestroyOnLoad(base.gameObject);
	}

	private void Update()
	{
		// Remaining refresh time is the refresh delay minus the time since the last refresh; a 60
		// s delay with 45 s elapsed gives 15, while any result of zero or less shows "0".
		TimeSpan timeSpan = DateTime.UtcNow - ManagerCollection.Get<OnlineServiceManager>().Refresher.LastRefreshTime;
		double num = ManagerCollection.Get<OnlineServiceManager>().Refresher.RefreshDelay.TotalSeconds - timeSpan.TotalSeconds;
		UserService pCubedService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();
		string text = (pCubedService.CurrentUser != null) ? pCubedService.CurrentUser.PCubedID.ToString() : string.Empty;
		m_displayText.SetText(string.Format("Internet: {0}\nPCubed: {1}\nNetworkState: {2}\nAuthenticated: {3}\nStep: {4}\nMessages: {5}\nEvents: {6}\nEventId: {7}\nRefreshTime: {8}\nPCubedID: {9}", new object[10]
		{
			ManagerCollection.Get<OnlineServiceManager>().IsInternetConnected(true),
			ManagerCollection.Get<OnlineServiceManager>().IsPCubedConnected(),
			NetworkState.CurrentState,
			pCubedService.IsCurrentUserAuthenticated,
			ManagerCollection.Get<OnlineServiceManager>().Refresher.Step,
			ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<MessagingService>().AllMessages.Count,
			ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<LimitedTimeEventService>().CurrentEvents.Count,
			ManagerCollection.Get<LeaderboardEventManager>().CurrentEventID,
			(!(num > 0.0)) ? "0" : TimeFormatterExtensions.TimeToString(num, 0),
			text
		}));
	}
}
