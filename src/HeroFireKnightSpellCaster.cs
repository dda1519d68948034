/*
 * Runs the fire knight's spell cast. After activation it shows aura and focus effects at the hero
 * stand point, waits the charge time, plays the spell animation, attaches a fireball to the right
 * hand and starts slow motion. Animation events then arrive through OnJumpStart, which defocuses
 * the camera, and OnPunchStart, which launches the fireball and freezes the animator. ExecuteSkill
 * runs at cast time for the shoryuken way with a QTE, or at the punch without one.
 * DelayedFinishCastSpell then restores speeds and calls FinishCastSpell.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class HeroFireKnightSpellCaster : HeroSpellCaster {

    private enum SpellAnimWay {
        shoryuken,
        mage,
    }

    public GameObject fx_hand_fireball;
    private GameObject handFx;
    private Transform hand;

    public float meteorFlyTime = 1;

    protected override void Awake()
    {
        base.Awake();
        hand = GetComponent<GenericCharacterBody>().rightHand;
    }

    protected override IEnumerator CastSpellCouroutine()
    {
        // The hero is made non-damagable before waiting for activation.
        damagable.isDamagable = false;
        yield return new WaitUntil(() => isActivated == true);
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = true;
        //Focus on hero
        Vector3 spellFX_pos = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;
        if (spellAuraFX != null)
        {
            Instantiate(spellAuraFX, spellFX_pos, spellAuraFX.transform.rotation);
        }

        if (spellFocusFx != null)
        {
            Instantiate(spellFocusFx, spellFX_pos + Vector3.up * .5f, spellFocusFx.transform.rotation);
        }

        // WaitForSeconds counts scaled time, so multiplying by timeScale keeps the charge near
        // chargeTime real seconds.
        yield return new WaitForSeconds(chargeTime * Time.timeScale);

        ExecuteEvents.Execute<CharacterAnim>(gameObject, null,
        delegate (CharacterAnim x, BaseEventData y) {
            x.OnAnimSpell(skill.spellAnimId, 1.0f, true);
        });

        if (hand != null && fx_hand_fireball != null)
        {
            handFx= Instantiate(fx_hand_fireball, hand.position, fx_hand_fireball.transform.rotation);
            // Parented to the hand so the fireball follows it during the spell animation.
            handFx.transform.SetParent(hand);
        }
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 10E+12f);
        if(skill.spellAnimId==(int)SpellAnimWay.shoryuken && skill.hasQte) ExecuteSkill();
    }

    public void OnJumpStart()
    {
        // The flag ensures the camera is defocused only once per cast.
        if (isCameraFocused)
        {
            isCameraFocused = false;
            focusPropCinematic.Defocus(true);
        }
    }

    public void OnPunchStart()
    {
        if (handFx != null)
        {
            // Detached from the hand so the fireball flies on its own while the animator is nearly
            // stopped.
            handFx.transform.SetParent(null);
            MoveToAnimation move = handFx.GetComponent<MoveToAnimation>();
            if (move == null)
            {
                move = handFx.AddComponent<MoveToAnimation>();
            }
            move.ignoreTimeScale = true;

            // Moves with ignoreTimeScale, so slow motion does not hold it back. It travels by
            // (-3.2, 16, 0) over meteorFlyTime seconds.
            move.MoveTo(handFx.transform.position+new Vector3(-3.2f,16,0),meteorFlyTime,EaseType.none);
        }
        // The animator stays nearly frozen until DelayedFinishCastSpell sets its speed back to 1.
        anim.speed = 0.01f;
        if(skill.spellAnimId==(int)SpellAnimWay.shoryuken && !skill.hasQte) ExecuteSkill();
        isFinalAnimationFinished = true;
        if(controlCinematic)
            SingleInstance<BattleController>.Instance.ExitCinematic();
    }

    public override void ExecuteSkill()
    {
        base.ExecuteSkill();
        StartCoroutine(DelayedFinishCastSpell());
    }

    /// <summary>
    /// With a QTE, waits for the punch event to mark the animation finished and for the QTE to end,
    /// plus 0.1 real seconds. Real-time waits are used because slow motion is active.
    /// </summary>
    IEnumerator DelayedFinishCastSpell()
    {
        if (skill.hasQte)
        {
            yield return new WaitUntil(() => isFinalAnimationFinished && skill.InQTE == false);
            yield return new WaitForSecondsRealtime(0.1f);
        }

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        anim.speed = 1f;
        yield return new WaitForSecondsRealtime(0.1f);

        FinishCastSpell();
    }
}
