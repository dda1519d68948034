using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Alien caster: the laser pistol fires from shootPoint. Its animation events drive the cast: the
/// skill begins when aiming starts (ExecuteSkill) and the cast ends once the shot is fired
/// (ShootCoroutine).
/// </summary>
public class HeroAlienSpellCaster : HeroSpellCaster
{
    public Transform shootPoint;

    protected override IEnumerator CastSpellCouroutine()
    {
        yield return ChargeSpell();
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(skill.spellAnimId, 1f, true));
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e13f);
    }

    public IEnumerator ShootCoroutine()
    {
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        yield return new WaitForSecondsRealtime(0.1f);
        FinishCastSpell();
    }
}
