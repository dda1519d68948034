/*
 * Static rules for a four-element cycle, in which Water beats Fire, Fire beats Nature, Nature
 * beats Electricity and Electricity beats Water, with the reverse pairs weak. Relations are mapped
 * to a display symbol and a damage color. Elements are mapped to a localized name and a resistance
 * attribute. The random pickers draw from ElementType values 1 to 4.
 */
using UnityEngine;

public class ElementRelation
{
	/// <summary>
	/// Damage tint colors used by each relation, with normal as the fallback.
	/// </summary>
	public static Color damgeColorNormal = new Color(0.8627451f,1,1);
	public static Color dmageColorStrong = new Color(0.2705882f, 0.9568627f, 0.9058824f);
	public static Color damgeColorWeak = new Color(0.8039216f, 0.8117647f, 0.8156863f);

	public static char GetElementRelationSymbol(Relation relation)
	{
		switch (relation)
		{
			
			case Relation.strong:
				return '▲';
			case Relation.weak:
				return '▼';
			case Relation.none:
				return ' ';
			default:
				return ' ';
		}
	}

	/// <summary>
	/// Returns the element that is strong against the target, so
	/// GetElementRelation(GetStrongElement(x), x) is strong for each of the four elements. Any
	/// other input gives None.
	/// </summary>
	public static ElementType GetStrongElement(ElementType targetElement)
	{
		
		switch(targetElement)
		{
			case ElementType.Fire:
				return ElementType.Water;
			case ElementType.Water:
				return ElementType.Electricity;
			case ElementType.Electricity:
				return ElementType.Nature;
			case ElementType.Nature:
				return ElementType.Fire;
			default:
				break;
		}

		return ElementType.None;
		
	}

	public static ElementType GetRandomElement()
	{
		// Random.Range with ints excludes the upper bound, so this yields 1 to 4.
		int random = Random.Range(1,5);
		return (ElementType)(random);
	}

	/// <summary>
	/// Redraws until the result differs from except. If except is outside 1 to 4, the first draw is
	/// kept.
	/// </summary>
	public static ElementType GetRandomElementWithException(ElementType except)
	{
		ElementType output = ElementType.None;

		do
		{
			int random = Random.Range(1, 5);
			output = (ElementType) (random);
		} while (output == except);
		return output;
	}
	
	public static ElementType GetRandomElement(ElementType lastElement)
	{
		ElementType output = lastElement;
	
		// Acts like the do-while version: a lastElement outside 1 to 4, such as None, makes the
		// first draw stand.
		while (output == lastElement)
		{
			int random = Random.Range(1, 5);
			output = (ElementType) (random);
		}
	
		return output;
	}

	public static string GetElementName(ElementType elementType)
	{
		string texName = string.Empty;		

		// Returns an empty string before GlobalGameController is initialized, or for an element
		// without a case.
		if (GlobalGameController.initialized)
		{
			switch (elementType)
			{
				case ElementType.Fire:
					texName = Singleton<TextDatabase>.Instance.uielementData.fire;
					break;
				case ElementType.Water:
					texName = Singleton<TextDatabase>.Instance.uielementData.water;
					break;
				case ElementType.Electricity:
					texName = Singleton<TextDatabase>.Instance.uielementData.electric;
					break;
				case ElementType.Nature:
					texName = Singleton<TextDatabase>.Instance.uielementData.nature;
					break;
				default:
					break;
			}
		}
		return texName;
	}

	public static Color GetElementRelationColor(Relation relation)
	{
		switch (relation)
		{

			case Relation.strong:
				return dmageColorStrong;
			case Relation.weak:
				return damgeColorWeak;
			case Relation.none:
				return damgeColorNormal;
			default:
				return damgeColorNormal;
		}
	}

	/// <summary>
	/// Unlisted pairs, including same-element pairs, give none. For example, Fire to Nature is
	/// strong, Fire to Water is weak, and Fire to Electricity is none.
	/// </summary>
	public static Relation GetElementRelation(ElementType from, ElementType to)
	{
		if (from == ElementType.Water)
		{
			if (to == ElementType.Electricity)
			{
				return Relation.weak;
			}
			if (to == ElementType.Fire)
			{
				return Relation.strong;
			}
		}
		else if (from == ElementType.Fire)
		{
			if (to == ElementType.Water)
			{
				return Relation.weak;
			}
			if (to == ElementType.Nature)
			{
				return Relation.strong;
			}
		}
		else if (from == ElementType.Nature)
		{
			if (to == ElementType.Fire)
			{
				return Relation.weak;
			}
			if (to == ElementType.Electricity)
			{
				return Relation.strong;
			}
		}
		else if (from == ElementType.Electricity)
		{
			if (to == ElementType.Nature)
			{
				return Relation.weak;
			}
			if (to == ElementType.Water)
			{
				return Relation.strong;
			}
		}
		return Relation.none;
	}
	
	public static bool GetElementResistanceAttributeOfElement(ElementType elementType, out CharacterAttributeName attribute)
	{
		bool doHaveAttribute = false;
		// The out value defaults to Fire resistance even when the method returns false, so callers
		// must check the bool first.
		attribute = CharacterAttributeName.ElementResistance_Fire;
		switch (elementType)
		{
			case ElementType.Fire:
				attribute = CharacterAttributeName.ElementResistance_Fire;
				doHaveAttribute = true;
				break;
			case ElementType.Water:
				attribute = CharacterAttributeName.ElementResistance_Water;
				doHaveAttribute = true;
				break;
			case ElementType.Electricity:
				attribute = CharacterAttributeName.ElementResistance_Electricity;
				doHaveAttribute = true;
				break;
			case ElementType.Nature:
				attribute = CharacterAttributeName.ElementResistance_Nature;
				doHaveAttribute = true;
				break;
		}
		return doHaveAttribute;
	}
}
