/*
 * Base for the raid summary tabs: fills the raiders-defeated count, the audit-leg progress strip
 * and the location title from a RaidSummaryScreen.Result. Progress data comes from AuditManager
 * for the result's environment. The strip is shown when there is progress to report; otherwise the
 * optional NUF content is shown instead. RaidSummaryDefeatedMenu and RaidSummaryVictoryMenu call
 * this before filling their own fields.
 */
using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public abstract class RaidSummaryTab : MonoBehaviour {
	[SerializeField]
	private Text m_raidersDefeated;
	[SerializeField]
	private Color m_killAmountColor;

	[SerializeField, Header("Progress")]
	private GameObject m_auditProgressContent;
	[SerializeField]
	private GameObject m_auditProgressContentNUF;
	[SerializeField]
	private Text m_auditProgressTitle;
	[SerializeField]
	private Text m_auditProgressTitleNUF;
	[SerializeField]
	private GameObject[] m_progressIndicators;
	[SerializeField]
	private Text[] m_progressRaidNumbers;
	[SerializeField]
	private Image[] m_progressIcons;
	[SerializeField]
	private Color[] m_progressColours;

	public virtual void Populate(RaidSummaryScreen.Result result, Chest chest) {
		int deadRaidersAmount = result.Dead;
		int liveRaidersAmount = result.Alive;
		int totalRaidersAmount = liveRaidersAmount + deadRaidersAmount;

		string killOrAliveColour = ColorUtility.ToHtmlStringRGB(m_killAmountColor);
		// The dead count is shown out of the total; for example, 3 dead and 2 alive reads 3/5,
		// with the 3 in m_killAmountColor.
		m_raidersDefeated.SetLocalisedTextParams(string.Format("<color=#{0}>{1}</color>/{2}", killOrAliveColour, deadRaidersAmount, totalRaidersAmount));

		// Determine which progression for the raid in case of associated audits.
		AuditManager auditMgr = ManagerCollection.Get<AuditManager>();
		int auditLegsCompletedInPd = 0;
		int auditLegsCompletedFromPreviousPDsCount = 0;
		auditLegsCompletedInPd = auditMgr.DetermineAuditLegProgressionForEnvironment(result.RaidEnvironmentIndex, out auditLegsCompletedFromPreviousPDsCount);

		// One earlier leg alone does not show the strip; it needs more than one earlier leg or any
		// leg completed in this count.
		bool showLegsProgress = auditLegsCompletedFromPreviousPDsCount > 1 || auditLegsCompletedInPd > 0;

		m_auditProgressContent.SetActive(showLegsProgress);

		if (m_auditProgressContentNUF != null) {
			m_auditProgressContentNUF.SetActive(!showLegsProgress);
		}

		// Populate with results if we have one.
		if (showLegsProgress) {
			for (int i = 0; i < m_progressIndicators.Length; i++) {
				// Slot numbers continue from the earlier count, e.g. with 3 earlier the slots read
				// 4, 5, 6 and so on.
				int raidgNum = auditLegsCompletedFromPreviousPDsCount + i + 1;

				string raidgNumStr = raidgNum.ToString();

				m_progressRaidNumbers[i].SetText(raidgNumStr);
				// Only the first auditLegsCompletedInPd slots light up, and the number and icon
				// arrays must be at least as long as m_progressIndicators.
				m_progressIndicators[i].SetActive(i < auditLegsCompletedInPd);

				int tier = auditMgr.DetermineAuditTier(result.RaidEnvironmentIndex, raidgNum - 1); // -1 because of 0 index.
				Color raidgIconColour = Color.white;
				// Tiers past the end of the colour table use its last colour; for example, tier 5
				// with 3 colours uses index 2.
				if (m_progressColours.Length > tier) {
					raidgIconColour = m_progressColours[tier];
				}
				else {
					raidgIconColour = m_progressColours[m_progressColours.Length - 1];
				}
				m_progressIcons[i].color = raidgIconColour;
			}
		}

		// Set title.
		string locationNameKey = LocalisationStrings.GetLocationName(result.RaidEnvironmentIndex);
		string locationName = Singleton<Localisation>.Instance.Translate(locationNameKey);

		m_auditProgressTitle.SetLocalisedTextParams(locationName);
		m_auditProgressTitleNUF.SetLocalisedTextParams(locationName);
	}
}
