#if UNITY_STANDALONE
#define LANDSCAPE
#endif

using UnityEngine;
using MySDKCaller;

public class UIActions_Credits : MonoBehaviour {

	public bool paused = false;
	public int fontSize;
	public int spaceBetweenButtons;

	private string credits;

	private string disclaimer = "China Telecom disclaimer here. Ask real text from WelsaNo!";

	void Start() {
		MySDKCaller.Features.Instance.ClearLoginListeners();
		MySDKCaller.Features.Instance.LoginAddCallback("Main Camera", "MyLoginCallback");

		if (MySDKCaller.Features.Instance.IsTelecomDisclaimerVisible()) {
			credits = "Normal game credits text. " + disclaimer + " Programming: Firstname Lastname";
		}
		else {
			credits = "Normal game credits text. " + "Programming: Firstname Lastname";
		}
	}

	// Game update. Check user input.
	void OnGUI() {
		if (paused) {
			GUI.Label(new Rect(100, 100, 50, 30), "Game paused");
		}
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.label.fontSize = fontSize;
		GUILayout.BeginArea(new Rect(100, 50, Screen.width-200, Screen.height));
		GUILayout.Label("Credits Text:");
		GUILayout.Label(credits);
		
		if (MySDKCaller.Features.Instance.IsMoreGamesButtonVisible()) {
			// More games dialog
			GUILayout.Space(spaceBetweenButtons);
			if(GUILayout.Button("More Games")) {
				StatusValues.statusText = "More Games";
				MySDKCaller.Billing.Instance.ShowMoreGames();
			}
		}

		if (MySDKCaller.Billing.Instance.IsShowLogoutButton()) {
			GUILayout.Space(spaceBetweenButtons);
			if(GUILayout.Button("Logout")) {
				StatusValues.statusText = "Logout";
				MySDKCaller.Billing.Instance.DoLogout();
			}
		}

		GUILayout.Space(spaceBetweenButtons);
		if(GUILayout.Button("Close")) {
			StatusValues.statusText = "Close";
			UIActions.LoadLevel("main");
		}
		GUILayout.EndArea();
	}
}
