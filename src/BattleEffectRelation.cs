/// <summary>
/// How an effect already on a target stands against a new one, by genre. Control effects rank
/// faint over dance over speedMod: strong means the existing effect outranks the new one, weak
/// that the new one outranks it, none that they do not compete.
/// </summary>
public static class BattleEffectRelation
{
    public static Relation GetBattleEffectRelation(BattleEffectGenre existing, BattleEffectGenre incoming)
    {
        int existingRank = ControlRank(existing);
        int incomingRank = ControlRank(incoming);
        if (existingRank == 0 || incomingRank == 0 || existingRank == incomingRank)
        {
            return Relation.none;
        }
        return existingRank > incomingRank ? Relation.strong : Relation.weak;
    }

    private static int ControlRank(BattleEffectGenre genre)
    {
        if ((genre & BattleEffectGenre.faint) != 0)
        {
            return 3;
        }
        if ((genre & BattleEffectGenre.dance) != 0)
        {
            return 2;
        }
        if ((genre & BattleEffectGenre.speedMod) != 0)
        {
            return 1;
        }
        return 0;
    }
}
