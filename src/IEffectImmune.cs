/*
 * Immunity is kept per BattleEffectGenre, with add, remove and query calls, alongside a blanket
 * ImmuneToAllEffects flag.
 */
using UnityEngine.EventSystems;

public interface IEffectImmune : IEventSystemHandler
{
    bool IsImmuneToEffect(BattleEffectGenre genre);

    bool ImmuneToAllEffects { get; set; }

    void AddImmunedEffectGenere(BattleEffectGenre genre);

    void RemoveImmunedEffectGenere(BattleEffectGenre genre);

}
