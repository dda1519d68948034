/*
 * When tracking starts, adds a LinearMultiplication modifier of 2 to the combo manager's extra
 * attack multiplier, and the description shows that value as 200.
 */
using UnityEngine;

public class LevelChallengeComboDamageAugment : LevelChallengeMod
{
    float damageBuff
    {
        get
        {
            // A constant 2 regardless of level; GetCondition multiplies it by 100 for display.
            return 2f;
        }
    }

    public LevelChallengeComboDamageAugment()
    {
        type = Type.comboDamageAugment;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, 100 * damageBuff);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.comboManager.ExtraAttackMultiplier.AddModifier(new AttributeModifier(damageBuff, AttributeModifierAlgorithmType.LinearMultiplication));
    }
}
