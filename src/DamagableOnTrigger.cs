/*
 * Implements a trigger-volume damage zone that hits only when Trigger is called. OnTriggerEnter
 * and OnTriggerExit keep a per-object entry count in objectsInTrigger, so an object counts as
 * present until every matching collider has left. Trigger damages each listed object once and then
 * drops entries whose health reports dead. DamageTarget recomputes damage on every hit from the
 * current player's hero and the research bonuses read in Start. It then applies sound, FX, hit
 * stun, research knockdown, a pooled battle effect and the attribute modifier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableOnTrigger : MonoBehaviour, IHasOwner<Character>
{
    protected Character owner;

    public DamageMode damageMode;
    public researchType myResearchType = researchType.none;
    public float damage = 1f; //배수	
    public LayerMask damagableLayerWhenTouching;

    protected CalculatedDamageData calculatedDamageData;

    [Header("Effect")]
    public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;
    public bool freezeIfChilled;
    public bool ignoreSuicideBombs;
    public AudioClip[] audio_hitAudio;

    [Header("Hit Stun")]
    public bool appliesHitStun;
    public float hitStunDuration;

    [Header("Modifier")]
    public bool appliesModifier;
    public CharacterAttributeModifier attributeModifierData;
    protected AttributeModifier attributeModifier;

    [Header("FX")]
    public bool spawnHitFX;
    public GameObject hitFX;
    public Vector3 spawnOffset;
    public Vector3 spawnRotation;

    /// <summary>
    /// One entry per GameObject, holding a count of overlapping collider entries and the IHealth
    /// cached when the object entered.
    /// </summary>
    protected List<ObjectInTrigger> objectsInTrigger = new List<ObjectInTrigger>();
    private float bonusDamageMultiplier;
    private float bonusKnockdownDuration;

    public void Start()
    {
        // Only the sword trap reads research values. For any other type both bonuses stay 0, so
        // damage is unscaled and no knockdown is applied. A stored value of 20 becomes 0.2, which
        // multiplies damage by 1.2.
        if (myResearchType == researchType.prop_swordtrap)
        {
            bonusDamageMultiplier = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_swordtrap, upgradeType.swordtrap_damage) / 100;
            bonusKnockdownDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_swordtrap, upgradeType.swordtrap_knockdown);
        }

    }
    /// <summary>
    /// DamageTarget does not change the list, so the foreach is not disturbed. Dead entries are
    /// removed afterwards.
    /// </summary>
    public void Trigger()
    {
        foreach (ObjectInTrigger target in objectsInTrigger)
        {
            DamageTarget(target.target);
        }
        removeDeadTargets();
    }

    protected void clearTargets()
    {
        objectsInTrigger.Clear();
    }

    protected void DamageTarget(GameObject target)
    {

        // The owner is replaced by the current hero on every hit, and damage is rebuilt from it.
        // In multiplier mode, ElementAttack 50, damage 1.5 and bonus 0.2 give 50 × 1.5 × 1.2 = 90.
        // In fix mode, or with no owner, damage 10 gives 12, and the source is null without an
        // owner.
        SetOwner(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

        // 대미지 계산 재조정. 캠퍼스 연구 결과 반영.
        if (damageMode == DamageMode.multiplier && owner != null)
            calculatedDamageData = new CalculatedDamageData(owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue * damage * (1 + bonusDamageMultiplier), Relation.none, false, owner.MyGameObject);
        else
            calculatedDamageData = new CalculatedDamageData(damage * (1 + bonusDamageMultiplier), Relation.none, false, owner != null ? owner.MyGameObject : null);

        // A destroyed target compares equal to null here, so it is skipped after the damage data
        // is already built.
        if (target == null)
            return;

        if (ignoreSuicideBombs && target.GetComponent<SuicideBomberMove>() != null)
            return; //자폭병한테는 대미지 안들어가게.

        if (audio_hitAudio != null)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_hitAudio, false);
        }

        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(calculatedDamageData, true));

        var targetHealth = target.GetComponent<IHealth>();

        if (spawnHitFX)
        {
            if (hitFX != null && targetHealth != null && !targetHealth.IsDead)
                spawnFX(target);
            else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("{0} [Damagable On Touch] tried to spawn a null Prefab object for its hitFX, make sure you set it. or set spawnHitFX to false.", gameObject.name);
        }

        // Hit stun and the research knockdown apply only to objects that have IHealth.
        if (targetHealth != null)
        {
            if (appliesHitStun)
            {
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(hitStunDuration, HitDegree.mid, HitAnimWay.normal));
            }

            // 연구 효과. 쓰러짐 처리.
            if (bonusKnockdownDuration > 0f)
            {
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.FallDown(bonusKnockdownDuration, false, true, FallDownAnimWay.random));
            }
        }

        if (additionalEffect != BattleEffectName.none && ExecuteEvents.CanHandleEvent<IEffectable>(target))
        {
            var effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, owner);

            if (freezeIfChilled && effect != null)
            {
                ((BattleEffectChill)effect).currentFrozenEffectDurationMultiplier = 1f;
                ((BattleEffectChill)effect).canUpgradeToFreeze = true;
            }

            if (effect != null)
            {
                effect.param = effectParam;
                ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(effect, false));
            }
        }

        if (appliesModifier)
        {
            ZombieLogic zombieLogic = target.GetComponent<ZombieLogic>();
            if (zombieLogic != null)
                applyModifier(zombieLogic.ZombieInstance.GetAttribute((int)attributeModifierData.attributeName));
        }
    }

    protected void spawnFX(GameObject target)
    {
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, target.transform.position + spawnOffset, Quaternion.Euler(spawnRotation));
    }

    protected void TargetEnters(GameObject target)
    {
        // Each matching collider entry raises the count. An object with two such colliders reaches
        // 2, and one exit leaves it tracked.
        int index = objectsInTrigger.FindIndex(oit => oit.target == target);
        //새롭게 들어오는 대상.
        if (index < 0)
        {
            ObjectInTrigger oit = new ObjectInTrigger();
            oit.addTarget(target);
            oit.addCount(1);
            objectsInTrigger.Add(oit);
        }
        else //이미 있는 대상.
        {
            objectsInTrigger[index].addCount(1);
        }
    }

    protected void TargetLeaves(GameObject target)
    {
        int index = objectsInTrigger.FindIndex(oit => oit.target == target);
        //나가는 대상이 있었다면
        if (index >= 0)
        {
            // The modifier is removed on every exit, even when the count stays above zero.
            if (appliesModifier)
            {
                ZombieLogic zombieLogic = target.GetComponent<ZombieLogic>();
                if (zombieLogic != null)
                    removeModifier(zombieLogic.ZombieInstance.GetAttribute((int)attributeModifierData.attributeName));
            }

            // addCount returns the new total, so the entry is dropped exactly when the last
            // collider has left.
            if (objectsInTrigger[index].addCount(-1) <= 0)
            {
                objectsInTrigger.RemoveAt(index);
            }
        }
    }

    protected void applyModifier(CustomAttribute cAttribute)
    {
        attributeModifier = attributeModifierData.Mod;
        cAttribute.AddModifier(attributeModifier);
    }

    protected void removeModifier(CustomAttribute cAttribute)
    {        
        attributeModifier = attributeModifierData.Mod;
        cAttribute.RemoveModifier(attributeModifier);
    }

    protected void removeDeadTargets()
    {
        // Relies on the IHealth cached at entry. Entries without one are never pruned here.
        objectsInTrigger.RemoveAll(oit => oit != null && oit.targetHealth != null && oit.targetHealth.IsDead == true);
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.HasLayer(damagableLayerWhenTouching.value))
        {
            TargetEnters(other.gameObject);
        }
    }
    protected void OnTriggerExit(Collider other)
    {

        if (other.gameObject.HasLayer(damagableLayerWhenTouching.value))
        {
            TargetLeaves(other.gameObject);
        }
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

    /// <summary>
    /// Pairs a target with its overlap count and the IHealth captured once in addTarget.
    /// </summary>
    protected class ObjectInTrigger
    {
        public GameObject target;
        public int count;
        public IHealth targetHealth;

        public void addTarget(GameObject _target)
        {
            target = _target;
            targetHealth = _target.GetComponent<IHealth>();
        }

        public int addCount(int amount)
        {
            count += amount;
            return count;
        }
    }

    /// <summary>
    /// fix treats damage as a flat amount. multiplier scales it by the owner's ElementAttack value.
    /// </summary>
    public enum DamageMode
    {
        fix,
        multiplier
    }
}
