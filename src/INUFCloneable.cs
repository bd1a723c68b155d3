using UnityEngine;

/// <summary>
/// A component that a tutorial copy of an element keeps joined to the element it was copied from.
/// </summary>
public interface INUFCloneable
{
	void UpdateClone(GameObject original, GameObject clone);
}
