/*
 * Runs a hunter hero's ultimate spell as two coroutines around the base caster's ExecuteSkill.
 * CastSpellCouroutine makes the hero undamageable, waits for activation, sets up the cinematic,
 * spotlight, effects and optional camera focus, waits out the charge, starts the spell animation
 * and then slow motion. ExecuteSkill freezes the animator, hides the sword and starts
 * DelayedFinishCastSpell. That coroutine undoes slow motion, focus and the freeze, calls
 * FinishCastSpell and shows the sword again. isCameraFocused carries over between the two, so
 * Defocus runs only when a focus was applied.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class HeroHunterSpellCaster : HeroSpellCaster
{
    [Header("Hunter")]
    public GameObject sword;
    public AudioClip sfx_startCasting;
    public AudioClip sfx_chargingSword;
    public AudioClip sfx_throwSword;

    protected override IEnumerator CastSpellCouroutine()
    {
        damagable.isDamagable = false;
        yield return new WaitUntil(() => isActivated);

        // Focus is skipped while the cannon holds a ball, and the flag records whether it was
        // applied.
        if (skill.doCameraFocus && !SingleInstance<BattleController>.Instance.Cannon.HasBall)
        {
            isCameraFocused = true;
            focusPropCinematic.FocusOnThisObject();
        }

        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal);
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = true;

        Vector3 spellFX_pos = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;
        if (spellAuraFX != null)
        {
            Instantiate(spellAuraFX, spellFX_pos, spellAuraFX.transform.rotation);
        }

        if (spellFocusFx != null)
        {
            Instantiate(spellFocusFx, spellFX_pos + Vector3.up * 0.5f, spellFocusFx.transform.rotation);
        }

        AudioManager.PlayAudio(m_Audio, sfx_startCasting);
        // WaitForSeconds counts scaled time, so multiplying by timeScale keeps the charge near
        // chargeTime real seconds: chargeTime 2 at timeScale 0.5 waits 1 scaled second, which
        // takes 2 real seconds.
        yield return new WaitForSeconds(chargeTime*Time.timeScale);
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(skill.spellAnimId,1,true));

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
    }

    public override void ExecuteSkill()
    {
        // The animator stays frozen until DelayedFinishCastSpell sets its speed back to 1.
        anim.speed = 0;
        sword.SetActive(false);
        base.ExecuteSkill();

        StartCoroutine(DelayedFinishCastSpell());
    }

    public void OnChargingSword()
    {
        AudioManager.PlayAudio(m_Audio, sfx_chargingSword);
    }

    public void OnThrowSword()
    {
        AudioManager.PlayAudio(m_Audio, sfx_throwSword);
    }

    IEnumerator DelayedFinishCastSpell()
    {
        if (skill.hasQte)
        {
            // Waits for the QTE to start and then to end, so the cast finishes only after a full
            // QTE; if InQTE never turns true, the coroutine stays here.
            yield return new WaitUntil(() => skill.InQTE);
            yield return new WaitUntil(() => !skill.InQTE);
        }
        else
        {
            // A realtime wait, so it elapses even while slow motion is running.
            yield return new WaitForSecondsRealtime(0.1f);
        }

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        if (isCameraFocused)
        {
            isCameraFocused = false;
            focusPropCinematic.Defocus();
        }

        anim.speed = 1;
        yield return new WaitForSecondsRealtime(0.1f);
        FinishCastSpell();

        // A scaled wait: the sword reappears one game second after the cast is finished.
        yield return new WaitForSeconds(1);
        sword.SetActive(true);
    }
}
