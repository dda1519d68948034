/*
 * Counts gacha opens of one open type by currency; reset clears the counts but keeps the type.
 */
using UnityEngine;

public class gachaPurchaseAmount{
	public int freeCount;
	public int goldCount;
	public int gemCount;
	public string openType;

	public gachaPurchaseAmount (string _openType)
	{
		freeCount = 0;
		goldCount = 0;
		gemCount = 0;
		openType = _openType;
	}

	/// <summary>
	/// Only exactly "free", "gold" or "diamond" increments a count; other strings change nothing.
	/// </summary>
	public void increase(string _currencyType){
		if (_currencyType == "free")
		{
			freeCount++;
		}
		if (_currencyType == "gold")
		{
			goldCount++;
		}
		if (_currencyType == "diamond")
		{
			gemCount++;
		}
	}

    public void reset()
    {
        freeCount = 0;
        goldCount = 0;
        gemCount = 0;
    }
}
