/// <summary>
/// The chest an audit is fought for: the chest of its definition, made when first asked for and
/// kept until taken.
/// </summary>
public class AuditChests
{
	private RaidDefinition m_definition;
	private Chest m_chest;

	/// <summary>
	/// Null when the audit has no definition (it has been cleaned up) or its chest is not in the
	/// chest table.
	/// </summary>
	public Chest PeekCurrentChest(Audit audit)
	{
		if (audit.Definition != m_definition)
		{
			m_definition = audit.Definition;
			m_chest = m_definition != null ? ManagerCollection.Get<ChestManager>().MakeChest(m_definition.ChestId) : null;
		}
		return m_chest;
	}

	/// <summary>
	/// The chest, which the next audit of the same definition no longer has: a new one is made.
	/// </summary>
	public Chest TakeCurrentChest(Audit audit)
	{
		Chest chest = PeekCurrentChest(audit);
		m_definition = null;
		m_chest = null;
		return chest;
	}
}
