/*
 * Raid result popup that chooses one of two summary tabs, fills it and plays matching open and
 * close animations. GetResult copies counts from a finished raid Audit into a Result value.
 * Populate decides success from that value, activates only the matching tab, fires the victory or
 * ransacked trigger, plays a sound and stores the outcome in m_isSuccess. Populate must run before
 * OkayButtonPressed so that the close trigger matches the open one.
 */
using MelriLor.Core;
using UnityEngine;

public class RaidSummaryScreen : Popup, IRaidResultScreen<RaidSummaryScreen.Result>, IAnimationStateCompleteListener {
	[SerializeField]
	private RaidSummaryTab m_success;
	[SerializeField]
	private RaidSummaryTab m_failure;
	[SerializeField]
	private Animator m_animator;

	private bool m_isSuccess;
	private bool m_animationCompleted = false;

	private int m_victoryOpenHash = Animator.StringToHash("Victory");
	private int m_victoryClosedHash = Animator.StringToHash("VictoryClose");
	private int m_ransackedOpenHash = Animator.StringToHash("Ransacked");
	private int m_ransackedClosedHash = Animator.StringToHash("RansackedClose");

	public struct Result : IRaidResult {
		public bool PlayerWasAttacker;

		public int Alive;
		public int Dead;
		public int RoomsConquered;
		public int RoomsUnConquered;
		public int RaidEnvironmentIndex;
		public int Score;
		public double CurrencyLost;

		
		public Chest _Chest;
		public Chest Chest { get { return _Chest; } }

		public bool PlayerSucceeded() {
			// An attacker wins if any raider survives, while a defender wins only when none do;
			// for example, a defender with Alive 0 succeeds.
			bool success = PlayerWasAttacker ? Alive > 0 : Alive == 0;

			return success;
		}
	}

	public static Result GetResult(Audit raid) {

		// Score and _Chest are not set here and keep their defaults; for example, 5 unlocked rooms
		// with RoomIndexReached 2 gives 3 unconquered.
		Result result = new Result {
			RaidEnvironmentIndex = raid.Environment.Index,
			PlayerWasAttacker = raid.PlayerIsAttacker,
			Alive = raid.RaidingParty.AliveRaiders.Count,
			Dead = raid.RaidingParty.DeadRaiders.Count,
			RoomsConquered = raid.RoomIndexReached,
			RoomsUnConquered = raid.Environment.RoomsUnlockedCount() - raid.RoomIndexReached,
			CurrencyLost = raid.CurrencyLost
		};

		return result;
	}

	public void Populate(Result result, Chest chest) {
		bool success = result.PlayerSucceeded();

		m_failure.gameObject.SetActive(!success);
		m_success.gameObject.SetActive(success);

		if(success) {
			m_success.Populate(result, chest);

			m_animator.SetTrigger(m_victoryOpenHash);

			SoundManager sndmng = ManagerCollection.Get<SoundManager>();
			sndmng.PlaySoundType(SFXAudioKey.RaidAIVictory);

			m_isSuccess = true;
		}
		else {

			m_failure.Populate(result, chest);

			m_animator.SetTrigger(m_ransackedOpenHash);

			SoundManager sndmng = ManagerCollection.Get<SoundManager>();
			sndmng.PlaySoundType(SFXAudioKey.RaidAIDefeat);

			m_isSuccess = false;
		}
	}

	public void OkayButtonPressed() {
		if (m_isSuccess) {
			m_animator.SetTrigger(m_victoryClosedHash);

		}
		else {
			m_animator.SetTrigger(m_ransackedClosedHash);
		}

		Close();
	}


	public override void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		base.OnAnimationComplete(animator, stateInfo, layerIndex);

		m_animationCompleted = true;
	}

	/// <summary>
	/// The back key closes the popup only after an animation-complete callback has arrived, and it
	/// reports the press as handled either way.
	/// </summary>
	public override bool BackPressed() {
		if (m_animationCompleted) {
			OkayButtonPressed();
		}

		return true;
	}
}
