/*
 * Stub video that starts Ready and whose Show always succeeds.
 */
using UnityEngine;

public class DebugVideo : MelriLor.Advertising.Video
{
    // Use this for initialization
    public DebugVideo()
	{
        State = AdState.Ready;
    }

	public override bool Show()
	{
		return true;
	}
}
