/// <summary>
/// Closes with ContinueConfirmed set true by continue and false by back.
/// </summary>
public class PVPConflictPopup : Popup
{
	public bool ContinueConfirmed { get; set; }

	public void ContinueClicked()
	{
		ContinueConfirmed = true;
		Close();
	}

	public void BackClicked()
	{
		ContinueConfirmed = false;
		Close();
	}
}
