/// <summary>
/// Parses a throw speed multiplier and a charging time multiplier into static fields, and while
/// active sets the BattleController's zombieRangedProjectileReduction flag, clearing it on End.
/// </summary>
public class TalentPassive_Alien_ProjectileWard : TalentPassive
{
    /// <summary>
    /// Static, so the values parsed by the last constructed instance are what every reader sees.
    /// </summary>
    public static float throwSpeedMultiplier = 0.5f;
    public static float chargingTimeMultiplier = 2;

    public TalentPassive_Alien_ProjectileWard(Talent.SerializedData _data)
    {
        data = _data;
        // Parsed in the invariant culture, so '.' is the decimal point and ',' is read as a
        // thousands separator; a failed parse restores the default.
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out throwSpeedMultiplier))
        {
            throwSpeedMultiplier = 0.5f;
        }

        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out chargingTimeMultiplier))
        {
            chargingTimeMultiplier = 2;
        }

    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }

        base.Start(hero);
        SingleInstance<BattleController>.Instance.zombieRangedProjectileReduction = true;
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }

        base.End(hero);
        SingleInstance<BattleController>.Instance.zombieRangedProjectileReduction = false;
    }
}
