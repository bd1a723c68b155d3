/*
 * When a cell is cloned, selecting on the clone calls the original cell's OnCardSelected with the
 * original's Defender and ignores the collectable the clone passes in.
 */
using UnityEngine;

public class MonsterCollectionCellClone : MonoBehaviour, INUFCloneable
{
	public void UpdateClone(GameObject original, GameObject clone)
	{
		MonsterCollectionCell original2 = original.GetComponent<MonsterCollectionCell>();
		MonsterCollectionCell clone2 = clone.GetComponent<MonsterCollectionCell>();
		clone2.OnCardSelected += delegate(ICollectable c2)
		{
			original2.OnCardSelected(original2.Defender);
		};
	}
}
