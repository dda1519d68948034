using System.Collections.Generic;
using UnityEngine.EventSystems;

// Use this interface when a class should be effected and managed by BattleEffect

public interface IEffectable : IEventSystemHandler
{
    List<BattleEffect> List { get; }

    bool ContainsEffect(BattleEffectName name);

    bool ContainsEffectOfElementType(ElementType element);

    /// <summary>
    /// The index refers to List and is only valid until List is next changed.
    /// </summary>
    int GetIndexOfEffect(BattleEffectName name);

    BattleEffect GetEffect(BattleEffectName name);

    void Add(BattleEffect effect, bool ignoreExistingEffect = false);

    void Remove(BattleEffect effect);

    void KillAll();

    void KillAll(System.Predicate<BattleEffect> match);
}
