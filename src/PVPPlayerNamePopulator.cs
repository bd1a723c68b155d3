using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the signed-in player's name on a PvP panel, or the anonymous label while they have none.
/// </summary>
public class PVPPlayerNamePopulator : MonoBehaviour
{
	[SerializeField]
	private Text m_nameText;

	public void RefreshName()
	{
		User user = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>().CurrentUser;
		if (user == null || string.IsNullOrEmpty(user.Alias))
		{
			m_nameText.SetText(Singleton<Localisation>.Instance.Translate("PVP_ANONYMOUS"));
		}
		else
		{
			m_nameText.SetText(user.Alias.ToUpper());
		}
	}
}
