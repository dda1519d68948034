/*
 * Spell contract with read-only interval, last cast time and radius, a casting flag, a per-ID
 * CanCastSpell check, and start, finish and execute steps.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface ISpellCaster : IEventSystemHandler
{
    float SpellInterval { get; }

    float LastCastSpellTime { get; }

    float SpellRadius { get; }

    /// <summary>
    /// 冷却时间太低可能会导致战技在发布的同时立刻结束故其不应用于条件判断以及maybe double check等, 使用isCastingSpell
    /// </summary>
    bool InCoolDown { get; }

    bool isCastingSpell { get; set; }

    bool CanCastSpell(int spellID);

    /// <summary>
    /// spellID defaults to 0, so a call with no arguments starts spell 0.
    /// </summary>
    void StartCastSpell(int spellID = 0);

    void FinishCastSpell();

    void ExecuteSkill();
}
