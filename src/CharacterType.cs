/// <summary>
/// Which look of a monster's visual definition a raid view shows: the monster itself, its shot, or
/// its shot's impact.
/// </summary>
public enum CharacterType
{
	Attacker,
	Projectile,
	ProjectileImpact
}
