/*
 * On each enable, shows the current user's PCubed ID. If the user service or its current user is
 * missing, the text is left as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.PCubed.Services;
using MelriLor.PCubed.Services.Message;

public class DebugPCubedID : MonoBehaviour
{
	public Text m_text;

	private void OnEnable()
	{
		var userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();
		if (userService == null || userService.CurrentUser == null) {
			return;
		}

		m_text.text = userService.CurrentUser.PCubedID.ToString();
	}
}
