using System.Collections;
using UnityEngine;

/// <summary>
/// Implementation of courier present that also offers IVI
/// </summary>
public class IVIPresent : CourierPresent
{
    [SerializeField] private float m_showIVIPopupDelay = 0.5f;
	/// <summary>Handles the box being tapped</summary>
	public override void PresentTapped()
	{
        base.PresentTapped();

		m_boxSoundController.PlaySound(SFXAudioKey.Presents_Courier_ChestFall_IVI);
	}

	/// <summary>Called when you get the reward</summary>
	public override void GiveReward()
	{
		// Base GiveReward is not called, so no currency is granted here; the popup opens later.
		CTAAnalyticGenerator.SendCourierEvent(CTAAnalyticGenerator.CountType.Conversion);
        StartCoroutine(ShowIVIPopup());
        // Set directly because base GiveReward is skipped. This keeps ShowCrate from bringing the
        // crate back.
        m_rewardGiven = true;

        SetBoxState(BoxState.Bursting);
        m_burstAnimation.SetTrigger("IVI");
        HideCrate();
	}
    
    private IEnumerator ShowIVIPopup()
    {
        // The popup opens m_showIVIPopupDelay seconds after the burst starts.
        yield return new WaitForSeconds(m_showIVIPopupDelay);
        ManagerCollection.Get<PresentManager>().IVICourierTapped();        
    }
}
