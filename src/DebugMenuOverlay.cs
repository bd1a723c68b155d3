/*
 * Holds the debug overlay's references: the menu trigger, the language button label, an
 * online-state display template and its runtime instance, and the FPS and analytics counters.
 */
using MelriLor.Core;
using MelriLor.Services;
using MelriLor.UI;

using UnityEngine;
using UnityEngine.UI;

public class DebugMenuOverlay : MonoBehaviour
{
	[SerializeField]
	private DebugMenuTrigger m_menuTrigger;
	[SerializeField]
	private Text m_languageButtonText;
	[SerializeField]
	private OnlineStateDisplay m_onlineStateDisplayTemplate;

	private OnlineStateDisplay m_onlineStateDisplay;
	private FPSCounter m_fps;
	private AnalyticsEventsCounter m_analyticsCounter;
}
