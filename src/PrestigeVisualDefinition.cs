using System;
using UnityEngine;

/// <summary>
/// One look of the prestige sequence: the sequence, barb and scroll-top prefabs (by Resources
/// path) and the plain and stamped scroll sprites.
/// </summary>
[Serializable]
public class PrestigeVisualDefinition : DatabaseDefinition
{
	[SerializeField]
	private string m_id;
	[SerializeField]
	private PrestigeType m_type;
	[SerializeField]
	private ResourcesObject m_sequenceResource;
	[SerializeField]
	private ResourcesObject m_barbResource;
	[SerializeField]
	private ResourcesObject m_scrollTopResource;
	[SerializeField]
	private Sprite m_scrollSprite;
	[SerializeField]
	private Sprite m_scrollStampedSprite;

	public override string ID { get { return m_id; } }

	public PrestigeType Type { get { return m_type; } }
	public ResourcesObject SequenceResource { get { return m_sequenceResource; } }
	public ResourcesObject BarbResource { get { return m_barbResource; } }
	public ResourcesObject ScrollTopResource { get { return m_scrollTopResource; } }
	public Sprite ScrollSprite { get { return m_scrollSprite; } }
	public Sprite ScrollStampedSprite { get { return m_scrollStampedSprite; } }
}
