/*
 * Base for debug menu tabs that keep their own profile state. Awake calls LoadProfile once, and
 * subclasses that override Awake call base.Awake first.
 */
using UnityEngine;

using MelriLor.Core.Storage;

using MelriLor.PCubed.Services.Message;

public abstract class DebugMenuTab : MonoBehaviour, IProfileDelegate
{
	public abstract void SaveProfile();
	public abstract void LoadProfile();

	private bool m_profileLoaded;

	public bool ProfileHasLoaded { get { return m_profileLoaded; } }

	public virtual void Awake()
	{
		if (!m_profileLoaded) {
			LoadProfile();
			m_profileLoaded = true;
		}
	}

	/// <summary>
	/// Uses the runtime class name, so each subclass gets its own Id.
	/// </summary>
	public string Id { get { return this.GetType().Name; } }
	public virtual void PostLoadProfile()
	{
	}
}
