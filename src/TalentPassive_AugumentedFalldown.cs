/// <summary>
/// While active, writes a parsed factor (param_1, default 2) into the BattleController's
/// additionalFalldownTime and sets it back to 0 on End; the description shows the factor as a
/// percentage increase.
/// </summary>
public class TalentPassive_AugumentedFalldown : TalentPassive
{
    public float additionalFalldownTimMultiplier = 2f;

    public TalentPassive_AugumentedFalldown(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out additionalFalldownTimMultiplier))
        {
            additionalFalldownTimMultiplier = 2f;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // (factor - 1) * 100, so the default 2 shows 100 and 1.5 shows 50.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], (additionalFalldownTimMultiplier - 1) * 100);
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
        // Assigned rather than multiplied in, unlike the explosion and reward talents, and End
        // writes 0 rather than the value that was there before Start.
        SingleInstance<BattleController>.Instance.additionalFalldownTime = additionalFalldownTimMultiplier;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }

        base.End(hero);
        SingleInstance<BattleController>.Instance.additionalFalldownTime = 0;
    }
}
