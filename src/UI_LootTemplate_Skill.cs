using UnityEngine;

/// <summary>
/// The tile of a skill drawn from a ten-ball gacha: the skill's icon, and the dust it gives when it
/// was drawn again without a level up. index is the draw's place among the ten.
/// </summary>
public class UI_LootTemplate_Skill : UI_LootTemplate
{
    public int index;

    public SkillMetaData Skill { get; private set; }
    public int DustAmount { get; private set; }
    public string SuperdustID { get; private set; }
    public int SuperdustAmount { get; private set; }

    public void setSkill(SkillMetaData skill, int dust, string superdustID, int superdustAmount)
    {
        Skill = skill;
        DustAmount = dust;
        SuperdustID = superdustID;
        SuperdustAmount = superdustAmount;
        setIconAndTooltipOnly(skill.Icon, skill.DisplayName);
    }

    /// <summary>
    /// The player did not have the skill before this draw.
    /// </summary>
    public bool isNew()
    {
        return SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel10[index] == 0;
    }

    /// <summary>
    /// The draw raised the skill's level.
    /// </summary>
    public bool isUpgrade()
    {
        return SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel10[index] < Skill.Level;
    }

    public void showDust()
    {
        lootAmount.text = "x" + DustAmount;
    }
}
