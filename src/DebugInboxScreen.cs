/*
 * Debug menu tab with no profile state to save or load.
 */
using UnityEngine;

public class DebugInboxScreen : DebugMenuTab
{
	public override void SaveProfile()
	{
	}

	public override void LoadProfile()
	{
	}
}
