/*
 * Queues summary results for finished non-PvP raids, each taking its raid's current chest, then
 * shows them in order as popups in one coroutine. Initialise must run first, since it creates the
 * list. When done, the coroutine notifies the RaidManager, empties the list and clears its handle,
 * which ends InRewardSequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaidRewardManager : MonoBehaviour
{
	private RaidManager m_raidManager;
	private List<RaidSummaryScreen.Result> m_aiRaidResults;
	private Coroutine m_summaryRoutine;

	/// <summary>
	/// True while results are queued, even before the flow starts, or while the coroutine runs.
	/// </summary>
	public bool InRewardSequence { get { return m_aiRaidResults.Count > 0 || m_summaryRoutine != null; } }

	public void Initialise(RaidManager raidManager)
	{
		m_raidManager = raidManager;
		m_aiRaidResults = new List<RaidSummaryScreen.Result>(1);
	}

	public void AddCompletedAudit(Audit raid)
	{
		if (raid.IsPvP())
		{
			DKCLog.Error("Tried to use the AI raid reward flow for a PVP raid!");
			return;
		}

		RaidSummaryScreen.Result result = RaidSummaryScreen.GetResult(raid);
		result._Chest = raid.TakeCurrentChest();
		m_aiRaidResults.Add(result);
	}

	public void StartRewardsFlow()
	{
		// Ignored when nothing is queued or a run is active; results added mid-run still show,
		// since the loop rereads Count each pass.
		if (m_aiRaidResults.Count > 0 && m_summaryRoutine == null)
			m_summaryRoutine = StartCoroutine(SummaryCoroutine(m_aiRaidResults, PopupType.RaidSummary, EconomyTracking.Context.AI_Defence));
	}

	private IEnumerator SummaryCoroutine(List<RaidSummaryScreen.Result> results, PopupType popupType, EconomyTracking.Context context)
	{
		// Loop over each result to display.
		for (int resultToDisplayIndex = 0; resultToDisplayIndex < results.Count; resultToDisplayIndex++)
		{
			// Get the result and the chest earned.
			RaidSummaryScreen.Result result = results[resultToDisplayIndex];
			Chest chest = result.Chest;

			// Load the summary popup.
			SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
			yield return StartCoroutine(sceneManager.LoadPopupAysnc(popupType));

			// Populate the summary popup and then wait until it is closed.
			RaidSummaryScreen popup = sceneManager.GetCurrentPopup<RaidSummaryScreen>();
			// If no RaidSummaryScreen popup is found, that result is skipped and no chest is
			// awarded.
			if (popup != null)
			{
				popup.Populate(result, chest);
				yield return popup.WaitForClose();

				bool playerSuccess = result.PlayerSucceeded();
				// The chest is granted only after the popup closes, and only on success.
				if (playerSuccess && chest != null)
					yield return ManagerCollection.Get<ChestRewardManager>().ObtainChestRoutine(chest, context, null);
			}
		}

		// Called while the list and handle are still set, so InRewardSequence still reads true
		// during this call.
		m_raidManager.EndRewardsFlow();

		results.Clear();
		m_summaryRoutine = null;
	}
}
