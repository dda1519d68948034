/*
 * Describes one spawn option: which zombie to spawn, by name, at what tier and element, and for
 * which difficulty. None carries an empty name, which ZombiePlaceholder treats as spawning
 * nothing.
 */
using System;

[Serializable]
public struct ZombiePlaceHolderUnit
{
	public static ZombiePlaceHolderUnit None = new ZombiePlaceHolderUnit(LevelDifficulty.normal, string.Empty, 0);
	
	public LevelDifficulty difficulty;	
	public string zombieName;
	public int zombieTier;
	public ElementType element;

	/// <summary>
	/// The name-only constructor uses normal difficulty and tier 1, while the other constructor
	/// defaults to tier 0.
	/// </summary>
	public ZombiePlaceHolderUnit (string _name)
	{
		difficulty = LevelDifficulty.normal;
		zombieName = _name;
		zombieTier = 1;
		element = ElementType.None;
	}
	
	public ZombiePlaceHolderUnit (LevelDifficulty _difficulty, string _name, int _tier = 0, ElementType _element = ElementType.None)
	{
		difficulty = _difficulty;
		zombieName = _name;
		zombieTier = _tier;
		element = _element;
	}
}
