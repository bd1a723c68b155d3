/*
 * Moves an Image's tint onto its own material copy, so the serialized colour drives the material
 * and is re-applied whenever it changes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ColorChanger : MonoBehaviour
{
	[SerializeField]
	private Color m_color = Color.white;
	private Color m_lastColor = Color.black;

	private Image m_image;
	private Material m_material;

	private void Awake()
	{
		m_image = GetComponent<Image>();
		// Copying the material keeps colour changes from reaching other Images that share the
		// source material.
		m_material = new Material(m_image.material);
		m_image.material = m_material;
		m_color = m_image.color;
		// White vertex colour leaves the tint to the material alone.
		m_image.color = Color.white;
		UpdateMaterial();
	}

	private void UpdateMaterial()
	{
		m_material.color = m_color;
		m_lastColor = m_color;
	}

	private void Update()
	{
		if (m_color.r != m_lastColor.r ||
			m_color.g != m_lastColor.g ||
			m_color.b != m_lastColor.b ||
			m_color.a != m_lastColor.a)
		{
			UpdateMaterial();
		}
	}
}
