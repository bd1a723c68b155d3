/*
 * A Unity property attribute that carries no data and is applied to OfferVisualDefinition's tag
 * field.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute()
	{ }
}
