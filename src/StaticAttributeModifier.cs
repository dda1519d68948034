using UnityEngine;


public static class StaticAttributeModifier
{
	/// <summary>
	/// Linears the multiplication multiplier.
	/// </summary>
	/// <returns>The multiplication multiplier.</returns>
	/// <param name="source">Source.</param>
	/// <param name="value">Value.</param>
	public static float LinearMultiplicationMultiplier(float source, float value)
	{
		return source * value;
	}

	/// <summary>
	/// Returns source plus value; 2 and 1.5 gives 3.5.
	/// </summary>
	public static float AdditionMultiplier(float source, float value)
	{
		return source + value;
	}

	/// <summary>
	/// Fixeds the value multiplier.
	/// </summary>
	/// <returns>The value multiplier.</returns>
	/// <param name="source">Source.</param>
	/// <param name="value">Value.</param>
	public static float FixedValueMultiplier(float source, float value)
	{
		return value;
	}

	/// <summary>
	/// Noes the change multiplier.
	/// </summary>
	/// <returns>The change multiplier.</returns>
	/// <param name="source">Source.</param>
	/// <param name="value">Value.</param>
	public static float NoChangeMultiplier(float source, float value){
		return source;
	}
}
