/// <summary>
/// How a trap looks: its prefab and portraits, keyed by the trap's id.
/// </summary>
[System.Serializable]
public class TrapVisualDefinition : ACollectableVisualDefinition
{
}
