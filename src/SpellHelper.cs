/// <summary>
/// Small checks shared by the spell code.
/// </summary>
public static class SpellHelper
{
	/// <summary>
	/// An effect field is in use when it is not zero; negative values (reductions) count.
	/// </summary>
	public static bool IsValidMultiplier(float value)
	{
		return value != 0.0f && !float.IsNaN(value);
	}
}
