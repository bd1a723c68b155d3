using System.Collections.Generic;

/// <summary>
/// Registry of on-screen targets by id. Each id has only one entry.
/// </summary>
public class TutorialTargets
{
	private static TutorialTargets s_instance = new TutorialTargets();

	private Dictionary<string, TutorialVisualTarget> m_targets;

	private TutorialTargets()
	{
		m_targets = new Dictionary<string, TutorialVisualTarget>();
	}

	/// <summary>
	/// Returns null and logs an error when the id is not registered.
	/// </summary>
	public static TutorialVisualTarget GetTarget(string targetID)
	{
		TutorialVisualTarget outVar = null;
		if (!s_instance.m_targets.TryGetValue(targetID, out outVar))
		{
			DKCLog.Error("Attempted to get a target that hasn't been registered! " + targetID);
		}
		return outVar;
	}

	public static void AddTarget(TutorialVisualTarget target)
	{
		// The first target registered under an id wins. Later ones are ignored.
		if (s_instance.m_targets.ContainsKey(target.TargetId)) return;
		s_instance.m_targets[target.TargetId] = target;
	}

	public static void RemoveTarget(TutorialVisualTarget target)
	{
		// Removes only when this target is the one registered under its id, so removing a duplicate
		// that was ignored leaves the registered target in place.
		TutorialVisualTarget registered;
		if (s_instance.m_targets.TryGetValue(target.TargetId, out registered) && registered == target)
		{
			s_instance.m_targets.Remove(target.TargetId);
		}
	}
}
