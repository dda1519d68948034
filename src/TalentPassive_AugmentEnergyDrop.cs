/// <summary>
/// While active, writes additionalEnergyThreshold (param_1, default 50) into the BattleController's
/// additionalEnergyDropThreshold and resets it to 0 on End; GetDescription formats the same number
/// into the localized text.
/// </summary>
public class TalentPassive_AugmentEnergyDrop : TalentPassive
{
    public int additionalEnergyThreshold = 50;

    public TalentPassive_AugmentEnergyDrop(Talent.SerializedData _data)
    {
        data = _data;
        if (!int.TryParse(data.param_1, out additionalEnergyThreshold))
        {
            additionalEnergyThreshold = 50;
        }
    }

    public override string GetDescription()
    {
        try
        {
            // Looks up the localized format under the class name plus "_d"; only a FormatException
            // falls back to the base text.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], additionalEnergyThreshold);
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
        // Overwrites any earlier value rather than adding to it.
        SingleInstance<BattleController>.Instance.additionalEnergyDropThreshold = additionalEnergyThreshold;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }

        base.End(hero);
        SingleInstance<BattleController>.Instance.additionalEnergyDropThreshold = 0;
    }
}
