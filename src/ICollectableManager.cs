using System.Collections.Generic;

/// <summary>
/// Holds one kind of collectable: every one of them, and each found by its id.
/// </summary>
public interface ICollectableManager
{
	List<ICollectable> Collectables { get; }

	ICollectable GetCollectableById(string id);
}
