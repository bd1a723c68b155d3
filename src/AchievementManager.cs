using MelriLor.Core.Storage;
using UnityEngine;

/// <summary>
/// Whether achievements are on for this player; the debug menu turns them off and on, and the
/// choice is saved with the profile.
/// </summary>
public class AchievementManager : MonoBehaviour, IProfileDelegate
{
	private const string EnabledKey = "Achievements.Enabled";

	public bool AchievementsEnabled { get; set; } = true;

	public void SaveProfile()
	{
		KeyValueStorage.SetValue(EnabledKey, AchievementsEnabled);
	}

	public void LoadProfile()
	{
		AchievementsEnabled = (bool)KeyValueStorage.GetValue(EnabledKey, true);
	}

	public void PostLoadProfile()
	{
	}
}
