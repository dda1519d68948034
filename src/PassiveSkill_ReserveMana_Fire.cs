/*
 * Adds fire damage to every ball hit on an enemy. At higher levels it also deals splash damage
 * around direct hits and around random zombies at combo milestones. OnEnable hooks both static
 * event handlers and OnDisable unhooks them. Each enemy hit runs DealHitDamage on the struck
 * target. A direct hit at or above aoe_level also runs DealAoeDamage, which gives one damage
 * result, calculated against the struck enemy, to every enemy in range. The level-driven
 * properties are read again on each hit, so a level change applies from the next one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_ReserveMana_Fire : PassiveSkill_ReserveMana
{
    [Header("Fire Damage")]
    public float baseElemDamageMultiplier = 0.4f;
    public float elemDamageIncrement = 0.05f;
    public float elemDamageIncrement_tier2 = 0.25f;

    [Header("AOE Damage")]
    public int aoe_level = 3;
    public float baseAoeDamageMultiplier = 1f;
    public float aoeDamageIncrement = 0.5f;
    public float aoeDamageIncrement_tier2 = 1f;
    public float baseAoeRadius = 2.5f;
    public float aoeRadiusIncrement = 0.5f;
    public int aoeRadiusMax = 7;
    public GameObject fx_hit;
    public DamageCalculator.Param hitDamageParam;
    public DamageCalculator.Param aoeDamageParam;
    public GameObject fx_aoe;

    [Header("Stun AOE")]
    public int stun_level = 8;
    public int stun_duration = 2;

    [Header("Combot AOE")]
    public int comboAOE_level = 10;
    public int comboAOE_comboTreshold = 7;
    public int comboAOE_elemAttackToAmountDivision = 100;

    /// <summary>
    /// Fixed five-slot buffer for the sphere query, so at most five enemies take splash damage per
    /// burst and any further overlaps are ignored.
    /// </summary>
    Collider[] aoe_heap;

    /// <summary>
    /// Kept in fields so the ExecuteEvents lambdas read the result just calculated; they run during
    /// the same call.
    /// </summary>
    CalculatedDamageData elemDamageData;
    CalculatedDamageData aoeDamageData;

    public float ElementDamageMultiplier
    {
        get
        {
            // Grows by elemDamageIncrement per level, plus elemDamageIncrement_tier2 per level
            // past 5. With defaults at level 7: 0.4 + 6 * 0.05 + 2 * 0.25 = 1.2.
            float multiplier = baseElemDamageMultiplier;

            multiplier += (level - 1) * elemDamageIncrement;

            if (level > 5)
            {
                multiplier += (level - 5) * elemDamageIncrement_tier2;
            }

            return multiplier;
        }
    }

    public float AoeDamageMultiplier
    {
        get
        {
            if (level < aoe_level)
            {
                return 0f;
            }

            // Counted from aoe_level, with the same extra step past level 5. With defaults at
            // level 7: 1 + 4 * 0.5 + 2 * 1 = 5.
            float multiplier = baseAoeDamageMultiplier;

            multiplier += (level - aoe_level) * aoeDamageIncrement;

            if (level > 5)
            {
                multiplier += (level - 5) * aoeDamageIncrement_tier2;
            }

            return multiplier;
        }
    }

    public float AoeRadius
    {
        get
        {
            if (level < aoe_level)
            {
                return 0f;
            }    

            // With defaults, level 7 gives 2.5 + 4 * 0.5 = 4.5, and the cap of 7 is first reached
            // at level 12.
            return Mathf.Min(aoeRadiusMax, baseAoeRadius + (level - aoe_level) * aoeRadiusIncrement);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        aoe_heap = new Collider[5];
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // A static event holds a reference to this handler, so OnDisable must remove these same
        // subscriptions.
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    void DealHitDamage(GameObject target, Character defender, Vector3 hitPosition)
    {
        hitDamageParam.elementMultiplier = ElementDamageMultiplier;
        elemDamageData = DamageCalculator.Calculate(owner, defender, 1f, gameObject, hitDamageParam);
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(elemDamageData));

        BattleController.Instance.gameObjectPool.Spawn(fx_hit, hitPosition);
    }

    void DealAoeDamage(Character defender, Vector3 hitPosition)
    {
        aoeDamageParam.elementMultiplier = AoeDamageMultiplier;
        // The result is calculated once against the struck enemy and applied unchanged to every
        // enemy in the sphere, including the struck one if it overlaps.
        aoeDamageData = DamageCalculator.Calculate(owner, defender, 1f, gameObject, aoeDamageParam);


        Vector3 fxPos = hitPosition;
        fxPos.y = 0.1f;
        BattleController.Instance.gameObjectPool.Spawn(fx_aoe, fxPos);

        int count = Physics.OverlapSphereNonAlloc(hitPosition, AoeRadius, aoe_heap, GlobalSettings.enemyLayer);

        for(int i = 0; i < count; ++i)
        {
            var go = aoe_heap[i].gameObject;

            ExecuteEvents.Execute<IOnAppyDamage>(go, null, (x, y) => x.OnApplyDamage(aoeDamageData));

            BattleController.Instance.gameObjectPool.Spawn(fx_hit, go.transform.position + Vector3.up);

            // From stun_level on, each enemy caught in the splash is also put into heavy hit
            // recovery for stun_duration.
            if (level >= stun_level)
            {
                ExecuteEvents.Execute<IFaintable>(go, null, (x, y) => x.EnterHitRecovery(stun_duration, HitDegree.heavy, HitAnimWay.longer));
            }
        }
    }

    void PinballGameLogic_OnBallHitObject(PinballGameLogic pinballGameLogic, GameObject target, Vector3 hitPosition, bool directHit)
    {
        //check for enemy
        if (target.HasLayer(GlobalSettings.enemyLayer))
        {
            // Stays null when the target has no attribute reference, but damage is still
            // calculated and applied.
            Character defender = null;
            {
                var defenderRef = target.GetComponent<IAttributeContainerReference<Character>>();
                if (defenderRef != null)
                {
                    defender = defenderRef.GetClassInstance();
                }
            }
            
            //handle damaging target
            DealHitDamage(target, defender, hitPosition);

            // Splash needs both the level and a direct hit, so an indirect hit deals only the
            // single-target fire damage.
            if(level >= aoe_level)
            {
                if (directHit)
                {
                    DealAoeDamage(defender, hitPosition);
                }
            }
        }
    }

    void ComboManager_OnComboAdded(int currentCombo)
    {
        // Triggers on each multiple of the threshold, so with 7 it fires on combos 7, 14, 21 and
        // so on; a combo of zero is excluded.
        if(level >= comboAOE_level && currentCombo > 0 && currentCombo % comboAOE_comboTreshold == 0)
        {
            // One burst per 100 element attack, with at least one: 350 gives 3 bursts, and 50
            // gives 0 by integer division, which the Max raises to 1.
            int count = owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentIntValue / comboAOE_elemAttackToAmountDivision;
            count = Mathf.Max(1, count);

            for(int i = 0; i < count; ++i)
            {
                var zombieList = BattleController.Instance.CurrentStage.alivedZombies;
                // A new random pick for each burst; if none is returned, the burst lands at the
                // main ball with a null defender.
                var zombieGO = zombieList.GetRandomItemFromList();

                Vector3 pos = BattleController.Instance.MainBall.transform.position;

                Character defender = null;

                if (zombieGO != null)
                {
                    var zombieRef = zombieGO.GetComponent<IAttributeContainerReference<Character>>();
                    if (zombieRef != null)
                    {
                        defender = zombieRef.GetClassInstance();
                    }

                    pos = zombieGO.transform.position;
                }

                DealAoeDamage(defender, pos);
            }  
        }
    }
}
