/// <summary>
/// While active, copies a health threshold fraction (default 0.3) and a damage multiplier (default
/// 2.5) into the BattleController fields of the same names; End resets them to 0 and 1.
/// </summary>
public class TalentPassive_FatalCritHit : TalentPassive
{
    public float fatalHealthThreshold = 0.3f;

    public float fatalDamageMultiplier = 2.5f;

    public TalentPassive_FatalCritHit(Talent.SerializedData _data)
    {
        data = _data;
        // param_1 is read as a fraction of health, so 30 percent is written as 0.3.
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out fatalHealthThreshold))
        {
            fatalHealthThreshold = 0.3f;
        }
        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out fatalDamageMultiplier))
        {
            fatalDamageMultiplier = 2.5f;
        }

    }

    public override string GetDescription()
    {
        try
        {
            // The threshold is shown as a percentage and the multiplier as a percentage bonus: 0.3
            // and 2.5 show as 30 and 150.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], fatalHealthThreshold * 100, (fatalDamageMultiplier - 1) * 100);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }

        base.Start(hero);
        SingleInstance<BattleController>.Instance.fatalHealthThreshold = fatalHealthThreshold;
        SingleInstance<BattleController>.Instance.fatalDamageMultiplier = fatalDamageMultiplier;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }

        base.End(hero);
        // 0 and 1 are written rather than the values that were there before Start.
        SingleInstance<BattleController>.Instance.fatalHealthThreshold = 0f;
        SingleInstance<BattleController>.Instance.fatalDamageMultiplier = 1;
    }
}
