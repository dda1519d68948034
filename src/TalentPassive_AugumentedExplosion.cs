/// <summary>
/// Multiplies the BattleController's explosion radius multiplier by a parsed factor (default 1.5)
/// on Start and divides by it on End, and the isActivated guards keep each step to once per
/// activation.
/// </summary>
public class TalentPassive_AugumentedExplosion : TalentPassive
{
    public float additionalExplosionRadiusMultiplier = 1.5f;

    public TalentPassive_AugumentedExplosion(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out additionalExplosionRadiusMultiplier))
        {
            additionalExplosionRadiusMultiplier = 1.5f;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // Shown as the percentage increase: 1.5 becomes 50.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], (additionalExplosionRadiusMultiplier - 1) * 100);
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
        // Compounds with other multipliers; End divides only this one back out.
        SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier *= additionalExplosionRadiusMultiplier;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }

        base.End(hero);
        // The factor must be nonzero for this to restore the earlier value; with 1.5, a shared
        // value of 3 goes back to 2.
        SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier /= additionalExplosionRadiusMultiplier;
    }
}
