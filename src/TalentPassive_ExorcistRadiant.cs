/*
 * While active, writes a parsed defense reduction into the BattleController's
 * zombieDefenseReduction and resets it to 0 on End.
 */
using UnityEngine;
public class TalentPassive_ExorcistRadiant : TalentPassive
{

    public int defenseReductionAmount = 0;
    // talent 2003
    // defence reduction for zombies.
    // param: defense reduction amount

    public TalentPassive_ExorcistRadiant(Talent.SerializedData _data)
    {
        data = _data;
        if (!int.TryParse(data.param_1, out defenseReductionAmount))
        {
            // Falls back to 1 on a failed parse, not to the field's initializer of 0.
            defenseReductionAmount = 1;
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        // Writes the parsed amount.
        SingleInstance<BattleController>.Instance.zombieDefenseReduction = defenseReductionAmount;

    }
    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        // Reset to 0 regardless of any value that was there before Start.
        SingleInstance<BattleController>.Instance.zombieDefenseReduction = 0;
    }

}
