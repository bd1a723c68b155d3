/// <summary>
/// Something a spell or a tap can damage or heal.
/// </summary>
public interface ISpellTarget : ISpellLocation
{
	void Damage(DamageInfo damageInfo);
}
