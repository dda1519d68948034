/*
 * Effect lifecycle: Start on a target GameObject, Update each step, then Die; it exposes its name,
 * genre and element, and has a settable Sender.
 */
using UnityEngine;

public interface IBattleEffect
{
    Character Sender { get; set; }
    void Start(GameObject target);
    void Update();
    void Die();
    BattleEffectName EffectName { get; }
    BattleEffectGenre EffectGenre { get; }
    ElementType Element { get; }
}
