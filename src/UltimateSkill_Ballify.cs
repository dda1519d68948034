/*
 * Runs a ballify phase as a QTE: on cast it records the start time and subscribes FinishQTE to
 * BallifyLogic.onAllZombiesChanged. The coroutine then instantiates the ballify prefab, hands it
 * this skill and the settings its level unlocks, and waits until inQte is cleared. FinishQTE
 * unsubscribes and, if the QTE is still running, ends it through the base class and CastSkillOver.
 * All damage and duration figures are properties recomputed from Level on every read.
 */
using System.Collections;
using UnityEngine;

public class UltimateSkill_Ballify : UltimateSkill
{
    [Header("Level 10")]
    public float L10_PercentHPLossPerSecond = 0f;

    [Header("Ballify")] float startSkillTime;

    private GameObject ballifyInstance;

    [Header("Level 1-5")]
    public float baseDurationPerStack = 7.5f;
    public float durationPerStackPerLevel = 1f;
    
    public float baseAdditionalDurationPerStack = 2.5f;
    public float additionalDurationPerStackPerLevel = 0.5f;

    public float baseDamageOnHit = 0.1f;
    public float damageOnHitPerLevel = 0.025f;

    [Header("Level 3-5")]
    public bool ballsExplodeOnDeath = true;
    public float baseExplosionDamageScaling = 0.5f;
    public float explosionDamageScalingPerLevel = 0.25f;

    [Header("Level 5")]
    public bool ballsReceiveDamageFromEverything = true;

    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;


    public float L6_baseDamagePerHitIncrease = .005f;
    public float L6_damagePerHitIncreasePerLevel = .00125f;



    /// <summary>
    /// Level 1 gives 7.5; level 3 gives 7.5 + 1 * 2 = 9.5.
    /// </summary>
    public float CalculatedBaseDurationPerStack
    {
        get
        {
            return baseDurationPerStack + durationPerStackPerLevel * (this.Level - 1);
        }
    }

    /// <summary>
    /// Level 3 gives 2.5 + 0.5 * 2 = 3.5.
    /// </summary>
    public float CalculatedAdditionalDurationPerStack
    {
        get
        {
            return baseAdditionalDurationPerStack + additionalDurationPerStackPerLevel * (this.Level - 1);
        }
    }


    /// <summary>
    /// Scales with the element damage of the current player's current hero, not with the skill
    /// owner. At level 3 with element damage 100 and a level below 6: (0.1 + 0.025 * 2) * 100 * 1 =
    /// 15.
    /// </summary>
    public float CalculatedDamageOnHit
    {
        get
        {
            return ( baseDamageOnHit + damageOnHitPerLevel * (Level - 1)) * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue * calculatedL6DamageMultiplier;
        }
    }

    /// <summary>
    /// Zero below level 3. At level 5 with default fields the scaling is 0.5 + 0.25 * 2 = 1.0,
    /// which is then multiplied by element damage and the level-6 multiplier.
    /// </summary>
    public float CalculatedExplosionDamage
    {
        get
        {
            if (Level >= 3)
            {
                return (baseExplosionDamageScaling + explosionDamageScalingPerLevel * (Level - 3)) * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue * calculatedL6DamageMultiplier;
            }
            return 0f;
        }
    }

    /// <summary>
    /// 1 below level 6; level 6 gives 1 + 1 = 2, and level 8 gives 1 + 1 + 1 * 2 = 4.
    /// </summary>
    protected float calculatedL6DamageMultiplier
    {
        get
        {
            if (Level >= 6)
            {
                return 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
            }
            return 1f;
        }

    }

    /// <summary>
    /// Zero below level 6; level 6 gives 0.005, and level 10 gives 0.005 + 4 * 0.00125 = 0.01.
    /// </summary>
    public float CalculatedL6DamagePerHitIncrease
    {
        get
        {
            if (Level >= 6)
            {
                return L6_baseDamagePerHitIncrease +  ( Level - 6) * L6_damagePerHitIncreasePerLevel;
            }
            return 0f;

        }
    }

    /// <summary>
    /// Resolved by the field initializer when the component instance is created.
    /// </summary>
    string ballify_prefab_path = GlobalGameAssetManager.GetResourcePath("item_ballify", PrefabsGenre.Items);

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);
        startSkillTime = Time.time;
        BallifyLogic.onAllZombiesChanged += FinishQTE;
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;
        // Set before the prefab is spawned; FinishQTE ends the skill only once this is true.
        inQte = true;
        ballifyInstance = GlobalGameAssetManager.LoadAndInstantiate(ballify_prefab_path, Vector3.zero, null);

        BallifyLogic ballifyLogicInstance = ballifyInstance.GetComponent<BallifyLogic>();
        ballifyLogicInstance.myBallifySkill = this;

        // These flags are only ever set to true, so below the level the prefab's own values are
        // kept.
        if (Level >= 3)
        {
            ballifyLogicInstance.ballsExplodeOnDeath = true;
        }

        if(Level >= 5)
        {
            ballifyLogicInstance.ballsReceiveDamageFromEverything = true;
        }

        ballifyLogicInstance.damagePerHitMultiplier = this.CalculatedL6DamagePerHitIncrease;

        // HP loss per second applies only from level 10 and is forced to 0 otherwise, overriding
        // the prefab's value.
        if(Level >= 10)
        {
            ballifyLogicInstance.percentHPLossPerSecond = this.L10_PercentHPLossPerSecond;
        }
        else
        {
            ballifyLogicInstance.percentHPLossPerSecond = 0f;
        }

        // Waits for inQte to become false; this coroutine never clears it itself.
        yield return new WaitUntil(() =>
        {
            if (!inQte)
            {
                return true;
            }
            return false;
        });
    }

    protected override void FinishQTE()
    {
        BallifyLogic.onAllZombiesChanged -= FinishQTE;
        if (inQte)
        {
            base.FinishQTE();
            CastSkillOver();
        }
    }
}
