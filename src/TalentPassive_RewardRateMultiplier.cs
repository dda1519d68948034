/// <summary>
/// Multiplies the BattleController's shared reward rate multiplier by a parsed factor (default 2)
/// on Start and divides by it on End; the isActivated guards let each step happen once per
/// activation.
/// </summary>
public class TalentPassive_RewardRateMultiplier : TalentPassive
{
    public float additionalRewardRateMultiplier = 2;

    public TalentPassive_RewardRateMultiplier(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out additionalRewardRateMultiplier))
        {
            additionalRewardRateMultiplier = 2;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // Shown as the percentage bonus: 2 becomes 100 and 1.25 becomes 25.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], (additionalRewardRateMultiplier - 1) * 100);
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
        // With the default 2, a shared value of 1 becomes 2, and a second source of 1.5 would then
        // make it 3.
        SingleInstance<BattleController>.Instance.additionalRewardRateMultiplier *= additionalRewardRateMultiplier;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }

        base.End(hero);
        // Divided out, so End removes only this source's factor.
        SingleInstance<BattleController>.Instance.additionalRewardRateMultiplier /= additionalRewardRateMultiplier;
    }
}
