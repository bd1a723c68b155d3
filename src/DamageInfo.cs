/// <summary>
/// An amount of damage, or healing when the type is Heal, handed to an ISpellTarget.
/// </summary>
public struct DamageInfo
{
	private readonly int m_amount;
	private readonly DamageType m_type;

	public DamageInfo(int amount, DamageType type)
	{
		m_amount = amount;
		m_type = type;
	}

	public int Amount { get { return m_amount; } }
	public DamageType Type { get { return m_type; } }
}
