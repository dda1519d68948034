/*
 * Drives the polar bear hero's ultimate cast in three phases. A charge phase shows aura effects.
 * Then either the skill executes directly, or a bottle-throw animation runs and the bottle's
 * impact executes the skill. The cast finishes after a delay, once slow motion and any QTE are
 * over. The bottle is created in the hand, thrown toward the stage and destroyed on impact, so
 * TakeBottle must run before ThrowBottle. isFinalAnimationFinished, set on impact, gates the
 * finish of QTE skills.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroPolarBearSpellCaster : HeroSpellCaster
{
    private enum SpellAnimWay
    {
        throwCoke,
        mage
    }

    [Header("Sound Effects")]
    public AudioClip sfx_beginSummon;
    public AudioClip sfx_cokeImpact;
    public AudioClip sfx_drawIcewall;
    public AudioClip sfx_summonIceWall;

    public GameObject bottlePrefab;
    public float bottleFlyTime = 0.5f; 

    private Transform hand;
    private GameObject bottleInstance;

    protected override void Awake()
    {
        base.Awake();
        hand = GetComponent<GenericCharacterBody>().rightHand;
    }

    protected override IEnumerator CastSpellCouroutine()
    {
        if(skill.spellAnimId == 0)
        {
            AudioManager.PlayAudio(m_Audio, sfx_beginSummon, false);
        }        
        damagable.isDamagable = false;
        while (!IsActivated)
        {
            yield return null;
        }
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = true;
        yield return null;
        Vector3 spellFX_pos = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;
        if (spellAuraFX != null)
        {
            Instantiate(spellAuraFX, spellFX_pos, spellAuraFX.transform.rotation);
        }
        if (spellFocusFx != null)
        {
            Instantiate(spellFocusFx, spellFX_pos + Vector3.up * 0.5f, spellFocusFx.transform.rotation);
        }
        // WaitForSeconds counts scaled time, so scaling by timeScale keeps the real wait near
        // chargeTime: with timeScale 0.5 and chargeTime 1 it waits 0.5 scaled seconds, which is
        // one real second.
        yield return new WaitForSeconds(chargeTime * Time.timeScale);
        // A negative spellAnimId skips the animation and executes at once. Otherwise the spell
        // animation plays under slow motion, and only the QTE variant of animation 0 executes
        // here; the non-QTE variant waits for the bottle impact.
        if (skill.spellAnimId >= 0)
        {
            ExecuteEvents.Execute<CharacterAnim>(base.gameObject, null, delegate (CharacterAnim x, BaseEventData y)
            {
                x.OnAnimSpell(skill.spellAnimId, 1f, true);
            });
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 10000000000000);
            if (skill.spellAnimId == 0 && skill.hasQte)
            {
                ExecuteSkill();
            }
        }
        else
        {
            ExecuteSkill();
        }
    }

    public void TakeBottle()
    {
        bottleInstance = Instantiate(bottlePrefab, hand.position, bottlePrefab.transform.rotation);
        // Parented to the hand with spinning off, so it follows the throwing motion.
        bottleInstance.transform.SetParent(hand);
        bottleInstance.GetComponent<AutoRotate>().enabled = false;
    }

    public void OnJumpStart()
    {
    }

    public void ThrowBottle()
    {
        bottleInstance.transform.SetParent(null);
        bottleInstance.GetComponent<AutoRotate>().enabled = true;
        // Target is 15 units from the stage position along the negative z axis.
        Vector3 targetPos = SingleInstance<BattleController>.Instance.CurrentStage.transform.position - Vector3.forward * 15;
        MoveToAnimation m = bottleInstance.GetComponent<MoveToAnimation>();
        if (m == null)
        {
            m = bottleInstance.AddComponent<MoveToAnimation>();
        }
        // The throw happens while slow motion is active, so the flight must run on real time.
        m.ignoreTimeScale = true;
        m.MoveTo(targetPos, bottleFlyTime, EaseType.none, null, delegate(GameObject go)
        {
            OnBottleHit();
        });
    }

    private void OnBottleHit()
    {
        AudioManager.PlayAudio(m_Audio, sfx_cokeImpact, false);
        AudioManager.PlayAudio(s_Audio, sfx_drawIcewall, true);
        if (bottleInstance != null)
        {
            Destroy(bottleInstance);
        }
        if (isCameraFocused)
        {
            isCameraFocused = false;
            focusPropCinematic.Defocus(true);            
        }
        // Only the non-QTE path executes here; the QTE path already executed at the end of the
        // charge.
        if (skill.spellAnimId == 0 && !skill.hasQte)
        {
            ExecuteSkill();
        }
        // Releases DelayedFinishCastSpell for QTE skills.
        isFinalAnimationFinished = true;

        if (controlCinematic)
        {
            SingleInstance<BattleController>.Instance.ExitCinematic();
        }
    }

    public override void ExecuteSkill()
    {
        base.ExecuteSkill();
        StartCoroutine(DelayedFinishCastSpell());
    }

    private IEnumerator DelayedFinishCastSpell()
    {
        if (skill.hasQte)
        {
            // Waits for both the bottle impact and the end of the QTE, in either order.
            yield return new WaitUntil( () => isFinalAnimationFinished && !skill.InQTE);            
                       
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            // Stops the sound started on s_Audio at bottle impact.
            AudioManager.Stop(s_Audio);
            if (skill.spellAnimId == 0)
            {
                AudioManager.PlayAudio(m_Audio, sfx_summonIceWall, false);
            }
            yield return new WaitForSecondsRealtime(0.1f);
            
            FinishCastSpell();
        }
        else
        {
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            AudioManager.Stop(s_Audio);
            yield return new WaitForSecondsRealtime(0.1f);            
            FinishCastSpell();
        }
        
        yield return new WaitForSecondsRealtime(0.1f);
    }
}
