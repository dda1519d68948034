using UnityEngine;

public static class HeroXpRequirement
{
    // data file path
    public static string path = string.Format("Assets/Resources/Data/Hero/HeroXpRequirement.json");

    // xp requirement at specific level
    public static int[] xpRequirementAtLevel = null;

    // total xp needed to gain when hero is one level lower than this index
    public static int[] totalXpRequirementAtLevel = null;

    /* initilize level list */
    public static void Initialize ()
    {
        // Tables cover levels 2 to 61; index i holds the cost of reaching level i + 1.
        int maxLevel = 60;
        xpRequirementAtLevel = new int[maxLevel];
        totalXpRequirementAtLevel = new int[maxLevel];

        var totalRequiredXpFromBegining = 0;
        for (int i = 0; i < maxLevel; i++)
        {
            var xpFromPreviousLevel = CurrentToNextLevelXP(i + 1);
            totalRequiredXpFromBegining += xpFromPreviousLevel;

            xpRequirementAtLevel[i] = xpFromPreviousLevel;
            totalXpRequirementAtLevel[i] = totalRequiredXpFromBegining;
        }
    }

    //get total xp required according to target level (getting this amount of xp would be level to nextLevel)
    public static int GetTotalXpAtLevel(int nextLevel)
    {
        // Out-of-range levels fall back to computing the sum directly instead of using the table.
        int totalXp = 1;
        try 
        {
            totalXp = totalXpRequirementAtLevel[nextLevel - 1];
        }
        catch 
        {
            // NextLevelXP sums from level 2 to nextLevel, matching table index nextLevel - 1 only
            // when the table is built from level 2 too; the table starts at level 2 via i + 1 = 1
            // returning 0 for index 0.
            totalXp = NextLevelXP(nextLevel);
        }
        return totalXp;
    }

    //get xp that cause hero to gain certain level
    public static int GetXpToLevel(int nextLevel)
    {
        int xp = 1;
        try 
        {
            xp = xpRequirementAtLevel[nextLevel - 1];
        }
        catch 
        {
            xp = CurrentToNextLevelXP(nextLevel);
        }
        return xp;
    }

    /* calculate requirement from level1 to level nextLevel */
    static int NextLevelXP(int nextLevel)
    {
        var xpSum = 0;
        for (int i = 2; i <= nextLevel; i++)
        {
            xpSum += CurrentToNextLevelXP(i);
        }
        return xpSum;
    }

    /* calculate requirement from level nextLevel - 1 to level nextLevel */
    static int CurrentToNextLevelXP (int nextLevel)
    {
        // Level 1 needs no xp, which makes index 0 of both tables 0.
        if (nextLevel <= 1)
        {
            return 0;
        }

        int multiplier = nextLevel;
        // The cap stops the quadratic growth at level 40, after which xp grows as nextLevel * 4000
        // times the tier factor.
        int cap = Mathf.Min(40, nextLevel);
        int xp = multiplier * cap * 100;
           
        // Example: level 16 is 16*16*100 = 25600, times sqrt(16)*0.5 = 2, giving 51200.
        if (nextLevel > 50)
        {
            xp = (int)(xp * Mathf.Sqrt(multiplier) * 3);
        }
        else if (nextLevel > 30)
        {
            xp = (int)(xp * Mathf.Sqrt(multiplier));
        }
        else if (nextLevel > 20)
        {
            xp = (int)(xp * Mathf.Sqrt(multiplier) * 0.7f);
        }
        else if (nextLevel > 10)
        {
            xp = (int)(xp * Mathf.Sqrt(multiplier) * 0.5f);
        }
        return xp;
    }

}
