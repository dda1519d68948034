/*
 * Settable dead flag, max HP and current HP, plus OnHealed with an amount and a level that
 * defaults to Low.
 */
using UnityEngine.EventSystems;

public interface IHealth : IEventSystemHandler
{
    bool IsDead { get; set; }

    int MaxHP { get; set; }

    int CurrentHP { get; set; }

    void OnHealed(int amount, HealingLevel healingLevel = HealingLevel.Low);
}
