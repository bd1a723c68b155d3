using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A trap's card frame: its level and its charges.
/// </summary>
public class TrapFrameDisplay : MonoBehaviour
{
	[SerializeField] private Text m_levelText;
	[SerializeField] private Text m_chargesText;

	/// <summary>
	/// A level of -1 shows the trap's own level.
	/// </summary>
	public void SetTrap(Trap trap, int level = -1)
	{
		m_levelText.text = (level < 0 ? trap.Level : level).ToString();
		m_chargesText.text = string.Format("{0}/{1}", trap.Charges, trap.MaxCharges);
	}
}
