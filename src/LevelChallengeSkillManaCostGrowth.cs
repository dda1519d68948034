/*
 * Makes an ultimate skill cost more energy each time it begins, while tracking is on.
 */
using System;

public class LevelChallengeSkillManaCostGrowth : LevelChallengeMod
{
    public LevelChallengeSkillManaCostGrowth()
    {
        type = Type.skillManaCostGrowth;
    }

    protected int manaCostGrowth
    {
        get
        {
            // Level 1 gives 5.
            return 3 + level * 2;
        }
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, manaCostGrowth);
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        UltimateSkill.OnSkillBegan += UltimateSkill_OnSkillBegan;
    }

    public override void StopTracking()
    {
        base.StopTracking();
        UltimateSkill.OnSkillBegan -= UltimateSkill_OnSkillBegan;
    }

    private void UltimateSkill_OnSkillBegan(UltimateSkill skill)
    {
        // A new modifier is added on every cast, so they pile up: three casts of the same skill
        // add three modifiers of 5.
        AttributeModifier m = new AttributeModifier(manaCostGrowth, AttributeModifierAlgorithmType.Addition);
        skill.EnergyCostAttribute.AddModifier(m);
        // Refreshes the skill button so it shows the raised cost.
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetEnergy(skill.EnergyCost);
    }
}
