/*
 * A Unity asset that stores a sprite with its shared mesh and materials and exposes all three
 * read-only; the sprite field still loads data saved under its former name "sprite".
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Anima2D
{
	public class SpriteMesh : ScriptableObject
	{
		public const int api_version = 3;

		[SerializeField][HideInInspector]
		private int m_ApiVersion;

		[SerializeField][FormerlySerializedAs("sprite")]
		private Sprite m_Sprite;
		[SerializeField]
		private Mesh m_SharedMesh;
		[SerializeField]
		private Material[] m_SharedMaterials;

		public Sprite	sprite 			{ get { return m_Sprite; }}
		public Mesh		sharedMesh 		{ get { return m_SharedMesh; }}
		public Material[]	sharedMaterials	{ get { return m_SharedMaterials; }}
	}
}
