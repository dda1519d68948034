/*
 * While active, this skill links the hero's ball to its clone ball with a chain effect and, when
 * flipper chains are on, also links the main ball to the left flipper and the clone to the right
 * flipper. CastSkillBegan looks up the ball and its clone modifier on the first cast, or adds
 * another Duration to the running timer on a recast. SkillCoroutine counts the timer down every
 * frame, spawning or reactivating chains only while the clone ball is active, and starts a fade
 * once little time is left. CastSkillOver resets the fade flag, destroys the chains and lets the
 * clone modifier spawn clones again. Each chain's damage settings are computed from the level
 * once, when that chain is instantiated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_BallChain : UltimateSkill
{
    [Header("Chain")]
    public GameObject fx_chain_prefab;
    public SkillGrowableValue_Float damageMul_v2;
    public SkillGrowableValue_Float chainMaxDamageToElementalAttack;
    public SkillGrowableValue_Float hpBasedDamageMultiplier;

    [Header("Lvl 5 Flipper Chain")]
    public bool enableFlipperChain = false;
    private PinballGameLogic mainBall = null;
    private PinballPhysicalLogic mainBallPhysics = null;
    private PinballBallChain fx_chain_instance = null;
    private PinballBallChain fx_chain_flipper_left = null;
    private PinballBallChain fx_chain_flipper_right = null;
    private BallModifier_Clone ballModTwin = null;

    [Header("Lvl 3+ Extra HP based Damage")]
    public int hpBasedDamage_level = 3;

    [Header("Against Shock Immuned target")]
    public int shockImmune_level = 10;
    public SkillGrowableValue_Int shockImmune_damageMul;

    public float baseDamageMultiplier = 0.3f;
    public float damageIncrement = 0.05f;

    public int durationIncrement = 1;
    public int maxDuration = 15;

    private int durationGrowthLevel = 1;

    private bool atten_Triggered = false;
    private float atten_RemainTimeThreshold = 4f;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            if(this.level >= 5)
            {
                // From level 5 the flipper chains are switched on; this setter never switches them
                // off again.
                this.enableFlipperChain = true;
            }
            // Duration grows by durationIncrement per level above 1 and is capped at maxDuration.
            // Only the growth for levels not yet applied is added, so setting Level more than once
            // does not stack the growth.
            this.duration = Mathf.Min(duration + durationIncrement * (this.level - durationGrowthLevel), maxDuration);
            // Remembers the level already applied so the next set only adds the difference. With
            // durationIncrement 1 and maxDuration 15, going from level 1 to 4 with duration 10
            // gives min(10 + 3, 15) = 13. Setting 4 again adds 0, and setting a lower level makes
            // the term negative, so duration shrinks.
            this.durationGrowthLevel = this.level;
        }
    }

    /// <summary>
    /// Multiplier handed to every new chain's damageParam. At level 3 with the default fields: 0.3
    /// + 2 * 0.05 = 0.4, plus damageMul_v2 at level 3.
    /// </summary>
    private float ElementalDamageMultiplier
    {
        get
        {
            return baseDamageMultiplier + (this.level - 1) * damageIncrement + damageMul_v2.finalValue(level);
        }
    }

    /// <summary>
    /// Builds a new list of the chains that exist right now, in the order main, left flipper, right
    /// flipper; it is empty when no chain has been spawned.
    /// </summary>
    public List<PinballBallChain> GetChains()
    {
        List<PinballBallChain> result = new List<PinballBallChain>();
        if (this.fx_chain_instance != null)
        {
            result.Add(this.fx_chain_instance);
        }
        if (this.fx_chain_flipper_left != null)
        {
            result.Add(this.fx_chain_flipper_left);
        }
        if (this.fx_chain_flipper_right != null)
        {
            result.Add(this.fx_chain_flipper_right);
        }
        return result;
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            base.CastSkillBegan(target, position);
            this.mainBall = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
            this.mainBallPhysics = this.mainBall.GetComponent<PinballPhysicalLogic>();
            // Only a clone modifier supplies the second ball; with any other modifier ballModTwin
            // is left as it was, and no chain is drawn while it is null.
            if (this.mainBall.m_Modifier != null)
            {
                if (this.mainBall.m_Modifier is BallModifier_Clone)
                {
                    this.ballModTwin = (BallModifier_Clone)this.mainBall.m_Modifier;
                }
            }

            // Any NullReferenceException from this lookup is swallowed so the cast still goes
            // ahead.
            try
            {
                owner.MyGameObject.GetComponent<DamagableLogic>().isDamagable = true;
            } catch(System.NullReferenceException)
            {
                // Skip
            }

        }
        else
        {
            // A recast while active extends the remaining time, e.g. 3 s left with Duration 12
            // becomes 15 s, and cancels any fade already playing on the chains.
            this.timer += this.Duration;
            if (fx_chain_instance != null)
            {
                fx_chain_instance.StopAttenuationEffect();
            }
            if (fx_chain_flipper_left != null)
            {
                fx_chain_flipper_left.StopAttenuationEffect();
            }

            if (fx_chain_flipper_right != null)
            {
                fx_chain_flipper_right.StopAttenuationEffect();
            }
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Wait for a only frame to make sure this skill's effect take place after all other UltimateSkill's effect.
        yield return null;

        this.timer = this.Duration;
        // The predicate runs once per frame and does the per-frame work itself; it ends the wait
        // on the first evaluation after the timer has dropped below zero.
        yield return new WaitUntil(() =>
        {
            if (timer < 0)
            {
                return true;
            }

            timer -= Time.deltaTime;
            // Chains are spawned or reactivated only while the clone ball exists and is active;
            // SpawnChainBetweenBalls turns an existing chain back on instead of creating a second
            // one.
            if(this.ballModTwin != null && this.ballModTwin.CloneBall != null && this.ballModTwin.CloneBall.activeSelf)
            {
                this.SpawnChainBetweenBalls(this.mainBall.gameObject, this.ballModTwin.CloneBall, ref this.fx_chain_instance);
                if(this.enableFlipperChain)
                {
                    this.SpawnChainBetweenBalls(this.mainBall.gameObject, BattleController.Instance.Ship.leftFlipper.gameObject, ref this.fx_chain_flipper_left);
                    this.SpawnChainBetweenBalls(this.ballModTwin.CloneBall, BattleController.Instance.Ship.rightFlipper.gameObject,ref this.fx_chain_flipper_right);
                }
            }

            // The fade starts once per run, when under atten_RemainTimeThreshold seconds remain,
            // and lasts that same threshold. Only chains that exist at that moment fade.
            if(timer < this.atten_RemainTimeThreshold && !this.atten_Triggered)
            {
                this.atten_Triggered = true;
                if (fx_chain_instance != null)
                {
                    fx_chain_instance.PlayAttenuationEffect(this.atten_RemainTimeThreshold);
                }
                if (fx_chain_flipper_left != null)
                {
                    fx_chain_flipper_left.PlayAttenuationEffect(this.atten_RemainTimeThreshold);
                }

                if (fx_chain_flipper_right != null)
                {
                    fx_chain_flipper_right.PlayAttenuationEffect(this.atten_RemainTimeThreshold);
                }
            }
            return false;
        });

        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        // Guards against running the cleanup twice, since the skill can end from the coroutine or
        // from elsewhere.
        if (!isActive)
        {
            return;
        }

        base.CastSkillOver();
        // Reset here so the fade can play again on the next cast.
        this.atten_Triggered = false;
        ClearChain();

        if(this.ballModTwin != null)
        {
            this.ballModTwin.canSpawnClone = true;
        }
    }

    /// <summary>
    /// The chain is passed by ref so the new instance is stored straight into the caller's field;
    /// on later frames the existing chain is only reactivated, and its endpoints and damage values
    /// are not recomputed.
    /// </summary>
    void SpawnChainBetweenBalls(GameObject ball1, GameObject ball2, ref PinballBallChain chain)
    {
        if (chain != null && chain.gameObject != null)
        {
            if (!chain.gameObject.activeSelf)
            {
                chain.gameObject.SetActive(true);
            }            
            return;
        }

        if (fx_chain_prefab != null)
        {
            GameObject go = Instantiate(fx_chain_prefab);
            if (go != null)
            {
                go.transform.position = ball1.transform.position;
                chain = go.GetComponent<PinballBallChain>();
                chain.Initialize(ball1, ball2, this.owner);
                // HP-based damage applies from hpBasedDamage_level, 3 by default.
                chain.dealHpBasedDamage = level >= hpBasedDamage_level;
                // Cap on HP-based damage, rounded to an int: ElementAttack 200 with a factor of
                // 1.5 gives 300.
                chain.hpDamage_maxValue = Mathf.RoundToInt(this.owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * this.chainMaxDamageToElementalAttack.finalValue(this.level));
                chain.hpDamage_mul = hpBasedDamageMultiplier.finalValue(level);
                // Bonus against shock-immune targets applies only from shockImmune_level, 10 by
                // default.
                chain.moreDamageToShockImmune = level >= shockImmune_level;
                chain.damageMulToShockImmuneTarget = shockImmune_damageMul.finalValue(level);
                chain.damageParam.elementMultiplier = this.ElementalDamageMultiplier;
            }
        }
    }

    /// <summary>
    /// Destroys each chain's GameObject and nulls the field, so the next cast spawns fresh chains
    /// with the damage values for the current level.
    /// </summary>
    void ClearChain()
    {
        if(this.fx_chain_instance != null)
        {
            Destroy(fx_chain_instance.gameObject);
        }
        this.fx_chain_instance = null;
        if (this.fx_chain_flipper_left != null)
        {
            Destroy(this.fx_chain_flipper_left.gameObject);
        }
        this.fx_chain_flipper_left = null;
        if (this.fx_chain_flipper_right != null)
        {
            Destroy(this.fx_chain_flipper_right.gameObject);
        }
        this.fx_chain_flipper_right = null;
        
    }
}
