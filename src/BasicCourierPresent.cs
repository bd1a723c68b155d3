/*
 * Adds a chest-fall sound, chosen by the present's reward, to the base tap handling.
 */
using UnityEngine;
using MelriLor.Core;

public class BasicCourierPresent : CourierPresent
{
    /// <summary>
    /// Play a sound when tapped, overrides parent function
    /// </summary>
    public override void PresentTapped()
	{
        base.PresentTapped();
		RewardDefinition rewardDef = ManagerCollection.Get<RewardManager>().FindReward(m_definition.RewardID);
		// Soft currency is checked first, so a reward with both plays the soft sound; a reward
		// with neither plays none.
		if (rewardDef.SoftCurrencyMinutesMin > 0)
        {
            m_boxSoundController.PlaySound(SFXAudioKey.Presents_Courier_ChestFall_Soft);
        }
        else if (rewardDef.PremiumCurrencyMin > 0)
        {
            m_boxSoundController.PlaySound(SFXAudioKey.Presents_Courier_ChestFall_Premium);
        }
       }
}
