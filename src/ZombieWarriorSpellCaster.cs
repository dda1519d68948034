using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The shield warrior's spell: it raises its shield and charges for spellDuration seconds, or until
/// the cast is interrupted (for example by a strong flipper hit calling FinishCastSpell).
/// </summary>
public class ZombieWarriorSpellCaster : BasicCharacterSpellCaster
{
    public override bool CanCastSpell(int spellID)
    {
        return !isCastingSpell && base.CanCastSpell(spellID);
    }

    public override void StartCastSpell(int spellID = 0)
    {
        if (isCastingSpell)
        {
            return;
        }
        base.StartCastSpell(spellID);
        isCastingSpell = true;
        StartCoroutine(CastSpellCoroutine());
    }

    IEnumerator CastSpellCoroutine()
    {
        yield return new WaitUntil(() => !isCastingSpell || IsInterrupted || Time.time - lastCastSpellTIme > spellDuration);
        FinishCastSpell();
    }

    public override void FinishCastSpell()
    {
        if (isCastingSpell)
        {
            base.FinishCastSpell();
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimWalk(WalkAnimWay.normal));
        }
    }
}
