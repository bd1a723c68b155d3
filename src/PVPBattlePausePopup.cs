/// <summary>
/// Battle pause popup that plays an open sound, then resumes or forfeits the raid after closing.
/// </summary>
public class PVPBattlePausePopup : Popup
{
	private void OnEnable()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
	}

	public void ForfeitClicked()
	{
		Close();
		ManagerCollection.Get<OnlineServiceManager>().AttackRaidManager.Forfeit();
	}

	public void ResumeClicked()
	{
		Close();
	}
}
