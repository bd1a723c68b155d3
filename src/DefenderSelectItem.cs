/*
 * Drives one entry in the defender selection list, showing an owned defender's frame, rarity,
 * status and health, or acting as an empty slot when the defender is null. Initialize binds the
 * parent screen and defender, fills the view, tags it as a tutorial target and subscribes to
 * events; OnEnable and OnDisable re-subscribe and unsubscribe. Clicks route back to the screen
 * through Select, and Buy adopts the defender and then redraws.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefenderSelectItem : MonoBehaviour
{
	[SerializeField] protected Purchased m_owned;
	[SerializeField] protected Available m_available;
	[SerializeField] protected Locked m_locked;
	[SerializeField] protected GameObject m_newBadge;
	private DefenderSelection m_defenderScreen;
	protected Defender m_defender;
	[System.Serializable]
	protected struct Available
	{
		public GameObject m_container;
		public Text m_name;
	}

	[System.Serializable]
	protected struct Locked
	{
		public GameObject m_container;
		public Text m_name;
	}

	[System.Serializable]
	protected struct Purchased
	{
		public Text m_name;
		public Text m_description;
		public GameObject m_container;
		public UberButton m_select;
		public MonsterFrameDisplay m_frameDisplay;
		public CollectableFramePopulator m_monsterRarity;
		public MonsterStatus m_statusDisplay;
		public MonsterHealthDisplay m_healthDisplay;
	}

	/// <summary>
	/// Guards against double subscription when Initialize and OnEnable both call RegisterEvents.
	/// </summary>
	private bool m_hasRegisteredEvents;

	public void Initialize(DefenderSelection screen, Defender defender)
	{
		m_defenderScreen = screen;
		m_defender = defender;
		Populate();
		
		// With a null defender the id becomes just "defender_picker_".
		gameObject.RequireComponent<TutorialVisualTarget>().SetTargetId("defender_picker_" + defender?.Definition.ID);
		
		RegisterEvents();
		NewStatusChanged();
	}

	private void OnEnable()
	{
		RegisterEvents();
		NewStatusChanged();
	}

	private void OnDisable()
	{
		UnRegisterEvents();
	}

	private void RegisterEvents()
	{
		if (m_defender != null && !m_hasRegisteredEvents)
		{
			m_defender.NewStatusChanged += NewStatusChanged;
			// Fires for any defender purchase; the handler ignores its arguments and refreshes
			// this item's own defender.
			ManagerCollection.Get<CharacterManager>().OnDefenderPurchased += RefreshForLevelUp;
			m_hasRegisteredEvents = true;
		}
	}

	private void UnRegisterEvents()
	{
		if (m_defender != null && m_hasRegisteredEvents)
		{
			m_defender.NewStatusChanged -= NewStatusChanged;
			ManagerCollection.Get<CharacterManager>().OnDefenderPurchased -= RefreshForLevelUp;
			m_hasRegisteredEvents = false;
		}
	}

	private void NewStatusChanged()
	{
		if (m_newBadge != null && m_defender != null)
		{
			m_newBadge.SetActive(m_defender.IsNew);
		}
	}

	public void Populate()
	{
		if (m_defenderScreen != null)
		{
			gameObject.Show();
			// A null defender leaves the owned panel untouched, so an empty slot shows only the
			// item itself.
			if (m_defender != null)
			{
				m_owned.m_container.SetActive(true);
				// Populate draws the frame with -1, whereas RefreshForLevelUp passes the
				// defender's current Level.
				m_owned.m_frameDisplay.SetDefender(m_defender, -1);
				m_owned.m_monsterRarity.Populate(m_defender);
				m_owned.m_statusDisplay.SetDefender(m_defender);
				m_owned.m_healthDisplay.SetDefender(m_defender, false);
			}
		}
		else
		{
			gameObject.SetActive(false);
			DKCLog.Warning("DefenderSelectItem is missing m_defenderScreen or m_defender.");
		}
	}

	public void RefreshForLevelUp(Defender defender, int amount)
	{
		if(m_owned.m_frameDisplay != null && m_defender != null)
		{
			m_owned.m_frameDisplay.SetDefender(m_defender, m_defender.Level);
		}
	}

	public virtual void Buy()
	{
		if (m_defender != null)
		{
			m_defender.Adopt();
			Populate();
		}
	}

	public virtual void Select()
	{
		if (m_defender != null)
		{
			// Unowned defenders ignore the click; only owned ones are forwarded to the screen.
			if (m_defender.IsOwned)
			{
				m_defenderScreen.DefenderClicked(m_defender);
			}
		}
		else
		{
			// empty slot
			m_defenderScreen.UnassignDefender();
		}
	}
}
