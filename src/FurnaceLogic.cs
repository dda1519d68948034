/*
 * Runs a furnace prop that burns whatever touches it for triggerDuration seconds, then cools down
 * for triggerInterval seconds before it shows its ready state again. OnTrigger and OnBallHit share
 * one gate on lastTriggerTime and start the OnTriggered coroutine. That coroutine turns on the
 * damage object, effects and looping sound, resets the timer once the burn ends, and starts
 * startReadyTimer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FurnaceLogic : MonoBehaviour, IBallHit
{
    [Header("Damage")]
    public DamagableOnTouch_Ext dot_e;

    [Header("Effect")]
    public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;

    public float triggerDuration = 10f;
    public float triggerInterval = 5f;

    /// <summary>
    /// Starting at -99 lets the first trigger pass at once, since Time.time - (-99) is above the
    /// default interval of 5.
    /// </summary>
    float lastTriggerTime = -99f;

    public ParticleSystem fx_active;
    public ParticleSystem fx_ready;

    public GameObject activeReadyHalo;

    public float damagePerTick = 20f;
    public float elementalScaling = 0.5f;

    public float ticksPerSecond = 5f;

    [Header("Sound")]
    public AudioSource loopingSource;
    public AudioClip sfx_Burn;

    PropChangeColorLogic my_pccl;

    float bonusDamageMultiplier;
    float bonusDuration;

    float CalculatedDamage
    {
        get{
            // With 20 per tick, 0.5 scaling, element damage 40 and a 0.1 bonus, this gives (20 +
            // 20) * 1.1 = 44.
            return (damagePerTick + elementalScaling  * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue) * (1f + bonusDamageMultiplier);
        }
    }

    void Awake(){
        // The research value is a percentage, so 25 becomes a multiplier bonus of 0.25.
        bonusDamageMultiplier = Singleton<ResearchPool>.Instance.getFloat(
                researchType.prop_smithfurnace,
                upgradeType.smithfurnace_impactdamage
            ) / 100f;
        bonusDuration = Singleton<ResearchPool>.Instance.getFloat(
                researchType.prop_smithfurnace,
                upgradeType.smithfurnace_burnduration
            );
        dot_e.additionalEffect = additionalEffect;
        // The burn effect's duration is lengthened by the research bonus, while its degree and
        // infection flag stay the same.
        dot_e.effectParam = new BattleEffect.BasicParam(effectParam.duration + bonusDuration, effectParam.initDegree, effectParam.isInfected);
        dot_e.dealsDamageOnTick = true;
        dot_e.ticksPerSecond = ticksPerSecond;
        dot_e.damageMode = DamagableOnTouch.DamageMode.fix;
        my_pccl = GetComponent<PropChangeColorLogic>();
    }

    IEnumerator startReadyTimer(){
        setFX(fx_active, false);
        activeReadyHalo.SetActive(false);
        yield return new WaitForSeconds(triggerInterval);
        activeReadyHalo.SetActive(true);
        my_pccl.ShowActivateState();
        setFX(fx_ready, true);
    }

    void setFX(ParticleSystem ps, bool toggle){
        if(toggle){
            ps.Play(true);
        }
        else{
            ps.Stop(true);
        }
    }

    IEnumerator OnTriggered(){
        // Damage is worked out again on each trigger, so it follows the hero's current element
        // damage.
        dot_e.damage = CalculatedDamage;
        dot_e.gameObject.SetActive(true);
        setFX(fx_active, true);
        my_pccl.ShowNormalState();
        setFX(fx_ready, false);
        AudioManager.PlayAudio(loopingSource, sfx_Burn, true);
        yield return new WaitForSeconds(triggerDuration);
        // The cooldown is measured from the end of the burn, which matches the wait in
        // startReadyTimer.
        lastTriggerTime = Time.time;
        AudioManager.Stop(loopingSource);
        dot_e.gameObject.SetActive(false);
        StartCoroutine(startReadyTimer());
    }

    public void OnTrigger(){
        if(Time.time - lastTriggerTime > triggerInterval){
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_smithfurnace).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_smithfurnace));
            StartCoroutine(OnTriggered());
            // Moving the time far ahead makes the difference negative, so nothing can trigger
            // again until OnTriggered resets it.
            lastTriggerTime = Time.time + 100000f;
        }
    }

    public void OnBallHit(Collider ball, Vector3 position){
        // A ball hit takes the same gated path as OnTrigger.
        if(Time.time - lastTriggerTime > triggerInterval){
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_smithfurnace).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_smithfurnace));
            StartCoroutine(OnTriggered());
            lastTriggerTime = Time.time + 100000f;
        }
    }
}
