/// <summary>
/// Turns on a shared keyword that enables extra shock damage.
/// </summary>
public class TalentPassive_AugmentedShockEffect : TalentPassive
{

    // talbe: shock, prompt shock to appied more damage.
    // direct modify an existing shock behavior from backend
    public TalentPassive_AugmentedShockEffect(Talent.SerializedData _data)
    {
        data = _data;
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        // Global flag; End sets it false even if another source set it.
        Singleton<KeywordPool>.Instance.SetKeyword("effect_shock_appendDamage", true);
    }
    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        Singleton<KeywordPool>.Instance.SetKeyword("effect_shock_appendDamage", false);
    }
}
