/*
 * Sets a static flag on BattleEffectAntigravity while the talent is active and clears it when it
 * ends; the isActivated guards make a repeated Start or End do nothing.
 */
using UnityEngine;
using System.Globalization;

public class TalentPassive_Alien_ElementalChaos : TalentPassive
{
    /// <summary>
    /// Static, so each constructed instance overwrites the one value that every instance reads.
    /// </summary>
    public static float duration = 5;

    public TalentPassive_Alien_ElementalChaos(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out duration))
        {
            duration = 5f;
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }

        base.Start(hero);
        BattleEffectAntigravity.talentElementalChaos = true;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }

        base.End(hero);
        BattleEffectAntigravity.talentElementalChaos = false;
    }
}
