/*
 * Pool type that spawns and recycles DamageNumbers prefab instances.
 */
namespace DamageNumberUI
{
	public class DamageNumberPool : PrefabPool<DamageNumbers> { }
}
